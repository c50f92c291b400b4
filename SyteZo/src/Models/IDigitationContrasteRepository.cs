namespace SyteZo.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Lookups for entering meter verification results. The catalogue methods form a cascade: each
    /// takes the model filled with the choices made so far and returns the options for the next
    /// field.
    /// </summary>
    public interface IDigitationContrasteRepository
    {
        ObservableCollection<DigitationContrasteModel> GetByInspectorAllNorma(int _idCliente, string _fechaAsignada);
        DigitationContrasteModel GetByCuadrillaPersonal(int _idCuadrilla);
        ObservableCollection<DigitationContrasteModel> GetByProduccionMateriales(int idProduccion);
        ObservableCollection<DigitationContrasteModel> GetByProduccionMaterialesRecupero(int idProduccion);
        ObservableCollection<DigitationContrasteModel> GetByMarca(int tipoEquipo);
        ObservableCollection<DigitationContrasteModel> GetByModelo(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByCorrienteMin(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByCorrienteMax(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByHilos(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByFase(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByClase(DigitationContrasteModel _parametros);
        /// <summary>
        /// Returns true when the serial is in stock for the given project.
        /// </summary>
        bool ValidateSerieAlmacen0(string serie, int idProyecto);
    }
}
