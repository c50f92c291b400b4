/*
 * Reads and edits the per-link settings that are keyed by an ACNA_Id: the enabled fields in
 * ADM_HabilitarCampos and the chosen export types in ADM_HabilitarExportacion, along with the list
 * of export types in ADM_TiposExportacion. As in the client-year repository, each method opens its
 * own connection through GetConnection and runs a single statement, so calls share no state. A
 * field row is addressed by its own AHC_Id once it exists, while an export row is always addressed
 * through its ACNA_Id. List methods number their items with a 1-based Fila, and GetByConfigExport
 * returns null when a link has no export row.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyteZo.Repositories
{
    public class ConfigurationConfigurationCamposRepository : RepositoryBase, IConfigurationConfigurationCamposRepository
    {
        /// <summary>
        /// Lists the fields enabled for link _idAcna in ACM_Id order, joined to ADM_Campos for the
        /// field's name. Id holds AHC_Id, the key Edit uses to update one row.
        /// </summary>
        public ObservableCollection<ConfigurationConfigurationCamposModel> GetByAll(int _idAcna)
        {
            ObservableCollection<ConfigurationConfigurationCamposModel> _list = new ObservableCollection<ConfigurationConfigurationCamposModel>();
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "select hc.AHC_Id as Id, c.ACM_Campo as Campo, hc.AHC_Efectivo as Efectivo, hc.AHC_NoEfectivo as NoEfectivo from ADM_HabilitarCampos hc " +
                    "inner join ADM_Campos c " +
                    "on c.ACM_Id=hc.ACM_Id " +
                    "where hc.ACNA_Id=@acna " +
                    "order by c.ACM_Id asc ";
                comm.Parameters.Add("@acna", MySqlDbType.VarString).Value = _idAcna;
                try
                {
                    using (MySqlDataReader dr = comm.ExecuteReader())
                    {
                        if (dr.HasRows)
                        {
                            // The counter restarts on each call, so Fila runs 1, 2, 3 in the order
                            // the rows are read.
                            int cont = 0;
                            while (dr.Read())
                            {
                                cont++;
                                ConfigurationConfigurationCamposModel _elemento = new ConfigurationConfigurationCamposModel();
                                _elemento.Fila = cont;
                                _elemento.Id = (int)dr["Id"];
                                _elemento.Campo = dr["Campo"].ToString();
                                _elemento.Efectivo = dr["Efectivo"].ToString();
                                _elemento.NoEfectivo = dr["NoEfectivo"].ToString();
                                _list.Add(_elemento);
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
        /// Lists the export types whose ATE_Formato equals _idFormato, putting the key in
        /// ExportacionTipoId and the name in ExportacionTipo. A format with no types returns an
        /// empty collection.
        /// </summary>
        public ObservableCollection<ConfigurationConfigurationCamposModel> GetByConfiguracionExport(string _idFormato)
        {
            ObservableCollection<ConfigurationConfigurationCamposModel> _list = new ObservableCollection<ConfigurationConfigurationCamposModel>();
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "select ATE_Id as Id, ATE_Nombre as Nombre from ADM_TiposExportacion where ATE_Formato=@formato";
                comm.Parameters.Add("@formato", MySqlDbType.VarString).Value = _idFormato;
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
                                ConfigurationConfigurationCamposModel _elemento = new ConfigurationConfigurationCamposModel();
                                _elemento.Fila = cont;
                                _elemento.ExportacionTipoId = (int)dr["Id"];
                                _elemento.ExportacionTipo = dr["Nombre"].ToString();
                                _list.Add(_elemento);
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
        /// Returns the export settings of link _id, or null if it has no export row. Id holds
        /// AEX_Id, not the ACNA_Id.
        /// </summary>
        public ConfigurationConfigurationCamposModel GetByConfigExport(int _id)
        {
            ConfigurationConfigurationCamposModel item = null;
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "select AEX_Id as Id, ATE_IdSemanal as Semanal, ATE_IdImpedimentos as Impedimentos, ATE_IdFueraDeClase as FueraDeClase from ADM_HabilitarExportacion where ACNA_Id=@id";
                comm.Parameters.Add("@id", MySqlDbType.VarString).Value = _id;
                using (MySqlDataReader dr = comm.ExecuteReader())
                {
                    if (dr.Read())
                    {
                        // Each type column goes through ToString and int.Parse, so a stored "2"
                        // becomes 2. A NULL column gives "", and int.Parse then throws
                        // FormatException.
                        item = new ConfigurationConfigurationCamposModel
                        {
                            Id = (int)dr["Id"],
                            ExportacionSemanalId = int.Parse(dr["Semanal"].ToString()),
                            ExportacionImpedimentosId = int.Parse(dr["Impedimentos"].ToString()),
                            ExportacionFueraDeClaseId = int.Parse(dr["FueraDeClase"].ToString()),
                        };
                    }
                }
            }
            return item;
        }
        /// <summary>
        /// Updates the three export types of the row matched by datos.Acna and stamps
        /// AEX_FechaActualizacion. The model GetByConfigExport returns does not set Acna, so the
        /// caller has to fill it in before calling this.
        /// </summary>
        public void EditConfiguracionExport(ConfigurationConfigurationCamposModel datos)
        {
            using (MySqlConnection conn = GetConnection()) using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "update ADM_HabilitarExportacion set ATE_IdSemanal=@semanal, ATE_IdImpedimentos=@impedimentos, ATE_IdFueraDeClase=@fueraDeClase, AEX_FechaActualizacion=now() where ACNA_Id=@id";
                comm.Parameters.AddWithValue("@id", datos.Acna);
                comm.Parameters.AddWithValue("@semanal", datos.ExportacionSemanalId);
                comm.Parameters.AddWithValue("@impedimentos", datos.ExportacionImpedimentosId);
                comm.Parameters.AddWithValue("@fueraDeClase", datos.ExportacionFueraDeClaseId);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts an export row for datos.Acna with the three type ids taken from the model, in
        /// place of the fixed 1, 2 and 3 that AddConfigurationExportacion in the client-year
        /// repository writes.
        /// </summary>
        public void AddConfiguracionExport(ConfigurationConfigurationCamposModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "insert into ADM_HabilitarExportacion (ACNA_Id, ATE_IdSemanal, ATE_IdImpedimentos, ATE_IdFueraDeClase, AEX_Fecha) values (@acna,@semanal,@impedimentos,@fueraDeClase,now())";
                comm.Parameters.AddWithValue("@acna", datos.Acna);
                comm.Parameters.AddWithValue("@semanal", datos.ExportacionSemanalId);
                comm.Parameters.AddWithValue("@impedimentos", datos.ExportacionImpedimentosId);
                comm.Parameters.AddWithValue("@fueraDeClase", datos.ExportacionFueraDeClaseId);
                comm.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Inserts one enabled-field row for the link with the two strings and now(). It runs the
        /// same statement as the method of the same name in ConfigurationClientesNormasRepository.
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
        /// Updates only the two strings and the update timestamp of the row whose AHC_Id is
        /// datos.Id, the value GetByAll puts in Id. The link and the field of that row stay as they
        /// are.
        /// </summary>
        public void Edit(ConfigurationConfigurationCamposModel datos)
        {
            using (MySqlConnection conn = GetConnection()) using (MySqlCommand comm = new MySqlCommand())
            {
                conn.Open();
                comm.Connection = conn;
                comm.CommandText = "update ADM_HabilitarCampos set AHC_Efectivo=@efectivo, AHC_NoEfectivo=@noEfectivo, AHC_FechaActualizacion=now() where AHC_Id=@id";
                comm.Parameters.AddWithValue("@id", datos.Id);
                comm.Parameters.AddWithValue("@efectivo", datos.Efectivo);
                comm.Parameters.AddWithValue("@noEfectivo", datos.NoEfectivo);
                comm.ExecuteNonQuery();
            }
        }

    }
}
