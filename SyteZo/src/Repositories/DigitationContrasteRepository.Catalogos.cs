/*
 * Runs the lookup and meter catalogue queries of the contraste repository against MySQL. Each
 * method takes a fresh connection from GetConnection, binds its inputs as command parameters and
 * maps result rows into new DigitationContrasteModel instances, so no state is shared between
 * calls. List methods number their items through Fila starting at 1 and return an empty
 * collection, never null, when nothing matches. The catalogue methods form a chain over
 * C_ModeloDetalle: each filters by the ids and current values that earlier steps set on the model,
 * with maximum current as an optional extra filter. No method swallows a database error; every
 * failure reaches the caller.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {

        /// <summary>
        /// Lists every crew assignment of the client, with a display name for the assigned person,
        /// sorted by paternal surname. The date string only gates the query: any value
        /// DateTime.TryParse rejects, including null or an empty string, returns the empty
        /// collection before a connection is opened.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByInspectorAllNorma(int _idCliente, string _fechaAsignada)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            if (!DateTime.TryParse(_fechaAsignada, out _))
            {
                return datos;
            }
        
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    // DISTINCT applies to the whole selected row, not just to the parenthesised
                    // id. In MySQL, CONCAT yields NULL when any argument is NULL, so the COALESCE
                    // appends a space plus the second name only when one exists. For example,
                    // surnames P and M with first name N and no second name give 'P M, N'.
                    comm.CommandText =
                        @"SELECT distinct(ac.OAC_Id) AS Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector FROM O_AsignacionCuadrilla ac INNER JOIN RRHH_Personal p ON ac.RRHH_Id=p.RRHH_Id WHERE ac.ACLI_Id = @cliente ORDER BY p.RRHH_ApellidoPaterno ASC";

                    // AddWithValue infers the parameter type from the int argument, unlike the
                    // explicitly typed parameters in the catalogue queries below.
                    comm.Parameters.AddWithValue("@cliente", _idCliente);

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            // With no rows, the loop is skipped and the caller still receives the
                            // empty collection created above.
                            if (dr.HasRows)
                            {
                                // Running position in sort order: the first row read gets Fila 1,
                                // the second Fila 2.
                                int fila = 0;

                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // The unboxing cast needs the driver to return the id as a
                                    // 32-bit signed integer; any other runtime type throws
                                    // InvalidCastException.
                                    rep.CuadrillaId = (int)dr["Id"];
                                    rep.NombrePersonal = dr["NombreInspector"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // There is no catch, so a query error still propagates; the finally only
                        // closes the connection before the using block disposes it.
                        conn.Close();
                    }
                }
            }
            
            return datos;
        }

        /// <summary>
        /// Returns the inspector details for one crew assignment, or null when the id matches no
        /// row. Every field, ids included, is stored as a string. The name is given three ways: in
        /// full as surnames then names, given names alone and surnames alone, using the same NULL
        /// handling for the second name as the inspector list.
        /// </summary>
        public DigitationContrasteModel GetByCuadrillaPersonal(int _idCuadrilla)
        {
            DigitationContrasteModel datos = null;

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =
                        @"SELECT ac.OAC_Id AS Id, ac.RRHH_Id AS IdInspector, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), ''))  AS NombreInspectorCompleto, CONCAT(p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), ''))  AS NombreInspector, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno)  AS ApellidoInspector, p.RRHH_Dni AS DniInspector FROM (O_AsignacionCuadrilla ac INNER JOIN RRHH_Personal p ON ac.RRHH_Id=p.RRHH_Id) WHERE ac.OAC_Id=@cuadrilla";

                    // Unlike the other methods here, there is no try/finally; the using blocks
                    // alone release the reader and connection if the query fails.
                    comm.Parameters.AddWithValue("@cuadrilla", _idCuadrilla);

                    using (MySqlDataReader dr = comm.ExecuteReader())
                    {
                        // Only the first row is read; any further rows for the same id are
                        // ignored.
                        if (dr.Read())
                        {
                            // ToString on a DBNull value gives an empty string, so a NULL column
                            // such as a missing DNI becomes "" instead of throwing.
                            datos = new DigitationContrasteModel
                            {
                                PdCuadrilla = (dr["Id"].ToString()),
                                PdInspectorId = (dr["IdInspector"].ToString()),
                                PdInspectorNombreCompleto = (dr["NombreInspectorCompleto"].ToString()),
                                PdInspectorNombre = (dr["NombreInspector"].ToString()),
                                PdInspectorApellido = (dr["ApellidoInspector"].ToString()),
                                PdInspectorDni = (dr["DniInspector"].ToString())
                            };
                        }
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Returns the materials recorded as used for a production, ordered by used-material row
        /// id, each with the subcategory of its AL_Material row. The inner join drops any used row
        /// whose material id has no AL_Material match.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByProduccionMateriales(int idProduccion)
        {
            ObservableCollection<DigitationContrasteModel> materialesLista = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =

                        @"
                                        SELECT 
                                            mu.ALM_Id AS Id, 
                                            mu.DMU_Cantidad AS CantidadUtilizada, mu.DMU_Tipo AS Tipo, 
                                            m.ALS_Id AS Subcategoria 
                                        FROM D_MaterialUtilizado AS mu 
                                        INNER JOIN AL_Material AS m ON m.ALM_Id = mu.ALM_Id  
                                        WHERE mu.DPD_Id = @idProduccion 
                                        ORDER BY mu.DMU_Id ASC";

                    comm.Parameters.AddWithValue("@idProduccion", idProduccion);


                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // GetInt32 and GetDouble read typed values by column name and
                                // throw on NULL, so one used row with a NULL quantity or
                                // subcategory aborts the whole list. Tipo goes through ToString
                                // and tolerates NULL.
                                DigitationContrasteModel materiales = new DigitationContrasteModel
                                {
                                    MaterialId = dr.GetInt32("Id"),
                                    MaterialCantidad = dr.GetDouble("CantidadUtilizada"),
                                    MaterialTipo = dr["Tipo"].ToString(),
                                    SubcategoriaId = dr.GetInt32("Subcategoria")
                                };


                                materialesLista.Add(materiales);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logs the message to the console, then throw; rethrows the same exception
                        // with its original stack trace.
                        Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                        throw;
                    }
                }
            }


            return materialesLista;
        }

        /// <summary>
        /// Returns the recovered materials of a production, ordered by recovery row id. The join
        /// with AL_SubCategoria selects no columns; it only drops rows whose subcategory id has no
        /// AL_SubCategoria row.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByProduccionMaterialesRecupero(int idProduccion)
        {
            ObservableCollection<DigitationContrasteModel> materialesLista = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =

                        @"
                                        SELECT 
                                            mr.DMR_Index AS myIndex, mr.DMR_Nombre AS Nombre, 
                                            mr.DMR_Cantidad AS CantidadRecuperada, 
                                            mr.ALS_Id AS Subcategoria 
                                        FROM D_MaterialRecupero AS mr 
                                        INNER JOIN AL_SubCategoria AS s ON s.ALS_Id = mr.ALS_Id  
                                        WHERE mr.DPD_Id = @idProduccion 
                                        ORDER BY mr.DMR_Id ASC";

                    comm.Parameters.AddWithValue("@idProduccion", idProduccion);


                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
  
                                // The recovered quantity is read with GetInt32 into the same
                                // MaterialCantidad property that the used-material list fills with
                                // GetDouble. MaterialId is not set, because recovered rows are
                                // identified by production and subcategory, as in
                                // DeleteMaterialRecuperado.
                                DigitationContrasteModel materiales = new DigitationContrasteModel
                                {
                                    MaterialCantidad = dr.GetInt32("CantidadRecuperada"),
                                    MaterialIndex = dr["myIndex"].ToString(),
                                    Material = dr["Nombre"].ToString(),
                                    SubcategoriaId = dr.GetInt32("Subcategoria")
                                };


                                materialesLista.Add(materiales);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Same log-and-rethrow as the used-material list; the caller receives the
                        // exception unchanged.
                        Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                        throw;
                    }
                }
            }


            return materialesLista;
        }

        /// <summary>
        /// First step of the catalogue chain: brands registered for one equipment type. Both dates
        /// are converted with ToString, so when the driver returns DateTime values their text
        /// follows the current culture.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByMarca(int tipoEquipo)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =
                        @"SELECT DISTINCT ma.CM_Id AS Id, ma.CM_Marca AS Marca, ma.CM_Abreviatura AS Abreviatura, 
                                      ma.CM_FechaActualizacion AS FechaActualizacion, ma.CM_Fecha AS Fecha 
                                      FROM C_Marca ma 
                                      WHERE ma.AEQT_Id=@tipoEquipo";

                    // The parameter is declared as Int32 explicitly rather than inferred from the
                    // value.
                    comm.Parameters.Add("@tipoEquipo", MySqlDbType.Int32).Value = tipoEquipo;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // The MarcaId set here is the only property GetByModelo reads
                                    // from the item passed to it.
                                    rep.MarcaId = (int)dr["Id"];
                                    rep.Marca = dr["Marca"].ToString();
                                    rep.Abreviatura = dr["Abreviatura"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Second step: models of the brand in _parametros.MarcaId; no other property of the model
        /// is read. The inner join filters on the brand id, so a brand without models yields an
        /// empty collection.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByModelo(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =
                        @"SELECT DISTINCT mo.CMO_Id AS Id, mo.CMO_Modelo AS Modelo, 
                                        mo.CMO_FechaActualizacion AS FechaActualizacion, mo.CMO_Fecha AS Fecha 
                                        FROM (C_Marca ma 
                                        INNER JOIN C_Modelo mo ON ma.CM_Id=mo.CM_Id) 
                                        WHERE ma.CM_Id=@marca";

                    comm.Parameters.Add("@marca", MySqlDbType.Int32).Value = _parametros.MarcaId;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // ModeloId is the key every later step uses to filter
                                    // C_ModeloDetalle.
                                    rep.ModeloId = (int)dr["Id"];
                                    rep.Modelo = dr["Modelo"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Third step: minimum current values found in C_ModeloDetalle for the chosen model.
        /// DISTINCT covers the current and both dates together, so a current stored on detail rows
        /// with different dates appears once per distinct date pair.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByCorrienteMin(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =
                       @"SELECT DISTINCT md.CMOD_CorrienteMin AS CorrienteMin, 
                                        md.CMOD_FechaActualizacion AS FechaActualizacion, md.CMOD_Fecha AS Fecha 
                                        FROM C_ModeloDetalle md 
                                        WHERE md.CMO_Id=@modelo ";

                    comm.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // Both the id and the display value hold the current as text;
                                    // later steps send it back as a VarChar parameter, not as a
                                    // number.
                                    rep.CorrienteMinId = (dr["CorrienteMin"].ToString());
                                    rep.CorrienteMin = dr["CorrienteMin"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Fourth step: maximum currents for the chosen model and minimum current. The following
        /// steps add the maximum-current filter only when CorrienteMax is set and non-empty on the
        /// model passed to them.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByCorrienteMax(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    comm.CommandText =
                        @"SELECT DISTINCT md.CMOD_CorrienteMax AS CorrienteMax, 
                                        md.CMOD_FechaActualizacion AS FechaActualizacion, md.CMOD_Fecha AS Fecha 
                                        FROM C_ModeloDetalle md
                                        WHERE md.CMO_Id=@modelo 
                                             AND md.CMOD_CorrienteMin=@corrienteMin";

                    comm.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    // The minimum current is bound as text, exactly as GetByCorrienteMin returned
                    // it.
                    comm.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    rep.CorrienteMaxId = (dr["CorrienteMax"].ToString());
                                    rep.CorrienteMax = dr["CorrienteMax"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Fifth step: wire counts for the model and minimum current, optionally narrowed by
        /// maximum current. With ModeloId 7, CorrienteMin "5" and an empty CorrienteMax, the filter
        /// is just CMO_Id = 7 AND CMOD_CorrienteMin = '5', so the wire options of every maximum
        /// current under that pair are returned together.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByHilos(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    string validacionCorriente = string.Empty;

                    // The optional clause and its parameter are added together, so the command
                    // text never refers to an unbound @corrienteMax. Parameters may be added
                    // before CommandText is assigned.
                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        validacionCorriente = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        comm.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }


                    // Only the constant clause text is concatenated into the SQL; the current
                    // value itself is passed as a parameter.
                    comm.CommandText =
                       @"SELECT DISTINCT md.CH_Id AS Id, h.CH_Hilos AS Hilos, 
                                       md.CMOD_FechaActualizacion AS FechaActualizacion, md.CMOD_Fecha AS Fecha 
                                       FROM C_ModeloDetalle md 
                                       INNER JOIN C_Hilos h ON md.CH_Id=h.CH_Id 
                                       WHERE md.CMO_Id=@modelo AND 
                                             md.CMOD_CorrienteMin=@CorrienteMin " + validacionCorriente + "";

                    comm.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    comm.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // HilosId is read directly by GetByFase and GetByClase as a
                                    // filter value.
                                    rep.HilosId = (int)dr["Id"];
                                    rep.Hilos = dr["Hilos"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Sixth step: phases for the chosen model, wires and minimum current, with the same
        /// optional maximum-current filter as GetByHilos. HilosId must come from a GetByHilos item,
        /// because it is compared directly with CH_Id.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByFase(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    string validacionCorriente = string.Empty;

                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        validacionCorriente = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        comm.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }

                    comm.CommandText =
                       @"SELECT DISTINCT md.CFS_Id AS Id, f.CFS_Fase AS Fase, 
                                               md.CMOD_FechaActualizacion AS FechaActualizacion, md.CMOD_Fecha AS Fecha 
                                        FROM C_ModeloDetalle md 
                                        INNER JOIN C_Fase f ON md.CFS_Id=f.CFS_Id 
                                        WHERE md.CMO_Id = @modelo
                                              AND md.CH_Id = @hilos
                                              AND md.CMOD_CorrienteMin = @corrienteMin
                                              " + validacionCorriente + "";

                    comm.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    comm.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;
                    comm.Parameters.Add("@hilos", MySqlDbType.Int32).Value = _parametros.HilosId;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    // FaseId is the extra filter GetByClase adds on top of these
                                    // conditions.
                                    rep.FaseId = (int)dr["Id"];
                                    rep.Fase = dr["Fase"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Last step: precision classes for the full set of choices, adding FaseId to the GetByFase
        /// filters. With an empty CorrienteMax, the classes under every maximum current for those
        /// choices are merged into one list.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByClase(DigitationContrasteModel _parametros)
        {
            ObservableCollection<DigitationContrasteModel> datos = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    string validacionCorriente = string.Empty;

                    if (!string.IsNullOrEmpty(_parametros.CorrienteMax))
                    {
                        validacionCorriente = " AND md.CMOD_CorrienteMax = @corrienteMax ";
                        comm.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = _parametros.CorrienteMax;
                    }

                    comm.CommandText =
                       @"SELECT DISTINCT md.CCP_Id AS Id, cp.CCP_ClasePrecision AS Clase, 
                                               md.CMOD_FechaActualizacion AS FechaActualizacion, md.CMOD_Fecha AS Fecha 
                                        FROM C_ModeloDetalle md 
                                        INNER JOIN C_ClasePrecision cp ON md.CCP_Id=cp.CCP_Id 
                                        WHERE md.CMO_Id = @modelo 
                                              AND md.CH_Id = @hilos 
                                              AND md.CMOD_CorrienteMin = @corrienteMin 
                                              AND md.CFS_Id=@fase  
                                              " + validacionCorriente + "";

                    comm.Parameters.Add("@modelo", MySqlDbType.Int32).Value = _parametros.ModeloId;
                    comm.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = _parametros.CorrienteMin;
                    comm.Parameters.Add("@hilos", MySqlDbType.Int32).Value = _parametros.HilosId;
                    comm.Parameters.Add("@fase", MySqlDbType.Int32).Value = _parametros.FaseId;

                    try
                    {
                        using (MySqlDataReader dr = comm.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila++;
                                    DigitationContrasteModel rep = new DigitationContrasteModel();
                                    rep.Fila = fila;
                                    rep.ClaseId = (int)dr["Id"];
                                    rep.Clase = dr["Clase"].ToString();
                                    rep.FechaActualizacion = dr["FechaActualizacion"].ToString();
                                    rep.FechaRegistro = dr["Fecha"].ToString();
                                    datos.Add(rep);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return datos;
        }

        /// <summary>
        /// Reports whether the serial appears in any serial import whose client warehouse belongs
        /// to the project. The inputs are also written to the console on every call.
        /// </summary>
        public bool ValidateSerieAlmacen0(string serie, int idProyecto)
        {
            bool tuplaEncontrada;

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand comm = new MySqlCommand())
                {
                    conn.Open();
                    comm.Connection = conn;
                    Console.WriteLine("idproyecto: " + idProyecto.ToString());
                    Console.WriteLine("serie: " + serie);

                    comm.CommandText =
                        @" 
                                        SELECT * 
                                        FROM AL_MaterialSerie ms 
                                        INNER JOIN AL_MaterialSerieImport im ON im.ALMI_Id=ms.ALMI_Id 
                                        INNER JOIN AL_AlmacenCliente ac ON ac.ALA_Id=im.ALA_Id 
                                        WHERE ms.ALMS_Serie=@serie AND ac.ALP_Id=@proyecto";
                    comm.Parameters.Add("@serie", MySqlDbType.VarChar).Value = serie;
                    // The integer project id is bound as a VarChar parameter, so the comparison
                    // with ALP_Id relies on MySQL converting between text and number.
                    comm.Parameters.Add("@proyecto", MySqlDbType.VarChar).Value = idProyecto;

                    // ExecuteScalar returns the first column of the first row, or null when there
                    // are no rows. A row whose first column is NULL comes back as DBNull.Value,
                    // which is not null and so still counts as found.
                    var result = comm.ExecuteScalar();
                    // null maps to 0 and anything else to 1, so the result is true exactly when at
                    // least one row matched.
                    tuplaEncontrada = (result == null ? 0 : 1) > 0;

                }
            }
            return tuplaEncontrada;
        }
    }
}
