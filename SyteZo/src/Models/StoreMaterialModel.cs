/*
 * Holds one material record as it moves through the store: owning client, project, crew and staff,
 * the transaction and exit ids, warehouse, codes and serial, supply and contrast data, useful
 * life, period, category, quantities, and purchase data. It has no logic, so defaults are zero,
 * false or null until a caller fills them.
 */
using System;

namespace SyteZo.Models
{
    public class StoreMaterialModel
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
        public int       SalidaId   { get; set; }
        public int       AlmacenId  { get; set; }
        /// <summary>
        /// A plain bool carried with the warehouse id; nothing in this class sets it.
        /// </summary>
        public bool      AlmacenValidate  { get; set; }
        /// <summary>
        /// Assignment and contrast dates are strings, unlike FechaCompra, which is a nullable
        /// DateTime.
        /// </summary>
        public string    FechaAsignada { get; set; }
        public string    NombrePersonal { get; set; }

        public string    Codigo    { get; set; }
        public string    CodigoMaterial{ get; set; }
        public int       MaterialId    { get; set; }
        public string    Material { get; set; }
        public double    MaterialCantidad { get; set; }
        public string    Serie     { get; set; }
        public string    Suministro { get; set; }
        public string    FechaContraste { get; set; }
        /// <summary>
        /// Nullable, so a material with no useful life recorded is null rather than zero.
        /// </summary>
        public double?   VidaUtilCantidad { get; set; }
        public int       PeriodoId { get; set; }
        public string    Periodo    { get; set; }
        public int       CategoriaId    { get; set; }
        public string    Categoria    { get; set; }
        public int       SubCategoriaId    { get; set; }
        public string    SubCategoria { get; set; }
        /// <summary>
        /// Quantity, incoming and outgoing amounts and stock on hand are separate doubles with no
        /// computed link between them.
        /// </summary>
        public double    Cantidad  { get; set; }
        public double    CantidadIngreso { get; set; }
        public double    CantidadSalida   { get; set; }
        public string    Estado     { get; set; } 
        public string    Observacion{ get; set; } 
        public string    Search{ get; set; }
        public DateTime? FechaCompra {get;set;}
        public string    Compra {get;set;}
        public double    Existencia {get;set;}
        public string  PermissionRegistrar { get; set; }
        public string  PermissionEditar    { get; set; }
        public string  PermissionEliminar  { get; set; }
        public string  FechaActualizacion { get; set; }
        public string  FechaRegistro    { get; set; }
    }
}
