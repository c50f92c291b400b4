/*
 * Plain data holder for one configuration row of a Campo. It holds a display row number and id,
 * Efectivo/NoEfectivo texts, the Acna integer, and four export settings. It also holds a set of
 * text fields about a meter, the user present, Trabajos, RiesgoDeVida, network type and
 * maintenance code, plus update and registration dates kept as strings. No member has logic or
 * validation.
 */
namespace SyteZo.Models
{
    public class ConfigurationConfigurationCamposModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public string Campo { get; set; }
        public string Efectivo { get; set; }
        public string NoEfectivo { get; set; }
        public int Acna { get; set; }
        /// <summary>
        /// Each export setting is held twice, as an integer id and its display text; the two are
        /// separate properties, and nothing here keeps them in step.
        /// </summary>
        public int ExportacionTipoId { get; set; }
        public string ExportacionTipo { get; set; }
        public int ExportacionSemanalId { get; set; }
        public string ExportacionSemanal { get; set; }
        public int ExportacionImpedimentosId { get; set; }
        public string ExportacionImpedimentos { get; set; }
        public int ExportacionFueraDeClaseId { get; set; }
        public string ExportacionFueraDeClase { get; set; }
        public string MarcaDeMedidor { get; set; }
        public string ModeloDeMedidor { get; set; }
        public string SerieDeMedidor { get; set; }
        public string AnioDeFabricacióncaDeMedidor { get; set; }
        public string ObservacionDatosDeMedidor { get; set; }
        public string UsuarioPresente { get; set; }
        public string Trabajos { get; set; }
        public string RiesgoDeVida { get; set; }
        public string TipoDeRedContenedorMastil { get; set; }
        public string CodigoMantenimiento { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }  
}
