/*
 * Declares six queries. Each takes a StoreLiquidacionMaterialesModel and returns an
 * ObservableCollection of that same type. One model therefore carries the parameters and also
 * shapes each row for the tecnico, liquidacion, asignado, utilizado, medidor and precintos views.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreLiquidacionMaterialesRepository
    {
        ObservableCollection<StoreLiquidacionMaterialesModel> GetByTecnico(StoreLiquidacionMaterialesModel datos);
        ObservableCollection<StoreLiquidacionMaterialesModel> LiquidacionMaterial(StoreLiquidacionMaterialesModel datosRecibidos);
        ObservableCollection<StoreLiquidacionMaterialesModel> GetByMaterialAsignado(StoreLiquidacionMaterialesModel datosRecibidos);
        ObservableCollection<StoreLiquidacionMaterialesModel> GetByMaterialUtilizado(StoreLiquidacionMaterialesModel datosRecibidos);
        ObservableCollection<StoreLiquidacionMaterialesModel> GetByMedidorUtilizado(StoreLiquidacionMaterialesModel datosRecibidos);
        ObservableCollection<StoreLiquidacionMaterialesModel> GetByPrecintosUtilizado(StoreLiquidacionMaterialesModel datosRecibidos);
    }
}
