/*
 * Declares three listings of DigitationFiltrarModel, each taking a free-text search string plus a
 * DigitationFiltrarModel used as the filter.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationFiltrarRepository
    {
        ObservableCollection<DigitationFiltrarModel> GetByPendientesAll(string dataSearch, DigitationFiltrarModel Filter);
        ObservableCollection<DigitationFiltrarModel> GetByBorradoresAll(string dataSearch, DigitationFiltrarModel Filter);
        ObservableCollection<DigitationFiltrarModel> GetByNoSincronizadosAll(string dataSearch, DigitationFiltrarModel Filter);
    }
}
