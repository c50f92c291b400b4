/*
 * Holds every value of one digitation record as public get/set properties with no methods, checks
 * or conversions. It groups lookup data (customer, meter characteristics, staff), then single
 * material and impedimento entries, then a long Pd-prefixed block. The Pd block mirrors a form:
 * installed and removed meter data, seals, readings, fixed material slots, observations and flags.
 * Almost all Pd values are strings, including ids, quantities, times and flags, so any parsing or
 * validation belongs to the code that fills or reads the object. Unassigned strings stay null and
 * unassigned numbers stay 0.
 */
namespace SyteZo.Models
{
    public class DigitationContrasteModel
    {
        public int Fila { get; set; }
        public int Id { get; set; }
        public int IdUser { get; set; }
        public int IdAcna { get; set; }
        public int IdCliente { get; set; }
        public int IdProyecto { get; set; }
        public int IdAnio { get; set; }
        public int Anio { get; set; }
        /// <summary>
        /// Explicitly set to 0, the same as the int default, so a new instance reads 0 here until a
        /// loader sets it.
        /// </summary>
        public int IdProduccion { get; set; } = 0;
        public string ClienteNombre { get; set; }

        /// <summary>
        /// The digitation start, end and elapsed time are all free strings. The class does not
        /// compute PdTiempoDigitacion from the two hours, so a caller that changes one must keep
        /// the others consistent itself.
        /// </summary>
        public string PdHoraInicioDigitacion { get; set; }
        public string PdHoraFinDigitacion { get; set; }
        public string PdTiempoDigitacion { get; set; }

        public string SST { get; set; }
        public string Suministro { get; set; }
        public string Manser { get; set; }
        public string UsuarioNombre { get; set; }
        public string UsuarioDireccion { get; set; }
        public string UsuarioDistrito { get; set; }
        /// <summary>
        /// ConsumoPromedio is a double here, while DigitationHomeModel keeps a property of the same
        /// name as a string. Moving a value between the two models needs an explicit conversion.
        /// </summary>
        public double ConsumoPromedio { get; set; }
        public string Semana { get; set; }

        public string ProgramacionFechaProgramada { get; set; }
        public string ProgramacionMarca { get; set; }
        public string ProgramacionSerie { get; set; }
        public string ProgramacionFase { get; set; }
        public string ProgramacionLectura { get; set; }
        /// <summary>
        /// Initialized to 0, which matches the int default. Any nonzero value must come from
        /// whoever fills the object.
        /// </summary>
        public int CertificadoValidacion { get; set; } = 0;

        //personal validacion
        public int CuadrillaId { get; set; }
        /// <summary>
        /// CuadrillaId is an int but TecnicoId is a string, so the two ids cannot be compared or
        /// joined without a conversion.
        /// </summary>
        public string TecnicoId { get; set; }
        public string NombrePersonal { get; set; }

        /// <summary>
        /// Marca is present three ways: MarcaId, the name, and MarcaAbreviatura. Abreviatura is a
        /// separate property, and no code ties it to either of them.
        /// </summary>
        public int MarcaId { get; set; }
        public string Marca { get; set; }
        public string MarcaAbreviatura { get; set; }
        public string Abreviatura { get; set; }
        public string AnioFabricacion { get; set; }
        public string Modelo { get; set; }
        /// <summary>
        /// From here on, most characteristics come as a string name followed by its int Id. Setting
        /// one half leaves the other at its null or 0 default.
        /// </summary>
        public int ModeloId { get; set; }
        public string Tipo { get; set; }
        public int TipoId { get; set; }
        public string Hilos { get; set; }
        public int HilosId { get; set; }
        public string Fase { get; set; }
        public int FaseId { get; set; }
        public string Clase { get; set; }
        public int ClaseId { get; set; }
        public string CorrienteMin { get; set; }
        /// <summary>
        /// Unlike the other characteristic Ids, the CorrienteMin and CorrienteMax Ids are strings.
        /// AlcanceCorriente is stored on its own and is not built from the two limits.
        /// </summary>
        public string CorrienteMinId { get; set; }
        public string CorrienteMax { get; set; }
        public string CorrienteMaxId { get; set; }
        public string AlcanceCorriente { get; set; }

        //trae la serie por acna y usuario ya existente
        public int IdSerie { get; set; }
        public int SubcategoriaId { get; set; }

        //lista de materiales
        public int MaterialId { get; set; }
        public string MaterialIndex { get; set; }
        public string Material { get; set; }
        /// <summary>
        /// MaterialCantidad is a double, while Cantidad below is an int. A fractional amount such
        /// as 1.5 fits here but would be truncated if copied into Cantidad by a cast.
        /// </summary>
        public double MaterialCantidad { get; set; }
        public string MaterialTipo { get; set; }

