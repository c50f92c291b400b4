/*
 * Holds one serialized material item: owning client, project, crew and staff, the transaction and
 * exit ids, warehouse, category, state and installed status. It mirrors StoreMaterialModel but has
 * no quantities, since each row stands for one serial. It has no logic.
 */
namespace SyteZo.Models
{
    public class StoreMaterialSerieModel
    {
        public int Fila { get; set; }
        public int Id   { get; set; }

        public int       Acna      { get; set; }
        public int       UsuarioId { get; set; }
        public int       ClienteId { get; set; }
        public int       ProyectoId{ get; set; }
        public int       CuadrillaId { get; set; }
        public int       PersonalId  { get; set; }
        public string    Cliente   { get; set; }
        public int       TransaccionId  { get; set; }
        /// <summary>
        /// The transaction is carried both as an int id and as a string.
        /// </summary>
        public string    TransaccionString  { get; set; }
        public int       SalidaId   { get; set; }
        public int       AlmacenId  { get; set; }
        public bool      AlmacenValidate  { get; set; }
        public string    NombrePersonal { get; set; }

        public string    Codigo    { get; set; }
        public int       MaterialId    { get; set; }
        public string    Material { get; set; }
        public string    Serie     { get; set; }
        public int       CategoriaId    { get; set; }
        public string    Categoria    { get; set; }
        public int       SubCategoriaId    { get; set; }
        public string    SubCategoria { get; set; }
        public string    Estado     { get; set; } 
        /// <summary>
        /// Installed status is a string, not a bool, so its allowed values depend on the code that
        /// fills it.
        /// </summary>
        public string    Instalado  { get; set; } 
        public string    Observacion{ get; set; }
        public string    Search{ get; set; }

        public string  PermissionRegistrar { get; set; }
        public string  PermissionEditar    { get; set; }
        public string  PermissionEliminar  { get; set; }
        public string  FechaActualizacion { get; set; }
        public string  FechaRegistro    { get; set; }
    }
}
