/*
 * Holds one row of the store's home grid: material, category, quantities, purchase and useful-life
 * data, plus per-row permission flags. It has no logic, so every value is set by whatever fills
 * the grid.
 */
using System;

namespace SyteZo.Models
{
    public class StoreHomeModel
    {
        /// <summary>
        /// Row number for display, kept apart from the database Id.
        /// </summary>
        public int Fila { get; set; }
        public int     Id   { get; set; }

        public int     Acna { get; set; }
        public int     ClienteId  { get; set; }
        public int     ProyectoId { get; set; }
        public string  Codigo     { get; set; }
        public string  Material { get; set; }
        public string    Serie     { get; set; }
        public string    Categoria    { get; set; }
        public string    SubCategoria { get; set; }
        /// <summary>
        /// Quantities are double, so fractional amounts are kept.
        /// </summary>
        public double    Cantidad  { get; set; }
        public double    CantidadIngreso { get; set; }
        public double    CantidadSalida   { get; set; }
        public string    Estado     { get; set; } 
        public string    Observacion{ get; set; } 
        public string    Search{ get; set; }
        public string    Tipo{ get; set; }
        public int       PersonalId    { get; set; }
        public int       MaterialId    { get; set; }
        public int       CategoriaId    { get; set; }
        public int       SubCategoriaId    { get; set; }
        public string    Transaccion { get; set; }
        public string    NombrePersonal{ get; set; }
        public string    TipoMovimiento{ get; set; }
        /// <summary>
        /// Useful life is text here, with a paired color string for display, while
        /// StoreMaterialModel keeps it as a nullable double.
        /// </summary>
        public string VidaUtilCantidad { get; set; }
        public string VidaUtilColor { get; set; }
        public string Compra { get; set; }
        /// <summary>
        /// Nullable, so a row without a purchase date holds null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? FechaCompra { get; set; }
        public int       PeriodoId { get; set; }
        /// <summary>
        /// The date range filters are kept as strings and are not parsed in this class.
        /// </summary>
        public string    FechaDesde { get; set; }
        public string    FechaHasta { get; set; }
        public double Existencia { get; set; }
        /// <summary>
        /// Permissions are strings, not bools, so their allowed values depend on the code that
        /// fills them.
        /// </summary>
        public string  PermissionRegistrar { get; set; }
        public string  PermissionEditar    { get; set; }
        public string  PermissionEliminar  { get; set; }
        public string  FechaActualizacion { get; set; }
        public string  FechaRegistro    { get; set; }
    }
}
