/*
 * Flattens one digitization record for export into a single wide object holding range inputs,
 * scheduling data, crew, installed and removed meter data, seals, materials with recovery parts,
 * impediment details and status fields. It has no methods, so strings start null and numbers zero
 * until set. Most captured values, ids, quantities and readings included, are strings, so
 * arithmetic or comparison with the int ids in the same class needs a parse first.
 */
namespace SyteZo.Models
{
    public class DigitationExportModel
    {
        #region Models

        public int Fila { get; set; }
        public int Id { get; set; }
        public int Acna { get; set; }

        //CONTROL INTERNO
        public string ExportFechaDesde { get; set; }
        /// <summary>
        /// Both export range bounds are strings with no enforced format, and ExportSemanal and
        /// ExportImpedimentos are ints rather than bools, so values beyond zero and one pass
        /// through unchanged.
        /// </summary>
        public string ExportFechaHasta { get; set; }
        public int ExportSemanal { get; set; }
        public int ExportImpedimentos { get; set; }

        //MODELOS DE TERCEROS
        public string ClienteNombre { get; set; }
        public string RutaSaveFile { get; set; }
        public int PdUsuarioRegistradorId { get; set; }
        public string PdUsuarioRegistradorNombre { get; set; }
        /// <summary>
        /// Start, end and elapsed digitization times are separate strings; PdTiempoDigitacion is
        /// not derived from the other two here, so it can disagree with them unless the filler
        /// computes it.
        /// </summary>
        public string PdHoraInicioDigitacion { get; set; }
        public string PdHoraFinDigitacion { get; set; }
        public string PdTiempoDigitacion { get; set; }

        //MODELOS DE PROGRAMACION
        public string SST { get; set; }
        public string Suministro { get; set; }
        public string Manser { get; set; }
        public string UsuarioNombre { get; set; }
        public string UsuarioDireccion { get; set; }
        public string UsuarioDistrito { get; set; }
        public string UsuarioZona { get; set; }
        /// <summary>
        /// ConsumoPromedio is the only double in the scheduling group and defaults to 0.0, which
        /// cannot be told apart from a real zero average.
        /// </summary>
        public double ConsumoPromedio { get; set; }
        public string Semana { get; set; }
        public string ProgramacionRuta { get; set; }
        public string ProgramacionCoordenadas { get; set; }
        public string ProgramacionSED { get; set; }
        public string ProgramacionFechaProgramada { get; set; }
        public string ProgramacionMarca { get; set; }
        public string ProgramacionSerie { get; set; }
        public string ProgramacionFase { get; set; }
        public string ProgramacionLectura { get; set; }

        //CONTRASTE CON CERTIFICADO 
        public int CertificadoValidacion { get; set; }

        //LABORAL
        public int CuadrillaId { get; set; }
        /// <summary>
        /// TecnicoId is a string while CuadrillaId is an int, so matching a technician against int
        /// keys needs a conversion.
        /// </summary>
        public string TecnicoId { get; set; }
        public string NombrePersonal { get; set; }

        //MATERIALES
        public string Marca { get; set; }
        public string MarcaAbreviatura { get; set; }
        /// <summary>
        /// This group mixes int keys with a string MaterialCantidad, which must be parsed before
        /// quantities can be added.
        /// </summary>
        public int IdSerie { get; set; }
        public int SubcategoriaId { get; set; }
        public int MaterialId { get; set; }
        public string MaterialIndex { get; set; }
        public string Material { get; set; }
        public string MaterialCantidad { get; set; }
        public string MaterialTipo { get; set; }

        //IMPEDIMENTOS
        public int ImpedimentoId { get; set; }
        /// <summary>
        /// An unset ImpedimentoId reads as zero, while an unset Impedimento reads as null.
        /// </summary>
        public string Impedimento { get; set; }

        //CONTROL ALMACEN
        public int AlmacenCliente { get; set; }
        /// <summary>
        /// The warehouse fields are ints, so a missing quantity reads as zero rather than null.
        /// </summary>
        public int Transaccion { get; set; }
        public int Cantidad { get; set; }

