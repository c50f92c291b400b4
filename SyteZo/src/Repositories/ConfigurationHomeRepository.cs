/*
 * Reads and writes user accounts, their permission profiles, and the links between users and
 * client-year environments in a MySQL database. Each public method opens its own connection from
 * the inherited GetConnection, runs one parameterised command, and returns a list, a single model,
 * a bool or nothing, so calls share no state. List methods number rows 1, 2, 3… in read order in
 * Fila. The Validate methods report whether a matching row exists. For environments, the year list
 * feeds GetByCliente, and a chosen year and client go to GetByAcna, whose Id is the ACNA_Id that
 * ValidateAddEntornoPermiso and AddUsuarioEntorno read from EntornoId.
 */
using System;
using System.Windows;
using SyteZo.Models;
using System.Collections.ObjectModel;
using MySql.Data.MySqlClient;
using SyteZo.Views;
using System.Collections.Generic;

namespace SyteZo.Repositories
{
    public class ConfigurationHomeRepository : RepositoryBase, IConfigurationHomeRepository
    {
        /// <summary>
        /// Lists users whose permission id is above 1, joined to the name of their permission. An
        /// optional text search and an optional state filter narrow the list, which is sorted by
        /// paternal surname.
        /// </summary>
        public ObservableCollection<ConfigurationHomeModel> GetByAll(string _dataSearch, string _filterEstado)
        {
            ObservableCollection<ConfigurationHomeModel> _list = new ObservableCollection<ConfigurationHomeModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Each filter fragment begins with " and " because it is appended after the
                    // fixed "where u.SPER_Id>1" in the final query.
                    string _dataSearchQuery = "";

                    // An empty string adds no search clause. A null search is not equal to "", so
                    // it still adds the clause, with the pattern "%%".
                    if(_dataSearch != "")
                    {
                        // One @busqueda parameter is reused across all six LIKE comparisons: both
                        // surnames, both given names, the Dni login and the permission name. A row
                        // matches if any one of them matches.
                        _dataSearchQuery = _dataSearchQuery + " and (u.U_ApellidoPaterno like @busqueda or "+
                                                                    "u.U_ApellidoMaterno like @busqueda or "+
                                                                    "u.U_Nombre like @busqueda or "+
                                                                    "u.U_NombreSegundo like @busqueda or "+
                                                                    "u.U_Dni like @busqueda or "+
                                                                    "p.SPER_Nombre like @busqueda) ";
                        // Wrapping the text in % makes it a substring match. For example, "45"
                        // becomes "%45%", which matches a Dni such as "12345678".
                        command.Parameters.AddWithValue("@busqueda", "%" + _dataSearch + "%");
                    }

                    // Only "0" and "1" add a clause. Any other value, such as "" or "2", leaves
                    // the state unfiltered, so both active and inactive users are listed.
                    switch (_filterEstado)
                    {
                        case "0":
                            _dataSearchQuery = _dataSearchQuery + " and u.U_Estado = '0' ";
                            break;
                        case "1":
                            _dataSearchQuery = _dataSearchQuery + " and u.U_Estado = '1' ";
                            break;
                    }

                    // Nombre is built in SQL as "Paternal Maternal, FirstName" and leaves out the
                    // second given name. MySQL formats the registration date as a dd/mm/yyyy
                    // string, so FechaRegistro arrives as text.
                    command.CommandText = "select u.U_Id as Id, CONCAT(u.U_ApellidoPaterno, ' ',u.U_ApellidoMaterno, ', ',u.U_Nombre) as Nombre, U_Estado as Estado, "+
                                                      "u.U_Dni as Usuario, p.SPER_Nombre as Permiso, date_format(u.U_Fecha, '%d/%m/%Y') as FechaRegistro "+
                                                      "from U_Usuarios u inner join S_Permiso p on u.SPER_Id=p.SPER_Id where u.SPER_Id>1 "+_dataSearchQuery+"order by u.U_ApellidoPaterno asc ";
                    // The finally block closes the connection even if reading throws. The
                    // exception still propagates to the caller.
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if(reader.HasRows)
                            {
                                // fila counts rows as they are read, so Fila is the 1-based
                                // display position, not the database id.
                                int fila = 0;
                                while(reader.Read())
                                {
                                    fila++;
                                    ConfigurationHomeModel _data = new ConfigurationHomeModel();
                                    _data.Fila = fila;
                                    // The (int) cast unboxes the column value and throws
                                    // InvalidCastException if the driver returns U_Id as any type
                                    // other than Int32.
                                    _data.Id = (int)reader["Id"];
                                    _data.Nombre = reader["Nombre"].ToString();
                                    _data.Usuario = reader["Usuario"].ToString();
                                    _data.Permiso = reader["Permiso"].ToString();
                                    _data.FechaRegistro = reader["FechaRegistro"].ToString();
                                    // Only the stored value "1" counts as active. "0" and any
                                    // other value show as "Desactivado".
                                    _data.Estado = reader["Estado"].ToString() == "1" ? "Activo" :  "Desactivado";
                                    _data.EstadoIcon = reader["Estado"].ToString() == "1" ? "A": "D";
                                    // The colour strings are hex RGB values for the row badge:
                                    // green for active, pale grey for inactive.
                                    _data.EstadoColor = reader["Estado"].ToString() == "1" ? "#239B56": "#BCBEE0";
                                    // Font colour is derived from the chosen background rather
                                    // than from Estado again. The grey background gets dark text
                                    // and the green one gets white.
                                    _data.EstadoColorFont = _data.EstadoColor == "#BCBEE0" ? "#5D5E63" : "#FFFFFF";

                                    _list.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close(); 
                    }
                }
            }

