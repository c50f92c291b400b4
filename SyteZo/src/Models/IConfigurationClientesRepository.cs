/*
 * Declares the data-access contract for client configuration records: search by text, fetch by id,
 * add, edit and delete. Each mutation has a separate bool validation call that the caller must
 * make itself.
 */
using System.Collections.ObjectModel;
namespace SyteZo.Models
{
    public interface IConfigurationClientesRepository
    {
        ObservableCollection<ConfigurationClientesModel> GetByAll(string _dataSearch);
        bool Validate(ConfigurationClientesModel datos);
        void Add(ConfigurationClientesModel datos);
        void Delete(int _id);
        ConfigurationClientesModel GetByCliente(int _id);
        bool ValidateDelete(int _id);
        bool ValidateUsuarioEntorno(int _id);
        void Edit(ConfigurationClientesModel datos);
        bool ValidateEdit(ConfigurationClientesModel datos);
    }
}
