/*
 * Holds one row for a digitation list as get/set properties with no logic. It carries programming
 * data (semana, type, import code), customer and location text, meter data, inspection results,
 * and display helpers such as status icons, colours, a button-visibility string and permission
 * strings. Every value comes from the code that builds the row.
 */
namespace SyteZo.Models
{
    public class DigitationHomeModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Same explicit 0 as the int default. A row that was never linked reads 0.
        /// </summary>
        public int IdProduccion { get; set; } = 0;
        public string Borrador { get; set; }
        public int Acna { get; set; }
        public int SemanaId { get; set; }
        public string Semana { get; set; }
        public string Adicional { get; set; }
        public string CodigoImport { get; set; }
        public int TipoProgramacionId { get; set; }
        public string TipoProgramacion { get; set; }
        public string TipoProgramacionAbreviatura { get; set; }
        public string Suministro { get; set; }
        public string UsuarioNombre { get; set; }
        public string UsuarioDireccion { get; set; }
        public string UsuarioDistrito { get; set; }
        /// <summary>
        /// Consumption and coordinates are strings here. Latitud and Longitud must be parsed before
        /// any numeric use.
        /// </summary>
        public string ConsumoPromedio { get; set; }
        public string Latitud { get; set; }
        public string Longitud { get; set; }
        public string Sed { get; set; }

        public string Marca { get; set; }
        public string Modelo { get; set; }
        public string Serie { get; set; }
        public string Fase { get; set; }
        public string AnioFabricacion { get; set; }

        public string FechaProgramada { get; set; }
        public string Patron1 { get; set; }
        public string Carga1 { get; set; }

        public string InspectorDni { get; set; }
        public string FechaContraste { get; set; }
        public string NumeroCertificado { get; set; }
        /// <summary>
        /// Realizado status has text, icon and two colours, while Condicion has text and two
        /// colours but no icon.
        /// </summary>
        public string EstadoRealizado { get; set; }
        public string EstadoRealizadoIcon { get; set; }
        public string EstadoRealizadoColor { get; set; }
        public string EstadoRealizadoColorFont { get; set; }
        public string EstadoCondicion { get; set; }
        public string EstadoCondicionColor { get; set; }
        public string EstadoCondicionColorFont { get; set; }
        /// <summary>
        /// The visibility flag is a string rather than a bool, so its accepted values are whatever
        /// the UI binding expects.
        /// </summary>
        public string VisibilityButtonLiberarBorrador { get; set; }

        //control
        public string PermissionRegistrar { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
