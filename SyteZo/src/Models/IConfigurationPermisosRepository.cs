/*
 * Declares the contract for ConfigurationPermisosModel: a search by string returning an
 * ObservableCollection, a lookup by id, Add, Delete, and two bool checks keyed by id.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IConfigurationPermisosRepository
    {
        ObservableCollection<ConfigurationPermisosModel> GetByAll(string _dataSearch);
        bool Validate(ConfigurationPermisosModel datos);
        void Add(ConfigurationPermisosModel datos);
        void Delete(int _id);
        ConfigurationPermisosModel GetByPermiso(int _id);
        bool ValidateDelete(int _id);
        bool ValidatePermisoUsuario(int _id);
    }
}