            return _list; 
        }

        /// <summary>
        /// Lists permission profiles for a selector. Passing 1 returns every profile. Any other id
        /// hides profiles whose SPER_Id is 1 or less; for example, idUsuario 5 adds "where
        /// SPER_Id&gt;1".
        /// </summary>
        public ObservableCollection<ConfigurationHomeModel> GetByPermisos(int idUsuario)
        {
            ObservableCollection<ConfigurationHomeModel> _list = new ObservableCollection<ConfigurationHomeModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _addQuery = "";

                    if(idUsuario != 1)
                    {
                        // The fragment ends with a space so "order by" stays a separate token when
                        // the two strings are concatenated.
                        _addQuery = _addQuery + " where SPER_Id>1 ";
                    }

                    command.CommandText = "select SPER_Id as Id, SPER_Nombre as Nombre from S_Permiso " + _addQuery +  "order by SPER_Nombre asc ";
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if(reader.HasRows)
                            {
                                int fila = 0;
                                while(reader.Read())
                                {
                                    fila++;
                                    ConfigurationHomeModel _data = new ConfigurationHomeModel();
                                    _data.Fila = fila;
                                    // The permission id goes into PermisoId, not Id, which is the
                                    // property Add and Edit write to SPER_Id.
                                    _data.PermisoId = (int)reader["Id"];
                                    _data.Permiso = reader["Nombre"].ToString();

                                    _list.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close(); 
                    }
                }
            }

