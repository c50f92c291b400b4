/*
 * Declares the import contract for StoreImportModel. It has a permission-aware listing by project,
 * a material lookup, bool and int validations, and add steps for almacen, importacion and rows,
 * plus a count by codigo.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreImportRepository
    {
        ObservableCollection<StoreImportModel> GetByAll(int proyecto, string _search, PermissionModel _permissions);
        ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros);
        /// <summary>
        /// Returns an int, while the other checks here return bool.
        /// </summary>
        int GetValidateAlmacen(StoreImportModel datos);
        bool ValidateImportacion(StoreImportModel importModel);
        bool ExisteSerieMaterial(StoreImportModel datos);
        void AddAlmacen(StoreImportModel datos);
        void AddImportacion(StoreImportModel importModel);
        StoreImportModel GetByImportacion(StoreImportModel importModel);
        void Add(StoreImportModel importModel);
        /// <summary>
        /// Returns an int for a codigo string.
        /// </summary>
        int GetCountByCodigo(string codigo);
    }
}
