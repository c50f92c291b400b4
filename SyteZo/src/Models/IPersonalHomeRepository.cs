/*
 * Declares the contract for PersonalHomeModel. There is a listing filtered by client, cargo
 * string, search text and PermissionModel, five parameterless option lists, and bool validations
 * with void Add, Edit and Delete.
 */
using System.Collections.ObjectModel;

namespace SyteZo.Models
{
    public interface IPersonalHomeRepository
    {
        //Filtros de búsqueda
        ObservableCollection<PersonalHomeModel> GetByAll(int cliente, string filterCargo, string dataSearch, PermissionModel _permissions);
        /// <summary>
        /// The five lists below take no arguments.
        /// </summary>
        ObservableCollection<PersonalHomeModel> GetByCliente();
        ObservableCollection<PersonalHomeModel> GetBySexo();
        ObservableCollection<PersonalHomeModel> GetByTipoDocumento();
        ObservableCollection<PersonalHomeModel> GetByCargo();
        ObservableCollection<PersonalHomeModel> GetByEstado();

        //Actividades del CRUD
        bool Validate(PersonalHomeModel personalPersonalModel);
        /// <summary>
        /// Both assignment checks take the full model, not an id.
        /// </summary>
        bool ValidateAsignacionInspector(PersonalHomeModel datos);
        bool ValidateAsignacionAsistente(PersonalHomeModel datos);
        void Add(PersonalHomeModel personalPersonalModel);
        /// <summary>
        /// Takes the person's id (RRHH_Id), not the DNI.
        /// </summary>
        PersonalHomeModel GetByPersonal(int idPersonal);
        void Edit(PersonalHomeModel personalPersonalModel);
        /// <summary>
        /// Takes an int id, while Edit takes the whole model.
        /// </summary>
        void Delete(int id);

    }
}
