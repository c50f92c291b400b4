/*
 * Declares one lookup returning a PermissionModel for a module id and permission id.
 */
namespace SyteZo.Models
{
    public interface IPermissionRepository
    {
        PermissionModel GetByPermission(int _idModulo, int _idPermission);
    }
}
