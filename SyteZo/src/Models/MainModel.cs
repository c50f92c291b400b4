/*
 * Holds one row of environment choices: Acna, user, permission, year, client and project ids with
 * their names, plus dates. It has no logic.
 */
namespace SyteZo.Models
{
    public class MainModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int AcnaId { get; set; }
        public int UserId { get; set; }
        public int PermissionId { get; set; }
        public int AnioId { get; set; }
        public string Anio { get; set; }
        public int ClienteId { get; set; }
        public string Cliente { get; set; }
        public int ProyectoId { get; set; }
        public string Proyecto { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
        /// <summary>
        /// Modal is a bare int that defaults to 0. The model gives it no named values.
        /// </summary>
        public int Modal { get; set; }
    }
}
