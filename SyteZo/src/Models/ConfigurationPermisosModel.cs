/*
 * Holds one permission name with its user total; TotalUsuarios is a string, so a caller summing it
 * must parse it first.
 */
namespace SyteZo.Models
{
    public class ConfigurationPermisosModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string TotalUsuarios { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }

        #endregion
    }
}