        //MODELOS DE EJECUCION
        public string PdUbicacionCajaPortamedidor { get; set; }
        /// <summary>
        /// From the field above onward, every Pd field is a string except PdSuministroId, so none
        /// of them carries a type check.
        /// </summary>
        public string PdEstadoCajaPortamedidor { get; set; }
        public string PdTipoCajaPortamedidor { get; set; }
        public string PdPrecintoCajaPortamedidor { get; set; }
        public string PdProteccionCajaPortamedidor { get; set; }
        public int PdSuministroId { get; set; }
        public string PdCodigoImport { get; set; }
        public string PdFechaContraste { get; set; }
        public string PdHoraInicio { get; set; }
        public string PdHoraFin { get; set; }

        //LABORAL
        public string PdCuadrilla { get; set; }
        /// <summary>
        /// The inspector is held both as a full name and as separate name and surname; nothing here
        /// keeps them consistent.
        /// </summary>
        public string PdInspectorId { get; set; }
        public string PdInspectorNombreCompleto { get; set; }
        public string PdInspectorNombre { get; set; }
        public string PdInspectorApellido { get; set; }
        public string PdInspectorDni { get; set; }
        public string PdAsistenteNombre { get; set; }
        public string PdAsistenteDni { get; set; }

        //MATERIALES
        public string PdNumeroCertificado { get; set; }
        public string PdNumeroCertificadoId { get; set; }
        /// <summary>
        /// Installed meter fields have removed counterparts below, except the two serial id fields
        /// above, which exist only for the installed side.
        /// </summary>
        public string PdMarcaInstalado { get; set; }
        public string PdMarcaInstaladoAbreviatura { get; set; }
        public string PdFaseInstalado { get; set; }
        public string PdSerieInstalado { get; set; }
        public string PdMaterialSerieIdInstalado { get; set; }
        public string PdSerieIdInstalado { get; set; }
        public string PdModeloInstalado { get; set; }
        public string PdAnioFabricacionInstalado { get; set; }
        public string PdClaseInstalado { get; set; }
        public string PdHilosInstalado { get; set; }
        public string PdCorrienteMinInstalado { get; set; }
        public string PdCorrienteMaxInstalado { get; set; }
        public string PdTensionInstalado { get; set; }

        public string PdMarcaRetirado { get; set; }
        public string PdMarcaRetiradoAbreviatura { get; set; }
        public string PdFaseRetirado { get; set; }
        public string PdSerieRetirado { get; set; }
        public string PdModeloRetirado { get; set; }
        public string PdAnioFabricacionRetirado { get; set; }
        public string PdClaseRetirado { get; set; }
        public string PdHilosRetirado { get; set; }
        public string PdCorrienteMinRetirado { get; set; }
        public string PdCorrienteMaxRetirado { get; set; }
        public string PdTensionRetirado { get; set; }

        /// <summary>
        /// Seals get exactly three numbered slots per side, so a fourth seal has nowhere to go and
        /// unused slots stay null.
        /// </summary>
        public string PdPrecintoTipoInstalado { get; set; }
        public string PdPrecintoColorInstalado { get; set; }
        public string PdPrecintoInstalado1 { get; set; }
        public string PdPrecintoInstalado2 { get; set; }
        public string PdPrecintoInstalado3 { get; set; }
        public string PdPrecintoTipoRetirado { get; set; }
        public string PdPrecintoColorRetirado { get; set; }
        public string PdPrecintoRetirado1 { get; set; }
        public string PdPrecintoRetirado2 { get; set; }
        public string PdPrecintoRetirado3 { get; set; }

        /// <summary>
        /// Readings are strings, so a numeric difference between the installed and removed reading
        /// needs both parsed first.
        /// </summary>
        public string PdLecturaInstalado { get; set; }
        public string PdLecturaRetirado { get; set; }

