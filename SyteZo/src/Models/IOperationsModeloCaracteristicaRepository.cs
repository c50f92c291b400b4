/*
 * Declares the contract for OperationsModeloCaracteristicaModel. Listings by modelo and search
 * take a PermissionModel, and five parameterless lookups return catalog-style lists. There are
 * bool Validate, ValidateEdit and ValidateDelete checks alongside void Add, Edit and Delete.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IOperationsModeloCaracteristicaRepository
    {
        OperationsModeloCaracteristicaModel GetByModelo(int modelo);
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByAll(int modelo, string datoSearch, PermissionModel _permissions);
        /// <summary>
        /// These five lookups take no arguments, so their results cannot vary by modelo, client or
        /// permission through this interface.
        /// </summary>
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByTipo();
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByClase();
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByFase();
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByHilos();
        ObservableCollection<OperationsModeloCaracteristicaModel> GetByUnidadMedida();
        bool Validate(OperationsModeloCaracteristicaModel modeloCaracteristicaModel);
        void Add(OperationsModeloCaracteristicaModel modeloCaracteristicaModel);
        OperationsModeloCaracteristicaModel GetByModeloCaracteristica(int id);
        /// <summary>
        /// Takes the whole model, not an id.
        /// </summary>
        bool ValidateModeloCaracteristicasEquipo(OperationsModeloCaracteristicaModel datos);
        bool ValidateEdit(OperationsModeloCaracteristicaModel modeloCaracteristicaModel);
        void Edit(OperationsModeloCaracteristicaModel modeloCaracteristicaModel);
        /// <summary>
        /// Takes the whole model, while Delete takes only an int id, so a caller checking then
        /// deleting must hold both.
        /// </summary>
        bool ValidateDelete(OperationsModeloCaracteristicaModel modeloCaracteristicaModel);
        void Delete(int id);
    }
}
