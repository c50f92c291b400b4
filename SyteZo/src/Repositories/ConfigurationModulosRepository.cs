/*
 * Reads module rows from S_Modulo as a searchable list, and also reads one row from S_Permiso into
 * the same module model type. Each method opens and disposes its own connection from the inherited
 * GetConnection and runs a single parameterized query, so the two methods share no state.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class ConfigurationModulosRepository : RepositoryBase, IConfigurationModulosRepository
    {
        /// <summary>
        /// Returns modules sorted by SMOD_Id, with Fila numbered 1, 2, 3 in that order; with no
        /// rows the list is empty.
        /// </summary>
        public ObservableCollection<ConfigurationModulosModel> GetByAll(string _dataSearch)
        {
            ObservableCollection<ConfigurationModulosModel> lista = new ObservableCollection<ConfigurationModulosModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _extraFilter = "";
                    // The WHERE clause exists only when there is search text, and it matches
                    // either the name or the commercial name, so one @search parameter serves both
                    // LIKE tests.
                    if (_dataSearch != "")
                    {
                        _extraFilter += " where SMOD_Nombre like @search or SMOD_NombreComercial like @search ";
                    }

                    command.CommandText = "select SMOD_Id as Id, SMOD_Nombre as Nombre, SMOD_NombreComercial as NombreComercial from S_Modulo " + _extraFilter + "order by SMOD_Id asc ";
                    // The text is wrapped in % on both sides, so a search for "ven" matches any
                    // name containing "ven".
                    if (_dataSearch != "") command.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + _dataSearch + "%";
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int indice = 0;
                            while (reader.Read())
                            {
                                indice = indice + 1;
                                ConfigurationModulosModel info = new ConfigurationModulosModel();
                                info.Fila = indice;
                                info.Id = (int)reader["Id"];
                                info.Nombre = reader["Nombre"].ToString();
                                info.NombreComercial = reader["NombreComercial"].ToString();
                                lista.Add(info);
                            }
                        }
                    }
                    connection.Close();
                }
            }
            return lista;
        }

        /// <summary>
        /// Reads the permission with this id from S_Permiso, not a module, into a
        /// ConfigurationModulosModel holding only Id and Nombre; returns null when no row matches.
        /// </summary>
        public ConfigurationModulosModel GetByPermiso(int _id)
        {
            ConfigurationModulosModel permiso = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select SPER_Id as Id, SPER_Nombre as Nombre from S_Permiso where SPER_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            permiso = new ConfigurationModulosModel()
                            {
                                Id = (int)reader["Id"],
                                Nombre = reader["Nombre"].ToString(),
                            };
                        }
                    }
                }
            }
            return permiso;
        }
    }
}
