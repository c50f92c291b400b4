/*
 * Builds MySQL connections for derived repositories from the connection string named SyteZo in the
 * application configuration. The string is read once per repository; each GetConnection call
 * returns a new connection, or null after showing a message box, so callers must check for null.
 */
using System;
using System.Configuration;
using System.Windows;
using MySql.Data.MySqlClient;
using SyteZo.Models;

namespace SyteZo.Repositories
{
    public abstract class RepositoryBase
    {
        private readonly string _connectionString;

        /// <summary>
        /// Runs for every derived repository; a missing SyteZo config entry makes the indexer
        /// return null and construction throw.
        /// </summary>
        public RepositoryBase()
        {
            // Cadena de conexión tomada de App.config (SelviViaApp.exe.config)
            _connectionString = ConfigurationManager.ConnectionStrings["SyteZo"].ConnectionString;
        }

        protected MySqlConnection GetConnection()
        {
            try
            {
                // Returned unopened; the caller opens and disposes it.
                return new MySqlConnection(_connectionString);
            }
            catch (MySqlException ex)
            {
                // The MySQL error number, then a timeout inner exception, selects which message is
                // shown.
                if (ex.Number == 0)
                {
                    MessageBox.Show("No se puede conectar al servidor de base de datos. Contacte al administrador");
                }
                else if (ex.Number == 1045)
                {
                    MessageBox.Show("Nombre de usuario o contraseña inválidos. Intente nuevamente");
                }
                else if (ex.InnerException is TimeoutException)
                {
                    MessageBox.Show("La operación ha excedido el tiempo de espera. Verifique la conexión a la base de datos");
                }
                else
                {
                    MessageBox.Show("Error al intentar conectar con la base de datos. Detalles: " + ex.Message);
                }

                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("No se pudo conectar con la base de datos. Detalles: " + ex.Message);
                return null;
            }
        }
    }
}
