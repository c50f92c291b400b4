/*
 * Carries one certificate row as plain get/set properties with no behaviour. Several items come as
 * an int Id next to a display string, and dates are kept as strings, so no date format is checked
 * here.
 */
namespace SyteZo.Models
{
    public class DigitationCertificadoModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// The initializer gives the same value as the int default. A caller sees 0 here whenever
        /// nothing assigned it.
        /// </summary>
        public int IdProduccion { get; set; } = 0;
        public int Acna { get; set; }
        public int ClienteId { get; set; }
        public string Cliente { get; set; }
        public int NombreInspectorId { get; set; }
        public string NombreInspector { get; set; }
        public int NumeroCertificadoId { get; set; }
        public string NumeroCertificado { get; set; }
        public string Suministro { get; set; }
        public int AnioAsignadoId { get; set; }
        public string AnioAsignado { get; set; }
        public bool DentroAlcance { get; set; } = false;
        public string FechaContraste { get; set; }
        public string Norma { get; set; }
        public string Condicion { get; set; }
        public string SincronizarDoc { get; set; }
        public string CodigoDoc { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
