/*
 * Holds one imported programming row, plus its batch totals, as get/set properties with no logic.
 * Most fields are strings copied from the import, and the permission and date fields are strings
 * too.
 */
namespace SyteZo.Models
{
    public class DigitationImportModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int Acna { get; set; }
        public int SemanaId { get; set; }
        public string Semana { get; set; }
        public string Adicional { get; set; }
        /// <summary>
        /// The code is named Codigo here, while DigitationHomeModel has CodigoImport. Neither class
        /// maps one to the other.
        /// </summary>
        public string Codigo { get; set; }
        public int TipoProgramacionId { get; set; }
        public string TipoProgramacion { get; set; }
        public string TipoProgramacionAbreviatura { get; set; }
        /// <summary>
        /// The three totals are independent ints. Nothing enforces that used plus unused equals
        /// imported: 10 imported with 7 and 3 is consistent, but 7 and 5 is accepted just the same.
        /// </summary>
        public int TotalRegistrosImportados { get; set; }
        public int TotalRegistrosUtilizados { get; set; }
        public int TotalRegistrosNoUtilizados { get; set; }
        public string SST { get; set; }
        public string Manser { get; set; }
        public string Suministro { get; set; }
        public string UsuarioNombre { get; set; }
        public string UsuarioDireccion { get; set; }
        public string UsuarioDistrito { get; set; }
        public string Consumo { get; set; }
        public string Se { get; set; }
        /// <summary>
        /// Coordinates come as one string here, whereas DigitationHomeModel splits them into
        /// Latitud and Longitud. Whoever moves data between the two must split the string.
        /// </summary>
        public string Coordenadas { get; set; }
        public string Marca { get; set; }
        public string Serie { get; set; }
        public string Fase { get; set; }
        public string Lectura { get; set; }
        public string RutaLectura { get; set; }
        public string FechaProgramada { get; set; }
        public string Observacion { get; set; }
        public string Tecnico { get; set; }

        public string PermissionRegistrar { get; set; }
        public string PermissionEditar { get; set; }
        public string PermissionEliminar { get; set; }
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
