using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreHomeRepository
    {
        //Tab de Material, Existencia y Series
        ObservableCollection<StoreHomeModel> GetByAll(StoreHomeModel datos, PermissionModel _permissionRegistrar);

        //Tab de Liquidación de Series
        ObservableCollection<StoreHomeModel> GetByTransaccionesAlmacen(StoreHomeModel parametro);

        /// <summary>
        /// These return StoreMaterialModel, not StoreHomeModel.
        /// </summary>
        ObservableCollection<StoreMaterialModel> GetByTecnicos(StoreHomeModel parametro);

        ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros);
    }
}
