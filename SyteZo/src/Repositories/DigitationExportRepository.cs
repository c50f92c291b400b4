/*
 * Reads production records for an export, scoped by an ACNA. GetByAll checks the filter dates,
 * adds optional WHERE fragments and parameters, and runs one query that keeps a single ranked
 * production record per programmed supply. It then maps each row to a DigitationExportModel and
 * derives the elapsed digitation time. The two material methods take a production record id, such
 * as the Id that GetByAll fills, and list the materials used or recovered for it. The four count
 * methods give totals for an ACNA and contrast-date window. Each method opens and disposes its own
 * connection, so calls share no state and need no order.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Holds no fields. DigitationExportModel is the row type for every query here, and each method
    /// fills only the properties its own SELECT supplies, leaving the rest at their defaults.
    /// </summary>
    public class DigitationExportRepository : RepositoryBase, IDigitationExportRepository
    {
        /// <summary>
        /// Returns one row per programmed supply, taking at most one non-draft production record
        /// each, filtered by the given ACNA and optionally by outcome, SST and inspection date
        /// range. Any error is rethrown to the caller.
        /// </summary>
        public ObservableCollection<DigitationExportModel> GetByAll(DigitationExportModel exportFilter)
        {
            // Returned still empty by both early exits, and also when the query matches nothing.
            var digitationExportList = new ObservableCollection<DigitationExportModel>();
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                try
                {
                    // Opened before the filter checks, so even the early returns leave through the
                    // finally block that closes it.
                    connection.Open();

                    // Two cases end before any query runs. The first is a start date that doesn't
                    // parse while SST equals string.Empty; the second, in the else-if, is a start
                    // date that parses with an end date that doesn't. A null SST is not equal to
                    // string.Empty, so with no start date it reaches the query with neither an SST
                    // nor a date condition. With no start date and an SST such as "123", the query
                    // is filtered by SST alone.
                    if (!DateTime.TryParse(exportFilter.ExportFechaDesde, out DateTime fechaDesde) && exportFilter.SST == string.Empty)
                    {
                        return digitationExportList;
                    }
                    else if (DateTime.TryParse(exportFilter.ExportFechaDesde, out fechaDesde) && !DateTime.TryParse(exportFilter.ExportFechaHasta, out DateTime fechaHasta))
                    {
                        // The end date is never defaulted: a range needs both ends.
                        return digitationExportList;
                    }
                    else
                    {
                        // Each entry is a complete predicate with its own surrounding spaces; the
                        // entries are joined with AND further down.
                        var whereConditions = new List<string>();
                        // Only exactly "1" or "0" adds a condition; any other value, including
                        // null, leaves the outcome unfiltered. These fragments are applied after
                        // the ranking in the query. A supply whose top-ranked record has the other
                        // outcome therefore drops out, rather than falling back to another record.
                        if (exportFilter.PdRealizado != string.Empty)
                        {
                            if (exportFilter.PdRealizado == "1")
                                whereConditions.Add(" pd.DPD_Realizado='1' ");

                            if (exportFilter.PdRealizado == "0")
                                whereConditions.Add(" pd.DPD_Realizado='0' ");
                        }

                        // This check uses IsNullOrEmpty, unlike the string.Empty comparison above,
                        // so null and empty both mean no SST condition.
                        if (!string.IsNullOrEmpty(exportFilter.SST))
                        {
                            whereConditions.Add(" pr.DPR_SST=@sst ");
                            command.Parameters.AddWithValue("@sst", exportFilter.SST);
                        }

                        // The range is added only when both ends parse. A parsed start with an
                        // unparseable end has already returned, so the only case left without a
                        // range is an unparseable start.
                        if (DateTime.TryParse(exportFilter.ExportFechaDesde, out fechaDesde) && DateTime.TryParse(exportFilter.ExportFechaHasta, out fechaHasta))
                        {
                            whereConditions.Add(" (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta) ");
                            // The dates are sent as yyyy-MM-dd text, so any time of day in the
                            // input is dropped; both bounds are inclusive.
                            command.Parameters.AddWithValue("@fechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                            command.Parameters.AddWithValue("@fechaHasta", fechaHasta.ToString("yyyy-MM-dd"));
                        }

                        // The fixed WHERE already holds conditions, so the joined fragments need a
                        // leading AND; with no fragments the clause is empty. Example: outcome "1"
                        // plus an SST gives " AND  pd.DPD_Realizado='1'  AND  pr.DPR_SST=@sst ".
                        // The text interpolated into the SQL comes only from the literals above;
                        // filter values travel as parameters.
                        string whereClause = whereConditions.Any() ? " AND " + string.Join(" AND ", whereConditions) : "";

                        // The connection is attached here, after the early exits, just before the
                        // command text is set.
                        command.Connection = connection;

                        // The CTE numbers the production rows of each programmed supply (DPR_Id)
                        // by DPD_Realizado descending, and the outer query keeps rn = 1. A supply
                        // with both a '1' and a '0' record therefore contributes its '1' record.
                        // Among rows with equal DPD_Realizado, the query doesn't fix which one
                        // gets rn = 1. Ranking covers all rows, drafts included, before the
                        // DPD_Borrador = '0' filter, so a supply whose rank-1 row is a draft
                        // yields nothing. The inner joins drop supplies that lack a week detail, a
                        // week or a user.
                        command.CommandText = $@"
                                            WITH RankedProduccion AS (
                                                SELECT 
                                                    *,
                                                    ROW_NUMBER() OVER (PARTITION BY DPR_Id ORDER BY DPD_Realizado DESC) AS rn
                                                FROM D_Produccion
                                            )
                                            SELECT 
                                                pr.DPR_Id AS SuministroId,

                                                OAC_Id AS CuadrillaId,
                                                pd.U_Id AS UserId,
                                                pd.DPD_Id AS Id,
                                                DNC_Id AS NumeroCertificadoId,

                                                sem.DSE_Nombre AS Semana,

                                                pr.DPR_Suministro as Suministro, 
                                                pr.DPR_SST as SST, 
                                                pr.DPR_Suministro as Suministro, 
                                                pr.DPR_Manser as Manser, 
                                                pr.DPR_RutaLectura as RutaLectura,  
                                                pr.DPR_Nombre as UsuarioNombre, 
                                                pr.DPR_Direccion as UsuarioDireccion, 
                                                pr.DPR_Distrito as UsuarioDistrito,
                                                pr.DPR_SE as SED,
                                                pr.DPR_Coordenadas as Coordenadas, 
                                                pr.DPR_Consumo as ConsumoPromedio, 
                                                pr.DPR_Lectura as Lectura, 
                                                pr.DPR_Marca as MarcaProgramacion, 
                                                pr.DPR_Serie as SerieProgramacion, 
                                                pr.DPR_Fase as FaseProgramacion, 
                                                pr.DPR_Observacion as Observaciones, 
                                                date_format(pr.DPR_FechaProgramada, '%d/%m/%Y') as FechaProgramacion, 


                                                date_format(pd.DPD_FechaContraste, '%d/%m/%Y') as FechaContraste, 
                                                pd.DPD_HoraInicio as HoraInicio, 
                                                pd.DPD_HoraFin as HoraFin, 

                                                pd.DPD_InspectorNombreCompleto as InspectorNombre, 
                                                pd.DPD_InspectorDni as InspectorDni, 

                                                pd.DPD_AsistenteNombreCompleto as AsistenteNombre, 
                                                pd.DPD_AsistenteDni as AsistenteDni,

                                                pd.DPD_NumeroCertificado NumeroCertificado, 


                                                pd.DPD_UbicacionCajaPortamedidor AS UbicacionCajaPortamedidor, 
                                                pd.DPD_EstadoCajaPortamedidor AS EstadoCajaPortamedidor, 
                                                pd.DPD_TipoCajaPortamedidor AS TipoCajaPortamedidor, 
                                                pd.DPD_PrecintoCajaPortamedidor AS PrecintoCajaPortamedidor, 
                                                pd.DPD_ProteccionCajaPortamedidor AS ProteccionCajaPortamedidor, 


                                                pd.DPD_MarcaInstalado AS MarcaInstalado, 
                                                pd.DPD_MarcaInstaladoAbreviatura AS MarcaInstaladoAbreviatura,
                                                pd.DPD_ModeloInstalado AS ModeloInstalado, 
                                                pd.DPD_TensionInstalado AS TensionInstalado,
                                                pd.DPD_ClaseInstalado AS ClaseInstalado, 
                                                pd.DPD_HilosInstalado AS HilosInstalado, 
                                                pd.DPD_CorrienteMinInstalado AS CorrienteMinInstalado, 
                                                pd.DPD_CorrienteMaxInstalado AS CorrienteMaxInstalado, 
                                                pd.DPD_FaseInstalado AS FaseInstalado,
                                                pd.DPD_SerieInstalado AS SerieInstalado,
                                                pd.DPD_AnioFabricacionInstalado AS AnioFabricacionInstalado,

                                                pd.DPD_LecturaInstalado AS LecturaInstalado,

                                                pd.DPD_PrecintoTipoInstalado AS PrecintoTipoInstalado,
                                                pd.DPD_PrecintoColorInstalado AS PrecintoColorInstalado,

                                                pd.DPD_PrecintoInstalado1 AS PrecintoInstalado1,
                                                pd.DPD_PrecintoInstalado2 AS PrecintoInstalado2,
                                                pd.DPD_PrecintoInstalado3 AS PrecintoInstalado3,

                                                pd.DPD_MarcaRetirado AS MarcaRetirado, 
                                                pd.DPD_MarcaRetiradoAbreviatura AS MarcaRetiradoAbreviatura,
                                                pd.DPD_ModeloRetirado AS ModeloRetirado, 
                                                pd.DPD_TensionRetirado AS TensionRetirado, 
                                                pd.DPD_ClaseRetirado AS ClaseRetirado,
                                                pd.DPD_HilosRetirado AS HilosRetirado, 
                                                pd.DPD_CorrienteMinRetirado AS CorrienteMinRetirado, 
                                                pd.DPD_CorrienteMaxRetirado AS CorrienteMaxRetirado, 
                                                pd.DPD_FaseRetirado AS FaseRetirado,
                                                pd.DPD_SerieRetirado AS SerieRetirado,
                                                pd.DPD_AnioFabricacionRetirado AS AnioFabricacionRetirado,

                                                pd.DPD_LecturaRetirado AS LecturaRetirado,

                                                pd.DPD_PrecintoTipoRetirado AS PrecintoTipoRetirado,
                                                pd.DPD_PrecintoColorRetirado AS PrecintoColorRetirado,

                                                pd.DPD_PrecintoRetirado1 AS PrecintoRetirado1,
                                                pd.DPD_PrecintoRetirado2 AS PrecintoRetirado2,
                                                pd.DPD_PrecintoRetirado3 AS PrecintoRetirado3,

                                                pd.DPD_CodigoImpedimento as CodigoImpedimento, 
                                                pd.DPD_SubCodigoImpedimento1 as SubCodigoImpedimento1, 
                                                pd.DPD_SubCodigoImpedimento2 as SubCodigoImpedimento2, 

                                                pd.DPD_ObservacionDatosMedidor as ObservacionDatosMedidor, 
                                                pd.DPD_UsuarioPresenteNombre as UsuarioPresenteNombre, 
                                                pd.DPD_UsuarioPresenteTipoDni as UsuarioPresenteTipoDni, 
                                                pd.DPD_UsuarioPresenteDni as UsuarioPresenteDni, 
                                                pd.DPD_UsuarioPresenteParentesco as UsuarioPresenteParentesco, 

                                                pd.DPD_Realizado AS Realizado,
                                                pd.DPD_Observacion AS Observacion,
                                                pd.DPD_MotivoNoRealizado as MotivoNoRealizado, 
                                                date_format(pd.DPD_Fecha, '%d/%m/%Y') as FechaRegistro, 
                                                date_format(pd.DPD_FechaActualizacion, '%d/%m/%Y') as FechaActualizacion, 
                                                pd.DPD_SincronizarDoc as SincronizarDoc, 
                                                pd.DPD_CodigoDoc as CodigoDoc, 

                                                date_format(pd.DPD_HoraInicioDigitacion, '%d/%m/%Y %H:%i:%s') AS HoraInicioDigitacion,
                                                date_format(pd.DPD_HoraFinDigitacion, '%d/%m/%Y %H:%i:%s') AS HoraFinDigitacion,
                                                CONCAT(u.U_Nombre, ' ', u.U_ApellidoPaterno) AS Digitador

                                            FROM 
                                                D_Programacion pr
                                                INNER JOIN RankedProduccion pd ON pr.DPR_Id = pd.DPR_Id
                                                INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id
                                                INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id
                                                INNER JOIN U_Usuarios u ON pd.U_Id = u.U_Id
                                            WHERE 
                                                sem.ACNA_Id = @acna 
                                                AND pd.DPD_Borrador = '0'
                                                AND pd.rn = 1 
                                                {whereClause}
                                            ORDER BY 
                                                pd.DPD_FechaContraste ASC, 
                                                pd.DPD_InspectorApellidos ASC, 
                                                pd.DPD_HoraInicio ASC";

                        // Parameters are bound by name, so adding @acna after the others and after
                        // the CommandText works. It is always required because the fixed WHERE
                        // uses it.
                        command.Parameters.AddWithValue("@acna", exportFilter.Acna);

                        // Prints the final SQL, with placeholders rather than values, to the
                        // console.
                        Console.WriteLine(command.CommandText);
                        // The date_format columns come back as text in day/month/year form, which
                        // the time calculation below depends on. The reader is disposed before the
                        // finally block closes the connection.
                        using (var reader = command.ExecuteReader())
                        {
                            // Numbers rows from 1 in the query's ORDER BY sequence (contrast date,
                            // inspector surnames, start hour) and is stored as Fila.
                            int fila = 0;
                            // Each iteration builds one model, so the list holds exactly as many
                            // items as the query returned rows.
                            while (reader.Read())
                            {
                                fila++;

                                // Stays empty unless both digitation timestamps are usable; the
                                // placeholder texts at the end of the mapping key off that
                                // emptiness.
                                string tiempoPromedio = string.Empty;

                                // A NULL timestamp reads as an empty string. A MySQL zero date can
                                // arrive either formatted by date_format or in its raw form, so
                                // both spellings are excluded. Both the start and the end are
                                // checked here.
                                if (reader["HoraInicioDigitacion"].ToString() != string.Empty &&
                                    reader["HoraInicioDigitacion"].ToString() != "00/00/0000 00:00:00" &&
                                    reader["HoraInicioDigitacion"].ToString() != "0000-00-00 00:00:00" &&
                                    reader["HoraFinDigitacion"].ToString() != string.Empty &&
                                    reader["HoraFinDigitacion"].ToString() != "00/00/0000 00:00:00" &&
                                    reader["HoraFinDigitacion"].ToString() != "0000-00-00 00:00:00")
                                {
                                    // DateTime.Parse uses the current culture, so it must read the
                                    // dd/MM/yyyy text day first. A failure throws into the outer
                                    // catch, which rethrows it.
                                    var inicioPromedio = DateTime.Parse(reader["HoraInicioDigitacion"].ToString());
                                    var finPromedio = DateTime.Parse(reader["HoraFinDigitacion"].ToString());

                                    // The TimeSpan counts whole days separately from Hours, which
                                    // never exceeds 23, so days need their own prefix below.
                                    TimeSpan diferencia = finPromedio - inicioPromedio;
                                    // Example: a start at 08:00:00 and a finish at 09:05:07 the
                                    // next day give a TimeSpan of 1.01:05:07, shown as "1 día(s)
                                    // 1:5:7". With no whole day the prefix is omitted.
                                    string diasStr = diferencia.Days > 0 ? diferencia.Days.ToString() + " día(s) " : string.Empty;

                                    // Parts are not zero-padded and no total-hours value is used,
                                    // so a same-day gap of 45 seconds reads "0:0:45".
                                    string tiempoStr = diferencia.Hours.ToString() + ":" + diferencia.Minutes.ToString() + ":" + diferencia.Seconds.ToString();

                                    // A computed value always contains at least the two colons, so
                                    // it is never empty; that is what lets the mapping treat
                                    // emptiness as "not recorded".
                                    tiempoPromedio = diasStr + tiempoStr;
                                }

                                // Most columns go through ToString, which turns NULL into an empty
                                // string. The casts for Id, SuministroId and UserId require
                                // non-null integer values or they throw. ConsumoPromedio maps NULL
                                // to -1, and otherwise casts, so the column must arrive as a
                                // double. UsuarioZona is always empty because the query selects no
                                // zone.
                                var _exportDigitation = new DigitationExportModel()
                                {
                                    Fila = fila,
                                    Semana = reader["Semana"].ToString(),
                                    Id = (int)reader["Id"],
                                    SST = reader["SST"].ToString(),
                                    Suministro = reader["Suministro"].ToString(),
                                    Manser = reader["Manser"].ToString(),
                                    ProgramacionRuta = reader["RutaLectura"].ToString(),
                                    UsuarioNombre = reader["UsuarioNombre"].ToString(),
                                    UsuarioDireccion = reader["UsuarioDireccion"].ToString(),
                                    UsuarioDistrito = reader["UsuarioDistrito"].ToString(),
                                    UsuarioZona = string.Empty,

                                    ProgramacionMarca = reader["MarcaProgramacion"].ToString(),
                                    ConsumoPromedio = !string.IsNullOrEmpty(reader["ConsumoPromedio"].ToString()) ? (double)reader["ConsumoPromedio"] : -1,
                                    ProgramacionSerie = reader["SerieProgramacion"].ToString(),
                                    ProgramacionFase = reader["FaseProgramacion"].ToString(),
                                    ProgramacionSED = reader["SED"].ToString(),
                                    ProgramacionCoordenadas = reader["Coordenadas"].ToString(),
                                    ProgramacionLectura = reader["Lectura"].ToString(),
                                    ProgramacionFechaProgramada = reader["FechaProgramacion"].ToString(),

                                    PdSuministroId = (int)reader["SuministroId"],
                                    PdCuadrilla = reader["CuadrillaId"].ToString(),
                                    PdUsuarioRegistradorId = (int)reader["UserId"],
                                    PdUsuarioRegistradorNombre = reader["Digitador"].ToString(),

                                    PdNumeroCertificadoId = reader["NumeroCertificadoId"].ToString(),

                                    PdUbicacionCajaPortamedidor = reader["UbicacionCajaPortamedidor"].ToString(),
                                    PdEstadoCajaPortamedidor = reader["EstadoCajaPortamedidor"].ToString(),
                                    PdTipoCajaPortamedidor = reader["TipoCajaPortamedidor"].ToString(),
                                    PdPrecintoCajaPortamedidor = reader["PrecintoCajaPortamedidor"].ToString(),
                                    PdProteccionCajaPortamedidor = reader["ProteccionCajaPortamedidor"].ToString(),

                                    PdHoraInicio = reader["HoraInicio"].ToString(),
                                    PdHoraFin = reader["HoraFin"].ToString(),
                                    PdFechaContraste = reader["FechaContraste"].ToString(),

                                    PdInspectorNombre = reader["InspectorNombre"].ToString(),
                                    PdInspectorDni = reader["InspectorDni"].ToString(),

                                    PdAsistenteNombre = reader["AsistenteNombre"].ToString(),
                                    PdAsistenteDni = reader["AsistenteDni"].ToString(),

                                    PdNumeroCertificado = reader["NumeroCertificado"].ToString(),

                                    PdMarcaInstalado = reader["MarcaInstalado"].ToString(),
                                    PdMarcaInstaladoAbreviatura = reader["MarcaInstaladoAbreviatura"].ToString(),
                                    PdModeloInstalado = reader["ModeloInstalado"].ToString(),
                                    PdClaseInstalado = reader["ClaseInstalado"].ToString(),
                                    PdHilosInstalado = reader["HilosInstalado"].ToString(),
                                    PdTensionInstalado = reader["TensionInstalado"].ToString(),
                                    PdCorrienteMinInstalado = reader["CorrienteMinInstalado"].ToString(),
                                    PdCorrienteMaxInstalado = reader["CorrienteMaxInstalado"].ToString(),
                                    PdFaseInstalado = reader["FaseInstalado"].ToString(),
                                    PdSerieInstalado = reader["SerieInstalado"].ToString(),
                                    PdAnioFabricacionInstalado = reader["AnioFabricacionInstalado"].ToString(),

                                    PdLecturaInstalado = reader["LecturaInstalado"].ToString(),

                                    PdPrecintoTipoInstalado = reader["PrecintoTipoInstalado"].ToString(),
                                    PdPrecintoColorInstalado = reader["PrecintoColorInstalado"].ToString(),

                                    PdPrecintoInstalado1 = reader["PrecintoInstalado1"].ToString(),
                                    PdPrecintoInstalado2 = reader["PrecintoInstalado2"].ToString(),
                                    PdPrecintoInstalado3 = reader["PrecintoInstalado3"].ToString(),


                                    PdMarcaRetirado = reader["MarcaRetirado"].ToString(),
                                    PdMarcaRetiradoAbreviatura = reader["MarcaRetiradoAbreviatura"].ToString(),
                                    PdModeloRetirado = reader["ModeloRetirado"].ToString(),
                                    PdClaseRetirado = reader["ClaseRetirado"].ToString(),
                                    PdHilosRetirado = reader["HilosRetirado"].ToString(),
                                    PdTensionRetirado = reader["TensionRetirado"].ToString(),
                                    PdCorrienteMinRetirado = reader["CorrienteMinRetirado"].ToString(),
                                    PdCorrienteMaxRetirado = reader["CorrienteMaxRetirado"].ToString(),
                                    PdFaseRetirado = reader["FaseRetirado"].ToString(),
                                    PdSerieRetirado = reader["SerieRetirado"].ToString(),
                                    PdAnioFabricacionRetirado = reader["AnioFabricacionRetirado"].ToString(),

                                    PdLecturaRetirado = reader["LecturaRetirado"].ToString(),

                                    PdPrecintoTipoRetirado = reader["PrecintoTipoRetirado"].ToString(),
                                    PdPrecintoColorRetirado = reader["PrecintoColorRetirado"].ToString(),

                                    PdPrecintoRetirado1 = reader["PrecintoRetirado1"].ToString(),
                                    PdPrecintoRetirado2 = reader["PrecintoRetirado2"].ToString(),
                                    PdPrecintoRetirado3 = reader["PrecintoRetirado3"].ToString(),

                                    PdImpedimentoCodigo = reader["CodigoImpedimento"].ToString(),
                                    PdSubCodigoImpedimento1 = reader["SubCodigoImpedimento1"].ToString(),
                                    PdSubCodigoImpedimento2 = reader["SubCodigoImpedimento2"].ToString(),

                                    PdObservacionDatosMedidor = reader["ObservacionDatosMedidor"].ToString(),
                                    PdUsuarioPresente = reader["UsuarioPresenteNombre"].ToString(),
                                    PdUsuarioPresenteTipoDni = reader["UsuarioPresenteTipoDni"].ToString(),
                                    PdUsuarioPresenteDni = reader["UsuarioPresenteDni"].ToString(),
                                    PdUsuarioPresenteParentesco = reader["UsuarioPresenteParentesco"].ToString(),

                                    PdRealizado = reader["Realizado"].ToString(),
                                    PdObservacion = reader["Observacion"].ToString(),
                                    PdMotivoNoRealizado = reader["MotivoNoRealizado"].ToString(),

                                    PdSincronizarDoc = reader["SincronizarDoc"].ToString(),
                                    PdCodigoDoc = reader["CodigoDoc"].ToString(),

                                    PdHoraInicioDigitacion = tiempoPromedio.ToString() != string.Empty ? reader["HoraInicioDigitacion"].ToString() : "Inicio no registrado",
                                    PdHoraFinDigitacion = tiempoPromedio.ToString() != string.Empty ? reader["HoraFinDigitacion"].ToString() : "Fin no registrado",
                                    PdTiempoDigitacion = tiempoPromedio.ToString() != string.Empty ? tiempoPromedio.ToString() : "Tiempo no registrado"
                                };
                                // Items are appended in reader order, so the list keeps the SQL
                                // ordering and each item's Fila equals its position plus one.
                                digitationExportList.Add(_exportDigitation);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is written to the console and rethrown, so a failed read never
                    // reaches the caller as an empty or partial result.
                    Console.WriteLine("Error: " + ex.Message);
                    // The bare throw keeps the original stack trace for the caller.
                    throw;
                }
                finally
                {
                    // Runs on the early returns, after a rethrow and after a normal read; the
                    // enclosing using then disposes the connection as well.
                    connection.Close();
                }
            }
            // Reached only after the query has run, since the early exits return from inside the
            // try.
            return digitationExportList;
        }

        /// <summary>
        /// Reads one ADM_Cliente row by ACLI_Id and returns a model holding only Id and
        /// ClienteNombre, or null when no row matches. Only the first row read is used. There is no
        /// try block, so open and query errors propagate directly, and the using blocks still
        /// dispose the command and connection.
        /// </summary>
        public DigitationExportModel GetByCliente(int _idCliente)
        {
            // Null survives to the return when the reader yields no row.
            DigitationExportModel _cliente = null;
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "select * From ADM_Cliente where ACLI_Id=@id ";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _idCliente;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        _cliente = new DigitationExportModel()
                        {
                            Id = (int)reader["ACLI_Id"],
                            ClienteNombre = reader["ACLI_Nombre"].ToString()
                        };
                    }
                }
            }
            return _cliente;
        }

        /// <summary>
        /// Lists the materials used by one production record (DPD_Id) in DMU_Id order, one model
        /// per row carrying MaterialId, MaterialCantidad, MaterialTipo and SubcategoriaId. The
        /// inner join with AL_Material leaves out usage rows whose ALM_Id has no material. An id
        /// with no rows gives an empty collection.
        /// </summary>
        public ObservableCollection<DigitationExportModel> GetByProduccionMateriales(int idProduccion)
        {
            var digitationExportFactsList = new ObservableCollection<DigitationExportModel>();

            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                // Opened outside the try, so a connection failure skips the console message below
                // but still reaches the caller.
                connection.Open();
                command.Connection = connection;
                command.CommandText = @"
                                        SELECT 
                                            mu.ALM_Id AS Id, 
                                            mu.DMU_Cantidad AS CantidadUtilizada, mu.DMU_Tipo AS Tipo, 
                                            m.ALS_Id AS Subcategoria 
                                        FROM D_MaterialUtilizado AS mu 
                                        INNER JOIN AL_Material AS m ON m.ALM_Id = mu.ALM_Id  
                                        WHERE mu.DPD_Id = @idProduccion 
                                        ORDER BY mu.DMU_Id ASC";

                // The same id filters the WHERE; no other filter applies.
                command.Parameters.AddWithValue("@idProduccion", idProduccion);

                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only Tipo goes through ToString, turning NULL into an empty string.
                            // The other three columns are read with typed getters, which have no
                            // such fallback.
                            var _digitationExportFact = new DigitationExportModel
                            {
                                MaterialId = reader.GetInt32("Id"),
                                MaterialCantidad = reader.GetString("CantidadUtilizada"),
                                MaterialTipo = reader["Tipo"].ToString(),
                                SubcategoriaId = reader.GetInt32("Subcategoria")
                            };

                            digitationExportFactsList.Add(_digitationExportFact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                    // Logs and rethrows, so the caller never gets a partial list.
                    throw;
                }
            }

            return digitationExportFactsList;
        }

        /// <summary>
        /// Lists the materials recovered for one production record in DMR_Id order, filling
        /// MaterialCantidad, MaterialIndex, Material and SubcategoriaId; MaterialId stays at its
        /// default. The join with AL_SubCategoria selects nothing from s. It only keeps rows whose
        /// ALS_Id exists there.
        /// </summary>
        public ObservableCollection<DigitationExportModel> GetByProduccionMaterialesRecupero(int idProduccion)
        {
            var digitationExportFactsList = new ObservableCollection<DigitationExportModel>();

            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                // Opened outside the try, as in the used-materials method, so open failures are
                // not logged here.
                connection.Open();
                command.Connection = connection;
                command.CommandText = @"
                                        SELECT 
                                            mr.DMR_Index AS myIndex, mr.DMR_Nombre AS Nombre, 
                                            mr.DMR_Cantidad AS CantidadRecuperada, 
                                            mr.ALS_Id AS Subcategoria 
                                        FROM D_MaterialRecupero AS mr 
                                        INNER JOIN AL_SubCategoria AS s ON s.ALS_Id = mr.ALS_Id  
                                        WHERE mr.DPD_Id = @idProduccion 
                                        ORDER BY mr.DMR_Id ASC";

                command.Parameters.AddWithValue("@idProduccion", idProduccion);

                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Quantity, index and name go through ToString, so NULLs become empty
                            // strings; only Subcategoria is read as a typed int.
                            var _digitationExportFact = new DigitationExportModel
                            {
                                MaterialCantidad = reader["CantidadRecuperada"].ToString(),
                                MaterialIndex = reader["myIndex"].ToString(),
                                Material = reader["Nombre"].ToString(),
                                SubcategoriaId = reader.GetInt32("Subcategoria")
                            };

                            digitationExportFactsList.Add(_digitationExportFact);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                    // Logs and rethrows; an empty collection means the record simply has no
                    // recovered materials.
                    throw;
                }
            }

            return digitationExportFactsList;
        }

        /// <summary>
        /// Counts non-draft production records of the ACNA whose contrast date falls in the
        /// inclusive range. Unlike GetByAll, it counts every such record rather than one per
        /// supply. It also requires a matching ADM_TipoProgramacion row, so the total can differ
        /// from the number of rows GetByAll returns for the same filter.
        /// </summary>
        public int GetByTotalRegistros(DigitationExportModel ExportFilter)
        {
            // Only an initial value. count(*) without GROUP BY always yields exactly one row, so a
            // query that runs returns the count, 0 when nothing matches.
            int _total = -1;
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "select count(*) as Total from (((D_Produccion pd inner join D_Programacion pr on pd.DPR_Id=pr.DPR_Id) inner join D_SemanaDetalle sd on pr.DSD_Id=sd.DSD_Id) inner join ADM_TipoProgramacion tp on sd.ATP_Id=tp.ATP_Id) inner join D_Semana sem on sd.DSE_Id=sem.DSE_Id where sem.ACNA_Id=@acna and pd.DPD_Borrador='0' and (pd.DPD_FechaContraste>=@fechaDesde and pd.DPD_FechaContraste<=@fechaHasta) ";

                command.Parameters.Add("@acna", MySqlDbType.Int32).Value = ExportFilter.Acna;

                // DateTime.Parse throws on a missing or unparseable date, so unlike GetByAll this
                // method needs both filter dates to be valid, and the exception reaches the
                // caller. MySqlDbType.Date sends only the date part.
                var fechaDesde = DateTime.Parse(ExportFilter.ExportFechaDesde);
                command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde;

                var fechaHasta = DateTime.Parse(ExportFilter.ExportFechaHasta);
                command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        _total = reader.GetInt32("Total");
                    }
                }
            }
            return _total;
        }

        /// <summary>
        /// Same count as GetByTotalRegistros, narrowed to records whose DPD_Realizado is '1'.
        /// </summary>
        public int GetByTotalEfectivos(DigitationExportModel ExportFilter)
        {
            int _total = -1;
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "select count(*) as Total from (((D_Produccion pd inner join D_Programacion pr on pd.DPR_Id=pr.DPR_Id) inner join D_SemanaDetalle sd on pr.DSD_Id=sd.DSD_Id) inner join ADM_TipoProgramacion tp on sd.ATP_Id=tp.ATP_Id) inner join D_Semana sem on sd.DSE_Id=sem.DSE_Id where sem.ACNA_Id=@acna and pd.DPD_Borrador='0' and DPD_Realizado='1' and (pd.DPD_FechaContraste>=@fechaDesde and pd.DPD_FechaContraste<=@fechaHasta) ";

                command.Parameters.Add("@acna", MySqlDbType.Int32).Value = ExportFilter.Acna;

                // A bad date throws after the connection is open; the using blocks still dispose
                // it.
                var fechaDesde = DateTime.Parse(ExportFilter.ExportFechaDesde);
                command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde;

                var fechaHasta = DateTime.Parse(ExportFilter.ExportFechaHasta);
                command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        _total = reader.GetInt32("Total");
                    }
                }
            }
            return _total;
        }

        /// <summary>
        /// Same count narrowed to DPD_Realizado = '0'. A record with any other DPD_Realizado value
        /// is in GetByTotalRegistros but in neither this count nor GetByTotalEfectivos.
        /// </summary>
        public int GetByTotalImpedimentos(DigitationExportModel ExportFilter)
        {
            int _total = -1;
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "select count(*) as Total from (((D_Produccion pd inner join D_Programacion pr on pd.DPR_Id=pr.DPR_Id) inner join D_SemanaDetalle sd on pr.DSD_Id=sd.DSD_Id) inner join ADM_TipoProgramacion tp on sd.ATP_Id=tp.ATP_Id) inner join D_Semana sem on sd.DSE_Id=sem.DSE_Id where sem.ACNA_Id=@acna and pd.DPD_Borrador='0' and DPD_Realizado='0' and (pd.DPD_FechaContraste>=@fechaDesde and pd.DPD_FechaContraste<=@fechaHasta) ";

                command.Parameters.Add("@acna", MySqlDbType.Int32).Value = ExportFilter.Acna;

                var fechaDesde = DateTime.Parse(ExportFilter.ExportFechaDesde);
                command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde;

                var fechaHasta = DateTime.Parse(ExportFilter.ExportFechaHasta);
                command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        _total = reader.GetInt32("Total");
                    }
                }
            }
            return _total;
        }

        /// <summary>
        /// Same count narrowed to DPD_SincronizarDoc = '1', whatever the outcome, so these records
        /// can appear in both the effective and the impediment totals.
        /// </summary>
        public int GetByTotalSyncDoc(DigitationExportModel ExportFilter)
        {
            int _total = -1;
            using (var connection = GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "select count(*) as Total from (((D_Produccion pd inner join D_Programacion pr on pd.DPR_Id=pr.DPR_Id) inner join D_SemanaDetalle sd on pr.DSD_Id=sd.DSD_Id) inner join ADM_TipoProgramacion tp on sd.ATP_Id=tp.ATP_Id) inner join D_Semana sem on sd.DSE_Id=sem.DSE_Id where sem.ACNA_Id=@acna and pd.DPD_Borrador='0' and pd.DPD_SincronizarDoc='1' and (pd.DPD_FechaContraste>=@fechaDesde and pd.DPD_FechaContraste<=@fechaHasta) ";

                command.Parameters.Add("@acna", MySqlDbType.Int32).Value = ExportFilter.Acna;

                var fechaDesde = DateTime.Parse(ExportFilter.ExportFechaDesde);
                command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde;

                var fechaHasta = DateTime.Parse(ExportFilter.ExportFechaHasta);
                command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        _total = reader.GetInt32("Total");
                    }
                }
            }
            // -1 would only remain if the single count row were not read.
            return _total;
        }
    }
}
