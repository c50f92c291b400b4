namespace SyteZo.Core
{
    // Cadenas fijas que comparan y asignan los formularios.
    public static class Constants
    {
        public const string EmptyString = "";
        public const string SpaceString = " ";
    }
}
