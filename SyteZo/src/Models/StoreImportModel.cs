/*
 * Holds one row of an import of store materials: target client, project and warehouse, the
 * material's identifying codes and serial, and counts summarizing the import. It has no logic.
 */
namespace SyteZo.Models
{
    public class StoreImportModel
    {
        public int Fila { get; set; }
        public int     Id   { get; set; }
        public int     ClienteId  { get; set; }
        public int     ProyectoId { get; set; }
        public string  Nombre     { get; set; }
        public string  Codigo     { get; set; }
        /// <summary>
        /// Material code as imported, kept beside MaterialId, which is set once the material is
        /// resolved.
        /// </summary>
        public string  CodigoMaterial     { get; set; }
        public int     AlmacenId{ get; set; }
        public int     MaterialId    { get; set; }
        public string  Material { get; set; }
        public int ImportId { get; set; }
        /// <summary>
        /// Three separate import counters. Nothing here enforces that used plus unused equals the
        /// imported total.
        /// </summary>
        public int TotalRegistrosImportados { get; set; }
        public int TotalRegistrosUtilizados{ get; set; }
        public int TotalRegistrosNoUtilizados { get; set; }
        public string Compra      { get; set; }
        public string Serie       { get; set; }
        public string Marca       { get; set; }
        
        public string  PermissionRegistrar { get; set; }
        public string  PermissionEditar    { get; set; }
        public string  PermissionEliminar  { get; set; }
        public string  FechaActualizacion { get; set; }
        public string  FechaRegistro    { get; set; }
    }
}