            return _list;
        }

        /// <summary>
        /// Returns true when a user row with the given Usuario (U_Dni) exists. When datos.Id is
        /// positive it also requires U_Id to match, so the check becomes "does this id and login
        /// pair exist"; with Id 0 it checks the login alone.
        /// </summary>
        public bool Validate(ConfigurationHomeModel datos)
        {
            bool validate = false;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _nameQuery = "";
                    
                    // This condition and the one guarding the @id parameter must stay identical,
                    // so that the placeholder and its value are always added together.
                    if(datos.Id > 0)
                    {
                        _nameQuery = _nameQuery + " and U_Id=@id";
                    }

                    command.CommandText = "select * from U_Usuarios where U_Dni=@usuario "+ _nameQuery;
                    if(datos.Id > 0)
                        command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@usuario", MySqlDbType.VarChar).Value = datos.Usuario;
                    // ExecuteScalar returns the first column of the first row, or null when the
                    // query matches nothing. A non-null result is therefore read as "row found".
                    if (command.ExecuteScalar() != null)
                        validate = true;

                }
            }

            return validate;
        }

        /// <summary>
        /// Inserts a new user that always starts active ("1"), and the server's now() fills
        /// U_Fecha. U_Nombre is taken from Nombre, not NombrePrimero, so the caller must put the
        /// first given name in Nombre. Contrasenia is stored as it is passed in.
        /// </summary>
        public void Add(ConfigurationHomeModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "insert into U_Usuarios (U_Nombre, U_NombreSegundo, "+
                                                            "U_ApellidoPaterno, U_ApellidoMaterno, "+
                                                            "U_Dni, U_Contrasenia, U_Estado, SPER_Id, U_Fecha) values (@nombre,"+
                                                                                          "@nombreSegundo,"+
                                                                                          "@apellidoPaterno,"+
                                                                                          "@apellidoMaterno,"+
                                                                                          "@usuario,"+
                                                                                          "@contrasenia,"+
                                                                                          "@estado,@permiso,now())";
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    command.Parameters.AddWithValue("@nombreSegundo", datos.NombreSegundo);
                    command.Parameters.AddWithValue("@apellidoPaterno", datos.ApellidoPaterno);
                    command.Parameters.AddWithValue("@apellidoMaterno", datos.ApellidoMaterno);
                    command.Parameters.AddWithValue("@usuario", datos.Usuario);
                    command.Parameters.AddWithValue("@contrasenia", datos.Contrasenia);
                    command.Parameters.AddWithValue("@estado", "1");
                    command.Parameters.AddWithValue("@permiso", datos.PermisoId);

                    command.ExecuteNonQuery();
                }
            }
        }
        /* usuario */

        public ConfigurationHomeModel GetByUsuario(int _id)
        {
            // Stays null when no user has this id, so callers receive null instead of an
            // exception.
            ConfigurationHomeModel model = null;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select U_Id as Id, U_ApellidoPaterno as ApellidoPaterno, U_ApellidoMaterno as ApellidoMaterno, "+
                        "U_Nombre as Nombre, U_NombreSegundo as NombreSegundo, U_Estado as Estado, SPER_Id as PermisoId, U_Dni as Usuario "+
                        "from U_Usuarios where U_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            ConfigurationHomeModel data = new ConfigurationHomeModel();
                            data.Id = (int)reader["Id"];
                            // Builds a display name of the form "Paternal Maternal, First Second"
                            // that includes the second given name. The separate parts are also
                            // copied to their own properties so an edit form can show each one.
                            data.Nombre = reader["ApellidoPaterno"].ToString() + " " + reader["ApellidoMaterno"].ToString() + ", "+ reader["Nombre"].ToString() + " " + reader["NombreSegundo"].ToString();
                            data.NombrePrimero = reader["Nombre"].ToString();
                            data.NombreSegundo = reader["NombreSegundo"].ToString();
                            data.ApellidoPaterno = reader["ApellidoPaterno"].ToString();
                            data.ApellidoMaterno =  reader["ApellidoMaterno"].ToString();
                            data.Usuario = reader["Usuario"].ToString();
                            // Estado is turned into the label "Activo" or "Desactivado". Edit
                            // converts that label back to "1" or "0", so a load-then-save round
                            // trip keeps the state.
                            data.Estado = reader["Estado"].ToString() == "1" ? "Activo" :  "Desactivado";
                            data.PermisoId = (int) reader["PermisoId"];
                            model = data;
                        }
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Updates a user's names, state and permission, and stamps U_FechaActualizacion with the
        /// server time. The row must match both U_Id and U_Dni, so this method never changes the
        /// login, and a mismatched pair updates no rows without raising an error.
        /// </summary>
        public void Edit(ConfigurationHomeModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _contrate = "";
                    // An empty Contrasenia leaves the stored password unchanged. A non-empty value
                    // adds the password assignment, which ends in a comma so it fits before
                    // U_Estado.
                    if(datos.Contrasenia != "")
                    {
                        _contrate = " U_Contrasenia=@contrasenia,";
                    }

                    command.CommandText = "update U_Usuarios set U_Nombre=@nombre, U_NombreSegundo=@nombreSegundo, U_ApellidoPaterno=@apellidoPaterno, U_ApellidoMaterno=@apellidoMaterno, "+_contrate+" U_Estado=@estado, SPER_Id=@permiso, U_FechaActualizacion=now() where U_Id=@id and U_Dni=@usuario";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@usuario", datos.Usuario);
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    command.Parameters.AddWithValue("@nombreSegundo", datos.NombreSegundo);
                    command.Parameters.AddWithValue("@apellidoPaterno", datos.ApellidoPaterno);
                    command.Parameters.AddWithValue("@apellidoMaterno", datos.ApellidoMaterno);
                    // The parameter is added only when its placeholder is in the SQL, which keeps
                    // the two in step.
                    if(_contrate != "")
                        command.Parameters.AddWithValue("@contrasenia", datos.Contrasenia);
                    // Any label other than exactly "Activo" is stored as "0", that is, inactive.
                    command.Parameters.AddWithValue("@estado", datos.Estado == "Activo" ? "1" : "0");
                    command.Parameters.AddWithValue("@permiso", datos.PermisoId);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true when the user has at least one environment assignment in
        /// ADM_EntornoPermiso.
        /// </summary>
        public bool ValidateEntornoPermiso(int _id)
        {
            bool validate = false;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from ADM_EntornoPermiso where U_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    if (command.ExecuteScalar() != null)
                        validate = true;

                }
            }

            return validate;
        }

        /// <summary>
        /// Returns true when a user row with this id exists.
        /// </summary>
        public bool ValidateDelete(int _id)
        {
            bool validate = false;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from U_Usuarios where U_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    if (command.ExecuteScalar() != null)
                        validate = true;

                }
            }

            return validate;
        }

        /// <summary>
        /// Removes only the U_Usuarios row. This method does not touch the user's
        /// ADM_EntornoPermiso assignments.
        /// </summary>
        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "delete from U_Usuarios where U_Id=@id";
                    command.Parameters.AddWithValue("@id", id);

                    command.ExecuteNonQuery();
                }
            }
        }

        /* usuario - entorno */
        public ObservableCollection<ConfigurationHomeModel> GetByAllUsuarioEntornos(int idUser, string _dataSearch)
        {
            ObservableCollection<ConfigurationHomeModel> _list = new ObservableCollection<ConfigurationHomeModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Optional conditions are collected here and joined with AND, so any
                    // combination of user and search filters yields valid SQL.
                    List<string> querys = new List<string>();

                    // An idUser of 0 or less applies no user filter, so assignments for all users
                    // are listed.
                    if (idUser > 0)
                    {
                        querys.Add("ep.U_Id = @usuario");
                        command.Parameters.AddWithValue("@usuario", idUser);
                    }
                    // Unlike GetByAll, a null search here is skipped as well, because
                    // IsNullOrEmpty treats null and "" the same.
                    if (!String.IsNullOrEmpty(_dataSearch))
                    {
                        querys.Add("(a.AANO_Nombre LIKE @busqueda OR c.ACLI_Nombre LIKE @busqueda)");
                        command.Parameters.AddWithValue("@busqueda", "%" + _dataSearch + "%");
                    }

                    // With both filters set this yields " AND ep.U_Id = @usuario AND
                    // (a.AANO_Nombre LIKE @busqueda OR c.ACLI_Nombre LIKE @busqueda)". It is
                    // appended after "where ep.U_Id>0", so with no filters the string is empty.
                    string _where = querys.Count > 0 ? " AND " + string.Join(" AND ", querys) : "";
                    Console.WriteLine("usuarui " + idUser.ToString());
                    // The inner joins drop any assignment whose client-year row, year, client or
                    // user is missing. There is no ORDER BY, so row order, and therefore Fila,
                    // follow whatever order the server returns. The embedded \r\n and spaces are
                    // only whitespace in the SQL.
                    command.CommandText = "select ep.AEP_Id as Id, " +
                                        "ep.U_Id as UId,  u.U_Nombre as Nombre, u.U_ApellidoPaterno as Apellido, " +
                                        "acna.AANO_Id as AnioId, a.AANO_Nombre as Anio, " +
                                        "acna.ACLI_Id as ClienteId, c.ACLI_Nombre as Cliente " +
                                        "from ((((ADM_ClienteNormaAnio acna " +
                                        "inner join ADM_Anio a on acna.AANO_Id=a.AANO_Id) " +
                                        "inner join ADM_Cliente c on acna.ACLI_Id=c.ACLI_Id) " +
                                        "inner join ADM_EntornoPermiso ep on acna.ACNA_Id=ep.ACNA_Id) " +
                                        "inner join U_Usuarios u on ep.U_Id=u.U_Id) " +
                                        "\r\n                                        where ep.U_Id>0 " + _where;
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    ConfigurationHomeModel _data = new ConfigurationHomeModel();
                                    _data.Fila = fila;
                                    _data.Id = (int)reader["Id"];
                                    _data.IdUser = (int)reader["UId"];
                                    // This name is "FirstName PaternalSurname", a shorter form
                                    // than the one GetByAll and GetByUsuario build.
                                    _data.Nombre = reader["Nombre"].ToString() + " " + reader["Apellido"].ToString();
                                    // EntornoId receives the assignment id AEP_Id, the same value
                                    // as Id, not the ACNA_Id of the client-year row.
                                    _data.EntornoId = (int)reader["Id"];
                                    _data.EntornoAnio = (int)reader["AnioId"];
                                    _data.EntornoAnioNombre = reader["Anio"].ToString();
                                    _data.EntornoCliente = (int)reader["ClienteId"];
                                    _data.EntornoClienteNombre = reader["Cliente"].ToString();

                                    _list.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return _list;
        }

        public ConfigurationHomeModel GetByUsuarioEntorno(int _id)
        {
            // Loads one assignment by its AEP_Id. The result stays null if the assignment is
            // missing or any joined client-year, year or client row is missing.
            ConfigurationHomeModel model = null;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select ep.AEP_Id as Id, acna.AANO_Id as AnioId, a.AANO_Nombre as Anio, "+
                                          "acna.ACLI_Id as ClienteId, c.ACLI_Nombre as Cliente "+
                                          "from ((ADM_ClienteNormaAnio acna "+
                                          "inner join ADM_Anio a on acna.AANO_Id=a.AANO_Id) "+
                                          "inner join ADM_Cliente c on acna.ACLI_Id=c.ACLI_Id) "+
                                          "inner join ADM_EntornoPermiso ep on acna.ACNA_Id=ep.ACNA_Id "+
                                          "where ep.AEP_Id=@id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if(reader.Read())
                        {
                            // Only Id and a label are filled. For example, year "2023" and client
                            // "X" give "2023 - X".
                            model = new ConfigurationHomeModel()
                            {
                                Id = (int)reader["Id"],
                                Nombre = reader["Anio"].ToString() +" - "+ reader["Cliente"].ToString()
                            };
                        }                        
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Deletes one assignment by its AEP_Id. The user and the client-year row are left in
        /// place.
        /// </summary>
        public void DeleteUsuarioEntorno(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "delete from ADM_EntornoPermiso where AEP_Id=@id";
                    command.Parameters.AddWithValue("@id", id);

                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns true when an assignment with this AEP_Id exists.
        /// </summary>
        public bool ValidateDeleteUsuarioEntorno(int _id)
        {
            bool validate = false;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from ADM_EntornoPermiso where AEP_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    if (command.ExecuteScalar() != null)
                        validate = true;

                }
            }

            return validate;
        }

        //entornos
        public ObservableCollection<ConfigurationHomeModel> GetByAnio()
        {
            // Lists the years that have at least one client-year row, leaving out year id 1. No
            // ORDER BY is given, so the order is the server's.
            ObservableCollection <ConfigurationHomeModel> _list = new ObservableCollection<ConfigurationHomeModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // DISTINCT applies to the whole selected row (id and name), not only to the
                    // parenthesised column. Each year appears once because its name depends on its
                    // id.
                    command.CommandText = "select distinct(acna.AANO_Id) as Id, a.AANO_Nombre as Anio from (ADM_Anio a inner join ADM_ClienteNormaAnio acna "+
                                          "on a.AANO_Id=acna.AANO_Id) where acna.AANO_Id<>'1'";
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    ConfigurationHomeModel _data = new ConfigurationHomeModel();
                                    _data.Fila = fila;
                                    _data.EntornoAnio = (int)reader["Id"];
                                    _data.EntornoAnioNombre = reader["Anio"].ToString();

                                    _list.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return _list;
        }

        /// <summary>
        /// Lists each client that has a client-year row for the given year, to fill the client
        /// choice after a year is picked.
        /// </summary>
        public ObservableCollection<ConfigurationHomeModel> GetByCliente(int _idAnio)
        {
            ObservableCollection<ConfigurationHomeModel> _list = new ObservableCollection<ConfigurationHomeModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select distinct(acna.ACLI_Id) as Id, c.ACLI_Nombre as Cliente from (ADM_Cliente c inner join ADM_ClienteNormaAnio acna " +
                                          "on c.ACLI_Id=acna.ACLI_Id) where acna.AANO_Id=@anio";
                    command.Parameters.Add("@anio", MySqlDbType.VarChar).Value = _idAnio;
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    ConfigurationHomeModel _data = new ConfigurationHomeModel();
                                    _data.Fila = fila;
                                    _data.EntornoCliente = (int)reader["Id"];
                                    _data.EntornoClienteNombre = reader["Cliente"].ToString();

                                    _list.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return _list;
        }

        /// <summary>
        /// Finds the ACNA_Id of the client-year row for one year and client, or returns null if
        /// there is none. If several rows match, only the first one read is used.
        /// </summary>
        public ConfigurationHomeModel GetByAcna(int _idAnio, int _idCliente)
        {
            ConfigurationHomeModel model = null;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select acna.ACNA_Id as Id from ADM_ClienteNormaAnio acna where acna.AANO_Id=@anio and acna.ACLI_Id=@cliente";
                    command.Parameters.Add("@anio", MySqlDbType.VarChar).Value = _idAnio;
                    command.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = _idCliente;
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // Read() is called once, so any further matching rows are ignored.
                            if(reader.Read())
                            {
                                model = new ConfigurationHomeModel()
                                {
                                    Id = (int)reader["Id"]
                                };
                            }
                        }
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return model;
        }

        /// <summary>
        /// Returns true when the user already holds this environment. Here datos.Id is the user's
        /// U_Id and datos.EntornoId is an ACNA_Id, not an assignment id.
        /// </summary>
        public bool ValidateAddEntornoPermiso(ConfigurationHomeModel datos)
        {
            bool validate = false;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from ADM_EntornoPermiso where U_Id=@id and ACNA_Id=@entorno";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@entorno", MySqlDbType.VarChar).Value = datos.EntornoId;
                    if (command.ExecuteScalar() != null)
                        validate = true;

                }
            }

            return validate;
        }

        /// <summary>
        /// Links a user (datos.Id) to a client-year row (datos.EntornoId) and stamps AEP_Fecha with
        /// the server time. This method does not check for an existing pair;
        /// ValidateAddEntornoPermiso reports one.
        /// </summary>
        public void AddUsuarioEntorno(ConfigurationHomeModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "insert into ADM_EntornoPermiso (U_Id, ACNA_Id, AEP_Fecha) values (@id,@entorno,now())";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@entorno", datos.EntornoId);

                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
