/*
 * Holds one permission row as plain get/set properties: module and permission ids, four action
 * permissions stored as strings, and string dates. It has no logic.
 */
using System.Diagnostics.Eventing.Reader;

namespace SyteZo.Models
{
    public class PermissionModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int IdModulo { get; set; }
        public int IdPermission { get; set; }
        public string PermissionRegistrar { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string PermissionLeer { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
