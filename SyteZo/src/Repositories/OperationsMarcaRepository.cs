/*
 * Manages rows of the C_Marca table, each holding a brand name, an abbreviation and an equipment
 * type id, through parameterized MySQL commands. It offers existence checks, insert, update,
 * delete and read queries. The Validate methods return true when a matching row exists. The write
 * methods check nothing themselves, so any check-then-write order is up to the caller. Each method
 * opens and disposes its own connection from GetConnection, no state is shared between calls, and
 * database errors are not caught here, so they reach the caller.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class OperationsMarcaRepository : RepositoryBase, IOperationsMarcaRepository
    {
        /// <summary>
        /// Returns true when a brand with the same name, abbreviation and type already exists. When
        /// datos.Id is positive the match is also limited to that id, so the method then asks
        /// whether this very row already holds these values.
        /// </summary>
        public bool Validate(OperationsMarcaModel datos)
        {
            bool output;
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;

                string textoAdicional = "";

                // An Id of 0 or less leaves the id filter off, so any row with equal values counts
                // as a match.
                if (datos.Id > 0) { textoAdicional = " AND CM_Id=@id"; }

                command.CommandText = "SELECT * FROM C_Marca " +
                                      "WHERE CM_Marca=@marca AND CM_Abreviatura=@abreviatura AND AEQT_Id=@tipo" + textoAdicional;
                                    
                // @id is bound only when the filter text was appended, which keeps the parameters
                // in step with the SQL.
                if (textoAdicional != "") command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = datos.Marca;
                command.Parameters.Add("@abreviatura", MySqlDbType.VarChar).Value = datos.Abreviatura;
                command.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = datos.TipoEquipoId;

                // ExecuteScalar yields the first column of the first row, or null when no row
                // matches, so null maps to false and any row maps to true.
                output = command.ExecuteScalar() == null ? false : true;
            }
            return output;
        }

        public bool ValidateEdit(OperationsMarcaModel datos)
        {
            bool output;
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM C_Marca " +
                                      "WHERE CM_Id<>@id AND CM_Marca=@marca AND CM_Abreviatura=@abreviatura AND AEQT_Id=@tipo";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = datos.Marca;
                command.Parameters.Add("@abreviatura", MySqlDbType.VarChar).Value = datos.Abreviatura;
                command.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = datos.TipoEquipoId;

                output = command.ExecuteScalar() == null ? false : true;
            }
            return output;
        }

        /// <summary>
        /// Overwrites the name, abbreviation and type of the row with datos.Id and stamps
        /// CM_FechaActualizacion with the server's now(). An id that does not exist updates nothing
        /// and raises no error.
        /// </summary>
        public void Edit(OperationsMarcaModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;

                command.CommandText = @"UPDATE C_Marca SET CM_Marca=@marca,
                                                           CM_Abreviatura=@abreviatura, 
                                                           AEQT_Id=@tipo, 
                                                           CM_FechaActualizacion=now() 
                                                       WHERE CM_Id=@id";

                command.Parameters.AddWithValue("@id", datos.Id);
                command.Parameters.AddWithValue("@marca", datos.Marca);
                command.Parameters.AddWithValue("@abreviatura", datos.Abreviatura);
                command.Parameters.AddWithValue("@tipo", datos.TipoEquipoId);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a new brand with CM_Fecha set by the server's now(). CM_Id is neither supplied
        /// nor read back, so datos.Id is ignored.
        /// </summary>
        public void Add(OperationsMarcaModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;

                command.CommandText = "INSERT INTO C_Marca (CM_Marca, CM_Abreviatura, AEQT_Id, CM_Fecha) VALUES (@marca,@abreviatura,@tipo,now())";

                command.Parameters.AddWithValue("@marca", datos.Marca);
                command.Parameters.AddWithValue("@abreviatura", datos.Abreviatura);
                command.Parameters.AddWithValue("@tipo", datos.TipoEquipoId);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when a row with this id exists, using the same ExecuteScalar null test as
        /// Validate.
        /// </summary>
        public bool ValidateDelete(int id)
        {
            bool output;
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM C_Marca " +
                                      "WHERE CM_Id=@id ";

                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = id;

                output = command.ExecuteScalar() == null ? false : true;
            }
            return output;
        }

        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;

                command.CommandText = "DELETE FROM C_Marca WHERE CM_Id=@marca";

                command.Parameters.AddWithValue("@marca", id);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists every brand, or only those whose name or abbreviation contains datoSearch. It
        /// copies the caller's edit and delete permissions onto every row.
        /// </summary>
        public ObservableCollection<OperationsMarcaModel> GetByAll(string datoSearch, PermissionModel _permissions)
        {

            var outout = new ObservableCollection<OperationsMarcaModel>();
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                var whereClause = "";
                // Only an exact empty string skips the filter. A null datoSearch still adds it and
                // builds the pattern %%, which matches every non-null name or abbreviation.
                if (datoSearch != "")
                {
                    whereClause = whereClause + "WHERE (ma.CM_Marca LIKE @search";
                    whereClause = whereClause + " OR ma.CM_Abreviatura LIKE @search)";
                }

                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT ma.CM_Id as Id, ma.CM_Marca as Marca, ma.CM_Abreviatura as Abreviatura, ma.CM_FechaActualizacion as FechaActualizacion, ma.CM_Fecha as Fecha " +
                                      "FROM C_Marca ma  " + whereClause;
                // Wrapping the text in % lets LIKE match it anywhere in the value, so ab becomes
                // %ab% and matches Kabel.
                if (whereClause != "") command.Parameters.AddWithValue("@search", "%" + datoSearch + "%");
                try
                {
                    using (MySqlDataReader dr = command.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            int fila = 0;
                            while (dr.Read())
                            {
                                fila++;
                                // Id goes through ToString and int.Parse, so it accepts any
                                // integer type the driver returns but throws on NULL. The dates
                                // are kept as their ToString text, which is an empty string for
                                // NULL.
                                outout.Add(new OperationsMarcaModel
                                {
                                    Fila = fila,
                                    Id = int.Parse(dr["Id"].ToString()),
                                    Marca = dr["Marca"].ToString(),
                                    Abreviatura = dr["Abreviatura"].ToString(),
                                    PermissionEditar = _permissions.PermissionEditar,
                                    PermissionEliminar = _permissions.PermissionEliminar,
                                    FechaActualizacion = dr["FechaActualizacion"].ToString(),
                                    FechaRegistro = dr["Fecha"].ToString(),
                                });
                            }
                        }
                    }
                }
                finally
                {
                    connection.Close(); // Asegura que la conexión se cierre siempre.
                }
            }
            return outout;
        }

        /// <summary>
        /// Reads one equipment type row from A_EquipoTipo into an OperationsMarcaModel, putting
        /// AEQT_Id into Id. It returns null when the type does not exist.
        /// </summary>
        public OperationsMarcaModel GetByTipoEquipo(int _tipoEquipo)
        {
            OperationsMarcaModel output = null;
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM A_EquipoTipo WHERE AEQT_Id=@tipo";

                command.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = _tipoEquipo;

                using (MySqlDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        output = new OperationsMarcaModel
                        {
                            Id = (int) dr["AEQT_Id"],
                            TipoEquipo = dr["AEQT_Tipo"].ToString(),                            
                            FechaActualizacion = dr["AEQT_FechaActualizacion"].ToString(),
                            FechaRegistro = dr["AEQT_Fecha"].ToString()
                        };
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Loads one brand joined with its equipment type, so TipoEquipo and TipoEquipoId are
        /// filled. Because of the inner join, it also returns null for a brand whose AEQT_Id
        /// matches no type row.
        /// </summary>
        public OperationsMarcaModel GetByMarca(int _id)
        {
            OperationsMarcaModel output = null;
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = @"SELECT ma.CM_Id as Id, ma.CM_Marca as Marca, ma.CM_Abreviatura as Abreviatura, 
                                             te.AEQT_Id as TipoId, te.AEQT_Tipo as Tipo, 
                                             ma.CM_FechaActualizacion as FechaActualizacion, ma.CM_Fecha as Fecha 
                                        FROM (C_Marca ma 
                                        INNER JOIN A_EquipoTipo te on ma.AEQT_Id=te.AEQT_Id) 
                                        WHERE ma.CM_Id=@marca ";

                command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = _id;

                using (MySqlDataReader dr = command.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        output = new OperationsMarcaModel
                        {
                            Id = (int) dr["Id"],
                            Marca = dr["Marca"].ToString(),
                            Abreviatura = dr["Abreviatura"].ToString(),
                            TipoEquipo = dr["Tipo"].ToString(),
                            TipoEquipoId = (int) dr["TipoId"],
                            FechaActualizacion = dr["FechaActualizacion"].ToString(),
                            FechaRegistro = dr["Fecha"].ToString()
                        };
                    }
                }
            }
            return output;
        }
    }
}
