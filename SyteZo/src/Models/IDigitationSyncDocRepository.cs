/*
 * Declares the sync contract for DigitationSyncDocModel: a lookup by id, a listing by acna and two
 * date strings, and a bool SyncDoc for an id and document code.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationSyncDocRepository
    {
        DigitationSyncDocModel GetByAcna(int _id);
        ObservableCollection<DigitationSyncDocModel> GetByAll(int acna, string Fdesde, string Fhasta);
        bool SyncDoc(int _id, string _codigoDoc);
    }
}