        //lista de impedimentos
        public int ImpedimentoId { get; set; }
        public string Impedimento { get; set; }
        //fin lista de impedimentos
        public int AlmacenCliente { get; set; }

        /// <summary>
        /// Transaccion and Cantidad are plain ints defaulting to 0, so 0 cannot be told apart from
        /// never having been set.
        /// </summary>
        public int Transaccion { get; set; }
        public int Cantidad { get; set; }

        //formato de digitacion
        public int PdUsuarioRegistradorId { get; set; }
        public string PdUsuarioRegistradorNombre { get; set; }
        public int PdSuministroId { get; set; }
        public string PdCodigoImport { get; set; }
        public string PdFechaContraste { get; set; }
        public string PdCuadrilla { get; set; }
        public string PdInspectorId { get; set; }
        /// <summary>
        /// The inspector and assistant each have a full-name string plus separate name and surname
        /// strings. No property combines or splits them, so the three can disagree if only some are
        /// set.
        /// </summary>
        public string PdInspectorNombreCompleto { get; set; }
        public string PdInspectorNombre { get; set; }
        public string PdInspectorApellido { get; set; }
        public string PdInspectorDni { get; set; }
        public string PdAsistenteNombreCompleto { get; set; }
        public string PdAsistenteNombre { get; set; }
        public string PdAsistenteApellido { get; set; }
        public string PdAsistenteDni { get; set; }
        public string PdNumeroCertificado { get; set; }
        public string PdNumeroCertificadoId { get; set; }

        /// <summary>
        /// PdHoraInicio and PdHoraFin are distinct from the PdHora...Digitacion fields above. The
        /// class does not relate the two pairs.
        /// </summary>
        public string PdHoraInicio { get; set; }
        public string PdHoraFin { get; set; }

        /// <summary>
        /// Five independent strings describe the meter box. None is restricted to a fixed set of
        /// values by the model.
        /// </summary>
        public string PdUbicacionCajaPortamedidor { get; set; }
        public string PdEstadoCajaPortamedidor { get; set; }
        public string PdTipoCajaPortamedidor { get; set; }
        public string PdPrecintoCajaPortamedidor { get; set; }
        public string PdProteccionCajaPortamedidor { get; set; }

        /// <summary>
        /// The installed meter block has thirteen fields. It adds PdMaterialSerieIdInstalado and
        /// PdSerieIdInstalado, which the removed block below lacks, so code that copies one block
        /// into the other must treat those two separately.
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

        /// <summary>
        /// The removed meter block mirrors the installed one field for field, except for the two
        /// installed-only serie ids. It has eleven fields in all.
        /// </summary>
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
        /// Each side has room for exactly three seal numbers, plus one type and one colour. A
        /// fourth seal would need new properties, and any of the three may stay null.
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
        /// Both readings are strings, so a value such as "00123" keeps its leading zeros.
        /// Arithmetic on them needs parsing first.
        /// </summary>
        public string PdLecturaInstalado { get; set; }
        public string PdLecturaRetirado { get; set; }

        /// <summary>
        /// The fixed items from Tornillo to Conductor each have only a material id and a quantity,
        /// both strings. A quantity such as "2" must be parsed before it is summed.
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
        /// Loza, Fusible, ITM and Tapa each use seven fields: installed id, quantity and type, plus
        /// index, name, quantity and subcategoria for the recupero side. All of them are strings.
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

