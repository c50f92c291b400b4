/*
 * Reads three kinds of digitation lists from MySQL for one ACNA_Id and a date range, and returns
 * each as an ObservableCollection of DigitationFiltrarModel numbered with a 1-based Fila. Every
 * method opens its own connection from GetConnection, binds @acna, @fechaDesde and @fechaHasta
 * from the same Filter fields, and runs one joined query through D_SemanaDetalle and D_Semana. It
 * then maps the columns it selected onto the model. GetByPendientesAll lists scheduled
 * D_Programacion rows with no D_Produccion row yet, GetByBorradoresAll lists production rows
 * flagged as drafts, and GetByNoSincronizadosAll lists non-draft production rows whose document is
 * not yet synchronized.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Builds on RepositoryBase, whose GetConnection supplies the MySqlConnection that each method
    /// opens and disposes within its own call, so no state carries over between calls.
    /// </summary>
    public class DigitationFiltrarRepository : RepositoryBase, IDigitationFiltrarRepository
    {
        /// <summary>
        /// Returns pending work: D_Programacion rows in the given ACNA_Id whose DPR_FechaProgramada
        /// lies inside the inclusive range and that no D_Produccion row references. Rows are
        /// ordered by scheduled date, then by technician DNI, and a non-empty dataSearch narrows
        /// them to one DPR_Suministro.
        /// </summary>
        public ObservableCollection<DigitationFiltrarModel> GetByPendientesAll(string dataSearch,DigitationFiltrarModel Filter)
        {
            ObservableCollection<DigitationFiltrarModel> temp = new ObservableCollection<DigitationFiltrarModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    // Holds the extra WHERE fragment placed between the @acna condition and the
                    // date range. It starts with " and" so it can follow an existing condition,
                    // and it stays empty when no supply filter applies.
                    string whereDataSearch = "";
                    // Only the exact empty string skips the filter. A null dataSearch still adds
                    // the clause and binds string.Empty, so it matches only rows whose
                    // DPR_Suministro is empty, and whitespace is not trimmed.
                    if (dataSearch != string.Empty)
                    {
                        whereDataSearch = whereDataSearch + " and pr.DPR_Suministro=@suministro";
                        // The search text is bound as a parameter, so it never becomes part of the
                        // SQL string itself.
                        cmd.Parameters.Add("@suministro", MySqlDbType.VarChar).Value = dataSearch ?? string.Empty;
                    }
                    connection.Open();

                    cmd.Connection = connection;
                    // The left join on RRHH_Personal keeps scheduled rows whose technician DNI has
                    // no staff record, and CONCAT then yields NULL for the inspector name.
                    // COALESCE around the second-name CONCAT stops a missing second name from
                    // nulling the whole name. NOT EXISTS is what makes a row pending: once any
                    // D_Produccion row references its DPR_Id, it drops out.
                    cmd.CommandText = "select pr.DPR_Suministro as Suministro, sem.DSE_Nombre as Semana, pr.DPR_Nombre as UsuarioNombre, pr.DPR_Direccion as UsuarioDireccion, pr.DPR_Distrito as UsuarioDistrito, pr.DPR_SST as Sst, pr.DPR_Manser as Manser, pr.DPR_SE as Se, pr.DPR_Consumo as ConsumoPromedio, pr.DPR_Lectura as Lectura, pr.DPR_Marca as Marca, pr.DPR_Serie as Medidor, pr.DPR_Fase as Fase, date_format(pr.DPR_FechaProgramada, '%d/%m/%Y') as FechaProgramada, pr.DPR_Observacion as Observacion, pr.DPR_Tecnico as InspectorDni, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as InspectorNombre from ((D_Programacion pr  left join RRHH_Personal p on pr.DPR_Tecnico=p.RRHH_Dni) inner join D_SemanaDetalle sd on pr.DSD_Id=sd.DSD_Id) inner join D_Semana sem on sd.DSE_Id=sem.DSE_Id where sem.ACNA_Id=@acna " + whereDataSearch + " and (pr.DPR_FechaProgramada>=@fechaDesde and pr.DPR_FechaProgramada<=@fechaHasta) AND NOT EXISTS (SELECT 1 FROM D_Produccion pd WHERE pr.DPR_Id = pd.DPR_Id) order by pr.DPR_FechaProgramada asc, pr.DPR_Tecnico asc";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = Filter.Acna;
                    // Parses the filter dates with the current culture and rewrites them as
                    // yyyy/MM/dd text, bound as VarChar, for MySQL to compare against the date
                    // column with >= and <=. A value that cannot be parsed throws here, before the
                    // query runs.
                    var getDate = Convert.ToDateTime(Filter.FechaDesde.ToString());
                    cmd.Parameters.Add("@fechaDesde", MySqlDbType.VarChar).Value = getDate.ToString("yyyy/MM/dd");
                    var _getFechaHasta = Convert.ToDateTime(Filter.FechaHasta);
                    cmd.Parameters.Add("@fechaHasta", MySqlDbType.VarChar).Value = _getFechaHasta.ToString("yyyy/MM/dd");

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            // An empty result skips the loop, so the caller gets an empty
                            // collection, not null.
                            if (reader.HasRows)
                            {
                                // Fila counts rows 1, 2, 3 in the query's sort order, so it gives
                                // the position in this result rather than a database key.
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    DigitationFiltrarModel item = new DigitationFiltrarModel();
                                    item.Fila = fila;
                                    item.Semana = reader["Semana"].ToString();
                                    item.Suministro = reader["Suministro"].ToString();
                                    item.UsuarioNombre = reader["UsuarioNombre"].ToString();
                                    item.UsuarioDireccion = reader["UsuarioDireccion"].ToString();
                                    item.UsuarioDistrito = reader["UsuarioDistrito"].ToString();
                                    item.SST = reader["Sst"].ToString();
                                    item.Manser = reader["Manser"].ToString();
                                    item.Se = reader["Se"].ToString();

                                    // NULL and non-numeric values fall back to 0.00, because
                                    // DBNull.ToString() gives "" and TryParse rejects it. Parsing
                                    // uses the current culture, so how a value such as 12.5 reads
                                    // depends on that culture's decimal separator.
                                    if (double.TryParse(reader["ConsumoPromedio"]?.ToString(), out var numero))
                                    {
                                        item.ConsumoPromedio = numero;
                                    }
                                    else
                                    {
                                        item.ConsumoPromedio = 0.00;
                                    }
                                    item.Lectura = reader["Lectura"].ToString();
                                    item.Marca = reader["Marca"].ToString();
                                    item.Medidor = reader["Medidor"].ToString();
                                    item.Fase = reader["Fase"].ToString();
                                    item.FechaProgramada = reader["FechaProgramada"].ToString();
                                    item.Observacion = reader["Observacion"].ToString();
                                    item.InspectorDni = reader["InspectorDni"].ToString();
                                    // When the staff row is missing, the concatenated name is NULL
                                    // and reads as an empty string, so "-" is shown instead of a
                                    // blank.
                                    item.InspectorNombre = reader["InspectorNombre"].ToString() == string.Empty ? "-" : reader["InspectorNombre"].ToString();
                                    temp.Add(item);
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
            return temp;
        }
        /// <summary>
        /// Returns draft digitations: D_Produccion rows with DPD_Borrador = '1', joined back to
        /// their schedule and filtered by ACNA_Id. The date filter uses the scheduled date, not the
        /// contrast date, and results are ordered by scheduled date.
        /// </summary>
        public ObservableCollection<DigitationFiltrarModel> GetByBorradoresAll(string dataSearch, DigitationFiltrarModel Filter)
        {
            ObservableCollection<DigitationFiltrarModel> temp = new ObservableCollection<DigitationFiltrarModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();

                    cmd.Connection = connection;
                    // Only inner joins are used here, so a production row whose schedule, week
                    // detail or week is missing is not listed. The inspector name is read from
                    // DPD_InspectorNombreCompleto on the production row, not from RRHH_Personal.
                    cmd.CommandText = "select pr.DPR_Suministro as Suministro, sem.DSE_Nombre as Semana, pr.DPR_Nombre as UsuarioNombre, pr.DPR_Distrito as UsuarioDistrito, date_format(pr.DPR_FechaProgramada, '%d/%m/%Y') as FechaProgramada, date_format(pd.DPD_FechaContraste, '%d/%m/%Y') as FechaContraste, pd.DPD_NumeroCertificado NumeroCertificado, pd.DPD_InspectorNombreCompleto as Inspector FROM ((D_Produccion pd INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '1' AND (pr.DPR_FechaProgramada >= @fechaDesde AND pr.DPR_FechaProgramada <= @fechaHasta)order by pr.DPR_FechaProgramada asc";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = Filter.Acna;
                    // Dates are handled as in the pending query: a culture-dependent parse,
                    // yyyy/MM/dd text, and bounds compared inclusively.
                    var getDate = Convert.ToDateTime(Filter.FechaDesde.ToString());
                    cmd.Parameters.Add("@fechaDesde", MySqlDbType.VarChar).Value = getDate.ToString("yyyy/MM/dd");
                    var _getFechaHasta = Convert.ToDateTime(Filter.FechaHasta);
                    cmd.Parameters.Add("@fechaHasta", MySqlDbType.VarChar).Value = _getFechaHasta.ToString("yyyy/MM/dd");

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            // With no matching rows the method returns the empty collection
                            // created above.
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    DigitationFiltrarModel item = new DigitationFiltrarModel();
                                    item.Fila = fila;
                                    item.Semana = reader["Semana"].ToString();
                                    item.Suministro = reader["Suministro"].ToString();
                                    item.UsuarioNombre = reader["UsuarioNombre"].ToString();
                                    item.UsuarioDistrito = reader["UsuarioDistrito"].ToString();
                                    item.FechaProgramada = reader["FechaProgramada"].ToString();
                                    item.FechaContraste = reader["FechaContraste"].ToString();
                                    item.NumeroCertificado = reader["NumeroCertificado"].ToString();
                                    // A NULL stored name becomes an empty string here, with no "-"
                                    // substitute as in the pending list.
                                    item.InspectorNombre = reader["Inspector"].ToString();
                                    temp.Add(item);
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
            return temp;
        }
        /// <summary>
        /// Returns finished, non-draft digitations whose document has not been synchronized, that
        /// is, DPD_Borrador = '0' and DPD_SincronizarDoc = '0'. Unlike the other two lists, the
        /// date range here applies to DPD_FechaContraste, while results are still ordered by
        /// scheduled date.
        /// </summary>
        public ObservableCollection<DigitationFiltrarModel> GetByNoSincronizadosAll(string dataSearch, DigitationFiltrarModel Filter)
        {
            ObservableCollection<DigitationFiltrarModel> temp = new ObservableCollection<DigitationFiltrarModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    connection.Open();

                    cmd.Connection = connection;
                    cmd.CommandText = "select pr.DPR_Suministro as Suministro, sem.DSE_Nombre as Semana, date_format(pr.DPR_FechaProgramada, '%d/%m/%Y') as FechaProgramada, date_format(pd.DPD_FechaContraste, '%d/%m/%Y') as FechaContraste, pd.DPD_NumeroCertificado NumeroCertificado, pd.DPD_Realizado Realizado, pd.DPD_InspectorNombreCompleto as Inspector FROM ((D_Produccion pd INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '0' AND pd.DPD_SincronizarDoc = '0' AND (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta)order by pr.DPR_FechaProgramada asc";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = Filter.Acna;
                    // The same two Filter dates now bound the contrast date. A row scheduled
                    // before FechaDesde still appears if its contrast date falls inside the range.
                    var getDate = Convert.ToDateTime(Filter.FechaDesde.ToString());
                    cmd.Parameters.Add("@fechaDesde", MySqlDbType.VarChar).Value = getDate.ToString("yyyy/MM/dd");
                    var _getFechaHasta = Convert.ToDateTime(Filter.FechaHasta);
                    cmd.Parameters.Add("@fechaHasta", MySqlDbType.VarChar).Value = _getFechaHasta.ToString("yyyy/MM/dd");

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    fila++;
                                    DigitationFiltrarModel item = new DigitationFiltrarModel();
                                    item.Fila = fila;
                                    item.Semana = reader["Semana"].ToString();
                                    item.Suministro = reader["Suministro"].ToString();
                                    item.FechaProgramada = reader["FechaProgramada"].ToString();
                                    item.FechaContraste = reader["FechaContraste"].ToString();
                                    item.NumeroCertificado = reader["NumeroCertificado"].ToString();
                                    // Maps the DPD_Realizado code to a label: "0" gives
                                    // Impedimento and "1" gives Efectivo. Every other value,
                                    // including NULL read as "", gives Reprogramado.
                                    item.Realizado = reader["Realizado"].ToString() == "0" ? "Impedimento" : reader["Realizado"].ToString() == "1" ? "Efectivo" : "Reprogramado";
                                    item.InspectorNombre = reader["Inspector"].ToString();
                                    temp.Add(item);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs whether reading succeeds or throws, and any exception still reaches
                        // the caller after the connection closes.
                        connection.Close();
                    }
                }
            }
            return temp;
        }
    }
}
