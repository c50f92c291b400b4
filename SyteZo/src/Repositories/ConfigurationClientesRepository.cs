/*
 * Reads and maintains client rows in ADM_Cliente: a filtered list, a single client by id, and
 * insert, update and delete. Each method opens its own connection from the inherited
 * GetConnection, runs one parameterized statement and disposes the connection and command through
 * using blocks, so no state is shared between calls. The Validate methods only report whether
 * matching rows exist; Add, Edit and Delete run no check of their own. An empty Sede is written as
 * NULL and matched with "is null", so the write and validate paths store and compare a missing
 * Sede the same way.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class ConfigurationClientesRepository : RepositoryBase, IConfigurationClientesRepository
    {
        /// <summary>
        /// Returns every client except the row whose ACLI_Id is '1', sorted by name, with Fila set
        /// to a 1-based position in that order; with no rows the list is empty.
        /// </summary>
        public ObservableCollection<ConfigurationClientesModel> GetByAll(string _dataSearch)
        {
            ObservableCollection<ConfigurationClientesModel> lista = new ObservableCollection<ConfigurationClientesModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _extraFilter = "";
                    // An empty string means no name filter; a null search also passes this test
                    // and becomes the pattern "%%", which matches every non-null name.
                    if (_dataSearch != "")
                    {
                        _extraFilter += " and ACLI_Nombre like @search ";
                    }

                    command.CommandText = "select ACLI_Id as Id, ACLI_Nombre as Nombre, ACLI_Ruc as Ruc, ACLI_Sede as Sede from ADM_Cliente where ACLI_Id <>'1' " + _extraFilter + "order by ACLI_Nombre asc ";
                    // The text is wrapped in % on both sides, so "ana" matches any name containing
                    // "ana"; % or _ typed by the user also act as LIKE wildcards.
                    if (_dataSearch != "") command.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + _dataSearch + "%";
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            // Fila is counted here rather than read from the database, so the
                            // first row read gets 1, the second 2, and so on.
                            int indice = 0;
                            while (reader.Read())
                            {
                                indice = indice + 1;
                                ConfigurationClientesModel info = new ConfigurationClientesModel();
                                info.Fila = indice;
                                // The unboxing cast needs the Id column to come back as a 32-bit
                                // int, otherwise it throws InvalidCastException.
                                info.Id = (int)reader["Id"];
                                info.Nombre = reader["Nombre"].ToString();
                                info.Sede = reader["Sede"].ToString();
                                info.Ruc = reader["Ruc"].ToString();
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
        /// Duplicate check: true when another client already has the same name and Ruc, and the
        /// same Sede, or no Sede when Sede is empty.
        /// </summary>
        public bool Validate(ConfigurationClientesModel datos)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _extraFilter = "";
                    // A positive Id means an existing record is being checked, so its own row is
                    // excluded and saving it unchanged is not reported as a duplicate; with Id 0
                    // every row is compared.
                    if (datos.Id > 0)
                    {
                        _extraFilter += " and ACLI_Id<>@id ";
                    }
                    // Matches how Add and Edit store an empty Sede as NULL; comparing with "="
                    // against an empty string would not find those rows.
                    if (datos.Sede != string.Empty)
                    {
                        _extraFilter += " and ACLI_Sede=@sede";
                    }
                    else
                    {
                        _extraFilter += " and ACLI_Sede is null ";
                    }

                    command.CommandText = "select * from ADM_Cliente where ACLI_Nombre=@nombre and ACLI_Ruc=@ruc " + _extraFilter;
                    if (datos.Id > 0) command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    if(datos.Sede != string.Empty) command.Parameters.Add("@sede", MySqlDbType.VarChar).Value = datos.Sede;

                    command.Parameters.Add("@nombre", MySqlDbType.VarChar).Value = datos.Nombre;
                    command.Parameters.Add("@ruc", MySqlDbType.VarChar).Value = datos.Ruc;
                    // ExecuteScalar returns null when the query yields no row, so the flag is true
                    // exactly when at least one matching row exists.
                    flag = command.ExecuteScalar() != null;

                }
            }
            return flag;
        }

        /// <summary>
        /// True only when the row with this Id already holds the same name, Ruc and Sede, using the
        /// same empty-to-NULL rule for Sede as Validate.
        /// </summary>
        public bool ValidateEdit(ConfigurationClientesModel datos)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _extraFilter = "";
                    if (datos.Sede != string.Empty)
                    {
                        _extraFilter += " and ACLI_Sede=@sede";
                    }
                    else
                    {
                        _extraFilter += " and ACLI_Sede is null ";
                    }

                    command.CommandText = "select * from ADM_Cliente where ACLI_Nombre=@nombre " + _extraFilter + " and ACLI_Ruc=@ruc and ACLI_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@nombre", MySqlDbType.VarChar).Value = datos.Nombre;
                    if (datos.Sede != string.Empty) command.Parameters.Add("@sede", MySqlDbType.VarChar).Value = datos.Sede;
                    command.Parameters.Add("@ruc", MySqlDbType.VarChar).Value = datos.Ruc;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }
        /// <summary>
        /// Inserts a new client stamped with the server time in ACLI_Fecha; the new id is not read
        /// back.
        /// </summary>
        public void Add(ConfigurationClientesModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "insert into ADM_Cliente (ACLI_Nombre, ACLI_Ruc, ACLI_Sede, ACLI_Fecha) values (@nombre,@ruc,@sede,now())";
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    // An empty Sede is stored as NULL, which the "is null" branches in Validate
                    // and ValidateEdit rely on.
                    command.Parameters.AddWithValue("@sede", datos.Sede != string.Empty ? datos.Sede : null);
                    command.Parameters.AddWithValue("@ruc", datos.Ruc);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// True when a client with this id still exists.
        /// </summary>
        public bool ValidateDelete(int _id)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select * from ADM_Cliente where ACLI_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// True when ADM_ClienteNormaAnio still has rows referencing this client id.
        /// </summary>
        public bool ValidateUsuarioEntorno(int _id)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select * from ADM_ClienteNormaAnio where ACLI_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Deletes by id with no dependency check; ValidateUsuarioEntorno reports whether dependent
        /// rows remain.
        /// </summary>
        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "delete from ADM_Cliente where ACLI_Id=@id";
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null when no client has this id.
        /// </summary>
        public ConfigurationClientesModel GetByCliente(int _id)
        {
            ConfigurationClientesModel cliente = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select ACLI_Id as Id, ACLI_Nombre as Nombre, ACLI_Ruc as Ruc, ACLI_Sede as Sede from ADM_Cliente where ACLI_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A NULL Sede reads as an empty string through DBNull.ToString, so
                            // NombreSede is "Alfa - Norte" for name Alfa and Sede Norte, and just
                            // "Alfa" when Sede is missing.
                            string _sede = reader["Sede"].ToString() != string.Empty ? " - " + reader["Sede"].ToString() : "";
                            cliente = new ConfigurationClientesModel()
                            {
                                Id = (int)reader["Id"],
                                NombreSede = reader["Nombre"].ToString() + _sede,
                                Nombre = reader["Nombre"].ToString(),
                                Sede = reader["Sede"].ToString(),
                                Ruc = reader["Ruc"].ToString(),
                            };
                        }
                    }
                }
            }
            return cliente;
        }
        /// <summary>
        /// Overwrites name, Ruc and Sede of the row with datos.Id and stamps
        /// ACLI_FechaActualizacion; an Id that matches no row changes nothing and raises no error.
        /// </summary>
        public void Edit(ConfigurationClientesModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "update ADM_Cliente set ACLI_Nombre=@nombre, ACLI_Ruc=@ruc, ACLI_Sede=@sede, ACLI_FechaActualizacion=now() where ACLI_Id=@id";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    command.Parameters.AddWithValue("@sede", datos.Sede != string.Empty ? datos.Sede : null);
                    command.Parameters.AddWithValue("@ruc", datos.Ruc);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
