/*
 * Declares a read-only contract for module records: a text search and a fetch of one record by id.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IConfigurationModulosRepository
    {
        ObservableCollection<ConfigurationModulosModel> GetByAll(string _dataSearch);
        ConfigurationModulosModel GetByPermiso(int _id);
    }
}
