/*
 * Holds the signed-in account and its chosen environment as plain get/set properties. Ints default
 * to 0 until set.
 */
namespace SyteZo.Models
{
    public class LoginAccountModel
    {
        public int UserId { get; set; }
        public string Username { get; set; }
        public string DisplayName { get; set; }
        public int PermissionId { get; set; }
        public string Permission { get; set; }
        /// <summary>
        /// The picture is a raw byte array, and it stays null when no image was loaded.
        /// </summary>
        public byte[] ProfilePicture { get; set; }
        public int EntornoAcna { get; set; }
        public int EntornoAnio { get; set; }
        public string EntornoAnioNombre { get; set; }
        public int EntornoCliente { get; set; }
        public string EntornoClienteNombre { get; set; }
        public int EntornoProyecto { get; set; }
    }
}
