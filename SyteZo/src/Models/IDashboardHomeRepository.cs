/*
 * Declares dashboard queries. Five return an int, and each takes a DashboardHomeModel as its
 * filter. One returns a list, and one returns a store listing for a client id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDashboardHomeRepository
    {
        //Programacion
        int GetByProgramacionTotal(DashboardHomeModel ExportFilter);
        int GetByProgramacionEfectivosTotal(DashboardHomeModel ExportFilter);
        int GetByProgramacionImpedimentosTotal(DashboardHomeModel ExportFilter);

        //Visitas
        int GetByVisitasEfectivosTotal(DashboardHomeModel ExportFilter);
        int GetByVisitasImpedimentosTotal(DashboardHomeModel ExportFilter);

        //Rendimientos
        List<DashboardHomeModel> GetRendimientoPromedioDiario(DashboardHomeModel Filter);

        //Almacen
        ObservableCollection<StoreHomeModel> GetByAllStore(int _cliente);
    }
}
