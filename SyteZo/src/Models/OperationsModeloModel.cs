/*
 * Holds one meter model row as plain get/set properties. It has the same characteristic names as
 * OperationsModeloCaracteristicaModel but keeps only MarcaId as an int id, so the other
 * characteristics exist here as text alone.
 */
namespace SyteZo.Models
{
    public class OperationsModeloModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Marca { get; set; }
        public int MarcaId { get; set; }
        public string Modelo { get; set; }
        public string Tipo { get; set; }
        public string Clase { get; set; }
        public string Fase { get; set; }
        public string CorrienteMin { get; set; }
        public string CorrienteMax { get; set; }
        public string AlcanceCorriente { get; set; }
        public string Constante { get; set; }
        public string UnidadMedida { get; set; }
        public string ConstanteMedidor { get; set; }

        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
}
}
