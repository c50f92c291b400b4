namespace SyteZo.Models
{
    /// <summary>
    /// Holds one row of a materials settlement for a crew: material, category, assigned, used and
    /// available quantities, plus the client name and a file path used when saving output. It has
    /// no logic.
    /// </summary>
    public class StoreLiquidacionMaterialesModel
    {
        public int Fila { get; set; }
        public int Id   { get; set; }

        public int       Acna      { get; set; }
        public int       ClienteId { get; set; }
        public int       ProyectoId{ get; set; }
        public string    ClienteNombre{ get; set; }
        /// <summary>
        /// Path where a generated file is saved, carried alongside the row data.
        /// </summary>
        public string    RutaSaveFile { get; set; }
        public string    Codigo    { get; set; }
        public int       CuadrillaId  { get; set; }
        public int       MaterialId   { get; set; }
        public string    Material    { get; set; }
        public string    Categoria    { get; set; }
        public string    SubCategoria { get; set; }
        public double    MaterialCantidad { get; set; }
        /// <summary>
        /// Assigned, used and available are stored independently, so any balance between them comes
        /// from whoever fills the row.
        /// </summary>
        public double    CantidadAsignado { get; set; }
        public double    CantidadUtilizado { get; set; }
        public double    CantidadDisponible { get; set; }
        public string    Estado     { get; set; } 
        public string    Observacion{ get; set; }
        public string    Search{ get; set; }

        public int       PersonalId { get; set; }
        public string    NombrePersonal{ get; set; }
        public string    TipoMovimiento{ get; set; }
        /// <summary>
        /// The date range is kept as strings and is not parsed here.
        /// </summary>
        public string    FechaDesde { get; set; }
        public string    FechaHasta { get; set; }

        public string  PermissionRegistrar { get; set; }
        public string  PermissionEditar    { get; set; }
        public string  PermissionEliminar  { get; set; }
        public string  FechaActualizacion { get; set; }
        public string  FechaRegistro    { get; set; }
    }
}
