using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreMaterialSerieRepository
    {
        /// <summary>
        /// Takes a client id, as GetByMateriales does.
        /// </summary>
        ObservableCollection<StoreMaterialSerieModel> GetByTecnico(int cliente);
        ObservableCollection<StoreMaterialSerieModel> GetByAll(StoreMaterialSerieModel datos);
        ObservableCollection<StoreMaterialSerieModel> GetByMateriales(int cliente);
    }
}
