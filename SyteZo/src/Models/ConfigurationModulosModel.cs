/*
 * Plain data holder for one module row: row number, id, names, and dates as strings.
 */
namespace SyteZo.Models
{
    public class ConfigurationModulosModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Nombre { get; set; }
        public string NombreComercial { get; set; }    
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }  
}
