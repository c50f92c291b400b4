/*
 * Holds one personnel row as plain get/set properties. Client, sex, state, document type and cargo
 * each come as an int Id plus its display text, and display helpers follow at the end.
 */
namespace SyteZo.Models
{
    public class PersonalHomeModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// IdEdit is a separate int from Id. Both default to 0, and the class does not link them.
        /// </summary>
        public int IdEdit { get; set; }
        public int ClienteId { get; set; }
        public string Cliente { get; set; }
        public string Nombre { get; set; }
        public string SegundoNombre { get; set; }
        public string ApellidoPaterno { get; set; }
        public string ApellidoMaterno { get; set; }
        public int SexoId { get; set; }
        public string Sexo { get; set; }
        public int EstadoId { get; set; }
        public string Estado { get; set; }
        public int TipoDocumentoId { get; set; }
        public string TipoDocumento { get; set; }
        public string Dni { get; set; }
        public int CargoId { get; set; }
        public string Cargo { get; set; }
        public string PermissionRegistrar { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
        /// <summary>
        /// BgColor and Caracter are free strings for display. The model does not compute them from
        /// the name fields.
        /// </summary>
        public string BgColor { get; set; }
        public string Caracter { get; set; }
    }
}
