/*
 * Carries login input and the matching user, permission and environment values as plain get/set
 * properties with no validation.
 */
namespace SyteZo.Models
{
    public class LoginModel
    {
        public int Id { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Lastname { get; set; }
        public int PermissionId { get; set; }
        public string Permission { get; set; }
        public int EntornoId { get; set; }
        public int EntornoAnio { get; set; }
        public string EntornoAnioNombre { get; set; }
        public int EntornoCliente { get; set; }
        public string EntornoClienteNombre { get; set; }
    }
}
