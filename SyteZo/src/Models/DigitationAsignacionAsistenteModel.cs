/*
 * Holds one assignment row that links a client, crew and assigned date to an inspector and an
 * assistant, each kept both as an id and as a display name.
 */
namespace SyteZo.Models
{
    public class DigitationAsignacionAsistenteModel
    {
        #region Models  

        public int Fila { get; set; }
        public int Id { get; set; }
        public int ClienteId { get; set; }
        public int CuadrillaId { get; set; }
        public int AsignacionId { get; set; }
        public int FechaAsignadaId { get; set; }
        public string FechaAsignada { get; set; }

        //LABORAL
        public int PersonalId { get; set; }
        public string PersonalDni { get; set; }
        public int NombreInspectorId { get; set; }
        public string NombreInspector { get; set; }

        /// <summary>
        /// The assistant id and name are independent properties; setting one does not update the
        /// other, so the caller has to keep them in step.
        /// </summary>
        public int NombreAsistenteId { get; set; }
        public string NombreAsistente { get; set; }

        //PERMISOS      
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }

        #endregion
    }
}
