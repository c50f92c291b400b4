/*
 * Supports document syncing for one client/standard/year context, keyed by its acna id. GetByAcna
 * resolves that id to its client, standard and year ids. GetByAll lists the production rows whose
 * contrast date falls in a given range. SyncDoc marks one of those rows as synced and stores its
 * document code. The Id of each row that GetByAll returns is the production id that SyncDoc
 * expects.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace SyteZo.Repositories
{
    public class DigitationSyncDocRepository : RepositoryBase, IDigitationSyncDocRepository
    {
        /// <summary>
        /// Returns null when no context row matches. Unboxing a NULL column to int would throw
        /// here, so all three ids must be present.
        /// </summary>
        public DigitationSyncDocModel GetByAcna(int _id)
        {
            DigitationSyncDocModel result = null;

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select ACLI_Id, ANOR_Id, AANO_Id from ADM_ClienteNormaAnio where ACNA_Id=@acna ";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader dr = cmd.ExecuteReader())
                    {
                        if (dr.Read())
                        {
                            result = new DigitationSyncDocModel()
                            {
                                ClienteId = (int)dr["ACLI_Id"],
                                NormaId = (int)dr["ANOR_Id"],
                                AnioId = (int)dr["AANO_Id"],
                            };
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Unlike the home query, this uses an inner join, so only programmings that already have a
        /// production row are listed, numbered from 1 in descending date order.
        /// </summary>
        public ObservableCollection<DigitationSyncDocModel> GetByAll(int acna, string Fdesde, string Fhasta)
        {
            var result = new ObservableCollection<DigitationSyncDocModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    // Both bounds are inclusive, so a one-day range (Fdesde equal to Fhasta) still
                    // matches rows on that date.
                    cmd.CommandText = "select pd.DPD_Id as Id, p.DPR_Suministro as Suministro, pd.DPD_NumeroCertificado as NumeroCertificado, pd.DPD_SincronizarDoc as SincronizarDoc, pd.DPD_CodigoDoc as CodigoDoc, date_format(pd.DPD_FechaContraste, '%d/%m/%Y') as FechaContraste from ((D_Programacion p inner join D_SemanaDetalle d on p.DSD_Id=d.DSD_Id) inner join D_Semana s on d.DSE_Id=s.DSE_Id) inner join D_Produccion pd on p.DPR_Id=pd.DPR_Id where s.ACNA_Id=@acna  and (pd.DPD_FechaContraste>=@fechaDesde and pd.DPD_FechaContraste<=@fechaHasta) order by p.DPR_FechaProgramada desc, pd.DPD_FechaContraste desc ";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;
                    // Convert.ToDateTime parses with the current culture and throws
                    // FormatException on text it can't read. The date is then re-sent as
                    // yyyy/MM/dd text for MySQL to compare, so "05/03/2024" may mean March or May
                    // depending on the machine's culture.
                    DateTime dtdesde = Convert.ToDateTime(Fdesde);
                    cmd.Parameters.Add("@fechaDesde", MySqlDbType.VarChar).Value = dtdesde.ToString("yyyy/MM/dd");
                    DateTime dthasta = Convert.ToDateTime(Fhasta);
                    cmd.Parameters.Add("@fechaHasta", MySqlDbType.VarChar).Value = dthasta.ToString("yyyy/MM/dd");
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
                                    DigitationSyncDocModel obj = new DigitationSyncDocModel();
                                    obj.Fila = fila;
                                    obj.Id = (int)dr["Id"];
                                    obj.Suministro = dr["Suministro"].ToString();
                                    obj.FechaContraste = dr["FechaContraste"].ToString();
                                    obj.NumeroCertificado = dr["NumeroCertificado"].ToString();
                                    obj.SincronizarDoc = dr["SincronizarDoc"].ToString();
                                    obj.CodigoDoc = dr["CodigoDoc"].ToString();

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
        /// Returns true only if a non-draft production row with this id was updated. Draft rows are
        /// left unchanged and give false, as does any database error.
        /// </summary>
        public bool SyncDoc(int _id, string _codigoDoc)
        {
            try
            {
                using (MySqlConnection conn = GetConnection())
                {
                    using (MySqlCommand cmd = new MySqlCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        cmd.CommandText = @"UPDATE D_Produccion SET DPD_SincronizarDoc=@syncDoc, DPD_CodigoDoc=@codigoDoc WHERE DPD_Id=@id AND DPD_Borrador=@borrador ";


                        cmd.Parameters.AddWithValue("@id", _id);
                        cmd.Parameters.AddWithValue("@borrador", "0");
                        cmd.Parameters.AddWithValue("@syncDoc", "1");
                        cmd.Parameters.AddWithValue("@codigoDoc", _codigoDoc);

                        var x = cmd.ExecuteNonQuery();

                        return x > 0;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are reported to the user here and not rethrown, so callers see only
                // false.
                MessageBox.Show("Error syncing document: " + e.Message);
                return false;
            }
        }
    }
}
