/*
 * Reads, for one user, the years, the clients within a year and the permission entry for a client
 * and year, each by a parameterized MySQL query joined through ADM_ClienteNormaAnio and
 * ADM_EntornoPermiso. It also looks up a project by client and project detail. The lookups chain
 * together: a year id from GetByAnio feeds GetByCliente, and the chosen client id then feeds
 * GetByEntornoPermiso. Every method opens its own connection from GetConnection inside using
 * blocks, so nothing is shared between calls and each connection is disposed on exit. Lists number
 * their rows with a Fila counter that starts at 1, and single lookups return null when no row
 * matches.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Gets its connections from RepositoryBase.GetConnection and holds no fields, so an instance
    /// keeps no state from one call to the next.
    /// </summary>
    public class MainRepository : RepositoryBase, IMainRepository
    {
        /// <summary>
        /// Returns the distinct years in which the user holds at least one permission entry, with
        /// the highest name first. If there are none it returns an empty collection, never null.
        /// </summary>
        public ObservableCollection<MainModel> GetByAnio(int _idUser)
        {
            var outout = new ObservableCollection<MainModel>();

            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // DISTINCT collapses the repeats that appear when the user has several
                    // permission rows for the same year. ORDER BY AANO_Nombre DESC makes the
                    // highest-sorting name Fila 1, so names 2023 and 2024 give 2024 as Fila 1.
                    command.CommandText = "SELECT DISTINCT(acna.AANO_Id) AS Id, a.AANO_Nombre AS Anio FROM (ADM_Anio a " +
                                          "INNER JOIN ADM_ClienteNormaAnio acna ON a.AANO_Id = acna.AANO_Id) " +
                                          "INNER JOIN ADM_EntornoPermiso ep ON acna.ACNA_Id = ep.ACNA_Id " +
                                          "WHERE ep.U_Id = @user " +
                                          "ORDER BY AANO_Nombre DESC";

                    command.Parameters.Add("@user", MySqlDbType.VarChar).Value = _idUser;

                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            // Fila counts rows as they are read, starting at 1, so it follows the
                            // display order set by the query.
                            int fila = 0;
                            while (dr.Read())
                            {
                                fila++;
                                // The (int) unboxing cast works only if the driver returns the Id
                                // column as a 32-bit integer; any other numeric type throws
                                // InvalidCastException.
                                outout.Add(new MainModel
                                {
                                    Fila = fila,
                                    AnioId = (int)dr["Id"],
                                    Anio = dr["Anio"].ToString()
                                });
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Manejo específico de excepciones de MySQL
                Console.WriteLine($"Error de MySQL: {ex.Message}");
                // The bare throw rethrows the same exception with its stack trace kept, so callers
                // still see the failure after it has been written to the console.
                throw;
            }
            catch (Exception ex)
            {
                // Otros errores
                Console.WriteLine($"Error desconocido: {ex.Message}");
                // A MySqlException never reaches this block because the more specific catch above
                // handles it first.
                throw;
            }

            return outout;
        }



        /// <summary>
        /// Lists the distinct clients the user may access within one year, with Fila numbered from
        /// 1. It returns an empty collection when the user has no permission rows for that year.
        /// </summary>
        public ObservableCollection<MainModel> GetByCliente(int _idUser, int _idAnio)
        {
            var outout = new ObservableCollection<MainModel>();

            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // The query has no ORDER BY, so the client order, and with it each Fila
                    // number, is whatever order the server returns.
                    command.CommandText = @"
                                    SELECT DISTINCT acna.ACLI_Id AS Id, 
                                                    c.ACLI_Nombre AS Cliente
                                    FROM ADM_Cliente c
                                    INNER JOIN ADM_ClienteNormaAnio acna ON c.ACLI_Id = acna.ACLI_Id
                                    INNER JOIN ADM_EntornoPermiso ep ON acna.ACNA_Id = ep.ACNA_Id
                                    WHERE ep.U_Id = @user AND acna.AANO_Id = @anio";

                    // Parameters bind by name, so adding @anio before @user does not have to match
                    // their order in the SQL text.
                    command.Parameters.Add("@anio", MySqlDbType.Int32).Value = _idAnio;
                    command.Parameters.Add("@user", MySqlDbType.Int32).Value = _idUser;

                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        int fila = 0;
                        while (dr.Read())
                        {
                            fila++;  // Incrementar el contador de filas
                            outout.Add(new MainModel
                            {
                                Fila = fila,  // Asignar el valor de la fila
                                ClienteId = dr.GetInt32("Id"),
                                Cliente = dr.GetString("Cliente")
                            });
                        }
                    }
                }
            }
            // Manejo específico de excepciones de MySQL
            catch (MySqlException ex)
            {
                Console.WriteLine($"Error de MySQL: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error desconocido: {ex.Message}");
                throw;
            }

            return outout;
        }



        /// <summary>
        /// Finds the permission entry id for one combination of user, client and year. It returns
        /// null when the user has no entry for that combination.
        /// </summary>
        public MainModel GetByEntornoPermiso(int _idUser, int _idAnio, int clientId)
        {
            MainModel entornoPermiso = null;

            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"
                                            SELECT ep.AEP_Id AS Id 
                                            FROM ADM_ClienteNormaAnio acna 
                                            INNER JOIN ADM_EntornoPermiso ep ON acna.ACNA_Id = ep.ACNA_Id 
                                            WHERE ep.U_Id = @user AND acna.ACLI_Id = @cliente AND acna.AANO_Id = @anio";

                    command.Parameters.Add("@anio" , MySqlDbType.Int32).Value = _idAnio;
                    command.Parameters.Add("@user" , MySqlDbType.Int32).Value = _idUser;
                    command.Parameters.Add("@cliente" , MySqlDbType.Int32).Value = clientId;

                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        // Only the first row is read. The query has no LIMIT or ORDER BY, so if
                        // several entries match, which one comes back depends on the server's row
                        // order.
                        if (dr.Read())
                        {
                            entornoPermiso = new MainModel
                            {
                                Id = dr.GetInt32("Id")
                            };
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Manejo específico de excepciones de MySQL
                Console.WriteLine($"Error en la base de datos: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                // Manejo general de excepciones
                Console.WriteLine($"Error inesperado: {ex.Message}");
                throw;
            }

            // Callers must check for null before reading Id.
            return entornoPermiso;
        }

        /// <summary>
        /// Looks up the project for a client and project detail and returns its ALP_Id and the
        /// detail name. It returns null when the client has no such project.
        /// </summary>
        public MainModel GetByProyecto(int _idCliente, int _idProyectoDetalle)
        {
            MainModel entornoProyecto = null;

            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // LIMIT 1 keeps at most one row even if the client has the same detail linked
                    // more than once.
                    command.CommandText = @"
                                            SELECT py.ALP_Id AS Id, pd.ALPD_Nombre AS Proyecto
                                            FROM AL_Proyecto py inner join AL_ProyectoDetalle pd on py.ALPD_Id = pd.ALPD_Id
                                            WHERE py.ACLI_Id = @cliente AND py.ALPD_Id = @proyectoDetalle LIMIT 1";

                    command.Parameters.Add("@cliente", MySqlDbType.Int32).Value = _idCliente;
                    command.Parameters.Add("@proyectoDetalle", MySqlDbType.Int32).Value = _idProyectoDetalle;

                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            entornoProyecto = new MainModel
                            {
                                Id = dr.GetInt32("Id"),
                                Proyecto = dr.GetString("Proyecto")
                            };
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Manejo específico de excepciones de MySQL
                Console.WriteLine($"Error en la base de datos: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                // Manejo general de excepciones
                Console.WriteLine($"Error inesperado: {ex.Message}");
                throw;
            }

            return entornoProyecto;
        }

        /// <summary>
        /// Takes no input and reports no result, and it has no catch, so any connection or command
        /// error goes straight to the caller.
        /// </summary>
        public void BackupDatabase()
        {
            string databaseName = "bdgestionapp";
            // The target file sits on the current user's Desktop and is named from databaseName,
            // giving bdgestionapp_Backup.sql.
            string backupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), $"{databaseName}_Backup.sql");

            using (MySqlConnection connection = GetConnection())
            {
                connection.Open();

                using (MySqlCommand command = new MySqlCommand())
                {
                    command.Connection = connection;

                    string backupCommand = $"mysqldump -u userremote -bPASSWORD_PLACEHOLDER {databaseName} > \"{backupPath}\"";

                    command.CommandText = backupCommand;
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
