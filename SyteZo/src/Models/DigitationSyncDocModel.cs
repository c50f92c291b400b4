/*
 * Holds one certificate document row for syncing: Acna and client, norma and year ids, the
 * document code and flags, plus display fields. It is a plain get/set model with no logic.
 */
namespace SyteZo.Models
{
    public class DigitationSyncDocModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int Acna { get; set; }
        public int ClienteId { get; set; }
        public int NormaId { get; set; }
        public int AnioId { get; set; }
        public string CodigoDoc { get; set; }
        /// <summary>
        /// SincronizarDoc is a string but SincronizarRegistro is a bool. The bool starts false and
        /// can never be null.
        /// </summary>
        public string SincronizarDoc { get; set; }
        public bool SincronizarRegistro { get; set; }
        public string NumeroCertificado { get; set; }
        public string Suministro { get; set; }
        public string FechaContraste { get; set; }
        public string PermissionRegistrar { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
