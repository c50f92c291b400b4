/*
 * Links a permission id to a module id and holds the four action fields for that pair, as plain
 * auto-properties with no checks.
 */
namespace SyteZo.Models
{
    public class ConfigurationPermisosDetalleModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public int PermisoId { get; set; }
        public int ModuloId { get; set; }
        public string NombrePermiso { get; set; }
        public string NombreModulo { get; set; }
        /// <summary>
        /// The four action fields are strings rather than bools, so any yes/no encoding is left to
        /// the code that fills and reads them.
        /// </summary>
        public string PermisoRegistrar { get; set; }
        public string PermisoEditar { get; set; }
        public string PermisoLeer { get; set; }
        public string PermisoEliminar { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }

        #endregion
    }
}