        /// <summary>
        /// Twenty numbered material slots, 01 to 20, each hold an id, a quantity and a type as
        /// strings. The count is fixed by the property list, so a twenty-first material has no
        /// slot, and unused slots simply stay null.
        /// </summary>
        public string PdMaterial01IdMaterialInstalado { get; set; }
        public string PdMaterial01CantidadInstalado { get; set; }
        public string PdMaterial01TipoInstalado { get; set; }
        public string PdMaterial02IdMaterialInstalado { get; set; }
        public string PdMaterial02CantidadInstalado { get; set; }
        public string PdMaterial02TipoInstalado { get; set; }
        public string PdMaterial03IdMaterialInstalado { get; set; }
        public string PdMaterial03CantidadInstalado { get; set; }
        public string PdMaterial03TipoInstalado { get; set; }
        public string PdMaterial04IdMaterialInstalado { get; set; }
        public string PdMaterial04CantidadInstalado { get; set; }
        public string PdMaterial04TipoInstalado { get; set; }
        public string PdMaterial05IdMaterialInstalado { get; set; }
        public string PdMaterial05CantidadInstalado { get; set; }
        public string PdMaterial05TipoInstalado { get; set; }
        public string PdMaterial06IdMaterialInstalado { get; set; }
        public string PdMaterial06CantidadInstalado { get; set; }
        public string PdMaterial06TipoInstalado { get; set; }
        public string PdMaterial07IdMaterialInstalado { get; set; }
        public string PdMaterial07CantidadInstalado { get; set; }
        public string PdMaterial07TipoInstalado { get; set; }
        public string PdMaterial08IdMaterialInstalado { get; set; }
        public string PdMaterial08CantidadInstalado { get; set; }
        public string PdMaterial08TipoInstalado { get; set; }
        public string PdMaterial09IdMaterialInstalado { get; set; }
        public string PdMaterial09CantidadInstalado { get; set; }
        public string PdMaterial09TipoInstalado { get; set; }
        public string PdMaterial10IdMaterialInstalado { get; set; }
        public string PdMaterial10CantidadInstalado { get; set; }
        public string PdMaterial10TipoInstalado { get; set; }
        public string PdMaterial11IdMaterialInstalado { get; set; }
        public string PdMaterial11CantidadInstalado { get; set; }
        public string PdMaterial11TipoInstalado { get; set; }
        public string PdMaterial12IdMaterialInstalado { get; set; }
        public string PdMaterial12CantidadInstalado { get; set; }
        public string PdMaterial12TipoInstalado { get; set; }
        public string PdMaterial13IdMaterialInstalado { get; set; }
        public string PdMaterial13CantidadInstalado { get; set; }
        public string PdMaterial13TipoInstalado { get; set; }
        public string PdMaterial14IdMaterialInstalado { get; set; }
        public string PdMaterial14CantidadInstalado { get; set; }
        public string PdMaterial14TipoInstalado { get; set; }
        public string PdMaterial15IdMaterialInstalado { get; set; }
        public string PdMaterial15CantidadInstalado { get; set; }
        public string PdMaterial15TipoInstalado { get; set; }
        public string PdMaterial16IdMaterialInstalado { get; set; }
        public string PdMaterial16CantidadInstalado { get; set; }
        public string PdMaterial16TipoInstalado { get; set; }
        public string PdMaterial17IdMaterialInstalado { get; set; }
        public string PdMaterial17CantidadInstalado { get; set; }
        public string PdMaterial17TipoInstalado { get; set; }
        public string PdMaterial18IdMaterialInstalado { get; set; }
        public string PdMaterial18CantidadInstalado { get; set; }
        public string PdMaterial18TipoInstalado { get; set; }
        public string PdMaterial19IdMaterialInstalado { get; set; }
        public string PdMaterial19CantidadInstalado { get; set; }
        public string PdMaterial19TipoInstalado { get; set; }
        public string PdMaterial20IdMaterialInstalado { get; set; }
        public string PdMaterial20CantidadInstalado { get; set; }
        public string PdMaterial20TipoInstalado { get; set; }

        /// <summary>
        /// The reason for a job not done and the two observation texts are unbounded strings. The
        /// model puts no length limit on them.
        /// </summary>
        public string PdMotivoNoRealizado { get; set; }
        public string PdObservacionDatosMedidor { get; set; }
        public string PdObservacion { get; set; }

        /// <summary>
        /// The person present is recorded with name, document number, document type and
        /// relationship, all as separate strings.
        /// </summary>
        public string PdUsuarioPresente { get; set; }
        public string PdUsuarioPresenteDni { get; set; }
        public string PdUsuarioPresenteTipoDni { get; set; }
        public string PdUsuarioPresenteParentesco { get; set; }

        /// <summary>
        /// One impedimento code with up to two subcodes. These are strings, independent of the int
        /// ImpedimentoId above.
        /// </summary>
        public string PdImpedimentoCodigo { get; set; }
        public string PdSubCodigoImpedimento1 { get; set; }
        public string PdSubCodigoImpedimento2 { get; set; }

        /// <summary>
        /// Sync, document code, done and draft states are strings rather than bools. Their allowed
        /// values are set by the code that writes them, and any casing or spelling is accepted
        /// here.
        /// </summary>
        public string PdSincronizarDoc { get; set; }
        public string PdCodigoDoc { get; set; }
        public string PdRealizado { get; set; }
        public string PdBorrador { get; set; }

        /// <summary>
        /// Both timestamps are strings, so their format and time zone depend entirely on the source
        /// that fills them.
        /// </summary>
        public string FechaActualizacion { get; set; }
        public string FechaRegistro { get; set; }
    }
}
