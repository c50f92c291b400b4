/*
 * Declares the data-access contract for client-norm configuration records. It covers lookups by
 * id, by search text or by year, and adds and deletes of linked field, export and
 * environment-permission entries. The bool-returning Validate methods are separate calls, so the
 * caller decides whether to check before it adds or deletes.
 */
using System.Collections.ObjectModel;
namespace SyteZo.Models
{
    public interface IConfigurationClientesNormasRepository
    {
        /// <summary>
        /// Lists come back as ObservableCollection, so a WPF list bound to the result sees later
        /// adds and removes.
        /// </summary>
        ObservableCollection<ConfigurationClientesNormasModel> GetByAll(int _id, string _dataSearch);
        ConfigurationClientesNormasModel GetByCliente(int _id);
        ObservableCollection<ConfigurationClientesNormasModel> GetByAnio();
        bool Validate(ConfigurationClientesNormasModel datos);
        void Add(ConfigurationClientesNormasModel datos);
        void Delete(int id);
        bool ValidateDelete(int _id);
        ConfigurationClientesNormasModel GetByClienteNorma(int _id);
        bool ValidateClienteEntorno(int _id);
        bool ValidateAsignacionCuadrilla(int _id);
        ConfigurationClientesNormasModel GetByAcna(ConfigurationClientesNormasModel datos);
        /// <summary>
        /// No return value reports the outcome of the add.
        /// </summary>
        void AddConfigurationCampos(int _idAcna, int _idCampo, string _efectivo, string _noEfectivo);
        void AddConfigurationExportacion(int _idAcna);
        void DeleteConfigurationCampos(int id);
        void DeleteConfigurationExportacion(int id);
        void DeleteEntornoPermiso(int id);
    }
}
