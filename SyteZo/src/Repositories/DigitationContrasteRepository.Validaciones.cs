/*
 * Checks entered meter and seal data against the MySQL database, one query per method, on a fresh
 * connection from GetConnection that the using blocks dispose when the method ends. The serie
 * checks look a serial up in warehouse stock, in crew assignments or in production records, for a
 * given project or client. The catalogue checks form a chain: brand, model, minimum current,
 * maximum current, wires, phase and precision class. Each later query filters by the ids that
 * earlier steps resolve, so a caller has to fill MarcaId, ModeloId, HilosId and FaseId in that
 * order. Lookups that return a model give null when no row matches.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Data;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
        /// <summary>
        /// Reports whether the serial exists in the client warehouse stock of the given project for
        /// the given material. It joins the serial to its import batch and that batch to the
        /// warehouse record that carries the project and material ids. ExecuteScalar yields the
        /// first column of the first row or null when the join finds nothing, so any matching row
        /// gives true. The project id and serial are written to the console before the query runs.
        /// </summary>
        public bool ValidateSerieAlmacen(string serie, int idProyecto, string idMaterial)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;
                    Console.WriteLine("idproyecto: " + idProyecto);
                    Console.WriteLine("serie: " + serie);

                    // The three inner joins mean that a serial whose import batch or warehouse
                    // record is absent does not count as present.
                    cmd.CommandText = @"
                                        SELECT * 
                                        FROM AL_MaterialSerie ms 
                                        INNER JOIN AL_MaterialSerieImport im ON im.ALMI_Id=ms.ALMI_Id 
                                        INNER JOIN AL_AlmacenCliente ac ON ac.ALA_Id=im.ALA_Id 
                                        WHERE ms.ALMS_Serie=@serie AND ac.ALP_Id=@idProyecto AND ac.ALM_Id=@idMaterial";
                    cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    cmd.Parameters.Add("@idProyecto", MySqlDbType.VarChar).Value = idProyecto;
                    cmd.Parameters.Add("@idMaterial", MySqlDbType.VarChar).Value = idMaterial;
                    // ExecuteScalar returns null only when there are no rows, so this comparison
                    // turns "at least one match" into true.
                    return cmd.ExecuteScalar() != null;
                }
            }
        }

        /// <summary>
        /// Finds the material id for a serial within a project and returns it in the Id of a new
        /// model, or null when none is found. Unlike ValidateSerieAlmacen, it takes no material and
        /// reads the material from the warehouse record. It also skips serials that are already
        /// installed in a production other than idProduccion.
        /// </summary>
        public DigitationContrasteModel GetIdMaterial(string serie, int idProyecto, int idProduccion)
        {
            DigitationContrasteModel result = null;

            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand cmd = new MySqlCommand())
            {
                connection.Open();
                cmd.Connection = connection;

                // The empty string assigned here is replaced at once, so the NOT EXISTS clause is
                // always added to the query.
                string validacionUnicaSerie = string.Empty;

                // Excluye casos donde la serie ya esté instalada en otra producción
                validacionUnicaSerie = @" AND NOT EXISTS (
                                              SELECT 1
                                              FROM D_Produccion pd
                                              WHERE pd.DPD_Id<>@idProduccion AND pd.DPD_SerieInstalado = @serie 
                                          ) ";

                // Example: with idProduccion 10, a serial recorded as installed in production 10
                // still matches, because that is the one being edited, but the same serial
                // installed in production 12 makes NOT EXISTS false and gives no row. LIMIT 1
                // keeps at most one material when several warehouse rows match.
                cmd.CommandText = @"
                                        SELECT ac.ALM_Id AS IdMaterial
                                        FROM AL_MaterialSerie ms
                                        INNER JOIN AL_MaterialSerieImport im ON im.ALMI_Id = ms.ALMI_Id
                                        INNER JOIN AL_AlmacenCliente ac ON ac.ALA_Id = im.ALA_Id
                                        WHERE ms.ALMS_Serie = @serie 
                                          AND ac.ALP_Id = @proyecto 
                                          " + validacionUnicaSerie + @"
                                        LIMIT 1;
                                    ";

                // These names have to match the placeholders in the SQL above, including
                // @idProduccion inside the appended clause.
                cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                cmd.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = idProyecto;
                cmd.Parameters.Add("@idProduccion", MySqlDbType.Int32).Value = idProduccion;

                using (MySqlDataReader dr = cmd.ExecuteReader())
                {
                    // Only the first row is read, and with LIMIT 1 there is at most one anyway.
                    if (dr.Read())
                    {
                        result = new DigitationContrasteModel
                        {
                            Id = dr.GetInt32("IdMaterial")
                        };
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Looks up which crew member the serial of this material was assigned to for the client.
        /// It returns their personnel id, the serial's row id, the crew assignment id and a
        /// formatted name, or null when there is no assignment. The join runs from the serial
        /// through its assignment id to the material assignment and the crew assignment, and the
        /// client filter sits on the crew assignment.
        /// </summary>
        public DigitationContrasteModel ValidateSerieAsignada(string serie, int idCliente, string idMaterial)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // The name is built as paternal surname, maternal surname, a comma, then the
                    // given name. COALESCE is there because CONCAT returns NULL when any part is
                    // NULL, so a missing second given name adds nothing and does not blank the
                    // whole name. For example, PATERNO, MATERNO, NOMBRE and NULL give "PATERNO
                    // MATERNO, NOMBRE".
                    cmd.CommandText = @"
                                        SELECT acd.RRHH_Id AS Id, ms.ALMS_Id AS IdSerie, acd.OAC_Id AS IdCuadrilla,  
                                        CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector 
                                        FROM AL_MaterialSerie ms 
                                        INNER JOIN AL_MaterialSerieImport im ON im.ALMI_Id=ms.ALMI_Id 
                                        INNER JOIN AL_AlmacenCliente ac ON ac.ALA_Id=im.ALA_Id 
                                        INNER JOIN O_AsignacionMateriales am ON am.ALSA_Id=ms.ALSA_Id 
                                        INNER JOIN O_AsignacionCuadrilla acd ON acd.OAC_Id=am.OAC_Id 
                                        INNER JOIN RRHH_Personal p ON p.RRHH_Id=acd.RRHH_Id 
                                        WHERE ms.ALMS_Serie=@serie AND acd.ACLI_Id=@idCliente AND ac.ALM_Id=@idMaterial";

                    cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    cmd.Parameters.Add("@idCliente", MySqlDbType.VarChar).Value = idCliente;
                    cmd.Parameters.Add("@idMaterial", MySqlDbType.VarChar).Value = idMaterial;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // When several assignments match, only the first row returned is used,
                        // since the query has no ORDER BY or LIMIT.
                        if (dr.Read())
                        {
                            // The direct (int) casts expect Id, IdSerie and IdCuadrilla to come
                            // back as non-NULL 32-bit integers.
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                IdSerie = (int)dr["IdSerie"],
                                PdInspectorNombre = dr["NombreInspector"].ToString(),
                                CuadrillaId = (int)dr["IdCuadrilla"]
                            };
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Looks for a production record where this serial is the installed meter of this material
        /// for the client. It returns the production id, the supply number from the linked
        /// schedule, the contrast date as text, the technician id and the name, or null when there
        /// is none. The crew assignment links the production to the client and to the person whose
        /// name is returned.
        /// </summary>
        public DigitationContrasteModel ValidateSerieProduccion(string serie, int idCliente, string idMaterial)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // date_format with '%d/%m/%Y' returns the contrast date as a
                    // day/month/four-digit-year string. The model stores it as text rather than as
                    // a DateTime.
                    cmd.CommandText = @"
                                        SELECT pd.DPD_Id AS Id, pr.DPR_Suministro AS Suministro, date_format(DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                        acd.RRHH_Id AS IdTecnico,  
                                        CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector 
                                        FROM O_AsignacionCuadrilla acd  
                                        INNER JOIN RRHH_Personal p ON p.RRHH_Id=acd.RRHH_Id 
                                        INNER JOIN D_Produccion pd ON pd.OAC_Id=acd.OAC_Id 
                                        INNER JOIN D_Programacion pr ON pr.DPR_Id=pd.DPR_Id 
                                        WHERE pd.DPD_SerieInstalado=@serie AND acd.ACLI_Id=@idCliente AND pd.ALM_IdInstalado=@idMaterial";

                    cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    cmd.Parameters.Add("@idCliente", MySqlDbType.VarChar).Value = idCliente;
                    cmd.Parameters.Add("@idMaterial", MySqlDbType.VarChar).Value = idMaterial;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        // Only the first matching production is read, in whatever order the server
                        // returns the rows.
                        if (dr.Read())
                        {
                            // TecnicoId is filled with the text form of the personnel id, while
                            // the other methods store ids as int.
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                PdFechaContraste = dr["FechaContraste"].ToString(),
                                Suministro = dr["Suministro"].ToString(),
                                TecnicoId = dr["IdTecnico"].ToString(),
                                PdInspectorNombre = dr["NombreInspector"].ToString()
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup and result shape as ValidateSerieProduccion, except that the value is
        /// matched against the three installed seal columns and not the installed meter serial.
        /// There is no material filter. A hit in any one of the three slots is enough.
        /// </summary>
        public DigitationContrasteModel ValidateSerieProduccionPrecintoInstalado(string serie, int idCliente)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // The OR group is in parentheses so that the client condition applies to all
                    // three seal columns. Without the parentheses, AND would bind only to the
                    // third.
                    cmd.CommandText = @"
                                        SELECT pd.DPD_Id AS Id, pr.DPR_Suministro AS Suministro, date_format(DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                        acd.RRHH_Id AS IdTecnico,  
                                        CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector 
                                        FROM O_AsignacionCuadrilla acd  
                                        INNER JOIN RRHH_Personal p ON p.RRHH_Id=acd.RRHH_Id 
                                        INNER JOIN D_Produccion pd ON pd.OAC_Id=acd.OAC_Id 
                                        INNER JOIN D_Programacion pr ON pr.DPR_Id=pd.DPR_Id 
                                        WHERE (pd.DPD_PrecintoInstalado1=@serie OR pd.DPD_PrecintoInstalado2=@serie OR pd.DPD_PrecintoInstalado3=@serie) 
                                        AND acd.ACLI_Id=@idCliente ";

                    // The same @serie value is compared with all three seal columns.
                    cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    cmd.Parameters.Add("@idCliente", MySqlDbType.VarChar).Value = idCliente;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                PdFechaContraste = dr["FechaContraste"].ToString(),
                                Suministro = dr["Suministro"].ToString(),
                                TecnicoId = dr["IdTecnico"].ToString(),
                                PdInspectorNombre = dr["NombreInspector"].ToString()
                            };
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mirrors ValidateSerieProduccionPrecintoInstalado but checks the three removed seal
        /// columns. It reports the first production, for this client, that recorded the value as a
        /// removed seal.
        /// </summary>
        public DigitationContrasteModel ValidateSerieProduccionPrecintoRetirado(string serie, int idCliente)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // Apart from the removed seal columns in the WHERE clause, this SQL is the
                    // same as the installed seal query, so both methods return the same fields.
                    cmd.CommandText = @"
                                        SELECT pd.DPD_Id AS Id, pr.DPR_Suministro AS Suministro, date_format(DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                        acd.RRHH_Id AS IdTecnico,  
                                        CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector 
                                        FROM O_AsignacionCuadrilla acd  
                                        INNER JOIN RRHH_Personal p ON p.RRHH_Id=acd.RRHH_Id 
                                        INNER JOIN D_Produccion pd ON pd.OAC_Id=acd.OAC_Id 
                                        INNER JOIN D_Programacion pr ON pr.DPR_Id=pd.DPR_Id 
                                        WHERE (pd.DPD_PrecintoRetirado1=@serie OR pd.DPD_PrecintoRetirado2=@serie OR pd.DPD_PrecintoRetirado3=@serie) 
                                        AND acd.ACLI_Id=@idCliente ";

                    // As in the other client queries, the client id is passed as a VarChar
                    // parameter and compared with the ACLI_Id column.
                    cmd.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    cmd.Parameters.Add("@idCliente", MySqlDbType.VarChar).Value = idCliente;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                PdFechaContraste = dr["FechaContraste"].ToString(),
                                Suministro = dr["Suministro"].ToString(),
                                TecnicoId = dr["IdTecnico"].ToString(),
                                PdInspectorNombre = dr["NombreInspector"].ToString()
                            };
                        }
                    }
                }
            }
            return result;
        }


        /// <summary>
        /// Resolves the brand text in _parametros.Marca to a brand row by searching abbreviations,
        /// only among rows whose AEQT_Id is 1. It returns the brand id, name and abbreviation, or
        /// null when none contains the text.
        /// </summary>
        public DigitationContrasteModel validateMarca(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // Sorting the abbreviations in descending order and taking LIMIT 1 picks the
                    // match that sorts last. For example, if "AB" and "ABC" both contain "AB",
                    // "ABC" is returned.
                    cmd.CommandText = @"SELECT CM_Id AS Id, CM_Marca AS Nombre, CM_Abreviatura AS Abreviatura 
                                       FROM C_Marca 
                                       WHERE AEQT_Id=1 AND CM_Abreviatura LIKE @dataSearch  
                                       ORDER BY CM_Abreviatura DESC 
                                       Limit 1";

                    // The search value is wrapped in % so it matches anywhere in the abbreviation.
                    // If Marca is null, the concatenation gives "%%", which matches every non-NULL
                    // abbreviation.
                    cmd.Parameters.Add("@dataSearch", MySqlDbType.VarChar).Value = "%" + _parametros.Marca + "%";

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                Marca = dr["Nombre"].ToString(),
                                MarcaAbreviatura = dr["Abreviatura"].ToString()
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the model text within one brand and returns the model id and name, or null. It
        /// filters by _parametros.MarcaId, so the brand has to be resolved first.
        /// </summary>
        public DigitationContrasteModel validateModelo(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // Ascending order with LIMIT 1 returns the alphabetically first model name
                    // that contains the search text.
                    cmd.CommandText = @"
                                        SELECT CMO_Id AS Id, CMO_Modelo AS Nombre
                                        FROM C_Modelo
                                        WHERE CM_Id = @marca 
                                              AND CMO_Modelo LIKE @modelo
                                        ORDER BY CMO_Modelo ASC
                                        LIMIT 1";

                    // MarcaId is sent as a VarChar parameter and compared with CM_Id.
                    cmd.Parameters.Add("@marca", MySqlDbType.VarChar).Value = _parametros.MarcaId;
                    // Substring match: a Modelo of "10" would match any model name that contains
                    // "10".
                    cmd.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = "%" + _parametros.Modelo + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                Modelo = dr["Nombre"].ToString()
                            };
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the minimum current for the model in _parametros.ModeloId by substring match on
        /// the detail rows. Only CorrienteMin is set in the returned model, with no Id, and null
        /// means no match.
        /// </summary>
        public DigitationContrasteModel validateCorrienteMin(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // Several detail rows can share the same model, so ORDER BY with LIMIT 1
                    // returns the lowest matching minimum current, using the column's own
                    // ordering.
                    cmd.CommandText = @"SELECT md.CMOD_CorrienteMin AS Nombre 
                                        FROM C_ModeloDetalle md 
                                        WHERE md.CMO_Id=@modelo AND  md.CMOD_CorrienteMin LIKE @corrienteMin  
                                        ORDER BY md.CMOD_CorrienteMin ASC 
                                        LIMIT 1";

                    // AddWithValue infers the parameter type from the ModeloId value, unlike the
                    // explicit types used elsewhere.
                    cmd.Parameters.AddWithValue("@modelo", _parametros.ModeloId);
                    cmd.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = "%" + _parametros.CorrienteMin + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                CorrienteMin = dr["Nombre"].ToString(),
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the maximum current for the model. The minimum current has to match exactly, so
        /// CorrienteMin should already hold the value that validateCorrienteMin returned, not the
        /// raw user text. Only CorrienteMax is set in the result.
        /// </summary>
        public DigitationContrasteModel validateCorrienteMax(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    // Only the maximum current uses LIKE here, while the model and minimum current
                    // are equality filters.
                    cmd.CommandText = @"SELECT md.CMOD_CorrienteMax AS Nombre 
                                        FROM C_ModeloDetalle md 
                                        WHERE md.CMO_Id=@modelo AND md.CMOD_CorrienteMin=@CorrienteMin AND 
                                        md.CMOD_CorrienteMax LIKE @corrienteMax  
                                        ORDER BY md.CMOD_CorrienteMax ASC 
                                        LIMIT 1";

                    cmd.Parameters.AddWithValue("@modelo", _parametros.ModeloId);
                    // The placeholder in the SQL is written @CorrienteMin while the parameter is
                    // added as @corrienteMin. The same pairing appears in the hilos, fase and
                    // clase queries.
                    cmd.Parameters.AddWithValue("@corrienteMin", _parametros.CorrienteMin);
                    // Wrapping in % makes this a substring match. For example, "60" matches a
                    // stored maximum of "60" or "160".
                    cmd.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = "%" + _parametros.CorrienteMax + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                CorrienteMax = dr["Nombre"].ToString(),
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the wire count option for a model and minimum current, and narrows by maximum
        /// current only when one is supplied. It returns the wire id and label, or null.
        /// </summary>
        public DigitationContrasteModel validateHilos(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    string condicionCorrienteMax = string.Empty;

                    // A null or empty CorrienteMax leaves the condition out, so any maximum
                    // current is accepted. In that case the @corrienteMax parameter is not added
                    // either.
                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        condicionCorrienteMax = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        // Adding this parameter before CommandText is set is fine, because
                        // parameters are bound only when the command executes.
                        cmd.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }

                    // DISTINCT removes repeated wire rows, since several detail rows can point to
                    // the same wire entry. LIMIT 1 then keeps the alphabetically first match.
                    cmd.CommandText = @"SELECT DISTINCT h.CH_Id AS Id, h.CH_Hilos AS Nombre 
                                        FROM C_ModeloDetalle md INNER JOIN C_Hilos h ON md.CH_Id=h.CH_Id 
                                        WHERE md.CMO_Id=@modelo AND 
                                              md.CMOD_CorrienteMin=@CorrienteMin AND 
                                              h.CH_Hilos LIKE @hilos 
                                              " + condicionCorrienteMax + @"
                                        ORDER BY h.CH_Hilos ASC 
                                        LIMIT 1";

                    // ModeloId is bound as Int32 here, while validateModelo passed its brand
                    // filter as VarChar.
                    cmd.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    cmd.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;
                    cmd.Parameters.Add("@hilos", MySqlDbType.VarChar).Value = "%" + _parametros.Hilos + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                Hilos = dr["Nombre"].ToString(),
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Resolves the phase for a model, wire id and minimum current, again narrowing by maximum
        /// current only when CorrienteMax is non-empty. HilosId should hold the Id that
        /// validateHilos returned. The result carries the phase id and label, or null.
        /// </summary>
        public DigitationContrasteModel validateFase(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    string condicionCorrienteMax = string.Empty;

                    // Same optional filter as in validateHilos: an empty maximum current widens
                    // the search to every maximum for the model.
                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        condicionCorrienteMax = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        cmd.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }

                    // The optional clause is appended after the LIKE condition and before ORDER
                    // BY. Its leading space and AND keep the SQL valid whether or not it is
                    // present.
                    cmd.CommandText = @"SELECT f.CFS_Id AS Id, f.CFS_Fase AS Nombre 
                                        FROM C_ModeloDetalle md INNER JOIN C_Fase f ON md.CFS_Id=f.CFS_Id 
                                        WHERE md.CMO_Id=@modelo AND 
                                              md.CH_Id=@hilos AND 
                                              md.CMOD_CorrienteMin=@CorrienteMin AND 
                                              f.CFS_Fase LIKE @fase  " + condicionCorrienteMax + @"
                                        ORDER BY f.CFS_Fase ASC 
                                        Limit 1";     

                    cmd.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    cmd.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;
                    // HilosId is compared with the detail row's CH_Id, so it must be the id of the
                    // wire entry and not its label.
                    cmd.Parameters.Add("@hilos", MySqlDbType.Int32).Value = _parametros.HilosId;
                    cmd.Parameters.Add("@fase", MySqlDbType.VarChar).Value = "%" + _parametros.Fase + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                Fase = dr["Nombre"].ToString(),
                            };

                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The last step of the catalogue chain: resolves the precision class for a model, wire id,
        /// phase id and minimum current, optionally with the maximum current. It returns the class
        /// id and label, or null when no detail row has that combination.
        /// </summary>
        public DigitationContrasteModel validateClase(DigitationContrasteModel _parametros)
        {
            DigitationContrasteModel result = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();
                    cmd.Connection = connection;

                    string condicionCorrienteMax = string.Empty;

                    // As in the two previous methods, the maximum current filter and its parameter
                    // are added together, and only when CorrienteMax has text.
                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        condicionCorrienteMax = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        cmd.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }

                    // Every earlier choice is an equality filter on C_ModeloDetalle, so the class
                    // has to exist on a detail row that has the same model, wires, phase and
                    // minimum current.
                    cmd.CommandText = @"SELECT cp.CCP_Id as Id, cp.CCP_ClasePrecision AS Nombre 
                                        FROM C_ModeloDetalle md INNER JOIN C_ClasePrecision cp ON md.CCP_Id=cp.CCP_Id 
                                        WHERE md.CMO_Id=@modelo AND 
                                              md.CH_Id=@hilos AND 
                                              md.CMOD_CorrienteMin=@CorrienteMin AND 
                                              md.CFS_Id=@fase AND 
                                              cp.CCP_ClasePrecision LIKE @clase 
                                              " + condicionCorrienteMax + @"
                                        ORDER BY cp.CCP_ClasePrecision ASC 
                                        LIMIT 1";

                    cmd.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    cmd.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;
                    cmd.Parameters.Add("@hilos", MySqlDbType.Int32).Value = _parametros.HilosId;
                    // FaseId is matched against md.CFS_Id, so it should be the Id that
                    // validateFase returned.
                    cmd.Parameters.Add("@fase", MySqlDbType.Int32).Value = _parametros.FaseId;
                    // The class text is matched as a substring. An empty Clase gives "%%", which
                    // returns the alphabetically first class allowed by the other filters.
                    cmd.Parameters.Add("@clase", MySqlDbType.VarChar).Value = "%" + _parametros.Clase + "%";
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationContrasteModel
                            {
                                Id = (int)dr["Id"],
                                Clase = dr["Nombre"].ToString(),
                            };

                        }
                    }
                }
            }
            return result;
        }
    }
}
