/*
 * Declares the contract for DigitationHomeModel: a listing by acna, suministro and
 * PermissionModel, a year lookup, two bool checks and a borrador delete by id.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationHomeRepository
    {
        ObservableCollection<DigitationHomeModel> GetByAll(int _acna, string _suministro, PermissionModel _permissionRegistrar);
        string GetAnio(int acna);       
        bool Validate(DigitationHomeModel datos);
        /// <summary>
        /// Takes a DigitationContrasteModel rather than DigitationHomeModel.
        /// </summary>
        bool ValidateSiExisteEfectivo(DigitationContrasteModel datos);
        void DeleteBorrador(int _id);
    }
}
