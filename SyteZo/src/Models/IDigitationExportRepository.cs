/*
 * Declares export queries over DigitationExportModel. Listings and four int results all take the
 * same DigitationExportModel filter. Two material listings are keyed by a production id, plus one
 * lookup by client id.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationExportRepository
    {
        ObservableCollection<DigitationExportModel> GetByAll(DigitationExportModel ExportFilter);
        /// <summary>
        /// Both this and the Recupero variant are keyed by idProduccion alone, not by the export
        /// filter.
        /// </summary>
        ObservableCollection<DigitationExportModel> GetByProduccionMateriales(int idProduccion);
        ObservableCollection<DigitationExportModel> GetByProduccionMaterialesRecupero(int idProduccion);
        DigitationExportModel GetByCliente(int _idCliente);
        /// <summary>
        /// The four int methods share the same filter type as GetByAll, so one filter object can
        /// drive both the listing and its totals.
        /// </summary>
        int GetByTotalRegistros(DigitationExportModel ExportFilter);
        int GetByTotalEfectivos(DigitationExportModel ExportFilter);
        int GetByTotalImpedimentos(DigitationExportModel ExportFilter);
        int GetByTotalSyncDoc(DigitationExportModel ExportFilter);
    }
}
