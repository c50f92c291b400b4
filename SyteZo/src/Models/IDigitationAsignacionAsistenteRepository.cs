/*
 * Declares the contract for DigitationAsignacionAsistenteModel. It has listings by client, year
 * string, inspector and assigned date; single lookups by personal or cuadrilla ids; and a bool
 * ValidateAsignacion beside a void AddAsignacion.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IDigitationAsignacionAsistenteRepository
    {
        string GetAnio(int acna);       
        /// <summary>
        /// The only listing here that also takes a PermissionModel, so its results can depend on
        /// the caller's permissions as well as the filters.
        /// </summary>
        ObservableCollection<DigitationAsignacionAsistenteModel> GetByAll(int idCliente, string idAnio, int _filterInspector, PermissionModel myPermission);
        ObservableCollection<DigitationAsignacionAsistenteModel> GetByInspector(int cliente);
        /// <summary>
        /// fechaAsignada is passed as a string, not a date type, so its format is up to the
        /// implementation.
        /// </summary>
        ObservableCollection<DigitationAsignacionAsistenteModel> GetByAsistente(int cliente, string fechaAsignada, int inspector);
        DigitationAsignacionAsistenteModel GetByPersonal(int idPersonal);
        /// <summary>
        /// Returns bool while AddAsignacion returns nothing; the interface itself does not force
        /// callers to validate before adding.
        /// </summary>
        bool ValidateAsignacion(DigitationAsignacionAsistenteModel asignacionModel);
        void AddAsignacion(DigitationAsignacionAsistenteModel asignacionModel);
        DigitationAsignacionAsistenteModel GetByAsignacionCuadrilla(int id);
        bool ValidateAsignacionCuadrilla(int id);
        DigitationAsignacionAsistenteModel GetByCuadrilla(int _idTecnico);
    }
}
