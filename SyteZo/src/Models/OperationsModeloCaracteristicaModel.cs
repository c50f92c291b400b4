/*
 * Holds one meter model row with its characteristics as plain get/set properties. Most
 * characteristics come as a name plus an int Id, and there is no logic.
 */
namespace SyteZo.Models
{
    public class OperationsModeloCaracteristicaModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Marca { get; set; }
        public string Abreviatura { get; set; }
        public int MarcaId { get; set; }
        public string Modelo { get; set; }
        public int ModeloId { get; set; }
        public string Tipo { get; set; }
        public int TipoId { get; set; }
        public string Clase { get; set; }
        public int ClaseId { get; set; }
        public string Fase { get; set; }
        public int FaseId { get; set; }
        /// <summary>
        /// The current limits and AlcanceCorriente are separate strings. The model does not build
        /// the range from the limits, so changing a limit leaves the range stale unless the caller
        /// updates it.
        /// </summary>
        public string CorrienteMin { get; set; }
        public string CorrienteMax { get; set; }
        public string AlcanceCorriente { get; set; }
        public string Hilos { get; set; }
        public int HilosId { get; set; }
        /// <summary>
        /// Constante, UnidadMedida and ConstanteMedidor are three independent values.
        /// ConstanteMedidor is not derived from the other two here.
        /// </summary>
        public string Constante { get; set; }
        public string UnidadMedida { get; set; }
        public int UnidadMedidaId { get; set; }
        public string ConstanteMedidor { get; set; }

        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
