/*
 * Declares the main-screen lookups: years for a user, clients for a user and year, a MainModel for
 * user, year and client, a project lookup and a parameterless BackupDatabase.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IMainRepository
    {
        ObservableCollection<MainModel> GetByAnio(int user);
        ObservableCollection<MainModel> GetByCliente(int user, int anio);
        MainModel GetByEntornoPermiso(int user, int anio, int cliente);
        MainModel GetByProyecto(int _idCliente, int _idProyectoDetalle);
        void BackupDatabase();
    }
}
