namespace SyteZo.Util
{
    // Mensajes de Windows para arrastrar una ventana sin borde desde su cuerpo.
    public static class Util
    {
        public const int WM_NCLBUTTONDOWN = 0xA1;
        public const int HT_CAPTION = 0x2;
    }
}
