/*
 * Reads and writes the links between a client and a year in ADM_ClienteNormaAnio, plus the rows in
 * ADM_HabilitarCampos, ADM_HabilitarExportacion and ADM_EntornoPermiso that are keyed by a link's
 * ACNA_Id. Each method opens its own connection from GetConnection, runs a single statement and
 * disposes it, so no state is shared between calls and no transaction spans them. List methods
 * return an ObservableCollection numbered by a 1-based Fila counter, and single-row lookups return
 * null when nothing matches. The Validate methods are existence checks built on ExecuteScalar, and
 * creating or removing a link and its dependent rows takes several separate calls that all use the
 * same ACNA_Id.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class ConfigurationClientesNormasRepository : RepositoryBase, IConfigurationClientesNormasRepository
    {
        /// <summary>
        /// Lists the years linked to client _id, newest name first by a descending sort on
        /// AANO_Nombre. Each model gets Id from ACNA_Id, which is the key Delete and the other
        /// ACNA-based methods expect, and Anio from the year name.
        /// </summary>
        public ObservableCollection<ConfigurationClientesNormasModel> GetByAll(int _id, string _dataSearch)
        {
            ObservableCollection<ConfigurationClientesNormasModel> _list = new ObservableCollection<ConfigurationClientesNormasModel>();
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                string query = "";
                // An empty string skips the filter and lists every year of the client. A null
                // _dataSearch is not equal to "", so it adds the filter with the pattern "%%",
                // which matches every non-null name.
                if(_dataSearch!= "")
                {
                    query = query + " and (a.AANO_Nombre like @search)";
                    // The search text is sent as a parameter and wrapped in % on both sides, so
                    // "23" matches any year name that contains 23 anywhere.
                    comm.Parameters.AddWithValue("@search", "%" + _dataSearch + "%");
                }
                // The optional filter is spliced between the client condition and ORDER BY, so the
                // WHERE clause holds either one condition or two.
                comm.CommandText = "SELECT acna.ACNA_Id as Id, a.AANO_Nombre as Anio FROM ADM_ClienteNormaAnio acna " +
                    " INNER JOIN ADM_Anio a on a.AANO_Id=acna.AANO_Id " +
                    "WHERE acna.ACLI_Id=@id " + query +"ORDER BY AANO_Nombre desc ";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                try
                {
                    using (MySqlDataReader dr = comm.ExecuteReader())
                    {
                        // cont restarts at zero on every call, so Fila is the position in this
                        // result set: the third row read gets Fila 3.
                        if (dr.HasRows)
                        {
                            int cont = 0;
                            while (dr.Read())
                            {
                                cont++;
                                ConfigurationClientesNormasModel _elements = new ConfigurationClientesNormasModel();
                                _elements.Fila = cont;
                                // The cast unboxes the column value and throws
                                // InvalidCastException if the driver returns anything other than a
                                // 32-bit int.
                                _elements.Id = (int)dr["Id"];
                                _elements.Anio = dr["Anio"].ToString();
                                _list.Add(_elements);
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
            return _list;
        }
        /// <summary>
        /// Returns the client's Id, Nombre and Sede, or null if no ADM_Cliente row has this id.
        /// </summary>
        public ConfigurationClientesNormasModel GetByCliente(int _id)
        {
            ConfigurationClientesNormasModel _datos = null;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT ACLI_Id as Id, ACLI_Nombre as Nombre, ACLI_Sede as Sede FROM ADM_Cliente WHERE ACLI_Id=@id";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                using (MySqlDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // An empty Sede becomes "-". A NULL column also ends up as "-", because
                        // DBNull.ToString() returns an empty string.
                        _datos = new ConfigurationClientesNormasModel
                        {
                            Id = (int)dr["Id"],
                            Nombre = dr["Nombre"].ToString(),
                            Sede = dr["Sede"].ToString()!="" ? dr["Sede"].ToString() : "-"
                        };
                    }
                }
            }
            return _datos;
        }
        /// <summary>
        /// Lists the years in ADM_AnioAnio that can be offered for linking, namely those whose
        /// AANO_Id is greater than 1. The key goes into AnioId rather than Id, which is the field
        /// Validate, Add and GetByAcna read as the year.
        /// </summary>
        public ObservableCollection<ConfigurationClientesNormasModel> GetByAnio()
        {
            ObservableCollection<ConfigurationClientesNormasModel> _list = new ObservableCollection<ConfigurationClientesNormasModel>();
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT a.AANO_Id as Id, a.AANO_Nombre as Anio FROM ADM_Anio a WHERE a.AANO_Id>1"; 

                try
                {
                    using (MySqlDataReader dr = comm.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            int cont = 0;
                            while (dr.Read())
                            {
                                cont++;
                                ConfigurationClientesNormasModel _elements = new ConfigurationClientesNormasModel();
                                _elements.Fila = cont;
                                _elements.AnioId = (int)dr["Id"];
                                _elements.Anio = dr["Anio"].ToString();
                                _list.Add(_elements);
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }
            return _list;
        }
        /// <summary>
        /// Returns true when a link between client datos.Id and year datos.AnioId already exists.
        /// Here datos.Id carries the client id, not an ACNA_Id.
        /// </summary>
        public bool Validate(ConfigurationClientesNormasModel datos)
        {
            bool ok;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT * FROM ADM_ClienteNormaAnio WHERE ACLI_Id=@cliente and AANO_Id=@anio  ";
                comm.Parameters.Add("@cliente", MySqlDbType.VarString).Value = datos.Id;
                comm.Parameters.Add("@anio", MySqlDbType.VarString).Value = datos.AnioId;
                comm.Parameters.Add("@norma", MySqlDbType.VarString).Value = datos.NormaId;
                // ExecuteScalar returns null when the query yields no rows, so any matching row
                // gives true, whatever its first column holds.
                ok = comm.ExecuteScalar() == null ? false : true;
            }
            return ok;
        }
        /// <summary>
        /// Inserts a new link for client datos.Id and year datos.AnioId with the server's now() as
        /// its date. The new ACNA_Id is not returned; GetByAcna looks it up afterwards from the
        /// same client and year.
        /// </summary>
        public void Add(ConfigurationClientesNormasModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "insert into ADM_ClienteNormaAnio (AANO_Id, ACLI_Id, ACNA_Fecha) values (@anio,@cliente,now())";
                comm.Parameters.AddWithValue("@anio", datos.AnioId);
                comm.Parameters.AddWithValue("@norma", datos.NormaId);
                comm.Parameters.AddWithValue("@cliente", datos.Id);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Deletes only the ADM_ClienteNormaAnio row with this ACNA_Id. Rows in the other tables
        /// that carry the same id are removed only by the DeleteConfiguration* and
        /// DeleteEntornoPermiso methods.
        /// </summary>
        public void Delete(int id)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "delete FROM ADM_ClienteNormaAnio WHERE ACNA_Id=@id";
                comm.Parameters.AddWithValue("@id", id);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Returns true while a link with this ACNA_Id still exists, using the same null check on
        /// ExecuteScalar as Validate.
        /// </summary>
        public bool ValidateDelete(int _id)
        {
            bool ok;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT * FROM ADM_ClienteNormaAnio WHERE ACNA_Id=@id ";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                ok = comm.ExecuteScalar() == null ? false : true;
            }
            return ok;
        }
        /// <summary>
        /// Returns a model whose only filled field is Nombre, built as the client name, a spaced
        /// hyphen and the year name. The parenthesised join makes a link with no matching year or
        /// client row yield no row, and the method then returns null.
        /// </summary>
        public ConfigurationClientesNormasModel GetByClienteNorma(int _id)
        {
            ConfigurationClientesNormasModel _datos = null;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT c.ACLI_Nombre as Cliente, a.AANO_Nombre as Anio FROM " +
                    "(ADM_ClienteNormaAnio acna  " +
                    "INNER JOIN ADM_Anio a on a.AANO_Id=acna.AANO_Id) " +
                    "INNER JOIN ADM_Cliente c on c.ACLI_Id=acna.ACLI_Id " +
                    "WHERE ACNA_Id=@id";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                using (MySqlDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        _datos = new ConfigurationClientesNormasModel
                        {
                            Nombre = dr["Cliente"].ToString() + " - " + dr["Anio"].ToString(),

                        };
                    }
                }
            }
            return _datos;
        }
        /// <summary>
        /// Returns true when at least one D_Semana row references this ACNA_Id.
        /// </summary>
        public bool ValidateClienteEntorno(int _id)
        {
            bool ok;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT * FROM D_Semana WHERE ACNA_Id=@id ";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                ok = comm.ExecuteScalar() == null ? false : true;
            }
            return ok;
        }
        /// <summary>
        /// Returns true when at least one O_AsignacionCuadrilla row references this ACNA_Id.
        /// </summary>
        public bool ValidateAsignacionCuadrilla(int _id)
        {
            bool ok;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT * FROM O_AsignacionCuadrilla WHERE ACNA_Id=@id ";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                ok = comm.ExecuteScalar() == null ? false : true;
            }
            return ok;
        }
        /// <summary>
        /// Looks up the ACNA_Id for the client in datos.Id and the year in datos.AnioId. On a match
        /// it returns a new model that holds only that Id. With no match it returns the argument
        /// unchanged, so Id still holds the client id.
        /// </summary>
        public ConfigurationClientesNormasModel GetByAcna(ConfigurationClientesNormasModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "SELECT ACNA_Id as Id FROM ADM_ClienteNormaAnio WHERE ACLI_Id=@cliente and AANO_Id=@anio ";
                comm.Parameters.Add("@cliente", MySqlDbType.VarString).Value = datos.Id;
                comm.Parameters.Add("@anio", MySqlDbType.VarString).Value = datos.AnioId;
                comm.Parameters.Add("@norma", MySqlDbType.VarString).Value = datos.NormaId;
                using (MySqlDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        datos = new ConfigurationClientesNormasModel
                        {
                            Id = (int)dr["Id"]
                        };
                    }
                }
            }
            return datos;
        }
        /// <summary>
        /// Inserts one ADM_HabilitarCampos row that enables field _idCampo for link _idAcna,
        /// storing the two strings as they are along with now(). Calling it twice for the same pair
        /// inserts a second row unless the table has a constraint against it.
        /// </summary>
        public void AddConfigurationCampos(int _idAcna, int _idCampo, string _efectivo, string _noEfectivo)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "insert into ADM_HabilitarCampos (ACNA_Id, ACM_Id, AHC_Efectivo,AHC_NoEfectivo, AHC_Fecha) values (@acna,@campo,@efectivo,@noEfectivo,now())";
                comm.Parameters.AddWithValue("@acna", _idAcna);
                comm.Parameters.AddWithValue("@campo", _idCampo);
                comm.Parameters.AddWithValue("@efectivo", _efectivo);
                comm.Parameters.AddWithValue("@noEfectivo", _noEfectivo);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Creates the export row for a link. The three type columns always get the fixed values
        /// "1", "2" and "3" whatever the link is; EditConfiguracionExport in the campos repository
        /// changes them later.
        /// </summary>
        public void AddConfigurationExportacion(int _idAcna)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "insert into ADM_HabilitarExportacion (ACNA_Id, ATE_IdSemanal,ATE_IdImpedimentos, ATE_IdFueraDeClase, AEX_Fecha) values (@acna,@semanal,@impedimentos,@fueraDeClase,now())";
                comm.Parameters.AddWithValue("@acna", _idAcna);
                comm.Parameters.AddWithValue("@semanal", "1");
                comm.Parameters.AddWithValue("@impedimentos", "2");
                comm.Parameters.AddWithValue("@fueraDeClase", "3");
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes every field row of the link, not just one, because the filter is ACNA_Id.
        /// </summary>
        public void DeleteConfigurationCampos(int id)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "delete FROM ADM_HabilitarCampos WHERE ACNA_Id=@id";
                comm.Parameters.AddWithValue("@id", id);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes the link's export row or rows by ACNA_Id.
        /// </summary>
        public void DeleteConfigurationExportacion(int id)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "delete FROM ADM_HabilitarExportacion WHERE ACNA_Id=@id";
                comm.Parameters.AddWithValue("@id", id);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes every ADM_EntornoPermiso row that carries this ACNA_Id.
        /// </summary>
        public void DeleteEntornoPermiso(int id)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "delete FROM ADM_EntornoPermiso WHERE ACNA_Id=@id";
                comm.Parameters.AddWithValue("@id", id);
                comm.ExecuteNonQuery();
            }
        }
    }
}
