/*
 * Declares the contract for OperationsMarcaModel: bool checks for add, edit and delete, the
 * matching void actions, single lookups and a search with PermissionModel.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IOperationsMarcaRepository
    {
        bool Validate(OperationsMarcaModel marcaModel);
        bool ValidateEdit(OperationsMarcaModel marcaModel);
        bool ValidateDelete(int id);
        void Add(OperationsMarcaModel marcaModel);
        void Edit(OperationsMarcaModel marcaModel);
        void Delete(int id);
        OperationsMarcaModel GetByTipoEquipo(int tipoEquipo);
        OperationsMarcaModel GetByMarca(int marca);
        /// <summary>
        /// Combines a free-text search with a PermissionModel, as other GetByAll listings in these
        /// interfaces do.
        /// </summary>
        ObservableCollection<OperationsMarcaModel> GetByAll(string datoSearch, PermissionModel _permissions);
    }
}
