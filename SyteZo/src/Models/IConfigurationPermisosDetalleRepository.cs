/*
 * Declares the data-access contract for ConfigurationPermisosDetalleModel: three single-record
 * lookups by idPermiso, idModulo or both, a bool Validate, and void Add and Edit.
 */
namespace SyteZo.Models
{
    public interface IConfigurationPermisosDetalleRepository
    {
        ConfigurationPermisosDetalleModel GetByPermisoDetalle(int idPermiso, int idModulo);
        ConfigurationPermisosDetalleModel GetByPermiso(int idPermiso);
        ConfigurationPermisosDetalleModel GetByModulo(int idModulo);
        bool Validate(ConfigurationPermisosDetalleModel datos);
        void Add(ConfigurationPermisosDetalleModel datos);
        void Edit(ConfigurationPermisosDetalleModel datos);
    }
}
