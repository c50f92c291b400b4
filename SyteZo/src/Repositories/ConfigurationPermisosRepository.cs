/*
 * Manages permission rows in S_Permiso: a searchable list with the number of users holding each
 * permission, existence checks, insert, delete and lookup by id. Each method opens and disposes
 * its own connection from the inherited GetConnection and runs one parameterized statement, so
 * calls share no state. ValidatePermisoUsuario and ValidateDelete only report whether rows exist;
 * Delete runs no check of its own.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class ConfigurationPermisosRepository : RepositoryBase, IConfigurationPermisosRepository
    {
        /// <summary>
        /// Lists permissions with SPER_Id greater than 1, sorted by name, with Fila numbered from 1
        /// and TotalUsuarios carried as text.
        /// </summary>
        public ObservableCollection<ConfigurationPermisosModel> GetByAll(string _dataSearch)
        {
            ObservableCollection<ConfigurationPermisosModel> lista = new ObservableCollection<ConfigurationPermisosModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _extraFilter = "";
                    if (_dataSearch != "")
                    {
                        _extraFilter += " and SPER_Nombre like @search ";
                    }
                    // The left join keeps permissions without users, and count(u.U_Id) counts only
                    // non-null joined ids, so such a permission gets 0, while one held by three
                    // users gets 3; grouping by SPER_Id gives one row per permission.
                    command.CommandText = "select distinct(p.SPER_Id) as Id, p.SPER_Nombre as Nombre, count(u.U_Id) as TotalUsuarios from S_Permiso p left join U_Usuarios u on u.SPER_Id=p.SPER_Id where p.SPER_Id > 1 " + _extraFilter + "group by p.SPER_Id order by p.SPER_Nombre asc ";
                    // The text is wrapped in % on both sides, so the search matches any permission
                    // name containing it; an empty string adds no filter.
                    if (_dataSearch != "") command.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + _dataSearch + "%";
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int indice = 0;
                            while (reader.Read())
                            {
                                indice = indice + 1;
                                ConfigurationPermisosModel info = new ConfigurationPermisosModel();
                                info.Fila = indice;
                                info.Id = (int)reader["Id"];
                                info.Nombre = reader["Nombre"].ToString();
                                info.TotalUsuarios = reader["TotalUsuarios"].ToString();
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
        /// With Id 0 this is true when any permission has this name; with a positive Id it is true
        /// only when the row with that Id has this name.
        /// </summary>
        public bool Validate(ConfigurationPermisosModel datos)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    string _extraFilter = "";
                    if (datos.Id > 0) 
                    { 
                        _extraFilter += " and SPER_Id=@id"; 
                    }
                    command.CommandText = "select * from S_Permiso where SPER_Nombre=@nombre " + _extraFilter;
                    if (datos.Id > 0) command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@nombre", MySqlDbType.VarChar).Value = datos.Nombre;
                    // ExecuteScalar returns null when no row matches, so the flag means at least
                    // one row was found.
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// True when at least one user in U_Usuarios is linked to this permission id.
        /// </summary>
        public bool ValidatePermisoUsuario(int _id)
        {
            bool flag;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select * from U_Usuarios where SPER_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// True when a permission with this id still exists.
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
                    command.CommandText = "select * from S_Permiso where SPER_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    flag = command.ExecuteScalar() != null;
                }
            }
            return flag;
        }

        /// <summary>
        /// Inserts only the name and the server time; the new id is not read back.
        /// </summary>
        public void Add(ConfigurationPermisosModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "insert into S_Permiso (SPER_Nombre, SPER_Fecha) values (@nombre,now())";
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Deletes by id without checking U_Usuarios; ValidatePermisoUsuario reports whether users
        /// still reference it.
        /// </summary>
        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "delete from S_Permiso where SPER_Id=@id";
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns null when no permission has this id.
        /// </summary>
        public ConfigurationPermisosModel GetByPermiso(int _id)
        {
            ConfigurationPermisosModel permiso = null;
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
                            permiso = new ConfigurationPermisosModel()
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
