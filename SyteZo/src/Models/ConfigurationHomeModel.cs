/*
 * Holds one row of user and environment data as a flat set of public get/set properties with no
 * logic, so whoever fills it decides every value. Ints read 0 and strings read null until
 * assigned.
 */
namespace SyteZo.Models
{
    public class ConfigurationHomeModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int IdUser { get; set; }
        public string Nombre { get; set; }
        public string NombrePrimero { get; set; }
        public string NombreSegundo { get; set; }
        public string ApellidoPaterno { get; set; }
        public string ApellidoMaterno { get; set; }
        public string Usuario { get; set; }
        public string Contrasenia { get; set; }
        public int EntornoId { get; set; }
        /// <summary>
        /// Each Entorno item is split into an int key and a separate string name. Nothing in the
        /// class keeps the pair in step, so code that changes one must also set the other.
        /// </summary>
        public int EntornoAnio { get; set; }
        public string EntornoAnioNombre { get; set; }
        public int EntornoCliente { get; set; }
        public string EntornoClienteNombre { get; set; }
        public int EntornoNorma { get; set; }
        public string EntornoNormaNombre { get; set; }
        public int PermisoId { get; set; }
        public string Permiso { get; set; }
        /// <summary>
        /// Estado, its icon and its two colour strings are four independent values. The model does
        /// not derive the icon or colours from Estado.
        /// </summary>
        public string Estado { get; set; }
        public string EstadoIcon { get; set; }
        public string EstadoColor { get; set; }
        public string EstadoColorFont { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
