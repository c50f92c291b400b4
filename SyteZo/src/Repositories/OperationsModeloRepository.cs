/*
 * Reads and writes the C_Modelo rows (models, each tied to a brand through CM_Id) and their
 * C_ModeloDetalle detail rows in MySQL. Every method opens its own connection from
 * RepositoryBase.GetConnection, runs one parameterized statement and returns, so no state is kept
 * between calls. The Validate methods are read-only existence checks that return true when a
 * matching row exists, for use before the Add, Edit or Delete calls. Add does not fill datos.Id,
 * so the id that AddModeloDetalleEQAuxiliar and GetModeloDetalle read has to come from a lookup
 * such as GetModelo. GetByAll also copies the caller's edit and delete permission strings onto
 * every listed row.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class OperationsModeloRepository : RepositoryBase, IOperationsModeloRepository
    {
        /// <summary>
        /// Returns true when a model with this name already exists under the brand in
        /// datos.MarcaId. When datos.Id is above zero, the row must also have that id. With Id 0, a
        /// name "X" under brand 3 is checked across all models of brand 3. With Id 5, only row 5
        /// can match.
        /// </summary>
        public bool Validate(OperationsModeloModel datos)
        {
            bool _result;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string _parameterId = "";
                    if (datos.Id > 0)
                    {
                        _parameterId = " AND CMO_Id=@id";
                    }
                    command.CommandText = "select * from C_Modelo where CMO_Modelo=@modelo and CM_Id=@marca" + _parameterId;
                    // The @id parameter is added only when the clause that uses it was appended,
                    // so the SQL text and the parameter list stay in step.
                    if (_parameterId != "")
                        command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = datos.Modelo;
                    command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = datos.MarcaId;

                    // ExecuteScalar yields the first column of the first row, or null when the
                    // query returns no rows, so a non-null result means a match.
                    _result = command.ExecuteScalar() != null;
                }
            }
                return _result;
        }
        public bool ValidateEdit(OperationsModeloModel datos)
        {
            bool _result;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from C_Modelo where CMO_Id<>@id and CMO_Modelo=@modelo and CM_Id=@marca ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    command.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = datos.Modelo;
                    command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = datos.MarcaId;

                    _result = command.ExecuteScalar() != null;
                }
            }
            return _result;
        }
        /// <summary>
        /// Only the name and the update timestamp change. CM_Id is not in the statement, so an edit
        /// never moves a model to another brand.
        /// </summary>
        public void Edit(OperationsModeloModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "update C_Modelo set CMO_Modelo=@modelo, CMO_FechaActualizacion=now() where CMO_Id=@id";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@modelo", datos.Modelo);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Stores the name, the brand and a creation time from the server's now(). CMO_Id is not
        /// supplied by this statement, and datos is not updated afterwards.
        /// </summary>
        public void Add(OperationsModeloModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "insert into C_Modelo (CMO_Modelo, CM_Id, CMO_Fecha) values (@modelo,@marca,now())";
                    command.Parameters.AddWithValue("@modelo", datos.Modelo);
                    command.Parameters.AddWithValue("@marca", datos.MarcaId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Inserts a detail row for model datos.Id in which every technical column is NULL and only
        /// the model link and the timestamp are set. GetModeloDetalle looks up exactly this shape
        /// of row.
        /// </summary>
        public void AddModeloDetalleEQAuxiliar(OperationsModeloModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "insert into C_ModeloDetalle (CMO_Id, CT_Id, CCP_Id, CFS_Id, CMOD_CorrienteMin, CMOD_CorrienteMax, CH_Id, CMOD_Constante, SUM_Id, CMOD_Fecha) values (@modelo,@tipo,@clase,@fase,@corrienteMin,@corrienteMax,@hilos,@constante,@unidadMedida,now())";
                    
                    command.Parameters.AddWithValue("@modelo", datos.Id);
                    command.Parameters.AddWithValue("@tipo", null);
                    command.Parameters.AddWithValue("@clase", null);
                    command.Parameters.AddWithValue("@fase", null);
                    command.Parameters.AddWithValue("@corrienteMin", null);
                    command.Parameters.AddWithValue("@corrienteMax", null);
                    command.Parameters.AddWithValue("@hilos", null);
                    command.Parameters.AddWithValue("@constante", null);
                    command.Parameters.AddWithValue("@unidadMedida", null);
                    command.ExecuteNonQuery();

                }
            }
        }
        /// <summary>
        /// Returns the CMO_Id of the model with this name and brand. A matching row must exist,
        /// because _values is read at the end without a null check.
        /// </summary>
        public int GetModelo(OperationsModeloModel datosRecibidos)
        {
            OperationsModeloModel _values = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select CMO_Id as Id from C_Modelo where CMO_Modelo=@modelo and CM_Id=@marca";
                    command.Parameters.Add("@modelo",MySqlDbType.VarChar).Value = datosRecibidos.Modelo;
                    command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = datosRecibidos.MarcaId;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _values = new OperationsModeloModel
                            {
                                Id = (int)reader["Id"]
                            };
                        }
                    }
                }
            }
                return _values.Id;
        }
        /// <summary>
        /// Finds the detail row of model datosRecibidos.Id whose compared columns are all NULL,
        /// which is the row AddModeloDetalleEQAuxiliar inserts. A matching row must exist, because
        /// _values is dereferenced at the end.
        /// </summary>
        public int GetModeloDetalle(OperationsModeloModel datosRecibidos)
        {
            OperationsModeloModel _values = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // MySQL's <=> is null-safe equality, so "col <=> NULL" is true for a NULL
                    // column, while "col = NULL" would never match. CH_Id is not compared, so its
                    // value does not affect the match.
                    command.CommandText = "select md.CMOD_Id as Id from C_ModeloDetalle md where md.CMO_Id=@modelo and md.CT_Id<=>@tipo and md.CCP_Id<=>@clase and md.CFS_Id<=>@fase and md.CMOD_CorrienteMin<=>@corrienteMin and md.CMOD_CorrienteMax<=>@corrienteMax and md.CMOD_Constante<=>@constante and md.SUM_Id<=>@unidadMedida";
                    command.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = datosRecibidos.Id;
                    command.Parameters.Add("@tipo", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@clase", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@fase", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@corrienteMin", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@corrienteMax", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@constante", MySqlDbType.VarChar).Value = null;
                    command.Parameters.Add("@unidadMedida", MySqlDbType.VarChar).Value = null;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _values = new OperationsModeloModel
                            {
                                Id = (int)reader["Id"]
                            };
                        }
                    }
                }
            }
            return _values.Id;
        }
        /// <summary>
        /// True when model id has at least one C_ModeloDetalle row.
        /// </summary>
        public bool ValidateModeloDetalle(int id)
        {
            bool _result;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from C_ModeloDetalle where CMO_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = id ;
        
                    _result = command.ExecuteScalar() != null;
                }
            }
            return _result;
        }

        /// <summary>
        /// Removes every detail row of the model in one statement. Delete only touches C_Modelo, so
        /// detail rows are cleared only through this call.
        /// </summary>
        public void DeleteModeloDetalle(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "delete from C_ModeloDetalle where CMO_Id=@id";
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Delete(int id)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "delete from C_Modelo where CMO_Id=@id";
                    command.Parameters.AddWithValue("@id", id);
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// True when the C_Modelo row with this id still exists.
        /// </summary>
        public bool ValidateDelete(int id)
        {
            bool _result;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from C_Modelo where CMO_Id=@id ";
                    command.Parameters.Add("@id", MySqlDbType.VarChar).Value = id;

                    _result = command.ExecuteScalar() != null;
                }
            }
            return _result;
        }
        /// <summary>
        /// Lists the models of one brand, optionally filtered by a substring of the name, and
        /// numbers them in Fila from 1 in the order the reader returns them. The query has no ORDER
        /// BY, so that order is whatever the server returns.
        /// </summary>
        public ObservableCollection<OperationsModeloModel> GetByAll(int marca, string datoSearch, PermissionModel _permissions)
        {
            var _modeloes = new ObservableCollection<OperationsModeloModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    string _parameterSearch = "";
                    // An empty search string adds no filter. A null string also passes this test,
                    // and "%" + null + "%" becomes "%%", which matches every non-null name.
                    if(datoSearch != "")
                    {
                        _parameterSearch = _parameterSearch + " and mo.CMO_Modelo like @search";
                    }
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select mo.CMO_Id as Id, mo.CMO_Modelo as Modelo, mo.CMO_FechaActualizacion as FechaActualizacion, mo.CMO_Fecha as Fecha from (C_Marca ma inner join C_Modelo mo on ma.CM_Id=mo.CM_Id) where ma.CM_Id=@marca" + _parameterSearch;
                    command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = marca;
                    if (_parameterSearch != "")
                        command.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + datoSearch + "%";

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int _row = 0;
                                while (reader.Read())
                                {
                                    _row = _row + 1;
                                    // Nullable date columns come back as DBNull, whose ToString()
                                    // is an empty string, so a never-updated model shows an empty
                                    // FechaActualizacion.
                                    _modeloes.Add(new OperationsModeloModel
                                    {
                                        Fila = _row,
                                        Id = (int)reader["Id"],
                                        Modelo = reader["Modelo"].ToString(),
                                        PermissionEditar = _permissions.PermissionEditar,
                                        PermissionEliminar = _permissions.PermissionEliminar,
                                        FechaActualizacion = reader["FechaActualizacion"].ToString(),
                                        FechaRegistro = reader["Fecha"].ToString(),
                                    });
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
                return _modeloes;
        }
        /// <summary>
        /// Reads a brand, not a model: Id receives the brand's CM_Id and Marca receives its name,
        /// so callers get a brand id in the Id field. Returns null when no brand has this id.
        /// </summary>
        public OperationsModeloModel GetByMarca(int _id)
        {
            OperationsModeloModel _values = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select * from C_Marca where CM_Id=@marca ";
                    command.Parameters.Add("@marca", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _values = new OperationsModeloModel
                            {
                                Id = (int)reader["CM_Id"],
                                Marca = reader["CM_Marca"].ToString(),
                            };
                        }
                    }
                }
            }
            return _values;
        }

        /// <summary>
        /// Loads one model together with its brand name and brand id through the join. Returns null
        /// when the id is unknown, or when no brand row matches the model's CM_Id, since the join
        /// is an inner join.
        /// </summary>
        public OperationsModeloModel GetByModelo(int _id)
        {
            OperationsModeloModel _values = null;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = "select ma.CM_Id as MarcaId, ma.CM_Marca as Marca, mo.CMO_Id as Id, mo.CMO_Modelo as Modelo, mo.CMO_FechaActualizacion as FechaActualizacion, mo.CMO_Fecha as Fecha from (C_Marca ma inner join C_Modelo mo on ma.CM_Id=mo.CM_Id) where mo.CMO_Id=@modelo";
                    command.Parameters.Add("@modelo", MySqlDbType.VarChar).Value = _id;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _values = new OperationsModeloModel
                            {
                                Id = (int)reader["Id"],
                                Modelo = reader["Modelo"].ToString(),
                                Marca = reader["Marca"].ToString(),
                                MarcaId = (int)reader["MarcaId"],
                            };
                        }
                    }
                }
            }
            return _values;
        }
    }
}
