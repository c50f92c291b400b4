/*
 * Declares the material store contract. It has category and subcategory lookups, material listings
 * and single lookups, and validations returning bool, int or double. It also has add steps for
 * material, almacen, ingreso, salida and cuadrilla assignment, edits for salida series, and a
 * permission-aware precinto listing.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IStoreMaterialRepository
    {
        /// <summary>
        /// Returns DigitationContrasteModel rows, not StoreMaterialModel, keyed by client id.
        /// </summary>
        ObservableCollection<DigitationContrasteModel> GetByTecnicosConMaterialDisponible(int _idCliente);

        ObservableCollection<StoreMaterialModel> GetByCategorias();
        ObservableCollection<StoreMaterialModel> GetBySubCategorias(int categoria);
        /// <summary>
        /// Unlike GetBySubCategorias, this one also needs the project.
        /// </summary>
        ObservableCollection<StoreMaterialModel> GetBySubCategoriasNoSeries(int categoria, int proyecto);
        ObservableCollection<StoreMaterialModel> GetByAllMaterial(StoreMaterialModel parametros);
        StoreMaterialModel GetByMaterialId(int id);
        ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel datos);
        ObservableCollection<StoreMaterialModel> GetByMaterialDisponibleFromResults(StoreMaterialModel datosRecibidos);
        ObservableCollection<StoreMaterialModel> GetByVidaUtilPeriodos();
        ObservableCollection<StoreMaterialModel> GetByAlmacenMaterial(int _idProyecto, int _idCategoria, int _idSubCategoria);
        ObservableCollection<StoreMaterialModel> GetByTecnico(int cliente);
        bool ValidateAlmacen(int proyecto, int material);
        int GetAlmacen(StoreMaterialModel datos);
        bool ValidateNuevoMaterial(StoreMaterialModel datos);
        bool ValidateIngreso(StoreMaterialModel parametros);
        /// <summary>
        /// Returns a double rather than bool, so the result is a quantity-like value the caller
        /// must compare itself.
        /// </summary>
        double ValidateExistencia(StoreMaterialModel parametros);
        /// <summary>
        /// Takes the same cuadrilla and salida ints as AddAsignacionMateriales.
        /// </summary>
        bool ValidateAsignacionMateriales(int cuadrilla, int salida);
        /// <summary>
        /// These two checks return an int rather than bool.
        /// </summary>
        int GetValidateSalida(StoreMaterialModel parametros);
        int GetValidateAsignacionCuadrilla(StoreMaterialModel datos);
        void EditMaterial(StoreMaterialModel datos);
        void AddNuevoMaterial(StoreMaterialModel datos);
        void AddAlmacen(StoreMaterialModel parametros);
        void AddIngreso(StoreMaterialModel parametros);
        void AddSalida(StoreMaterialModel parametros);
        void AddAsignacionCuadrilla(StoreMaterialModel datos);
        void AddAsignacionMateriales(int cuadrilla, int salida);
        /// <summary>
        /// Returns an int for an almacenCliente id.
        /// </summary>
        int TieneRegistrosMaterialSerie(int almacenCliente);
        /// <summary>
        /// Both serie checks return int and take the full model; the Reingreso variant pairs with
        /// EditSalidaSerieReingreso.
        /// </summary>
        int ValidateSerieMaterial(StoreMaterialModel datos);
        int ValidateSerieMaterialReingreso(StoreMaterialModel datos);
        /// <summary>
        /// Its parameters are a search string, project, precinto-state filter and PermissionModel,
        /// in that order.
        /// </summary>
        ObservableCollection<StoreMaterialModel> GetByAllPrecintos(string dataSearch, int proyecto, int filterEstadoPrecinto, PermissionModel permissions);

        /// <summary>
        /// Both edits take the full model and return nothing.
        /// </summary>
        void EditSalidaSerie(StoreMaterialModel datos);
        void EditSalidaSerieReingreso(StoreMaterialModel datos);
    }
}
