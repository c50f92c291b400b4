/*
 * Holds one marca row as plain get/set properties: name, abbreviation, the equipment type as id
 * and name, permission strings and string dates.
 */
namespace SyteZo.Models
{
    public class OperationsMarcaModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Marca { get; set; }
        public string Abreviatura { get; set; }
        public int TipoEquipoId { get; set; }
        public string TipoEquipo { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
