/*
 * Reads and writes assistant assignments in MySQL. An assistant is attached to a crew row
 * (O_AsignacionCuadrilla) for a given date. The methods list one year's assignments, offer the
 * inspectors and the free assistants to choose from, and look up a person's DNI or crew id. They
 * also test whether an assignment or crew already exists and insert new assignments. Each method
 * opens its own connection through GetConnection and disposes it before returning, so no state is
 * shared between calls. Dates arrive as strings, are parsed with Convert.ToDateTime and are sent
 * to the database formatted with the pattern yyyy/MM/dd.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Each query fills only the model fields it selects; the other properties of the returned
    /// models keep their defaults.
    /// </summary>
    public class DigitationAsignacionAsistenteRepository : RepositoryBase, IDigitationAsignacionAsistenteRepository
    {
        /// <summary>
        /// Lists every assistant assignment for one client in one calendar year, optionally
        /// narrowed to one inspector, ordered by the inspector's paternal surname. Query errors are
        /// caught, so the caller gets back the rows read before the failure, or an empty
        /// collection.
        /// </summary>
        public ObservableCollection<DigitationAsignacionAsistenteModel> GetByAll(int idCliente, string Anio, int _filterInspector, PermissionModel myPermission)
        {
            ObservableCollection<DigitationAsignacionAsistenteModel> historial = new ObservableCollection<DigitationAsignacionAsistenteModel>();

            using (MySqlConnection conexion = GetConnection())
            {
                conexion.Open();
                // Builds each full name as paternal surname, maternal surname, a comma, the first
                // name, then the second name with a leading space when it is not NULL. The year
                // range is half-open: for Anio "2024" it keeps dates from 2024-01-01 up to but not
                // including 2025-01-01.
                string query = @"
                                SELECT 
                                    aa.OAA_Id AS Id, 
                                    CONCAT(acp.RRHH_ApellidoPaterno, ' ', acp.RRHH_ApellidoMaterno, ', ', acp.RRHH_Nombre, 
                                           IFNULL(CONCAT(' ', acp.RRHH_SegundoNombre), '')) AS NombreInspector,
                                    CONCAT(aap.RRHH_ApellidoPaterno, ' ', aap.RRHH_ApellidoMaterno, ', ', aap.RRHH_Nombre, 
                                           IFNULL(CONCAT(' ', aap.RRHH_SegundoNombre), '')) AS NombreAsistente,
                                    DATE_FORMAT(aa.OAA_FechaAsignada, '%d/%m/%Y') AS FechaAsignada
                                FROM O_AsignacionCuadrilla ac 
                                INNER JOIN RRHH_Personal acp ON acp.RRHH_Id = ac.RRHH_Id 
                                INNER JOIN O_AsignacionAsistente aa ON ac.OAC_Id = aa.OAC_Id  
                                INNER JOIN RRHH_Personal aap ON aap.RRHH_Id = aa.RRHH_Id 
                                WHERE ac.ACLI_Id = @cliente  
                                  AND aa.OAA_FechaAsignada >= STR_TO_DATE(CONCAT(@anio, '-01-01'), '%Y-%m-%d')
                                  AND aa.OAA_FechaAsignada < STR_TO_DATE(CONCAT(@anio + 1, '-01-01'), '%Y-%m-%d')";

                // Lista para condiciones adicionales
                List<string> condiciones = new List<string>();

                // Validación de filtros
                if (_filterInspector > 0)
                {
                    // An inspector id of 0 or below means no inspector filter, so neither this
                    // condition nor its parameter is added.
                    condiciones.Add("acp.RRHH_Id = @inspector");
                }

                // Construir condiciones adicionales si existen
                if (condiciones.Any())
                {
                    // The base query already ends in a WHERE clause, so extra conditions are
                    // joined with AND rather than starting a new WHERE.
                    query += " AND " + string.Join(" AND ", condiciones);
                }

                // The ORDER BY has to come after every appended condition, which is why it is
                // added last.
                query += " ORDER BY acp.RRHH_ApellidoPaterno ASC";

                using (MySqlCommand comando = new MySqlCommand(query, conexion))
                {
                    // Sincroniza parámetros
                    comando.Parameters.AddWithValue("@cliente", idCliente);
                    // Anio is bound as a string; MySQL turns it into a number for the "@anio + 1"
                    // expression, so it must hold a plain year such as "2024".
                    comando.Parameters.AddWithValue("@anio", Anio);

                    if (_filterInspector > 0)
                    {
                        comando.Parameters.AddWithValue("@inspector", _filterInspector);
                    }

                    // Only the execution and the reading are guarded; the connection was opened
                    // outside this block, so an open failure still throws to the caller.
                    try
                    {
                        using (MySqlDataReader reader = comando.ExecuteReader())
                        {
                            // Fila is a 1-based position in the sorted result (1, 2, 3, ...), not
                            // a database key.
                            int contador = 0;
                            while (reader.Read())
                            {
                                historial.Add(new DigitationAsignacionAsistenteModel
                                {
                                    Fila = ++contador,
                                    Id = reader.GetInt32("Id"),
                                    NombreInspector = reader["NombreInspector"].ToString(),
                                    NombreAsistente = reader["NombreAsistente"].ToString(),
                                    FechaAsignada = reader["FechaAsignada"].ToString()
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only written to the console and are not rethrown.
                        Console.WriteLine("Error al ejecutar la consulta: " + ex.Message);
                    }
                }
            }
            return historial;
        }

        /// <summary>
        /// Resolves a client-norm-year id (ACNA_Id) to the year name stored in ADM_Anio. It returns
        /// an empty string when no row matches, and that string is what GetByAll's Anio parameter
        /// expects.
        /// </summary>
        public string GetAnio(int acna)
        {
            string anio = "";

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    cm.CommandText = "SELECT AANO_Nombre FROM ADM_ClienteNormaAnio acna INNER JOIN ADM_Anio a ON acna.AANO_Id=a.AANO_Id WHERE acna.ACNA_Id=@acna ";
                    cm.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;

                    using (MySqlDataReader dr = cm.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            // Only the first row is read; the value is converted with ToString, so
                            // a NULL name gives an empty string.
                            anio = dr["AANO_Nombre"].ToString();
                        }
                    }
                }
            }
            return anio;
        }

        /// <summary>
        /// Lists the active people of a client that have the fixed category value in the query, as
        /// inspector choices ordered by paternal surname. Fila numbers them from 1 and
        /// NombreInspectorId carries each person's RRHH_Id.
        /// </summary>
        public ObservableCollection<DigitationAsignacionAsistenteModel> GetByInspector(int _idCliente)
        {
            ObservableCollection<DigitationAsignacionAsistenteModel> listar = new ObservableCollection<DigitationAsignacionAsistenteModel>();

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    cm.CommandText = @"select p.RRHH_Id as Id, 
                                      CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreInspector 
                                      from RRHH_Personal p 
                                      where p.ACLI_Id = @cliente and p.RRHHC_Id = '1' and p.RRHH_Estado=1 
                                      order by p.RRHH_ApellidoPaterno ASC";

                    // Writes the client id to the console on each call.
                    Console.WriteLine("idecliente " + _idCliente.ToString());
                    cm.Parameters.AddWithValue("@cliente", _idCliente);

                    try
                    {
                        using (MySqlDataReader dr = cm.ExecuteReader())
                        {

                            // When there are no rows the loop is skipped and an empty collection
                            // is returned.
                            if (dr.HasRows)
                            {
                                int contadorfila = 0;
                                while (dr.Read())
                                {
                                    contadorfila++;
                                    DigitationAsignacionAsistenteModel add = new DigitationAsignacionAsistenteModel();
                                    add.Fila = contadorfila;
                                    add.NombreInspectorId = (int)dr["Id"];
                                    add.NombreInspector = dr["NombreInspector"].ToString();
                                    listar.Add(add);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The connection is closed even if reading throws; the surrounding using
                        // would also dispose it.
                        conexion.Close();
                    }
                }
            }
            return listar;
        }

        /// <summary>
        /// Lists the active people of a client who can be offered as assistants for an inspector on
        /// a date. The inspector is left out, and so is anyone who is the RRHH_Id of a crew row
        /// that already has an assistant assignment on that date.
        /// </summary>
        public ObservableCollection<DigitationAsignacionAsistenteModel> GetByAsistente(int _idCliente, string _fechaAsignada, int _inspector)
        {
            ObservableCollection<DigitationAsignacionAsistenteModel> listar = new ObservableCollection<DigitationAsignacionAsistenteModel>();

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    // NOT EXISTS drops a person as soon as one matching crew-plus-assistant row
                    // exists for @fecha, no matter how many there are.
                    cm.CommandText = @"SELECT p.RRHH_Id as Id, 
                                      CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreAsistente 
                                      FROM RRHH_Personal p 
                                      WHERE p.RRHH_Id <> @inspector AND p.ACLI_Id = @cliente 
                                            AND p.RRHH_Estado=1 
                                      AND NOT EXISTS 
                                            (SELECT * FROM O_AsignacionCuadrilla ai INNER JOIN O_AsignacionAsistente la ON ai.OAC_Id=la.OAC_Id 
                                            WHERE la.OAA_FechaAsignada = @fecha AND p.RRHH_Id = ai.RRHH_Id) 
                                       
                                      ORDER BY p.RRHH_ApellidoPaterno ASC";

                    cm.Parameters.AddWithValue("@cliente", _idCliente);
                    cm.Parameters.AddWithValue("@inspector", _inspector);
                    // _fechaAsignada is parsed with the current culture, so a value that cannot be
                    // read as a date throws FormatException before the query runs.
                    DateTime doc1 = Convert.ToDateTime(_fechaAsignada.ToString());
                    cm.Parameters.AddWithValue("@fecha", doc1.ToString("yyyy/MM/dd"));
                    try
                    {
                        using (MySqlDataReader dr = cm.ExecuteReader())
                        {

                            if (dr.HasRows)
                            {
                                int contadorfila = 0;
                                while (dr.Read())
                                {
                                    contadorfila++;
                                    DigitationAsignacionAsistenteModel add = new DigitationAsignacionAsistenteModel();
                                    add.Fila = contadorfila;
                                    add.NombreAsistenteId = (int)dr["Id"];
                                    add.NombreAsistente = dr["NombreAsistente"].ToString();
                                    listar.Add(add);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conexion.Close();
                    }
                }
            }
            return listar;
        }
        /// <summary>
        /// Returns the id and DNI of one person, or null when the id does not exist.
        /// </summary>
        public DigitationAsignacionAsistenteModel GetByPersonal(int _idPersonal)
        {
            DigitationAsignacionAsistenteModel model = null;

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    cm.CommandText = "select RRHH_Id as Id, RRHH_Dni as Dni from RRHH_Personal where RRHH_Id=@id ";

                    cm.Parameters.Add("@id", MySqlDbType.VarChar).Value = _idPersonal;
                    using (MySqlDataReader dr = cm.ExecuteReader())
                    {

                        if (dr.Read())
                        {
                            model = new DigitationAsignacionAsistenteModel
                            {
                                Id = (int)dr["Id"],
                                PersonalDni = dr["Dni"].ToString()
                            };
                        }
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Returns the id of a crew row whose RRHH_Id is the given person, or null if there is
        /// none. With several matches the query has no ORDER BY, so which row is read first is left
        /// to the database.
        /// </summary>
        public DigitationAsignacionAsistenteModel GetByCuadrilla(int _idTecnico)
        {
            DigitationAsignacionAsistenteModel model = null;

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    cm.CommandText = "select OAC_Id as Id from O_AsignacionCuadrilla where RRHH_Id=@id ";

                    cm.Parameters.Add("@id", MySqlDbType.VarChar).Value = _idTecnico;
                    using (MySqlDataReader dr = cm.ExecuteReader())
                    {

                        if (dr.Read())
                        {
                            model = new DigitationAsignacionAsistenteModel
                            {
                                Id = (int)dr["Id"]
                            };
                        }
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Reports whether the same client, inspector, assistant and date are already stored as an
        /// assignment. It returns true when at least one matching row is found.
        /// </summary>
        public bool ValidateAsignacion(DigitationAsignacionAsistenteModel datos)
        {
            bool sql;

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;
                    cm.CommandText = @"select aa.OAA_Id as Id 
                                      from O_AsignacionCuadrilla ac INNER JOIN O_AsignacionAsistente aa ON ac.OAC_Id=aa.OAC_Id
                                      where ac.ACLI_Id=@cliente and ac.RRHH_Id=@inspector and aa.RRHH_Id=@asistente and aa.OAA_FechaAsignada = @fecha";

                    cm.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = datos.ClienteId;
                    cm.Parameters.Add("@inspector", MySqlDbType.VarChar).Value = datos.NombreInspectorId;
                    cm.Parameters.Add("@asistente", MySqlDbType.VarChar).Value = datos.NombreAsistenteId;

                    // FechaAsignada goes through the same parse-and-format step as in
                    // AddAsignacion, so both compare and store the date in the same form; an
                    // unparsable value throws here.
                    DateTime doc1 = Convert.ToDateTime(datos.FechaAsignada.ToString());
                    cm.Parameters.Add("@fecha", MySqlDbType.VarChar).Value = doc1.ToString("yyyy/MM/dd");

                    // ExecuteScalar yields null when no row matches, which gives false; any
                    // matching id gives true.
                    sql = cm.ExecuteScalar() == null ? false : true;
                }
            }

            return sql;
        }


        /// <summary>
        /// Inserts one assistant assignment for the crew in CuadrillaId. It performs no duplicate
        /// check of its own; ValidateAsignacion tests an equivalent combination by client and
        /// inspector rather than by crew id.
        /// </summary>
        public void AddAsignacion(DigitationAsignacionAsistenteModel datos)
        {
            using (MySqlConnection conexion = GetConnection())
            {

                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    // OAA_Fecha is set by the database's now() at insert time, while
                    // OAA_FechaAsignada holds the chosen date.
                    cm.CommandText = "insert into O_AsignacionAsistente (OAC_Id, OAA_FechaAsignada, RRHH_Id, OAA_Fecha) values (@cuadrilla,@fecha,@asistente, now())";

                    cm.Parameters.AddWithValue("@cuadrilla", datos.CuadrillaId);
                    DateTime doc1 = Convert.ToDateTime(datos.FechaAsignada.ToString());
                    cm.Parameters.AddWithValue("@fecha", doc1.ToString("yyyy/MM/dd"));
                    cm.Parameters.AddWithValue("@asistente", datos.NombreAsistenteId);
                    cm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns a crew's assignment date as dd/MM/yyyy and its inspector's name as first name
        /// plus paternal surname, or null when the id is not found.
        /// </summary>
        public DigitationAsignacionAsistenteModel GetByAsignacionCuadrilla(int id)
        {
            DigitationAsignacionAsistenteModel model = null;

            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;

                    // Unlike the other queries, this one joins personnel on RRHH_IdInspector, and
                    // the name carries no maternal surname or second name.
                    cm.CommandText = "select c.OAC_Id as Id, date_format(c.OAC_FechaAsignada, '%d/%m/%Y') as FechaAsignada, CONCAT(p.RRHH_Nombre, ' ', p.RRHH_ApellidoPaterno) as Nombre from O_AsignacionCuadrilla c inner join RRHH_Personal p on c.RRHH_IdInspector=p.RRHH_Id where c.OAC_Id=@id";

                    cm.Parameters.Add("@id", MySqlDbType.VarChar).Value = id;

                    using (MySqlDataReader dr = cm.ExecuteReader())
                    {


                        if (dr.Read())
                        {
                            model = new DigitationAsignacionAsistenteModel
                            {
                                FechaAsignada = dr["FechaAsignada"].ToString(),
                                NombreInspector = dr["Nombre"].ToString(),
                            };
                        }
                    }
                }
            }
            return model;
        }
        /// <summary>
        /// Reports whether a crew row with the given id exists.
        /// </summary>
        public bool ValidateAsignacionCuadrilla(int id)
        {
            bool sql;
            using (MySqlConnection conexion = GetConnection())
            {
                using (MySqlCommand cm = new MySqlCommand())
                {
                    conexion.Open();
                    cm.Connection = conexion;
                    cm.CommandText = @"select OAC_Id as Id from O_AsignacionCuadrilla where OAC_Id=@id";

                    cm.Parameters.Add("@id", MySqlDbType.VarChar).Value = id;
                    // A missing row makes ExecuteScalar return null, so the result is false; a
                    // found id makes it true.
                    sql = cm.ExecuteScalar() == null ? false : true;
                }
            }

            return sql;
        }

    }
}
