/*
 * Reads and writes personnel records in RRHH_Personal and supplies the lookup lists a personnel
 * screen needs: clients, document types and positions from the database, plus fixed sex and status
 * lists built in code. Each method opens its own connection through the base class's GetConnection
 * and uses parameterized commands, and no fields are shared between calls. GetByAll builds its
 * WHERE clause from optional filters, numbers the rows it returns and turns stored codes into
 * display text. The validation methods only test whether a matching row exists, and Add, Edit and
 * Delete each run one statement. Database errors propagate to the caller without logging.
 */
using MySql.Data.MySqlClient;
using SyteZo.Models;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Each database-backed list method returns a new ObservableCollection, which is empty rather
    /// than null when there are no rows. All methods reuse PersonalHomeModel and set only the
    /// fields relevant to that list.
    /// </summary>
    public class PersonalHomeRepository : RepositoryBase, IPersonalHomeRepository
    {
        /// <summary>
        /// Lists the personnel of one client, optionally narrowed to one position and to a
        /// free-text match. filterCargo equal to "all" turns off the position filter, and an empty
        /// dataSearch turns off the text filter. Both sentinels are checked again when parameters
        /// are added, so each SQL fragment is bound together with its parameter.
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetByAll(int cliente, string filterCargo, string dataSearch, PermissionModel _permissions)
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>();

            // Collects extra conditions to append after the client condition. Each starts with "
            // and" so it can follow the base WHERE directly.
            string adicional = "";

            if (filterCargo != "all")
            {
                adicional = adicional + " and p.RRHHC_Id=@cargo";
            }

            // The search condition is wrapped in parentheses so its ORs stay inside the ANDs. For
            // example, dataSearch "ana" becomes @busqueda "%ana%", which matches either name,
            // either surname or the Dni when it contains "ana".
            if (dataSearch != "")
            {
                adicional = adicional + " and (p.RRHH_Nombre like @busqueda";
                adicional = adicional + " or p.RRHH_SegundoNombre like @busqueda";
                adicional = adicional + " or p.RRHH_ApellidoPaterno like @busqueda";
                adicional = adicional + " or p.RRHH_ApellidoMaterno like @busqueda";
                adicional = adicional + " or p.RRHH_Dni like @busqueda)";
            }

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // SELECT * over the three joined tables lets the reader pick columns by their
                    // original names, such as STD_Nombre from the document type table and
                    // RRHHC_Color from the position table.
                    command.CommandText = "select * from (RRHH_Personal p inner join RRHH_Cargo c on p.RRHHC_Id=c.RRHHC_Id) " +
                        "inner join S_TipoDocumentoIdentidad i on p.STD_Id=i.STD_Id where p.ACLI_Id=@cliente " + adicional;
                    command.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = cliente;
                    if (filterCargo != "all")
                    {
                        command.Parameters.Add("@cargo", MySqlDbType.VarChar).Value = filterCargo;
                    }
                    if (dataSearch != "")
                    {
                        command.Parameters.Add("@busqueda", MySqlDbType.VarChar).Value = "%" + dataSearch + "%";
                    }

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // When HasRows is false the collection stays empty.
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    // Fila is a 1-based position in read order, not a database id;
                                    // the third row read gets Fila 3.
                                    fila++;
                                    PersonalHomeModel resultado = new PersonalHomeModel();
                                    {
                                        resultado.Fila = fila;
                                        resultado.Id = int.Parse(reader["RRHH_Id"].ToString());
                                        resultado.Nombre = reader["RRHH_Nombre"].ToString();
                                        resultado.SegundoNombre = reader["RRHH_SegundoNombre"].ToString();
                                        resultado.ApellidoPaterno = reader["RRHH_ApellidoPaterno"].ToString();
                                        resultado.ApellidoMaterno = reader["RRHH_ApellidoMaterno"].ToString();
                                        // Only a stored "1" maps to Hombre; any other value,
                                        // including 2 from GetBySexo, shows as Mujer. Estado
                                        // follows the same rule, with "1" shown as Habilitado,
                                        // matching GetByEstado's ids 0 and 1.
                                        resultado.Sexo = reader["RRHH_Sexo"].ToString() == "1" ? "Hombre" : "Mujer";
                                        resultado.TipoDocumento = reader["STD_Nombre"].ToString();
                                        resultado.Dni = reader["RRHH_Dni"].ToString();
                                        resultado.Estado = reader["RRHH_Estado"].ToString() == "1" ? "Habilitado" : "Deshabilitado";
                                        resultado.Cargo = reader["RRHHC_Cargo"].ToString();
                                        // Caracter is the first letter of the position name, so
                                        // Cargo must be non-empty, because Substring(0, 1) throws
                                        // on an empty string.
                                        resultado.Caracter = resultado.Cargo.Substring(0, 1);
                                        resultado.BgColor = reader["RRHHC_Color"].ToString();
                                        // The edit and delete permissions are copied from the
                                        // caller's PermissionModel onto every row, so all rows in
                                        // one result share the same flags.
                                        resultado.PermissionEliminar = _permissions.PermissionEliminar;
                                        resultado.PermissionEditar = _permissions.PermissionEditar;
                                        // Both dates are kept as text through ToString, so a NULL
                                        // FechaActualizacion becomes an empty string.
                                        resultado.FechaActualizacion = reader["RRHH_FechaActualizacion"].ToString();
                                        resultado.FechaRegistro = reader["RRHH_Fecha"].ToString();
                                    }

                                    data.Add(resultado);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Closes the connection even when reading throws; the surrounding using
                        // also disposes it.
                        connection.Close();
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// Returns every client as a lookup row, with only Fila, ClienteId, Cliente and the two
        /// dates set. There is no WHERE, so all ADM_Cliente rows are listed in the order MySQL
        /// returns them.
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetByCliente()
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select ACLI_Id as Id, ACLI_Nombre as Cliente, ACLI_FechaActualizacion as FechaActualizacion, ACLI_Fecha as Fecha from ADM_Cliente";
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
                                    PersonalHomeModel resultado = new PersonalHomeModel();
                                    {
                                        resultado.Fila = fila;
                                        // The (int) unboxing requires ACLI_Id to be read as a
                                        // 32-bit integer; other column types throw
                                        // InvalidCastException. The same holds for the Id casts in
                                        // the other lookup lists.
                                        resultado.ClienteId = (int)reader["Id"];
                                        resultado.Cliente = reader["Cliente"].ToString();
                                        resultado.FechaActualizacion = reader["FechaActualizacion"].ToString();
                                        resultado.FechaRegistro = reader["Fecha"].ToString();
                                    }
                                    data.Add(resultado);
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

            return data;
        }

        /// <summary>
        /// A fixed list built without a database call. Its ids 1 and 2 are the values Add and Edit
        /// store in RRHH_Sexo, and GetByAll shows 1 as Hombre.
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetBySexo()
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>
            {
                new PersonalHomeModel() {SexoId=1,Sexo="Hombre" },
                new PersonalHomeModel() {SexoId=2,Sexo="Mujer" },
            };

            return data;
        }

        /// <summary>
        /// Lists every document type from S_TipoDocumentoIdentidad. The TipoDocumentoId picked from
        /// it is the value Add and Edit store in STD_Id.
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetByTipoDocumento()
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select STD_Id as Id, STD_Nombre as TipoDocumento, STD_FechaActualizacion as FechaActualizacion, STD_Fecha as Fecha from S_TipoDocumentoIdentidad";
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
                                    PersonalHomeModel resultado = new PersonalHomeModel();
                                    {
                                        resultado.Fila = fila;
                                        resultado.TipoDocumentoId = (int)reader["Id"];
                                        resultado.TipoDocumento = reader["TipoDocumento"].ToString();
                                        resultado.FechaActualizacion = reader["FechaActualizacion"].ToString();
                                        resultado.FechaRegistro = reader["Fecha"].ToString();
                                    }
                                    data.Add(resultado);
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

            return data;
        }

        /// <summary>
        /// Lists every position from RRHH_Cargo. Its ids are what Add and Edit store in RRHHC_Id
        /// and what GetByAll compares with filterCargo when that is not "all".
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetByCargo()
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select RRHHC_Id as Id, RRHHC_Cargo as Cargo, RRHHC_FechaActualizacion as FechaActualizacion, RRHHC_Fecha as Fecha from RRHH_Cargo";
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
                                    PersonalHomeModel resultado = new PersonalHomeModel();
                                    {
                                        resultado.Fila = fila;
                                        resultado.CargoId = (int)reader["Id"];
                                        resultado.Cargo = reader["Cargo"].ToString();
                                        resultado.FechaActualizacion = reader["FechaActualizacion"].ToString();
                                        resultado.FechaRegistro = reader["Fecha"].ToString();
                                    }
                                    data.Add(resultado);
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

            return data;
        }

        /// <summary>
        /// A fixed status list. Id 1 is the only value GetByAll shows as Habilitado, and it is the
        /// value Add stores for every new record.
        /// </summary>
        public ObservableCollection<PersonalHomeModel> GetByEstado()
        {
            ObservableCollection<PersonalHomeModel> data = new ObservableCollection<PersonalHomeModel>
            {
                new PersonalHomeModel() {EstadoId=0,Estado="Deshabilitado" },
                new PersonalHomeModel() {EstadoId=1,Estado="Habilitado" },
            };

            return data;
        }

        /// <summary>
        /// Returns true when RRHH_Personal has a row with datos.Dni under the filter chosen below.
        /// Only Id, IdEdit and Dni are read from datos.
        /// </summary>
        public bool Validate(PersonalHomeModel datos)
        {
            bool valor;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string adicional = null;

                    // With an existing Id and IdEdit 0, the record's own row is excluded. For
                    // example, Id 5 with Dni "123" returns true only if a row other than 5 has
                    // that Dni.
                    if (datos.Id > 0 && datos.IdEdit == 0)
                    {
                        adicional += " AND RRHH_Id<>@id";
                    }

                    // IdEdit 1 instead limits the check to the record itself, so Id 5 returns true
                    // only if row 5 has that Dni. The two conditions cannot both hold, so at most
                    // one clause is added.
                    if (datos.IdEdit == 1)
                    {
                        adicional += " AND RRHH_Id=@id";
                    }

                    // When neither case applies, for example Id 0 with IdEdit 0, adicional stays
                    // null, concatenation treats it as empty, and any row with the Dni counts.
                    command.CommandText = "select * from RRHH_Personal where RRHH_Dni=@NumeroDocumento " + adicional + "";
                    // @id is bound only when one of the clauses refers to it.
                    if (adicional != null)
                        command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@NumeroDocumento", MySqlDbType.VarChar).Value = datos.Dni;
                    // The same as ExecuteScalar() != null: true when at least one row exists.
                    valor = (command.ExecuteScalar() == null ? 0 : 1) == 0 ? false : true;
                }
            }
            return valor;
        }

        /// <summary>
        /// Returns true when a personnel row with datos.Dni has at least one O_AsignacionCuadrilla
        /// row, found through the join on RRHH_Id. Only Dni is read from datos.
        /// </summary>
        public bool ValidateAsignacionInspector(PersonalHomeModel datos)
        {
            bool valor;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from RRHH_Personal rh inner join O_AsignacionCuadrilla a on rh.RRHH_Id=a.RRHH_Id where rh.RRHH_Dni=@NumeroDocumento ";
                    command.Parameters.Add("@NumeroDocumento", MySqlDbType.VarChar).Value = datos.Dni;
                    valor = (command.ExecuteScalar() == null ? 0 : 1) == 0 ? false : true;
                }
            }
            return valor;
        }

        /// <summary>
        /// The same existence check as above, made against O_AsignacionAsistente instead.
        /// </summary>
        public bool ValidateAsignacionAsistente(PersonalHomeModel datos)
        {
            bool valor;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from RRHH_Personal rh inner join O_AsignacionAsistente a on rh.RRHH_Id=a.RRHH_Id where rh.RRHH_Dni=@NumeroDocumento ";
                    command.Parameters.Add("@NumeroDocumento", MySqlDbType.VarChar).Value = datos.Dni;
                    valor = (command.ExecuteScalar() == null ? 0 : 1) == 0 ? false : true;
                }
            }
            return valor;
        }

        /// <summary>
        /// Inserts a new personnel record for datos.ClienteId. RRHH_Fecha is set by the server's
        /// now(), and the status is always stored as "1", so every new record starts enabled
        /// whatever datos.EstadoId holds.
        /// </summary>
        public void Add(PersonalHomeModel datos)
        {
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "insert into RRHH_Personal (RRHH_Nombre, RRHH_SegundoNombre, RRHH_ApellidoPaterno, RRHH_ApellidoMaterno, STD_Id, RRHH_Dni, RRHHC_Id, RRHH_Sexo, RRHH_Estado, ACLI_Id, RRHH_Fecha) " +
                        "values (@nombre,@segundonombre,@apellidopaterno,@apellidomaterno,@tipodocumento,@dni,@cargo,@sexo,@estado,@cliente,now())";

                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    // An empty second name is sent as a null parameter value instead of an empty
                    // string. Any other value, including null, is passed as it is.
                    if (datos.SegundoNombre != string.Empty) 
                    {
                        command.Parameters.AddWithValue("@segundonombre", datos.SegundoNombre);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@segundonombre", null);
                    }
                    command.Parameters.AddWithValue("@apellidopaterno", datos.ApellidoPaterno);
                    command.Parameters.AddWithValue("@apellidomaterno", datos.ApellidoMaterno);
                    command.Parameters.AddWithValue("@tipodocumento", datos.TipoDocumentoId);
                    command.Parameters.AddWithValue("@dni", datos.Dni.ToString());
                    command.Parameters.AddWithValue("@cargo", datos.CargoId);
                    command.Parameters.AddWithValue("@sexo", datos.SexoId);
                    command.Parameters.AddWithValue("@estado", "1");
                    command.Parameters.AddWithValue("@cliente", datos.ClienteId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Loads one record by RRHH_Id and returns null when it does not exist. The column aliases
        /// are the names the mapping below reads, so renaming one means changing both.
        /// </summary>
        public PersonalHomeModel GetByPersonal(int _id)
        {
            PersonalHomeModel resultado = null;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "select RRHH_Id as Id, RRHH_Nombre as PrimerNombre, RRHH_SegundoNombre as SegundoNombre, RRHH_ApellidoPaterno as ApellidoPaterno, RRHH_ApellidoMaterno as ApellidoMaterno, STD_Id as TipoDocumento, RRHH_Dni as Dni, " +
                        "RRHHC_Id as Cargo, RRHH_Sexo as Sexo, RRHH_Estado as Estado, ACLI_Id as Cliente, RRHH_FechaActualizacion as FechaActualizacion, RRHH_Fecha as Fecha from RRHH_Personal where RRHH_Id = @id";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Sexo and Estado go through ToString and int.Parse, so they load from
                            // any column type whose text is a whole number. The other ids use
                            // (int) unboxing and need 32-bit integer columns. A NULL SegundoNombre
                            // becomes an empty string, which Edit turns back into a null
                            // parameter.
                            resultado = new PersonalHomeModel()
                            {
                                Id = (int)reader["Id"],
                                Nombre = reader["PrimerNombre"].ToString(),
                                SegundoNombre = reader["SegundoNombre"].ToString(),
                                ApellidoPaterno = reader["ApellidoPaterno"].ToString(),
                                ApellidoMaterno = reader["ApellidoMaterno"].ToString(),
                                TipoDocumentoId = (int)reader["TipoDocumento"],
                                Dni = reader["Dni"].ToString(),
                                CargoId = (int)reader["Cargo"],
                                SexoId = int.Parse(reader["Sexo"].ToString()),
                                EstadoId = int.Parse(reader["Estado"].ToString()),
                                ClienteId = (int)reader["Cliente"],
                                FechaActualizacion = reader["FechaActualizacion"].ToString(),
                                FechaRegistro = reader["Fecha"].ToString()
                            };
                        }
                    }
                }
            }
            return resultado;
        }

        /// <summary>
        /// Overwrites every editable column of row datos.Id and stamps RRHH_FechaActualizacion with
        /// now(). A field left unfilled on datos overwrites the stored value too, so a model loaded
        /// by GetByPersonal keeps unchanged fields intact.
        /// </summary>
        public void Edit(PersonalHomeModel datos)
        {
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "update RRHH_Personal set RRHH_Nombre=@nombre, RRHH_SegundoNombre=@segundonombre, RRHH_ApellidoPaterno=@apellidopaterno, RRHH_ApellidoMaterno=@apellidomaterno, " +
                        "STD_Id=@tipodocumento, RRHH_Dni=@dni, RRHHC_Id=@cargo, RRHH_Sexo=@sexo, RRHH_Estado=@estado, ACLI_Id=@cliente, RRHH_FechaActualizacion=now() where RRHH_Id=@id";

                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    if (datos.SegundoNombre != string.Empty)
                    {
                        command.Parameters.AddWithValue("@segundonombre", datos.SegundoNombre);
                    }
                    else
                    {
                        command.Parameters.AddWithValue("@segundonombre", null);
                    }
                    command.Parameters.AddWithValue("@apellidopaterno", datos.ApellidoPaterno);
                    command.Parameters.AddWithValue("@apellidomaterno", datos.ApellidoMaterno);
                    command.Parameters.AddWithValue("@tipodocumento", datos.TipoDocumentoId);
                    command.Parameters.AddWithValue("@dni", datos.Dni.ToString());
                    command.Parameters.AddWithValue("@cargo", datos.CargoId);
                    command.Parameters.AddWithValue("@sexo", datos.SexoId);
                    // Unlike Add, the status comes from datos.EstadoId, so a record can be enabled
                    // or disabled here.
                    command.Parameters.AddWithValue("@estado", datos.EstadoId);
                    command.Parameters.AddWithValue("@cliente", datos.ClienteId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes the row whose RRHH_Id equals id. An id with no row changes nothing, and the
        /// affected-row count from ExecuteNonQuery is discarded.
        /// </summary>
        public void Delete(int id)
        {
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "delete from RRHH_Personal where RRHH_Id=@id";
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
