/*
 * Declares the data-access contract for contraste digitation work: crew and inspector lookups, a
 * chain of meter catalogue queries, serial and certificate checks, used and recovered material
 * records, impediments and store exits. Most members take or return DigitationContrasteModel,
 * which serves both as the filter passed in and as the row handed back. Lists come back as
 * ObservableCollection so they can be bound directly to WPF controls. The catalogue queries form a
 * chain in which each one reads the values picked in earlier steps, in this order: brand, model,
 * minimum current, maximum current, wires, phase and class.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationContrasteRepository
    {
        string GetByCliente(int _idCliente);
        DigitationContrasteModel GetBySuministro(int idProgramacion);
        DigitationContrasteModel GetBySuministroProduccion(int idProduccion);
        /// <summary>
        /// Lists the materials recorded as used for a production id, ordered by their used-material
        /// row id, each with its subcategory.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByProduccionMateriales(int _id);
        /// <summary>
        /// Lists recovered entries of a production; these are identified by subcategory, name and
        /// index rather than by material id.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByProduccionMaterialesRecupero(int idProduccion);
        DigitationContrasteModel validateCertificado(int _idCliente, string _numeroCertificado);
        DigitationContrasteModel validateCertificadoUtilizado(int _idCliente, string _numeroCertificado);

        DigitationContrasteModel GetByUsuarioDigitador(int _idUser);
        ObservableCollection<DigitationContrasteModel> GetByInspector(int _idCliente, string _fechaProgramada);
        /// <summary>
        /// When _fechaAsignada does not parse as a date, the result is an empty collection and no
        /// query runs. Otherwise it lists the client's crew assignments with the assigned person's
        /// name.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByInspectorAllNorma(int _idCliente, string _fechaAsignada);

        //Asignar a los técnicos los materiales
        ObservableCollection<DigitationContrasteModel> GetByAsistente(int _idCuadrilla, string _fechaAsignada);
        DigitationContrasteModel GetByDatosAsistente(int _idAsistente);
        /// <summary>
        /// Returns null when the crew id matches no assignment; otherwise the inspector fields are
        /// filled, all as strings.
        /// </summary>
        DigitationContrasteModel GetByCuadrillaPersonal(int _idCuadrilla);

        //Optimizacion de panel de precintos y selección de material
        ObservableCollection<DigitationContrasteModel> GetByMarca(int tipoEquipo);
        /// <summary>
        /// Reads only MarcaId from _parametros, taken from an item returned by GetByMarca.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByModelo(DigitationContrasteModel _parametros);
        /// <summary>
        /// Needs ModeloId and CorrienteMin, and narrows by CorrienteMax only when it is non-empty.
        /// It therefore belongs after both current steps in the chain, even though it is declared
        /// before them.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByHilos(DigitationContrasteModel _parametros);
        /// <summary>
        /// Reads only ModeloId; the currents come back as text.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByCorrienteMin(DigitationContrasteModel _parametros);
        /// <summary>
        /// Reads ModeloId and the CorrienteMin chosen from GetByCorrienteMin.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByCorrienteMax(DigitationContrasteModel _parametros);
        /// <summary>
        /// Adds HilosId to the GetByHilos filters.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByFase(DigitationContrasteModel _parametros);
        /// <summary>
        /// Last step of the chain: adds FaseId to the GetByFase filters.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByClase(DigitationContrasteModel _parametros);
        /// <summary>
        /// Resolves a material from its serial number, and needs the project and the production id
        /// as well.
        /// </summary>
        DigitationContrasteModel GetIdMaterial(string serie, int idProyecto, int idProduccion);
        /// <summary>
        /// Returns true when the serial is in stock for the given project. Unlike the other serial
        /// checks, this one takes no material id.
        /// </summary>
        bool ValidateSerieAlmacen0(string serie, int idProyecto);
        bool ValidateSerieAlmacen(string serie, int idProyecto, string idMaterial);
        DigitationContrasteModel ValidateSerieAsignada(string serie, int idCliente, string idMaterial);
        DigitationContrasteModel ValidateSerieProduccion(string serie, int idCliente, string idMaterial);
        DigitationContrasteModel ValidateSerieProduccionPrecintoInstalado(string serie, int idCliente);
        DigitationContrasteModel ValidateSerieProduccionPrecintoRetirado(string serie, int idCliente);
        DigitationContrasteModel validateMarca(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateModelo(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateHilos(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateCorrienteMin(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateCorrienteMax(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateFase(DigitationContrasteModel _parametros);
        DigitationContrasteModel validateClase(DigitationContrasteModel _parametros);
        ObservableCollection<DigitationContrasteModel> GetByMaterialDisponible(DigitationContrasteModel datosRecibidos);
        ObservableCollection<DigitationContrasteModel> GetByMaterialDisponibleFromResults(DigitationContrasteModel datosRecibidos, int _idProduccion);
        ObservableCollection<DigitationContrasteModel> GetByMaterialAsignado(DigitationContrasteModel datosRecibidos);
        ObservableCollection<DigitationContrasteModel> GetByMaterialUtilizado(DigitationContrasteModel datosRecibidos, int _idProduccion);
        double ValidateMaterialDisponible(DigitationContrasteModel datosRecibidos, int _idProduccion);

        ObservableCollection<DigitationContrasteModel> GetByTipoImpedimento();
        ObservableCollection<DigitationContrasteModel> GetBySubTipoImpedimento(int impedimento);
        DigitationContrasteModel validateImpedimentoCodigo(DigitationContrasteModel datosRecibidos);
        DigitationContrasteModel validateSubTipoImpedimentoCodigo(string codigo);
        bool Validate(int IdRegistro);
        bool ValidateProduccion(int IdRegistro);
        void Add(DigitationContrasteModel datosRecibidos);
        int GetByAdd(int _idSuministro);
        void AddMaterialesUtilizados(DigitationContrasteModel datos);
        bool ValidateAddMaterialUtilizado(int IdProduccion, int IdMaterial);
        void AddMaterialesRecupero(DigitationContrasteModel datos);
        bool ValidateAddMaterialRecupero(int IdProduccion, int IdSubcategoria);
        void Edit(DigitationContrasteModel datosRecibidos);
        ObservableCollection<DigitationContrasteModel> GetByMaterialesUtilizados(int _idProduccion);
        void EditMaterialUtilizado(DigitationContrasteModel datos);
        void DeleteMaterialUtilizado(int idProduccion, int idMaterial);
        ObservableCollection<DigitationContrasteModel> GetByMaterialesRecuperados(int _idProduccion);
        void EditMaterialRecuperado(DigitationContrasteModel datos);
        /// <summary>
        /// Recovered rows are removed by production and subcategory, matching how
        /// ValidateAddMaterialRecupero identifies them.
        /// </summary>
        void DeleteMaterialRecuperado(int idProduccion, int idSubcategoria);

        void AddImpedimento(DigitationContrasteModel datos);
        void EditImpedimento(DigitationContrasteModel datosRecibidos);
        void DeleteProduccion(int id);

        DigitationContrasteModel GetBySalidaSerie(DigitationContrasteModel datosRecibidos);
        void AddSalida(StoreMaterialModel datos);
        void DeleteSalidaByTransaccion(int _idTransaccion, int tipoTransaccion, string _observacion = null);
        void EditAsignacionMaterialSerie(StoreMaterialModel datos);

        void AddAsignacionMaterialesTecnico(int cuadrilla, int salida);

        int GetSalidaByTransaccion(int _idTransaccion, int tipoTransaccion, string _observacion = null);
        bool SyncDoc(int _id);

        ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros);
    }
}