        /// <summary>
        /// Each accessory uses an id and quantity pair, both strings; an id with a null quantity
        /// can be stored and must be handled by the reader.
        /// </summary>
        public string PdTornilloIdMaterialInstalado { get; set; }
        public string PdTornilloCantidadInstalado { get; set; }
        public string PdAntirroboIdMaterialInstalado { get; set; }
        public string PdAntirroboCantidadInstalado { get; set; }
        public string PdMicaIdMaterialInstalado { get; set; }
        public string PdMicaCantidadInstalado { get; set; }
        public string PdRielIdMaterialInstalado { get; set; }
        public string PdRielCantidadInstalado { get; set; }
        public string PdCerraduraIdMaterialInstalado { get; set; }
        public string PdCerraduraCantidadInstalado { get; set; }
        public string PdTableroIdMaterialInstalado { get; set; }
        public string PdTableroCantidadInstalado { get; set; }
        public string PdConductorIdMaterialInstalado { get; set; }
        public string PdConductorCantidadInstalado { get; set; }

        /// <summary>
        /// Loza, Fusible, ITM and Tapa each have the same seven-property shape: an installed id,
        /// quantity and type, plus recovery index, name, quantity and subcategory.
        /// </summary>
        public string PdLozaIdMaterialInstalado { get; set; }
        public string PdLozaCantidadInstalado { get; set; }
        public string PdLozaTipoInstalado { get; set; }
        public string PdLozaIndexRecupero { get; set; }
        public string PdLozaNombreRecupero { get; set; }
        public string PdLozaCantidadRecupero { get; set; }
        public string PdLozaSubcategoriaRecupero { get; set; }

        public string PdFusibleIdMaterialInstalado { get; set; }
        public string PdFusibleCantidadInstalado { get; set; }
        public string PdFusibleTipoInstalado { get; set; }
        public string PdFusibleIndexRecupero { get; set; }
        public string PdFusibleNombreRecupero { get; set; }
        public string PdFusibleCantidadRecupero { get; set; }
        public string PdFusibleSubcategoriaRecupero { get; set; }

        public string PdITMIdMaterialInstalado { get; set; }
        public string PdITMCantidadInstalado { get; set; }
        public string PdITMTipoInstalado { get; set; }
        public string PdITMIndexRecupero { get; set; }
        public string PdITMNombreRecupero { get; set; }
        public string PdITMCantidadRecupero { get; set; }
        public string PdITMSubcategoriaRecupero { get; set; }

        public string PdTapaIdMaterialInstalado { get; set; }
        public string PdTapaCantidadInstalado { get; set; }
        public string PdTapaTipoInstalado { get; set; }
        public string PdTapaIndexRecupero { get; set; }
        public string PdTapaNombreRecupero { get; set; }
        public string PdTapaCantidadRecupero { get; set; }
        public string PdTapaSubcategoriaRecupero { get; set; }

        //IMPEDIMENTOS
        public string PdMotivoNoRealizado { get; set; }
        public string PdObservacionDatosMedidor { get; set; }
        public string PdObservacion { get; set; }
        /// <summary>
        /// The present-person name, document number, document type and relation are independent, so
        /// any of them may be set without the others.
        /// </summary>
        public string PdUsuarioPresente { get; set; }
        public string PdUsuarioPresenteDni { get; set; }
        public string PdUsuarioPresenteTipoDni { get; set; }
        public string PdUsuarioPresenteParentesco { get; set; }
        /// <summary>
        /// The main code and the two subcodes are separate strings, and no rule here ties the
        /// subcodes to the main code.
        /// </summary>
        public string PdImpedimentoCodigo { get; set; }
        public string PdSubCodigoImpedimento1 { get; set; }
        public string PdSubCodigoImpedimento2 { get; set; }

        //FINALIZACION
        public string PdRealizado { get; set; }

        //BORRADOR
        public string PdBorrador { get; set; }
        /// <summary>
        /// Like the draft and completion fields, sync state is a string, so its allowed values are
        /// not fixed here.
        /// </summary>
        public string PdSincronizarDoc { get; set; }

        //CODIGO DE DOCUMENTO
        public string PdCodigoDoc { get; set; }

        //MODELOS GENERALES
        public string FechaActualizacion { get; set; }
        /// <summary>
        /// Both timestamps are strings, so ordering records by them as dates requires parsing.
        /// </summary>
        public string FechaRegistro { get; set; }

        #endregion
    }
}
