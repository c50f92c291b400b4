using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreMaterialSerieRepository
    {
        /// <summary>
        /// Takes a client id, unlike GetByMateriales, which takes a project id.
        /// </summary>
        ObservableCollection<StoreMaterialSerieModel> GetByTecnico(int cliente);
        ObservableCollection<StoreMaterialSerieModel> GetByAll(StoreMaterialSerieModel datos);
        ObservableCollection<StoreMaterialSerieModel> GetByMateriales(int proyecto);
    }
}
