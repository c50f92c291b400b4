/*
 * Checks login credentials and environment access against a MySQL database, and loads the
 * signed-in user's profile with or without the client and year of a chosen environment. Each
 * method gets its own connection from the base class's GetConnection, runs one parameterized
 * query, and disposes both connection and command before returning, so calls share no state. The
 * Authenticate methods only test whether a row exists. The GetBy methods map the first returned
 * row into a LoginModel and return null when there is none. MySQL and other errors are written to
 * the console and then rethrown unchanged.
 */
using System;
using System.Net;
using System.Windows;
using MySql.Data.MySqlClient;
using SyteZo.Models;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Inherits GetConnection from RepositoryBase and declares no fields of its own, so nothing
    /// carries over from one call to the next.
    /// </summary>
    public class LoginRepository : RepositoryBase, ILoginRepository
    {
        /// <summary>
        /// Treats the credential's UserName as the user's Dni and compares Password directly with
        /// the stored U_Contrasenia column. Returns true when at least one user row matches both.
        /// </summary>
        public bool AuthenticateUser(NetworkCredential credential)
        {
            bool authenticated = false;
            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        // The connection is opened before it is attached to the command, because
                        // ExecuteScalar below needs an open connection.
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = "SELECT * FROM U_Usuarios WHERE U_Dni = @username AND U_Contrasenia = @password";
                        command.Parameters.Add("@username", MySqlDbType.VarChar).Value = credential.UserName;
                        command.Parameters.Add("@password", MySqlDbType.VarChar).Value = credential.Password;
                        // ExecuteScalar returns null only when the query yields no rows, so any
                        // match, even several, gives true.
                        authenticated = command.ExecuteScalar() != null;
                    }
                }
            }
            catch (MySqlException ex)
            {
                // The bare throw rethrows the original exception with its stack trace, so callers
                // still see the failure. This console line is the only logging.
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Catches anything else, such as a failure inside GetConnection or Open. It is
                // logged the same way and rethrown.
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }

            // Reached only when no exception occurred, so false means the query ran and found no
            // matching user.
            return authenticated;
        }

        /// <summary>
        /// Uses NetworkCredential to carry a pair of ids: UserName holds the environment id
        /// (AEP_Id) and Password holds the user id (U_Id). Returns true when that user has a
        /// permission row for that environment.
        /// </summary>
        public bool AuthenticateEntorno(NetworkCredential credential)
        {
            bool authenticated = false;
            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = "SELECT * FROM ADM_EntornoPermiso WHERE AEP_Id = @myEntorno AND U_Id = @myUsuario";
                        command.Parameters.Add("@myEntorno", MySqlDbType.VarChar).Value = credential.UserName;
                        command.Parameters.Add("@myUsuario", MySqlDbType.VarChar).Value = credential.Password;
                        authenticated = command.ExecuteScalar() != null;
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }

            return authenticated;
        }

        /// <summary>
        /// Looks up a user by Dni together with the name of their permission. Because of the inner
        /// join, a user whose SPER_Id has no S_Permiso row is not found, and null is returned.
        /// </summary>
        public LoginModel GetByUsername(string username)
        {
            LoginModel resultado = null;
            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = "SELECT u.U_Id AS Id, u.U_Nombre AS Nombre, u.U_ApellidoPaterno AS Apellido, u.U_Dni AS Usuario, u.SPER_Id AS PermisoId, p.SPER_Nombre AS Permiso " +
                            "FROM U_Usuarios u INNER JOIN S_Permiso p ON u.SPER_Id = p.SPER_Id WHERE u.U_Dni = @username";
                        command.Parameters.Add("@username", MySqlDbType.VarChar).Value = username;
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read, so if several users shared the Dni the
                            // rest would be ignored.
                            if (reader.Read())
                            {
                                // Password is left empty so the returned model carries no stored
                                // password. The (int) casts unbox directly and need Id and
                                // PermisoId to arrive as 32-bit integers; any other type, or a
                                // NULL, throws InvalidCastException.
                                resultado = new LoginModel()
                                {
                                    Id = (int)reader["Id"],
                                    Username = reader["Usuario"].ToString(),
                                    Password = string.Empty,
                                    Name = reader["Nombre"].ToString(),
                                    Lastname = reader["Apellido"].ToString(),
                                    PermissionId = (int)reader["PermisoId"],
                                    Permission = reader["Permiso"].ToString()
                                };
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }

            return resultado;
        }

        /// <summary>
        /// Looks up by environment id (AEP_Id). The query joins the environment's client-norm-year
        /// row, its year, its client, the assigned user and that user's permission. A missing link
        /// in any of the inner joins yields no row and a null result.
        /// </summary>
        public LoginModel GetByUsernameEntorno(string entornoId)
        {
            LoginModel resultado = null;

            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = "SELECT acna.ACNA_Id AS Id, ep.U_Id AS UId, u.U_Nombre AS Nombre, u.U_ApellidoPaterno AS Apellido, u.U_Dni AS Usuario, u.SPER_Id AS PermisoId, p.SPER_Nombre AS Permiso, acna.AANO_Id AS AnioId, a.AANO_Nombre AS Anio, acna.ACLI_Id AS ClienteId, c.ACLI_Nombre AS Cliente " +
                            "FROM ((((ADM_ClienteNormaAnio acna INNER JOIN ADM_Anio a ON acna.AANO_Id = a.AANO_Id) INNER JOIN ADM_Cliente c ON acna.ACLI_Id = c.ACLI_Id) INNER JOIN ADM_EntornoPermiso ep ON acna.ACNA_Id = ep.ACNA_Id) " +
                            "INNER JOIN U_Usuarios u ON ep.U_Id = u.U_Id) INNER JOIN S_Permiso p ON u.SPER_Id = p.SPER_Id WHERE ep.AEP_Id = @myEntorno";
                        command.Parameters.Add("@myEntorno", MySqlDbType.VarChar).Value = entornoId;
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // Id is filled from UId, the user's id, while EntornoId takes
                                // ACNA_Id, which the query aliases as Id. Swapping these aliases
                                // would mix up user and environment ids. AnioId and ClienteId both
                                // come from the same ADM_ClienteNormaAnio row.
                                resultado = new LoginModel()
                                {
                                    Id = (int)reader["UId"],
                                    Username = reader["Usuario"].ToString(), 
                                    Password = string.Empty,
                                    Name = reader["Nombre"].ToString(),
                                    Lastname = reader["Apellido"].ToString(),
                                    PermissionId = (int)reader["PermisoId"], 
                                    Permission = reader["Permiso"].ToString(),
                                    EntornoId = (int)reader["Id"],
                                    EntornoAnio = (int)reader["AnioId"],
                                    EntornoAnioNombre = reader["Anio"].ToString(),
                                    EntornoCliente = (int)reader["ClienteId"], 
                                    EntornoClienteNombre = reader["Cliente"].ToString()
                                };
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }

            // Null when the environment id matched nothing.
            return resultado;
        }
    }
}
