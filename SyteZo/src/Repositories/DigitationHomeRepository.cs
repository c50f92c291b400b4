/*
 * Reads and changes digitation records in MySQL for one client/standard/year context, which is
 * keyed by the acna value. GetByAll joins each programming to its week and its optional production
 * row and returns at most seven rows, each with display text, colours, visibility flags and
 * permissions worked out for one grid. GetAnio, Validate and ValidateSiExisteEfectivo are single
 * lookups, and DeleteBorrador removes one production row. Every method opens its own connection
 * from GetConnection and shares no state, so the methods can be called in any order.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public class DigitationHomeRepository : RepositoryBase, IDigitationHomeRepository
    {
        /// <summary>
        /// Returns the seven most recent programmings for acna, newest scheduled date first and
        /// then newest contrast date, with rows numbered from 1 in that order; an empty collection
        /// means nothing matched.
        /// </summary>
        public ObservableCollection<DigitationHomeModel> GetByAll(int acna, string dataSearch, PermissionModel _permissions)
        {
            var result = new ObservableCollection<DigitationHomeModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    var where = "";
                    // A null or empty search leaves where empty, so the query filters only by
                    // acna.
                    if (dataSearch != null && dataSearch != "")
                    {
                        where += " and (p.DPR_Suministro like @search";
                        where += " or p.DPR_Nombre like @search";
                        where += " or p.DPR_Serie like @search)";
                        // The term is wrapped in % on both sides, so it matches anywhere in
                        // supply, name or serial; for example "123" matches "A1234".
                        cmd.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + dataSearch + "%";
                    }
                    // The left join keeps programmings that have no production row yet, and their
                    // production columns come back NULL. Both dates are returned as dd/mm/yyyy
                    // text, so the model gets strings, not dates.
                    cmd.CommandText = "select p.DPR_Id as Id,pd.DPD_Id as IdPd, s.DSE_Nombre as Semana, d.DSD_Codigo as CodigoImport, p.DPR_Suministro as Suministro, p.DPR_Nombre as Usuario, p.DPR_Serie as Serie, date_format(p.DPR_FechaProgramada, '%d/%m/%Y') as FechaProgramada, pd.DPD_Realizado as EstadoRealizado, pd.DPD_Borrador as Borrador, date_format(pd.DPD_FechaContraste, '%d/%m/%Y') as FechaContraste, pd.DPD_NumeroCertificado as NumeroCertificado from ((D_Programacion p inner join D_SemanaDetalle d on p.DSD_Id=d.DSD_Id) inner join D_Semana s on d.DSE_Id=s.DSE_Id) left join D_Produccion pd on p.DPR_Id=pd.DPR_Id where s.ACNA_Id=@acna " + where + "order by p.DPR_FechaProgramada desc, pd.DPD_FechaContraste desc limit 7";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;
                    try
                    {
                        using (MySqlDataReader dr = cmd.ExecuteReader())
                        {
                            if (dr.HasRows)
                            {
                                int fila = 0;
                                while (dr.Read())
                                {
                                    fila = fila + 1;
                                    DigitationHomeModel obj = new DigitationHomeModel();
                                    obj.Fila = fila;
                                    obj.Id = (int)dr["Id"];
                                    // When no production row exists, IdPd is DBNull and its
                                    // ToString() is "", so IdProduccion becomes -1 instead of
                                    // failing the int cast.
                                    obj.IdProduccion = (dr["IdPd"].ToString() != null && dr["IdPd"].ToString() != "") ? (int)dr["IdPd"] : -1;
                                    obj.Semana = dr["Semana"].ToString();
                                    obj.CodigoImport = dr["CodigoImport"].ToString();
                                    obj.Suministro = dr["Suministro"].ToString();
                                    obj.UsuarioNombre = dr["Usuario"].ToString();
                                    obj.Serie = dr["Serie"].ToString();
                                    obj.FechaProgramada = dr["FechaProgramada"].ToString();
                                    obj.FechaContraste = dr["FechaContraste"].ToString();
                                    obj.NumeroCertificado = dr["NumeroCertificado"].ToString();
                                    obj.EstadoRealizado = dr["EstadoRealizado"].ToString() == "1" ? "E" : dr["EstadoRealizado"].ToString() == "0" ? "I" : dr["EstadoRealizado"].ToString() == "2" ? "R" : "P";
                                    // The icon uses the same mapping, but a draft (Borrador = 1)
                                    // overrides it with B whatever the Realizado value is.
                                    obj.EstadoRealizadoIcon = dr["Borrador"].ToString() == "1" ? "B" : (dr["EstadoRealizado"].ToString() == "1" ? "E" : (dr["EstadoRealizado"].ToString() == "0" ? "I" : (dr["EstadoRealizado"].ToString() == "2" ? "R" : "P")));
                                    // The colour follows the icon's priority, draft first and then
                                    // the Realizado states, so the icon and its colour always
                                    // agree; the last colour belongs to the P state.
                                    obj.EstadoRealizadoColor = dr["Borrador"].ToString() == "1" ? "#784dfd" : (dr["EstadoRealizado"].ToString() == "1" ? "#239B56" : (dr["EstadoRealizado"].ToString() == "0" ? "#F99618" : (dr["EstadoRealizado"].ToString() == "2" ? "#1e88e5" : "#BCBEE0")));
                                    // Only the P-state background gets the dark font; every other
                                    // state uses white text.
                                    obj.EstadoRealizadoColorFont = (obj.EstadoRealizadoColor == "#BCBEE0") ? "#5D5E63" : "#FFFFFF";
                                    // The values are WPF Visibility names, so the release-draft
                                    // button shows only on draft rows.
                                    obj.VisibilityButtonLiberarBorrador = obj.EstadoRealizadoIcon == "B" ? "Visible" : "Collapsed";
                                    // The edit permission is passed through only for draft rows;
                                    // on every other row editing is hidden, whatever the user's
                                    // permission.
                                    obj.PermissionEditar = obj.VisibilityButtonLiberarBorrador == "Visible" ? _permissions.PermissionEditar : "Collapsed";
                                    obj.PermissionRegistrar = _permissions.PermissionRegistrar;


                                    result.Add(obj);
                                }
                            }
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the year name linked to acna, or "" when no row matches.
        /// </summary>
        public string GetAnio(int acna)
        {
            string result = "";
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "SELECT AANO_Nombre FROM ADM_ClienteNormaAnio acna INNER JOIN ADM_Anio a ON acna.AANO_Id=a.AANO_Id WHERE acna.ACNA_Id=@acna ";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;

                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = dr["AANO_Nombre"].ToString();
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// ExecuteScalar returns null when no row exists, so the result is true exactly when a
        /// production row has both this programming id and this production id. A row whose
        /// IdProduccion is -1 therefore gives false.
        /// </summary>
        public bool Validate(DigitationHomeModel datos)
        {

            bool result;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select * from D_Produccion where DPR_Id=@idProgramacion and DPD_Id=@idProduccion ";
                    cmd.Parameters.Add("@idProgramacion", MySqlDbType.VarChar).Value = datos.Id;
                    cmd.Parameters.Add("@idProduccion", MySqlDbType.VarChar).Value = datos.IdProduccion;

                    result = (cmd.ExecuteScalar() == null ? 0 : 1) != 0;
                }
            }

            return result;
        }
        /// <summary>
        /// Same pair lookup as Validate, but true only when that production is also marked done
        /// (DPD_Realizado = 1).
        /// </summary>
        public bool ValidateSiExisteEfectivo(DigitationContrasteModel datos)
        {

            bool result;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = @"select * 
                                       from D_Produccion 
                                       where DPR_Id=@idProgramacion and DPD_Id=@idProduccion and DPD_Realizado=1";
                    cmd.Parameters.Add("@idProgramacion", MySqlDbType.VarChar).Value = datos.Id;
                    cmd.Parameters.Add("@idProduccion", MySqlDbType.VarChar).Value = datos.IdProduccion;

                    result = (cmd.ExecuteScalar() == null ? 0 : 1) != 0;
                }
            }

            return result;
        }
        /// <summary>
        /// Deletes the production row by its id alone and does not check DPD_Borrador, so the
        /// caller must make sure the row is a draft.
        /// </summary>
        public void DeleteBorrador(int id)
        {
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "delete from D_Produccion where DPD_Id=@id";
                    cmd.Parameters.AddWithValue("@id", id);                    
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
