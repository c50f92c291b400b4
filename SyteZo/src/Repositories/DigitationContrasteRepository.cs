/*
 * Reads meter-contrast digitation data from MySQL and maps it onto DigitationContrasteModel for
 * the caller. Each method gets a fresh connection from GetConnection, runs one parameterized
 * query, and either returns the first row as a model (null when nothing matches) or returns every
 * row as an ObservableCollection. The queries cover a scheduled visit (D_Programacion), the
 * production record typed in for it (D_Produccion), certificate-number checks, the typing user,
 * and crew and assistant lists. No state is kept between calls, so the methods can be called in
 * any order. The crew ids that GetByInspector puts in CuadrillaId are OAC_Id values, the same key
 * GetByAsistente filters on.
 */
using MySql.Data.MySqlClient;
using SyteZo.Models;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
        /// <summary>
        /// Looks up a scheduled visit by its DPR_Id and adds the week name through D_SemanaDetalle
        /// and D_Semana. Because those joins are INNER, a visit with no matching week detail or
        /// week returns null. The LEFT JOIN to D_Produccion adds no columns. Only the first row is
        /// read, so any extra rows that join could produce are ignored.
        /// </summary>
        public DigitationContrasteModel GetBySuministro(int _id) 
        {
            // Stays null when no row matches, and null is the not-found result the caller
            // receives.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
	        {
		        using (MySqlCommand cmd = new MySqlCommand())
		        {
			        // The connection is opened before the command runs. The nested using blocks
			        // dispose the reader, then the command, then the connection, even if reading
			        // throws.
			        connection.Open();
			        cmd.Connection = connection;
			        cmd.CommandText = @"SELECT p.DPR_Id AS Id, 
                                          p.DPR_SST AS SST, 
                                          p.DPR_Suministro AS Suministro, 
                                          p.DPR_Manser AS Manser, 
                                          p.DPR_Nombre AS UsuarioNombre, 
                                          p.DPR_Direccion AS UsuarioDireccion, 
                                          p.DPR_Distrito AS UsuarioDistrito, 
                                          p.DPR_Consumo AS ConsumoPromedio, 
                                          p.DPR_Lectura AS Lectura, 
                                          p.DPR_Marca AS MarcaProgramacion, 
                                          p.DPR_Serie AS SerieProgramacion, 
                                          p.DPR_Fase AS FaseProgramacion, 
                                          p.DPR_Observacion AS Observacion, 
                                          s.DSE_Nombre AS Semana, 
                                          date_format(p.DPR_FechaProgramada, '%d/%m/%Y') AS FechaProgramacion, 
                                          p.DPR_FechaActualizacion AS FechaActualizacion, p.DPR_Fecha AS Fecha 
                                      FROM (((D_Programacion p 
                                      LEFT JOIN D_Produccion pd ON p.DPR_Id=pd.DPR_Id) 
                                      INNER JOIN D_SemanaDetalle d ON p.DSD_Id=d.DSD_Id) 
                                      INNER JOIN D_Semana s ON d.DSE_Id=s.DSE_Id) 
                                      WHERE p.DPR_Id=@id ";
                    // The int id is bound with a VarChar parameter type, and the WHERE clause
                    // compares it with DPR_Id.
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row is mapped. The reader is disposed right after, so any
                        // further rows are never read.
                        if (dr.Read())
                        {
                            // ConsumoPromedio uses -1 when the column is NULL, because
                            // DBNull.ToString() is empty. For example, NULL gives "" and then -1,
                            // while 12.5 stays 12.5. The (double) and (int) unboxing casts need
                            // the columns to be DOUBLE and signed INT, or they throw
                            // InvalidCastException. FechaProgramacion arrives already formatted as
                            // dd/mm/yyyy text from SQL. FechaActualizacion and Fecha come back raw
                            // and are turned into text with the current culture's ToString.
                            item = new DigitationContrasteModel
                            {
                                //Programacion
                                Id = (int)dr["Id"],
                                SST = dr["SST"].ToString(),
                                Suministro = dr["Suministro"].ToString(),
                                Manser = dr["Manser"].ToString(),
                                UsuarioNombre = dr["UsuarioNombre"].ToString(),
                                UsuarioDireccion = dr["UsuarioDireccion"].ToString(),
                                UsuarioDistrito = dr["UsuarioDistrito"].ToString(),
                                ProgramacionMarca = dr["MarcaProgramacion"].ToString(),
                                ConsumoPromedio = !string.IsNullOrEmpty(dr["ConsumoPromedio"].ToString()) ? (double)dr["ConsumoPromedio"] : -1,
                                ProgramacionSerie = dr["SerieProgramacion"].ToString(),
                                ProgramacionFase = dr["FaseProgramacion"].ToString(),
                                ProgramacionLectura = dr["Lectura"].ToString(),
                                Semana = dr["Semana"].ToString(),
                                ProgramacionFechaProgramada = dr["FechaProgramacion"].ToString(),
                                FechaActualizacion = dr["FechaActualizacion"].ToString(),
                                FechaRegistro = dr["Fecha"].ToString()
                            };
			            }
                    }
                }
	        }

            // Returns null when the id has no matching row.
            return item;
        }
        /// <summary>
        /// Reads one production record by DPD_Id and works out how long its typing took. The start
        /// and end columns are exposed as text, and a placeholder is used when either was not
        /// recorded. Returns null when no row has that DPD_Id.
        /// </summary>
        public DigitationContrasteModel GetBySuministroProduccion(int _id)
        {
            // Stays null unless the reader returns a row.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    // Dates are formatted in SQL, so the model only ever holds strings. The two
                    // typing timestamps use dd/mm/yyyy hh:mi:ss, and DateTime.Parse further down
                    // must accept that text. The alias asistenteNombre is lowercase, and the
                    // reader lookup uses the same spelling.
                    cmd.CommandText = @"SELECT 
                                            DPR_Id AS SuministroId, 
                                            OAC_Id AS CuadrillaId, 
                                            U_Id AS UserId, 
                                            DNC_Id AS NumeroCertificadoId, 

                                            date_format(DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                            DPD_HoraInicio AS HoraInicio, 
                                            DPD_HoraFin AS HoraFin, 
                                            DPD_InspectorNombreCompleto AS InspectorNombre, 
                                            DPD_InspectorDni AS InspectorDni,
                                            DPD_AsistenteNombreCompleto AS asistenteNombre, 
                                            DPD_AsistenteDni AS asistenteDni,
                                            DPD_NumeroCertificado NumeroCertificado, 

                                            DPD_UbicacionCajaPortamedidor AS UbicacionCajaPortamedidor, 
                                            DPD_EstadoCajaPortamedidor AS EstadoCajaPortamedidor, 
                                            DPD_TipoCajaPortamedidor AS TipoCajaPortamedidor, 
                                            DPD_PrecintoCajaPortamedidor AS PrecintoCajaPortamedidor, 
                                            DPD_ProteccionCajaPortamedidor AS ProteccionCajaPortamedidor, 

                                            DPD_MarcaInstalado AS MarcaInstalado, 
                                            DPD_MarcaInstaladoAbreviatura AS MarcaInstaladoAbreviatura,
                                            DPD_ModeloInstalado AS ModeloInstalado, 
                                            DPD_TensionInstalado AS TensionInstalado,
                                            DPD_ClaseInstalado AS ClaseInstalado, 
                                            DPD_HilosInstalado AS HilosInstalado, 
                                            DPD_CorrienteMinInstalado AS CorrienteMinInstalado, 
                                            DPD_CorrienteMaxInstalado AS CorrienteMaxInstalado, 
                                            DPD_FaseInstalado AS FaseInstalado,
                                            DPD_SerieInstalado AS SerieInstalado,
                                            DPD_AnioFabricacionInstalado AS AnioFabricacionInstalado,

                                            DPD_LecturaInstalado AS LecturaInstalado,

                                            DPD_PrecintoTipoInstalado AS PrecintoTipoInstalado,
                                            DPD_PrecintoColorInstalado AS PrecintoColorInstalado,

                                            DPD_PrecintoInstalado1 AS PrecintoInstalado1,
                                            DPD_PrecintoInstalado2 AS PrecintoInstalado2,
                                            DPD_PrecintoInstalado3 AS PrecintoInstalado3,

                                            DPD_MarcaRetirado AS MarcaRetirado, 
                                            DPD_MarcaRetiradoAbreviatura AS MarcaRetiradoAbreviatura,
                                            DPD_ModeloRetirado AS ModeloRetirado, 
                                            DPD_TensionRetirado AS TensionRetirado, 
                                            DPD_ClaseRetirado AS ClaseRetirado,
                                            DPD_HilosRetirado AS HilosRetirado, 
                                            DPD_CorrienteMinRetirado AS CorrienteMinRetirado, 
                                            DPD_CorrienteMaxRetirado AS CorrienteMaxRetirado, 
                                            DPD_FaseRetirado AS FaseRetirado,
                                            DPD_SerieRetirado AS SerieRetirado,
                                            DPD_AnioFabricacionRetirado AS AnioFabricacionRetirado,

                                            DPD_LecturaRetirado AS LecturaRetirado,

                                            DPD_PrecintoTipoRetirado AS PrecintoTipoRetirado,
                                            DPD_PrecintoColorRetirado AS PrecintoColorRetirado,

                                            DPD_PrecintoRetirado1 AS PrecintoRetirado1,
                                            DPD_PrecintoRetirado2 AS PrecintoRetirado2,
                                            DPD_PrecintoRetirado3 AS PrecintoRetirado3,

                                            DPD_CodigoImpedimento AS CodigoImpedimento,
                                            DPD_SubCodigoImpedimento1 AS SubCodigoImpedimento1,
                                            DPD_SubCodigoImpedimento2 AS SubCodigoImpedimento2,

                                            DPD_ObservacionDatosMedidor AS ObservacionDatosMedidor,
                                            DPD_UsuarioPresenteNombre AS UsuarioPresenteNombre,
                                            DPD_UsuarioPresenteTipoDni AS UsuarioPresenteTipoDni,
                                            DPD_UsuarioPresenteDni AS UsuarioPresenteDni,
                                            DPD_UsuarioPresenteParentesco AS UsuarioPresenteParentesco,

                                            DPD_Realizado AS Realizado,
                                            DPD_Observacion AS Observacion,
                                            DPD_MotivoNoRealizado AS MotivoNoRealizado,
                                            date_format(DPD_HoraInicioDigitacion, '%d/%m/%Y %H:%i:%s') AS HoraInicioDigitacion,
                                            date_format(DPD_HoraFinDigitacion, '%d/%m/%Y %H:%i:%s') AS HoraFinDigitacion,
                                            date_format(DPD_Fecha, '%d/%m/%Y') AS FechaRegistro,
                                            date_format(DPD_FechaActualizacion, '%d/%m/%Y') AS FechaActualizacion,
                                            DPD_SincronizarDoc AS SincronizarDoc,
                                            DPD_CodigoDoc AS CodigoDoc 
                                      FROM D_Produccion 
                                      WHERE DPD_Id=@id ";
                    // The int id is bound with a VarChar parameter type, the same way as in
                    // GetBySuministro.
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row is used to build the model.
                        if (dr.Read())
                        {
                            //Calcular el tiempo de ejecucion
                            string tiempoEjecucion = string.Empty;
                            // An empty value (a NULL from the database) or a MySQL zero date in
                            // either text form means typing never started, and an empty end means
                            // it never finished. In either case the duration stays empty and the
                            // placeholders below are used.
                            if (dr["HoraInicioDigitacion"].ToString() != string.Empty && dr["HoraInicioDigitacion"].ToString() != "00/00/0000 00:00:00" && dr["HoraInicioDigitacion"].ToString() != "0000-00-00 00:00:00" && dr["HoraFinDigitacion"].ToString() != string.Empty)
                            {
                                // DateTime.Parse reads the text with the current culture. Under a
                                // month-first culture, a day above 12 in the first position throws
                                // FormatException, and lower days are read with day and month
                                // swapped.
                                DateTime horaInicio = DateTime.Parse(dr["HoraInicioDigitacion"].ToString());
                                DateTime horaFin = DateTime.Parse(dr["HoraFinDigitacion"].ToString());

                                // The end minus the start. If the end comes before the start, the
                                // span is negative, so Days is not positive and no day prefix is
                                // added, and each component prints with a minus sign.
                                TimeSpan diferenciaHora = horaFin - horaInicio;

                                // The day prefix appears only for spans of at least 24 hours.
                                string timeFormatDias = diferenciaHora.Days > 0 ? diferenciaHora.Days.ToString() + " día(s) " : string.Empty;
                                // The parts are not zero-padded. For example, a start of 08:15:00
                                // and an end the next day at 10:20:05 give a span of 1.02:05:05,
                                // which becomes "1 día(s) 2:5:5". A span of 2 minutes 5 seconds
                                // gives "0:2:5".
                                string timeFormat = diferenciaHora.Hours.ToString() + ":" + diferenciaHora.Minutes.ToString() + ":" + diferenciaHora.Seconds.ToString();

                                // A non-empty result here is what tells the initializer below to
                                // show the real start and end instead of the placeholders.
                                tiempoEjecucion = timeFormatDias + timeFormat;
                            }

                            // Only an unrecorded start or end leaves tiempoEjecucion empty. An identical
                            // start and end still yields "0:0:0" and shows the real times. The
                            // (int) casts need SuministroId and UserId to be non-NULL signed INT
                            // values, or unboxing throws InvalidCastException.
                            item = new DigitationContrasteModel
                            {
                                PdSuministroId = (int)dr["SuministroId"],
                                PdCuadrilla = dr["CuadrillaId"].ToString(),
                                PdUsuarioRegistradorId = (int)dr["UserId"],
                                PdNumeroCertificadoId = dr["NumeroCertificadoId"].ToString(),

                                PdFechaContraste = dr["FechaContraste"].ToString(),
                                PdHoraInicio = dr["HoraInicio"].ToString(),
                                PdHoraFin = dr["HoraFin"].ToString(),
                                PdInspectorNombre = dr["InspectorNombre"].ToString(),
                                PdInspectorDni = dr["InspectorDni"].ToString(),
                                PdAsistenteNombre = dr["asistenteNombre"].ToString(),
                                PdAsistenteDni = dr["asistenteDni"].ToString(),
                                PdNumeroCertificado = dr["NumeroCertificado"].ToString(),

                                PdUbicacionCajaPortamedidor = dr["UbicacionCajaPortamedidor"].ToString(),
                                PdEstadoCajaPortamedidor = dr["EstadoCajaPortamedidor"].ToString(),
                                PdTipoCajaPortamedidor = dr["TipoCajaPortamedidor"].ToString(),
                                PdPrecintoCajaPortamedidor = dr["PrecintoCajaPortamedidor"].ToString(),
                                PdProteccionCajaPortamedidor = dr["ProteccionCajaPortamedidor"].ToString(),

                                PdMarcaInstalado = dr["MarcaInstalado"].ToString(),
                                PdMarcaInstaladoAbreviatura = dr["MarcaInstaladoAbreviatura"].ToString(),
                                PdModeloInstalado = dr["ModeloInstalado"].ToString(),
                                PdClaseInstalado = dr["ClaseInstalado"].ToString(),
                                PdHilosInstalado = dr["HilosInstalado"].ToString(),
                                PdTensionInstalado = dr["TensionInstalado"].ToString(),
                                PdCorrienteMinInstalado = dr["CorrienteMinInstalado"].ToString(),
                                PdCorrienteMaxInstalado = dr["CorrienteMaxInstalado"].ToString(),
                                PdFaseInstalado = dr["FaseInstalado"].ToString(),
                                PdSerieInstalado = dr["SerieInstalado"].ToString(),
                                PdAnioFabricacionInstalado = dr["AnioFabricacionInstalado"].ToString(),

                                PdLecturaInstalado = dr["LecturaInstalado"].ToString(),

                                PdPrecintoTipoInstalado = dr["PrecintoTipoInstalado"].ToString(),
                                PdPrecintoColorInstalado = dr["PrecintoColorInstalado"].ToString(),

                                PdPrecintoInstalado1 = dr["PrecintoInstalado1"].ToString(),
                                PdPrecintoInstalado2 = dr["PrecintoInstalado2"].ToString(),
                                PdPrecintoInstalado3 = dr["PrecintoInstalado3"].ToString(),

                                PdMarcaRetirado = dr["MarcaRetirado"].ToString(),
                                PdMarcaRetiradoAbreviatura = dr["MarcaRetiradoAbreviatura"].ToString(),
                                PdModeloRetirado = dr["ModeloRetirado"].ToString(),
                                PdClaseRetirado = dr["ClaseRetirado"].ToString(),
                                PdHilosRetirado = dr["HilosRetirado"].ToString(),
                                PdTensionRetirado = dr["TensionRetirado"].ToString(),
                                PdCorrienteMinRetirado = dr["CorrienteMinRetirado"].ToString(),
                                PdCorrienteMaxRetirado = dr["CorrienteMaxRetirado"].ToString(),
                                PdFaseRetirado = dr["FaseRetirado"].ToString(),
                                PdSerieRetirado = dr["SerieRetirado"].ToString(),
                                PdAnioFabricacionRetirado = dr["AnioFabricacionRetirado"].ToString(),
                                
                                PdLecturaRetirado = dr["LecturaRetirado"].ToString(),
                                
                                PdPrecintoTipoRetirado = dr["PrecintoTipoRetirado"].ToString(),
                                PdPrecintoColorRetirado = dr["PrecintoColorRetirado"].ToString(),
                                
                                PdPrecintoRetirado1 = dr["PrecintoRetirado1"].ToString(),
                                PdPrecintoRetirado2 = dr["PrecintoRetirado2"].ToString(),
                                PdPrecintoRetirado3 = dr["PrecintoRetirado3"].ToString(),

                                PdImpedimentoCodigo = dr["CodigoImpedimento"].ToString(),
                                PdSubCodigoImpedimento1 = dr["SubCodigoImpedimento1"].ToString(),
                                PdSubCodigoImpedimento2 = dr["SubCodigoImpedimento2"].ToString(),

                                PdObservacionDatosMedidor = dr["ObservacionDatosMedidor"].ToString(),
                                PdUsuarioPresente = dr["UsuarioPresenteNombre"].ToString(),
                                PdUsuarioPresenteTipoDni = dr["UsuarioPresenteTipoDni"].ToString(),
                                PdUsuarioPresenteDni = dr["UsuarioPresenteDni"].ToString(),
                                PdUsuarioPresenteParentesco = dr["UsuarioPresenteParentesco"].ToString(),

                                PdRealizado = dr["Realizado"].ToString(),
                                PdObservacion = dr["Observacion"].ToString(),
                                PdMotivoNoRealizado = dr["MotivoNoRealizado"].ToString(),
                                PdSincronizarDoc = dr["SincronizarDoc"].ToString(),
                                PdCodigoDoc = dr["CodigoDoc"].ToString(),
                                PdHoraInicioDigitacion = tiempoEjecucion.ToString() != string.Empty ? dr["HoraInicioDigitacion"].ToString() : "Inicio no registrado",
                                PdHoraFinDigitacion = tiempoEjecucion.ToString() != string.Empty ? dr["HoraFinDigitacion"].ToString() : "Fin no registrado",
                                PdTiempoDigitacion = tiempoEjecucion.ToString() != string.Empty ? tiempoEjecucion.ToString() : "Tiempo no registrado"
                            };
                        }
                    }
                }
            }

            // Returns null when no production row has the requested DPD_Id.
            return item;
        }
        /// <summary>
        /// Checks that a certificate number is registered for a client in D_NumeroCertificado.
        /// Returns a model holding only Id (the DNC_Id), or null when the number is not registered
        /// for that client. If the pair appears more than once, only the first row's id is
        /// returned.
        /// </summary>
        public DigitationContrasteModel validateCertificado(int _idCliente, string _numeroCertificado)
        {
            // Null signals that the number is not registered for the client.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    // The client and the number must both match. A number registered only under
                    // another client returns null.
                    cmd.CommandText = @"SELECT DNC_Id AS Id FROM D_NumeroCertificado WHERE DNC_Numero=@certificado AND ACLI_Id=@cliente ";
                    // The int client id is bound with a VarChar parameter type. Because the
                    // parameters are named, the order of these two Add calls does not matter.
                    cmd.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = _idCliente;
                    cmd.Parameters.Add("@certificado", MySqlDbType.VarChar).Value = _numeroCertificado;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            item = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"]
                            };
                        }
                    }
                }
            }

            return item;
        }
        /// <summary>
        /// Counts how many production records already reference the client's certificate number.
        /// COUNT(*) always returns exactly one row, so when the query succeeds the result is never
        /// null. A CertificadoValidacion of 0 means the number is unused, and any higher value is
        /// how many times it has been used.
        /// </summary>
        public DigitationContrasteModel validateCertificadoUtilizado(int _idCliente, string _numeroCertificado)
        {
            // Stays null only if no row is read, which a COUNT query does not produce.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    // The count follows D_Produccion.DNC_Id to the certificate table, so only
                    // records linked by id are counted.
                    cmd.CommandText = @"SELECT count(*) AS Total FROM D_Produccion pd INNER JOIN D_NumeroCertificado c ON pd.DNC_Id=c.DNC_Id WHERE c.DNC_Numero=@certificado AND ACLI_Id=@cliente ";
                    cmd.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = _idCliente;
                    cmd.Parameters.Add("@certificado", MySqlDbType.VarChar).Value = _numeroCertificado;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // COUNT(*) is returned as a 64-bit integer. Parsing its text avoids the
                        // InvalidCastException a direct (int) unboxing cast would throw.
                        if (dr.Read())
                        {
                            item = new DigitationContrasteModel
                            {
                                CertificadoValidacion = int.Parse(dr["Total"].ToString())
                            };
                        }
                    }
                }
            }

            return item;
        }
        /// <summary>
        /// Loads the id and display name of a user by U_Id. Returns null when the user does not
        /// exist.
        /// </summary>
        public DigitationContrasteModel GetByUsuarioDigitador(int _idUser)
        {
            // Stays null when no user row matches.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    // The name is the first name and the paternal surname joined by a space.
                    // MySQL's CONCAT returns NULL if either part is NULL, and ToString then gives
                    // an empty name.
                    cmd.CommandText = @"SELECT U_Id AS Id, CONCAT(U_Nombre, ' ', U_ApellidoPaterno)  AS Nombre FROM U_Usuarios WHERE U_Id=@id";
                    // AddWithValue infers the parameter type from the int argument, unlike the
                    // VarChar bindings used elsewhere.
                    cmd.Parameters.AddWithValue("@id", _idUser);

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // The (int) cast needs U_Id to be a non-NULL signed INT.
                            item = new DigitationContrasteModel
                            {
                                PdUsuarioRegistradorId = (int)dr["Id"],
                                PdUsuarioRegistradorNombre = dr["Nombre"].ToString()
                            };
                        }
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// Lists crews for a client assigned on the given date, one per OAC_Id, and fills
        /// CuadrillaId rather than Id. The returned collection is never null.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByInspector(int _idCliente, string _fechaAsignada)
        {
            // The collection is created before any checks so that every exit path returns the same
            // empty-or-filled instance.
            ObservableCollection<DigitationContrasteModel> items = new ObservableCollection<DigitationContrasteModel>();

            // An unparseable date returns the empty list without opening a connection. Parsing
            // follows the current culture, so the expected text layout depends on the machine.
            if (!DateTime.TryParse(_fechaAsignada, out DateTime fechaAsignada))
            {
                return items;
            }

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // DISTINCT applies to the whole selected row, and the parentheses around
                    // ac.OAC_Id only group that expression. The name is built as "Paternal
                    // Maternal, First Second". When the second name is NULL, COALESCE drops it and
                    // its leading space, so the result is "A B, C" instead of NULL. A NULL in any
                    // other part still makes the whole name NULL, and it reads as empty. Rows are
                    // sorted by paternal surname.
                    cmd.CommandText = @"SELECT distinct(ac.OAC_Id) AS Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector FROM O_AsignacionCuadrilla ac INNER JOIN RRHH_Personal p ON ac.RRHH_Id=p.RRHH_Id WHERE ac.ACLI_Id=@cliente AND ac.OAC_FechaAsignada=@fecha ORDER BY p.RRHH_ApellidoPaterno ASC";

                    cmd.Parameters.AddWithValue("@cliente", _idCliente);
                    // Only the date part is sent, as a DateTime parameter, so any time in the
                    // input string is dropped before it is compared with OAC_FechaAsignada.
                    cmd.Parameters.AddWithValue("@fecha", fechaAsignada.Date);

                    // The try/finally makes sure the connection is closed even when the reader or
                    // an (int) cast throws.
                    try
                    {
                        using (MySqlDataReader dr = cmd.ExecuteReader())
                        {
                            // An empty result skips the loop and returns the empty collection.
                            if (dr.HasRows)
                            {
                                // Fila is a 1-based row number in the query's order. For example,
                                // the first crew by surname gets 1 and the third gets 3.
                                int index = 0;
                                while (dr.Read())
                                {
                                    index++;

                                    DigitationContrasteModel row = new DigitationContrasteModel();
                                    row.Fila = index;
                                    // The crew id goes into CuadrillaId, and Id is left at its
                                    // default. The (int) cast needs OAC_Id to be a non-NULL signed
                                    // INT.
                                    row.CuadrillaId = (int)dr["Id"];
                                    row.NombrePersonal = dr["NombreInspector"].ToString();

                                    items.Add(row);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Closes the connection inside the using block. The reader has already
                        // been disposed by this point, and disposing the connection afterwards is
                        // a no-op.
                        connection.Close();
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Lists the assistants assigned to a crew (OAC_Id) on a date, numbered with Fila in
        /// surname order. This one fills Id with the person's RRHH_Id, not CuadrillaId. The
        /// collection is never null, and it is empty when the date does not parse or nothing
        /// matches.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByAsistente(int _idCuadrilla, string _fechaAsignada)
        {
            ObservableCollection<DigitationContrasteModel> items = new ObservableCollection<DigitationContrasteModel>();

            // As in GetByInspector, a date that does not parse with the current culture returns
            // the empty list without touching the database.
            if (!DateTime.TryParse(_fechaAsignada, out DateTime fechaAsignada))
            {
                return items;
            }

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // The name is built the same way as the inspector name, with the optional
                    // second name dropped when NULL. DISTINCT removes repeated (person, name) rows
                    // when an assistant appears more than once for the crew and date.
                    cmd.CommandText = @"SELECT distinct(aa.RRHH_Id) AS Id, 
                                      CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreAsistente 
                                      FROM O_AsignacionAsistente aa 
                                      INNER JOIN RRHH_Personal p ON aa.RRHH_Id=p.RRHH_Id 
                                      WHERE aa.OAC_Id=@cuadrilla AND aa.OAA_FechaAsignada = @fecha ORDER BY p.RRHH_ApellidoPaterno ASC";

                    cmd.Parameters.AddWithValue("@cuadrilla", _idCuadrilla);
                    // Unlike GetByInspector, the date is sent as text. In a .NET custom format
                    // string, "/" is replaced by the current culture's date separator, so the text
                    // is year, month and day joined by that separator. MySQL accepts any
                    // punctuation as a date delimiter when it compares this text with
                    // OAA_FechaAsignada.
                    cmd.Parameters.AddWithValue("@fecha", fechaAsignada.ToString("yyyy/MM/dd"));

                    // The try/finally closes the connection whether reading succeeds or throws.
                    try
                    {
                        using (MySqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                // Numbering starts at 1 for each call and follows the surname
                                // ordering.
                                int index = 0;
                                while (dr.Read())
                                {
                                    index++;

                                    DigitationContrasteModel row = new DigitationContrasteModel();
                                    row.Fila = index;
                                    // The (int) cast needs RRHH_Id to be a non-NULL signed INT.
                                    row.Id = (int)dr["Id"];
                                    row.NombrePersonal = dr["NombreAsistente"].ToString();

                                    items.Add(row);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Explicit close inside the using block, so it runs on both normal and
                        // exception paths.
                        connection.Close();
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Loads one staff member by RRHH_Id and returns three forms of the name plus the DNI, or
        /// null when the id is unknown. The full form is "Paternal Maternal, First Second". The
        /// given-names form is the first name plus the optional second name. The surnames form is
        /// the two surnames separated by a space.
        /// </summary>
        public DigitationContrasteModel GetByDatosAsistente(int _idAsistente)
        {
            // Stays null when no staff row has that id.
            DigitationContrasteModel item = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    // COALESCE only protects the second name. A NULL first name or surname makes
                    // that concatenated column NULL, and it is read as an empty string.
                    cmd.CommandText = @"SELECT p.RRHH_Id AS Id, 
                                      CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), ''))  AS NombreAsistenteCompleto, 
                                      CONCAT(p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), ''))  AS NombreAsistente, 
                                      CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno)  AS ApellidoAsistente, p.RRHH_Dni AS DniAsistente 
                                      FROM RRHH_Personal p 
                                      WHERE p.RRHH_Id=@asistente";
                    // AddWithValue infers an integer parameter type from the int argument.
                    cmd.Parameters.AddWithValue("@asistente", _idAsistente);

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first row is mapped, since RRHH_Id is matched exactly.
                        if (dr.Read())
                        {
                            item = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                PdAsistenteNombreCompleto = dr["NombreAsistenteCompleto"].ToString(),
                                PdAsistenteNombre = dr["NombreAsistente"].ToString(),
                                PdAsistenteApellido = dr["ApellidoAsistente"].ToString(),
                                PdAsistenteDni = dr["DniAsistente"].ToString()
                            };
                        }
                    }
                }
            }

            // Returns null when the id is not found.
            return item;
        }
    }
}
