/*
 * Declares the contract for OperationsModeloModel. It has validate, add, edit and delete pairs, an
 * auxiliary detail add, a detail delete with its check, lookups by modelo or marca, and a
 * permission-aware listing.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IOperationsModeloRepository
    {
        bool Validate(OperationsModeloModel modeloModel);
        /// <summary>
        /// Both GetModelo and GetModeloDetalle return an int from a full model, not a model
        /// instance.
        /// </summary>
        int GetModelo(OperationsModeloModel datosRecibidos);
        int GetModeloDetalle(OperationsModeloModel datosRecibidos);
        void Add(OperationsModeloModel modeloModel);
        /// <summary>
        /// A separate add path for detail rows, apart from the main Add.
        /// </summary>
        void AddModeloDetalleEQAuxiliar(OperationsModeloModel datos);
        bool ValidateEdit(OperationsModeloModel modeloModel);
        void Edit(OperationsModeloModel modeloModel);
        void DeleteModeloDetalle(int id);
        bool ValidateModeloDetalle(int id);
        void Delete(int id);
        bool ValidateDelete(int id);
        OperationsModeloModel GetByModelo(int modelo);
        OperationsModeloModel GetByMarca(int marca);
        ObservableCollection<OperationsModeloModel> GetByAll(int marca, string datoSearch, PermissionModel _permissions);
    }
}
