/*
 * Declares the import contract for DigitationImportModel. It has a permission-aware listing, a
 * client lookup by acna, and add and get steps for semana and semana-detalle. It also has paired
 * ValidateXxxDelete checks and Delete methods keyed by id.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationImportRepository
    {
        ObservableCollection<DigitationImportModel> GetByAll(int acna, string _search, PermissionModel _permissions);        
        int GetCliente(int acna);
        bool Validate(DigitationImportModel importModel);
        bool ValidateSemana(DigitationImportModel importModel);
        void AddSemana(DigitationImportModel importModel);
        void AddSemanaDetalle(DigitationImportModel importModel);
        DigitationImportModel GetBySemana(DigitationImportModel importModel);
        DigitationImportModel GetBySemanaDetalle(DigitationImportModel importModel);
        /// <summary>
        /// Takes the semana number and codigo as separate arguments beside the model, unlike the
        /// other Add methods, which take only the model.
        /// </summary>
        void Add(int semana, string codigo, DigitationImportModel importModel);
        DigitationImportModel GetBySemanaDetalleDelete(int _id);
        bool ValidateSemanaDelete(int _id);
        bool ValidateSemanaDetalleDelete(int _id);
        /// <summary>
        /// The only delete check keyed by a string codigo; the others take an int id.
        /// </summary>
        bool ValidateSemanaDetalleProduccionDelete(string _codigo);
        void DeleteProgramacion(int _id);
        bool ValidateSemanaDetalleProgramacionDelete(int _id);
        void DeleteSemanaDetalle(int _id);
        bool ValidateSemanaDetalleBySemanaDelete(int _id);
        void DeleteSemana(int _id);
    }
}
