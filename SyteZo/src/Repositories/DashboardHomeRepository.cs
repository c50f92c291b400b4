/*
 * Reads dashboard figures from a MySQL database: five single counts of scheduled and produced
 * work, a per-day average series, and a stock list for one client. Each method opens its own
 * connection from GetConnection, binds named parameters, reads the result and disposes the
 * connection, command and reader, so no state is shared and calls can come in any order. The count
 * methods and the average method read the same filter object: they parse its FechaDesde and
 * FechaHasta strings into dates, bind them with the Acna value, and log then rethrow any
 * exception. GetByAllStore takes a client id instead, logs but does not rethrow query errors, and
 * returns whatever rows it gathered.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Windows;

namespace SyteZo.Repositories
{
    public class DashboardHomeRepository : RepositoryBase, IDashboardHomeRepository
    {
        public int GetByProgramacionTotal(DashboardHomeModel Filter)
        {
            // The -1 start value is returned only if the reader yields no row. COUNT(*) with no
            // GROUP BY always returns exactly one row, so a successful query replaces it with 0 or
            // more.
            int ProgramacionTotal = -1;
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // The inner joins reach D_Semana through D_SemanaDetalle, so a D_Programacion
                    // row is counted only if both its detail and its week exist, the week belongs
                    // to @acna, and its scheduled date lies in the range, which includes both
                    // ends.
                    command.CommandText = @"SELECT COUNT(*) AS Total 
                                          FROM (D_Programacion pr 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                          WHERE sem.ACNA_Id = @acna AND (pr.DPR_FechaProgramada >= @fechaDesde AND pr.DPR_FechaProgramada <= @fechaHasta)";
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    // DateTime.Parse uses the current culture and throws on null or unreadable
                    // text. That exception is logged and rethrown by the general catch below. The
                    // "yyyy-MM-dd" format then drops any time of day, so only the calendar day is
                    // sent.
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Read is called once because the aggregate returns a single row.
                        if (reader.Read())
                        {
                            ProgramacionTotal = reader.GetInt32("Total");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // throw without an argument rethrows the same exception with its stack trace, so
                // callers never get -1 for a failed query.
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // This catch must stay after the MySqlException one. MySqlException derives from
                // Exception, so reversing them would send every database error here.
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return ProgramacionTotal;
        }
        public int GetByProgramacionEfectivosTotal(DashboardHomeModel Filter)
        {
            int ProgramacionEfectivosTotal = -1;
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // Counts D_Produccion rows that are not drafts (DPD_Borrador '0') and are
                    // marked done (DPD_Realizado '1'). Both the scheduled date of the linked
                    // D_Programacion row and the production's DPD_FechaContraste must fall in the
                    // range. A row outside the range on either date is left out.
                    command.CommandText = @"SELECT COUNT(*) AS Total 
                                          FROM ((D_Produccion pd 
                                          INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                          WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '0' AND pd.DPD_Realizado = '1' AND (pr.DPR_FechaProgramada >= @fechaDesde AND pr.DPR_FechaProgramada <= @fechaHasta) AND (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta)";
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ProgramacionEfectivosTotal = reader.GetInt32("Total");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return ProgramacionEfectivosTotal;
        }
        public int GetByProgramacionImpedimentosTotal(DashboardHomeModel Filter)
        {
            int ProgramacionImpedimentoTotal = -1;
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // Same joins and double date test as the done count, but with DPD_Realizado
                    // '0'. Done and not-done counts for the same filter therefore split the
                    // non-draft rows that pass both date tests.
                    command.CommandText = @"SELECT COUNT(*) AS Total 
                                          FROM ((D_Produccion pd 
                                          INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                          WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '0' AND pd.DPD_Realizado = '0' AND (pr.DPR_FechaProgramada >= @fechaDesde AND pr.DPR_FechaProgramada <= @fechaHasta) AND (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta)";
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            ProgramacionImpedimentoTotal = reader.GetInt32("Total");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return ProgramacionImpedimentoTotal;
        }
        public int GetByVisitasEfectivosTotal(DashboardHomeModel Filter)
        {
            int VisitasEfectivosTotal = -1;
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // Unlike GetByProgramacionEfectivosTotal, only DPD_FechaContraste is tested,
                    // not the scheduled date. A done record scheduled before the range but with
                    // its contraste date inside it is counted here, and not there.
                    command.CommandText = @"SELECT COUNT(*) AS Total 
                                          FROM ((D_Produccion pd 
                                          INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                          WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '0' AND pd.DPD_Realizado = '1' AND (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta)";
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            VisitasEfectivosTotal = reader.GetInt32("Total");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return VisitasEfectivosTotal;
        }

        public int GetByVisitasImpedimentosTotal(DashboardHomeModel Filter)
        {
            int VisitasImpedimentosTotal = -1;
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // Mirrors GetByVisitasEfectivosTotal with DPD_Realizado '0'. It filters only
                    // on the contraste date, so work scheduled outside the range still counts.
                    command.CommandText = @"SELECT COUNT(*) AS Total 
                                          FROM ((D_Produccion pd 
                                          INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id) 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id) 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                          WHERE sem.ACNA_Id = @acna AND pd.DPD_Borrador = '0' AND pd.DPD_Realizado = '0' AND (pd.DPD_FechaContraste >= @fechaDesde AND pd.DPD_FechaContraste <= @fechaHasta)";
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            VisitasImpedimentosTotal = reader.GetInt32("Total");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return VisitasImpedimentosTotal;
        }

        public List<DashboardHomeModel> GetRendimientoPromedioDiario(DashboardHomeModel Filter)
        {
            List<DashboardHomeModel> RendimientoList = new List<DashboardHomeModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // The inner query counts done, non-draft rows per pair of contraste date and
                    // OAC_Id. The outer query averages those counts per date. For example, on a
                    // day where OAC_Id 1 has 4 rows and OAC_Id 2 has 6, the average is (4+6)/2 =
                    // 5. MySQL DAYOFWEEK returns 1 for Sunday through 7 for Saturday, so only
                    // Saturdays are dropped and Sundays stay. Days with no qualifying rows produce
                    // no entry at all.
                    command.CommandText = @"
                                    SELECT DPD_FechaContraste AS Fecha, AVG(Conteo) AS RendimientoPromedio
                                    FROM (
                                        SELECT pd.DPD_FechaContraste, pd.OAC_Id, COUNT(*) AS Conteo
                                        FROM D_Produccion pd 
                                          INNER JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id 
                                          INNER JOIN D_SemanaDetalle sd ON pr.DSD_Id = sd.DSD_Id 
                                          INNER JOIN D_Semana sem ON sd.DSE_Id = sem.DSE_Id 
                                        WHERE sem.ACNA_Id = @acna 
                                          AND pd.DPD_Borrador = '0' 
                                          AND pd.DPD_Realizado = '1' 
                                          AND pd.DPD_FechaContraste BETWEEN @fechaDesde AND @fechaHasta
                                        GROUP BY pd.DPD_FechaContraste, pd.OAC_Id
                                    ) AS SubConsulta
                                    WHERE DAYOFWEEK(DPD_FechaContraste) <> 7  -- Excluye sábados
                                    GROUP BY DPD_FechaContraste
                                    ORDER BY DPD_FechaContraste";
                    // Parameters are bound here in a different order from the other methods.
                    // Binding is by name, so the order does not matter.
                    var fechaDesde = DateTime.Parse(Filter.FechaDesde);
                    command.Parameters.Add("@fechaDesde", MySqlDbType.Date).Value = fechaDesde.ToString("yyyy-MM-dd");
                    var fechaHasta = DateTime.Parse(Filter.FechaHasta);
                    command.Parameters.Add("@fechaHasta", MySqlDbType.Date).Value = fechaHasta.ToString("yyyy-MM-dd");
                    command.Parameters.Add("@acna", MySqlDbType.Int32).Value = Filter.Acna;
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Rows arrive sorted by ascending date. The loop builds one model per
                        // date, and the list stays empty when no day qualifies.
                        while (reader.Read())
                        {
                            // Only Fecha and RendimientoPromedio are filled on these models. Their
                            // other properties keep their defaults.
                            var rendimiento = new DashboardHomeModel
                            {
                                Fecha = reader.GetDateTime("Fecha"),
                                RendimientoPromedio = reader.GetDouble("RendimientoPromedio")
                            };
                            RendimientoList.Add(rendimiento);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido: " + ex.Message);
                throw;
            }
            return RendimientoList;
        }
        /// <summary>
        /// Unlike the other methods, connection.Open sits outside any try. A failure to connect
        /// propagates to the caller, while errors from running or reading the query are caught
        /// below.
        /// </summary>
        public ObservableCollection<StoreHomeModel> GetByAllStore(int _cliente)
        {
            var storesList = new ObservableCollection<StoreHomeModel>();
            using (MySqlConnection connection = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // Ingreso and salida quantities are each summed per ALA_Id in their own subquery
                // before joining. Each store row therefore matches at most one row from each, and
                // incoming rows are not multiplied by outgoing rows. The LEFT JOINs keep store
                // items with no movements, and IFNULL turns their missing sums into 0.
                string query = @"
                    SELECT 
                        ac.ALA_Id AS Id, 
                        ac.ALA_Codigo AS Codigo, 
                        m.ALM_Nombre AS Material, 
                        ca.ALC_Nombre AS Categoria, 
                        sc.ALS_Nombre AS SubCategoria,
                        IFNULL(ingresos.TotalIngresos, 0) AS Ingresos, 
                        IFNULL(salidas.TotalSalidas, 0) AS Salidas
                    FROM 
                        AL_AlmacenCliente ac
                        INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id
                        INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id
                        INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id
                        LEFT JOIN (
                            SELECT 
                                i.ALA_Id, 
                                SUM(i.ALI_Cantidad) AS TotalIngresos
                            FROM 
                                AL_Ingreso i
                            GROUP BY 
                                i.ALA_Id
                        ) ingresos ON ac.ALA_Id = ingresos.ALA_Id
                        LEFT JOIN (
                            SELECT 
                                s.ALA_Id, 
                                SUM(s.ALSA_Cantidad) AS TotalSalidas
                            FROM 
                                AL_Salida s
                            GROUP BY 
                                s.ALA_Id
                        ) salidas ON ac.ALA_Id = salidas.ALA_Id
                    WHERE 
                        ac.ACLI_Id = @cliente ";
                // The fixed ORDER BY sorts the list by category, then subcategory, then material
                // name. That sequence is the one Fila numbers below.
                query += " GROUP BY ac.ALA_Id ORDER BY ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                // The client id is bound as a parameter, not concatenated, so the appended text
                // above is the only dynamic part of the query.
                command.CommandText = query;
                command.Parameters.Add("@cliente", MySqlDbType.Int32).Value = _cliente;
                // The full query text and the client id are written to the console on every call.
                Console.WriteLine(query);
                Console.WriteLine("@cliente " + _cliente);
                try
                {
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // HasRows only skips the loop when the result is empty. The list is
                        // returned empty in that case.
                        if (reader.HasRows)
                        {
                            // contador goes up for every row read, including rows that are
                            // filtered out below. For example, if the first row has 0 ingresos and
                            // the second has 5, the only added item gets Fila 2. Fila numbers can
                            // therefore have gaps.
                            int contador = 0;
                            while (reader.Read())
                            {
                                contador++;
                                // Id falls back to 0 on DBNull. Text columns use ?.ToString(),
                                // which turns DBNull into an empty string, not null. Ingresos and
                                // Salidas are already 0 from IFNULL, so their DBNull checks only
                                // guard a null result.
                                var store = new StoreHomeModel
                                {
                                    Fila = contador,
                                    Id = reader["Id"] != DBNull.Value ? Convert.ToInt32(reader["Id"]) : 0,
                                    Codigo = reader["Codigo"]?.ToString(),
                                    Material = reader["Material"]?.ToString(),
                                    Categoria = reader["Categoria"]?.ToString(),
                                    SubCategoria = reader["SubCategoria"]?.ToString(),
                                    CantidadIngreso = reader["Ingresos"] != DBNull.Value ? Convert.ToDouble(reader["Ingresos"]) : 0,
                                    CantidadSalida = reader["Salidas"] != DBNull.Value ? Convert.ToDouble(reader["Salidas"]) : 0
                                };

                                // Stock on hand is incoming minus outgoing, for example 10 in and
                                // 3 out gives 7. It can go negative when outgoing exceeds
                                // incoming.
                                store.Existencia = store.CantidadIngreso - store.CantidadSalida;
                                // Only items with positive incoming quantity are listed. An item
                                // with no ingresos is dropped even if it has salidas.
                                if (store.CantidadIngreso > 0)
                                {
                                    storesList.Add(store);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is written to the console and not rethrown. The caller gets
                    // the items collected before the failure, possibly none, and cannot tell the
                    // result is partial.
                    Console.WriteLine("Error al obtener datos: " + ex.Message);
                }
                finally
                {
                    // The using block would also dispose the connection, so closing it here only
                    // ends it a little earlier. Closing an already closed MySqlConnection is
                    // allowed.
                    connection.Close();
                }
            }
            // The ObservableCollection is returned filled, so no change notifications fire while
            // it is being built.
            return storesList;
        }
    }
}
