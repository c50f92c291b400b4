/*
 * Holds the columns of a filtered digitization row alongside FechaDesde and FechaHasta range
 * fields, as plain auto-properties with no validation.
 */
namespace SyteZo.Models
{
    public class DigitationFiltrarModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public int Acna { get; set; }

        //MODELOS DE TERCEROS
        public string ClienteNombre { get; set; }
        public string RutaSaveFile { get; set; }

        //MODELOS DE PROGRAMACION
        public string Suministro { get; set; }
        public string SST { get; set; }
        public string Manser { get; set; }
        public string UsuarioNombre { get; set; }
        public string UsuarioDireccion { get; set; }
        public string UsuarioDistrito { get; set; }
        public string Se { get; set; }
        /// <summary>
        /// ConsumoPromedio is the only double here; every other scheduling field, Lectura included,
        /// is a string that needs parsing before any numeric use.
        /// </summary>
        public double ConsumoPromedio { get; set; }
        public string Lectura { get; set; }
        public string Marca { get; set; }
        public string Medidor { get; set; }
        public string Fase { get; set; }
        public string FechaProgramada { get; set; }
        public string Observacion { get; set; }

        //LABORAL
        public string InspectorDni { get; set; }
        /// <summary>
        /// Inspector DNI and name are independent strings; nothing keeps them matched.
        /// </summary>
        public string InspectorNombre { get; set; }

        public string Semana { get; set; }
        public string FechaContraste { get; set; }
        public string NumeroCertificado { get; set; }

        //EJECUCION
        public string Realizado { get; set; }
        public string Conclusion { get; set; }
        /// <summary>
        /// The range bounds are strings with no enforced format, so comparing them against
        /// FechaContraste or FechaProgramada means parsing all of them first.
        /// </summary>
        public string FechaDesde { get; set; }
        public string FechaHasta { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
        #endregion
    }
}
