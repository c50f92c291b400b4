/*
 * Carries one client record as plain auto-properties with no validation, so strings start null and
 * ints start at zero until the caller sets them.
 */
namespace SyteZo.Models
{
    public class ConfigurationClientesModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public string NombreSede { get; set; }
        public string Nombre { get; set; }
        public string Sede { get; set; }
        public string Ruc { get; set; }
        /// <summary>
        /// Each standard field is a string rather than a flag, so its accepted values are decided
        /// by whatever code fills it.
        /// </summary>
        public string NormaN227 { get; set; }
        public string NormaNtcse { get; set; }
        public string NormaNtcseRural { get; set; }
        public string NormaOtra { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }

        #endregion
    }
}
