/*
 * Plain data holder for one row: a display row number, an id and name, a Sede, year and Norma each
 * as both text and id, and update/registration dates kept as strings.
 */
namespace SyteZo.Models
{
    public class ConfigurationClientesNormasModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string Sede { get; set; }
        public string Anio { get; set; }
        public int AnioId { get; set; }
        public string Norma { get; set; }
        public int NormaId { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }  
}
