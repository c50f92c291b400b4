/*
 * Builds a per-squad material settlement for a client and date range from MySQL queries. Four
 * query methods each open their own connection from the base class and validate FechaDesde and
 * FechaHasta. They return rows keyed by squad assignment id and material id: one gives the
 * quantities handed out through warehouse exits, and three give consumption (materials recorded on
 * completed production, installed meters counted per row, and filled seal fields).
 * LiquidacionMaterial calls all four, sums consumption per key and subtracts it from each assigned
 * amount. GetByTecnico separately lists the technicians assigned to squads for a client. No state
 * is kept between calls.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;

namespace SyteZo.Repositories
{
    /// <summary>
    /// The date-filtered methods read ClienteId, FechaDesde, FechaHasta and PersonalId from the
    /// model they receive, and a PersonalId of zero or less means no technician filter.
    /// </summary>
    public class StoreLiquidacionMaterialesRepository : RepositoryBase, IStoreLiquidacionMaterialesRepository
    {
        /// <summary>
        /// Lists the technicians with squad assignments for ClienteId, sorted by paternal surname
        /// and numbered from 1. FechaDesde is only checked for parseability and never reaches the
        /// query.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> GetByTecnico(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var lstPersonal = new ObservableCollection<StoreLiquidacionMaterialesModel>();
            // A null or unparseable FechaDesde yields the empty list without opening a connection.
            if (!DateTime.TryParse(datosRecibidos.FechaDesde, out _))
            {
                return lstPersonal;
            }
            if (!(DateTime.TryParse(datosRecibidos.FechaDesde, out _)))
            {
                return lstPersonal;
            }
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // DISTINCT covers the whole select list, but the name comes from the same
                    // person row, so there is one row per technician id. MySQL CONCAT returns NULL
                    // when any argument is NULL, so COALESCE turns a missing second name into an
                    // empty suffix, giving "paterno materno, nombre".
                    string query = @"select distinct(ac.RRHH_Id) as Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreInspector from O_AsignacionCuadrilla ac inner join RRHH_Personal p on ac.RRHH_Id=p.RRHH_Id where ac.ACLI_Id=@cliente order by p.RRHH_ApellidoPaterno ASC";
                    command.CommandText = query;
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // With no rows the loop is skipped and the empty collection is
                            // returned.
                            if (reader.HasRows)
                            {
                                int fila = 0;
                                while (reader.Read())
                                {
                                    // fila is incremented before use, so the first technician gets
                                    // Fila 1.
                                    fila++;
                                    StoreLiquidacionMaterialesModel item = new StoreLiquidacionMaterialesModel
                                    {
                                        Fila = fila,
                                        PersonalId = (int)reader["Id"],
                                        NombrePersonal = reader["NombreInspector"].ToString()
                                    };
                                    lstPersonal.Add(item);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Close runs even when reading throws, and the using blocks dispose the
                        // command and connection afterwards.
                        connection.Close();
                    }
                }
            }
            // The list is empty when the client has no squad assignments.
            return lstPersonal;
        }

        /// <summary>
        /// Runs the four queries with the same input, each on its own connection. All four check
        /// both dates, so an invalid FechaDesde or FechaHasta makes every list empty and the
        /// settlement empty.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> LiquidacionMaterial(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var listaMaterialesAsignados = GetByMaterialAsignado(datosRecibidos);
            var listaMaterialesUtilizados = GetByMaterialUtilizado(datosRecibidos);
            var listaMedidoresUtilizados = GetByMedidorUtilizado(datosRecibidos);
            var listaPrecintosUtilizados = GetByPrecintosUtilizado(datosRecibidos);

            // Consumption from all three sources is merged and summed per (squad, material). For
            // example, 3 units from material rows plus 2 from seals under the same key give 5.
            // GroupBy yields unique keys, so ToDictionary cannot hit a duplicate.
            var utilizados = listaMaterialesUtilizados
                .Concat(listaMedidoresUtilizados)
                .Concat(listaPrecintosUtilizados)
                .GroupBy(m => new { CuadrillaId = m.CuadrillaId, MaterialId = m.MaterialId })
                .ToDictionary(
                    g => g.Key,
                    g => g.Sum(m => m.MaterialCantidad)
                );

            var materiales = new ObservableCollection<StoreLiquidacionMaterialesModel>();
            int filaCounter = 0;

            // Only assigned rows drive the output, so usage with no matching assigned (squad,
            // material) pair does not appear in the settlement.
            foreach (var asignado in listaMaterialesAsignados)
            {
                // Anonymous types with the same property names, types and order compare by value,
                // which lets this key find the entries built above.
                var key = new { CuadrillaId = asignado.CuadrillaId, MaterialId = asignado.MaterialId };
                // A pair with no recorded usage counts as 0 used.
                double cantidadUtilizada = utilizados.ContainsKey(key) ? utilizados[key] : 0;
                // Available may be negative when recorded usage exceeds what was handed out. For
                // example, 10 assigned and 12 used gives -2.
                double cantidadDisponible = asignado.MaterialCantidad - cantidadUtilizada;

                // Rows without a positive assigned quantity are skipped; the query's HAVING
                // already excludes them.
                if (asignado.MaterialCantidad > 0)
                {
                    // Fila uses post-increment, so settlement rows are numbered from 0, unlike
                    // GetByTecnico, which starts at 1.
                    materiales.Add(new StoreLiquidacionMaterialesModel
                    {
                        Fila = filaCounter++,
                        CuadrillaId = asignado.CuadrillaId,
                        NombrePersonal = asignado.NombrePersonal,
                        MaterialId = asignado.MaterialId,
                        Material = asignado.Material,
                        CantidadAsignado = asignado.MaterialCantidad,
                        CantidadUtilizado = cantidadUtilizada,
                        CantidadDisponible = cantidadDisponible
                    });
                }
            }


            // Rows keep the assigned query's order: technician name, then material name.
            return materiales;
        }



        /// <summary>
        /// Returns the total quantity handed out per squad assignment and material, taken from
        /// warehouse exits linked to squad assignments within the inclusive date range.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> GetByMaterialAsignado(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var materialAsignado = new ObservableCollection<StoreLiquidacionMaterialesModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    // The connection is opened before the dates are checked. An early return still
                    // closes it, because the using block disposes it.
                    connection.Open();
                    command.Connection = connection;

                    // Valida las fechas
                    if (!DateTime.TryParse(datosRecibidos.FechaDesde, out DateTime fechaDesde) ||
                        !DateTime.TryParse(datosRecibidos.FechaHasta, out DateTime fechaHasta))
                    {
                        return materialAsignado; // Retorna si no son válidas
                    }

                    var parametros = new List<string>();
                    // The clause and its parameter are added together, so the query text and the
                    // parameter list stay in step.
                    if (datosRecibidos.PersonalId > 0)
                    {
                        parametros.Add("ac.RRHH_Id = @tecnico");
                        command.Parameters.AddWithValue("@tecnico", datosRecibidos.PersonalId);
                    }

                    // Only fixed text is put into the query, and values go in as parameters. For
                    // example, PersonalId 7 yields " AND ac.RRHH_Id = @tecnico" with @tecnico = 7,
                    // and PersonalId 0 yields an empty string.
                    string condicionRRHH = parametros.Any() ? " AND " + string.Join(" AND ", parametros) : "";

                    // DATE() strips the time from each exit, so both bounds are whole inclusive
                    // days. Grouping by OAC_Id and ALM_Id gives one row per squad and material
                    // that sums every exit in range.
                    string query = $@"
                                SELECT 
                                    ac.OAC_Id AS Cuadrilla,
                                    m.ALM_Id AS Id, 
                                    CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre) AS NombreInspector,
                                    m.ALM_Nombre AS Nombre,
                                    SUM(s.ALSA_Cantidad) AS CantidadAsignada 
                                FROM AL_Material m
                                INNER JOIN AL_AlmacenCliente a ON a.ALM_Id = m.ALM_Id
                                INNER JOIN AL_Salida s ON s.ALA_Id = a.ALA_Id
                                INNER JOIN O_AsignacionMateriales am ON am.ALSA_Id = s.ALSA_Id
                                INNER JOIN O_AsignacionCuadrilla ac ON ac.OAC_Id = am.OAC_Id
                                INNER JOIN RRHH_Personal p ON ac.RRHH_Id = p.RRHH_Id
                                WHERE ac.ACLI_Id = @cliente 
                                    AND DATE(s.ALSA_Fecha) BETWEEN @fechaDesde AND @fechaHasta 
                                    {condicionRRHH}
                                GROUP BY ac.OAC_Id, m.ALM_Id, m.ALM_Nombre
                                HAVING CantidadAsignada > 0
                                ORDER BY p.RRHH_ApellidoPaterno, p.RRHH_ApellidoMaterno, p.RRHH_Nombre, m.ALM_Nombre";


                    command.CommandText = query;
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    // Dates are sent as yyyy-MM-dd text, which drops any time part the input
                    // string carried.
                    command.Parameters.AddWithValue("@fechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                    command.Parameters.AddWithValue("@fechaHasta", fechaHasta.ToString("yyyy-MM-dd"));

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // MaterialCantidad holds the assigned total here, and
                                // LiquidacionMaterial copies it into CantidadAsignado.
                                materialAsignado.Add(new StoreLiquidacionMaterialesModel
                                {
                                    CuadrillaId = reader.GetInt32("Cuadrilla"),
                                    MaterialId = reader.GetInt32("Id"),
                                    NombrePersonal = reader.GetString("NombreInspector"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadAsignada"),
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message goes to the console and throw; rethrows with the stack trace
                        // intact, so LiquidacionMaterial sees the failure.
                        Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                        throw;
                    }
                }
            }

            return materialAsignado;
        }

        /// <summary>
        /// Sums material quantities recorded on completed production rows whose contrast date falls
        /// in the range, per squad and material.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> GetByMaterialUtilizado(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var materialUtilizado = new ObservableCollection<StoreLiquidacionMaterialesModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Valida las fechas
                    if (!DateTime.TryParse(datosRecibidos.FechaDesde, out DateTime fechaDesde) ||
                        !DateTime.TryParse(datosRecibidos.FechaHasta, out DateTime fechaHasta))
                    {
                        return materialUtilizado; // Retorna si no son válidas
                    }

                    var parametros = new List<string>();
                    if (datosRecibidos.PersonalId > 0)
                    {
                        parametros.Add("ac.RRHH_Id = @tecnico");
                        command.Parameters.AddWithValue("@tecnico", datosRecibidos.PersonalId);
                    }

                    string condicionRRHH = parametros.Any() ? " AND " + string.Join(" AND ", parametros) : "";

                    // The WHERE conditions on dp and the inner join through mu.ALM_Id keep only
                    // squads with completed production that recorded materials, and HAVING then
                    // drops totals of zero.
                    string query = $@"
                                SELECT 
                                    ac.OAC_Id AS Cuadrilla,
                                    m.ALM_Id AS Id,
                                    m.ALM_Nombre AS Nombre, 
                                    COALESCE(SUM(mu.DMU_Cantidad), 0) AS CantidadUtilizada 
                                FROM O_AsignacionCuadrilla ac
                                LEFT JOIN D_Produccion dp ON dp.OAC_Id = ac.OAC_Id
                                LEFT JOIN D_MaterialUtilizado mu ON mu.DPD_Id = dp.DPD_Id 
                                INNER JOIN AL_Material m ON m.ALM_Id = mu.ALM_Id
                                WHERE ac.ACLI_Id = @cliente 
                                  AND dp.DPD_Realizado = 1 
                                  AND dp.DPD_FechaContraste >= @fechaDesde 
                                  AND dp.DPD_FechaContraste <= @fechaHasta
                                  {condicionRRHH}
                                GROUP BY ac.OAC_Id, m.ALM_Id, m.ALM_Nombre
                                HAVING CantidadUtilizada > 0
                                ORDER BY m.ALM_Nombre";

                    command.CommandText = query;
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    // The contrast date is compared against these strings with >= and <=, so both
                    // bounds are included.
                    command.Parameters.AddWithValue("@fechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                    command.Parameters.AddWithValue("@fechaHasta", fechaHasta.ToString("yyyy-MM-dd"));

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // NombrePersonal is not read, so consumption rows carry only ids,
                                // material name and quantity. The technician name in the
                                // settlement comes from the assigned row.
                                materialUtilizado.Add(new StoreLiquidacionMaterialesModel
                                {
                                    CuadrillaId = reader.GetInt32("Cuadrilla"),
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadUtilizada")
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error al obtener materiales utilizados: " + ex.Message);
                        throw;
                    }
                }
            }

            // Rows are ordered by material name only, which does not matter to LiquidacionMaterial
            // because it looks them up by key.
            return materialUtilizado;
        }

        /// <summary>
        /// Counts installed meters: each completed production row in range with an installed
        /// material id adds one unit of that material to its squad.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> GetByMedidorUtilizado(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var materialUtilizado = new ObservableCollection<StoreLiquidacionMaterialesModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Valida las fechas
                    if (!DateTime.TryParse(datosRecibidos.FechaDesde, out DateTime fechaDesde) ||
                        !DateTime.TryParse(datosRecibidos.FechaHasta, out DateTime fechaHasta))
                    {
                        return materialUtilizado; // Retorna si no son válidas
                    }

                    var parametros = new List<string>();
                    if (datosRecibidos.PersonalId > 0)
                    {
                        parametros.Add("ac.RRHH_Id = @tecnico");
                        command.Parameters.AddWithValue("@tecnico", datosRecibidos.PersonalId);
                    }

                    string condicionRRHH = parametros.Any() ? " AND " + string.Join(" AND ", parametros) : "";

                    // COUNT(dp.DPD_Id) counts rows, not quantities. For example, three completed
                    // rows in one squad that install the same meter model give 3.
                    string query = $@"
                                SELECT 
                                    ac.OAC_Id AS Cuadrilla,
                                    m.ALM_Id AS Id,
                                    m.ALM_Nombre AS Nombre, 
                                    COUNT(dp.DPD_Id) AS CantidadUtilizada 
                                FROM O_AsignacionCuadrilla ac
                                LEFT JOIN D_Produccion dp ON dp.OAC_Id = ac.OAC_Id
                                INNER JOIN AL_Material m ON m.ALM_Id = dp.ALM_IdInstalado
                                WHERE ac.ACLI_Id = @cliente 
                                  AND dp.DPD_Realizado = 1 
                                  AND dp.DPD_FechaContraste >= @fechaDesde 
                                  AND dp.DPD_FechaContraste <= @fechaHasta
                                  {condicionRRHH}
                                GROUP BY ac.OAC_Id, m.ALM_Id, m.ALM_Nombre
                                HAVING CantidadUtilizada > 0
                                ORDER BY m.ALM_Nombre";

                    command.CommandText = query;
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    command.Parameters.AddWithValue("@fechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                    command.Parameters.AddWithValue("@fechaHasta", fechaHasta.ToString("yyyy-MM-dd"));

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                materialUtilizado.Add(new StoreLiquidacionMaterialesModel
                                {
                                    CuadrillaId = reader.GetInt32("Cuadrilla"),
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadUtilizada")
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error al obtener materiales utilizados: " + ex.Message);
                        throw;
                    }
                }
            }

            return materialUtilizado;
        }

        /// <summary>
        /// Counts seals placed on completed production rows per squad and reports them under one
        /// fixed material id and name. They are subtracted only from an assigned row that carries
        /// that same id.
        /// </summary>
        public ObservableCollection<StoreLiquidacionMaterialesModel> GetByPrecintosUtilizado(StoreLiquidacionMaterialesModel datosRecibidos)
        {
            var materialUtilizado = new ObservableCollection<StoreLiquidacionMaterialesModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Valida las fechas
                    if (!DateTime.TryParse(datosRecibidos.FechaDesde, out DateTime fechaDesde) ||
                        !DateTime.TryParse(datosRecibidos.FechaHasta, out DateTime fechaHasta))
                    {
                        return materialUtilizado; // Retorna si no son válidas
                    }

                    var parametros = new List<string>();
                    if (datosRecibidos.PersonalId > 0)
                    {
                        parametros.Add("ac.RRHH_Id = @tecnico");
                        command.Parameters.AddWithValue("@tecnico", datosRecibidos.PersonalId);
                    }

                    string condicionRRHH = parametros.Any() ? " AND " + string.Join(" AND ", parametros) : "";

                    // Each row adds one for every seal field that is neither NULL nor empty, so
                    // seal 1 and seal 3 filled with seal 2 empty adds 2. AND binds tighter than
                    // OR, which pairs each NULL test with its empty test, and the WHERE keeps only
                    // rows with at least one filled field. Grouping by OAC_Id alone is enough
                    // because Id and Nombre are constants.
                    string query = $@"
                                SELECT 
                                    ac.OAC_Id AS Cuadrilla,
                                    29 AS Id,  
                                    'Precintos de seguridad' AS Nombre, 
                                    SUM(
                                        CASE 
                                            WHEN dp.DPD_PrecintoColocado1 IS NOT NULL AND dp.DPD_PrecintoColocado1 <> '' THEN 1
                                            ELSE 0 
                                        END +
                                        CASE 
                                            WHEN dp.DPD_PrecintoColocado2 IS NOT NULL AND dp.DPD_PrecintoColocado2 <> '' THEN 1
                                            ELSE 0 
                                        END +
                                        CASE 
                                            WHEN dp.DPD_PrecintoColocado3 IS NOT NULL AND dp.DPD_PrecintoColocado3 <> '' THEN 1
                                            ELSE 0 
                                        END
                                    ) AS CantidadUtilizada

                                FROM O_AsignacionCuadrilla ac
                                LEFT JOIN D_Produccion dp ON dp.OAC_Id = ac.OAC_Id
                                WHERE ac.ACLI_Id = @cliente 
                                  AND dp.DPD_Realizado = 1 
                                  AND (dp.DPD_PrecintoColocado1 IS NOT NULL AND dp.DPD_PrecintoColocado1 <> '' 
                                       OR dp.DPD_PrecintoColocado2 IS NOT NULL AND dp.DPD_PrecintoColocado2 <> '' 
                                       OR dp.DPD_PrecintoColocado3 IS NOT NULL AND dp.DPD_PrecintoColocado3 <> '')
                                  AND dp.DPD_FechaContraste >= @fechaDesde 
                                  AND dp.DPD_FechaContraste <= @fechaHasta
                                  {condicionRRHH}
                                GROUP BY ac.OAC_Id 
                                HAVING CantidadUtilizada > 0
                                ORDER BY Nombre";

                    command.CommandText = query;
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    command.Parameters.AddWithValue("@fechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                    command.Parameters.AddWithValue("@fechaHasta", fechaHasta.ToString("yyyy-MM-dd"));

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                materialUtilizado.Add(new StoreLiquidacionMaterialesModel
                                {
                                    CuadrillaId = reader.GetInt32("Cuadrilla"),
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadUtilizada")
                                });
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This uses the same log-and-rethrow as the other queries and the same
                        // message text as the material and meter queries.
                        Console.WriteLine("Error al obtener materiales utilizados: " + ex.Message);
                        throw;
                    }
                }
            }

            return materialUtilizado;
        }

    }
}
