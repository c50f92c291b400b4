/*
 * Declares the data-access contract behind the home configuration screen. It covers user records
 * searched by text and certificate-state filter, permissions per user, and per-user environment
 * assignments. Year, client and Acna lookups chain from one to the next, since GetByCliente takes
 * a year id and GetByAcna takes both.
 */
using System.Collections.ObjectModel;
namespace SyteZo.Models
{
    public interface IConfigurationHomeRepository
    {
        ObservableCollection<ConfigurationHomeModel> GetByAll(string _dataSearch, string _filterEstadoCertificado);
        ObservableCollection<ConfigurationHomeModel> GetByPermisos(int idUsuario);
        bool Validate(ConfigurationHomeModel datos);
        void Add(ConfigurationHomeModel datos);
        void Edit(ConfigurationHomeModel datos);
        ConfigurationHomeModel GetByUsuario(int _id);
        bool ValidateEntornoPermiso(int _id);
        bool ValidateDelete(int _id);
        void Delete(int _id);         
        /// <summary>
        /// Takes the user id first and then the search text, so results are limited to that user's
        /// environments.
        /// </summary>
        ObservableCollection<ConfigurationHomeModel> GetByAllUsuarioEntornos(int idUser, string _dataSearch);
        ConfigurationHomeModel GetByUsuarioEntorno(int _id);
        bool ValidateDeleteUsuarioEntorno(int _id);
        void DeleteUsuarioEntorno(int id);
        ObservableCollection<ConfigurationHomeModel> GetByAnio();
        ObservableCollection<ConfigurationHomeModel> GetByCliente(int _idAnio);
        /// <summary>
        /// Needs both the year and the client id, which are typically picked first through
        /// GetByAnio and GetByCliente.
        /// </summary>
        ConfigurationHomeModel GetByAcna(int _idAnio, int _idCliente);
        bool ValidateAddEntornoPermiso(ConfigurationHomeModel datos);
        void AddUsuarioEntorno(ConfigurationHomeModel datos);
    }
}
