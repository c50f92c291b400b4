/*
 * Reads store data from MySQL and turns result rows into ObservableCollections of models numbered
 * from 1. GetByAll totals receipts and issues per project store item and derives stock.
 * GetByTransaccionesAlmacen merges receipts and issues into one dated movement list with a
 * useful-life status per row. GetByTecnicos lists the distinct personnel tied to issues, and
 * GetByMaterial lists catalog materials. Each method opens its own connection from GetConnection
 * and appends optional SQL fragments whose placeholders are bound as command parameters. The first
 * two methods log errors and return what was read so far; the last two let exceptions reach the
 * caller.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Text;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Holds no fields, so calls share no state beyond what GetConnection supplies.
    /// </summary>
    public class StoreHomeRepository : RepositoryBase, IStoreHomeRepository
    {
        /// <summary>
        /// Returns one row per store item of parametro.ProyectoId with summed receipts, summed
        /// issues and the stock between them; CategoriaId, SubCategoriaId and Search narrow the
        /// set, and every row carries the caller's edit and register permissions.
        /// </summary>
        public ObservableCollection<StoreHomeModel> GetByAll(StoreHomeModel parametro, PermissionModel _permissions)
        {
            ObservableCollection<StoreHomeModel> lista = new ObservableCollection<StoreHomeModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;

                    StringBuilder parametros = new StringBuilder();

                    // An id of 0 or below means no filter, so the fragment and its parameter are
                    // added only together.
                    if (parametro.CategoriaId > 0)
                    {
                        parametros.Append(" AND m.ALC_Id = @categoria ");
                        cmd.Parameters.Add("@categoria", MySqlDbType.Int32).Value = parametro.CategoriaId;
                    }

                    if (parametro.SubCategoriaId > 0)
                    {
                        parametros.Append(" AND m.ALS_Id = @subcategoria ");
                        cmd.Parameters.Add("@subcategoria", MySqlDbType.Int32).Value = parametro.SubCategoriaId;
                    }

                    // Only fixed fragments are interpolated; every value goes through parameters.
                    // Receipts and issues are summed per ALA_Id in separate subqueries before
                    // joining, so one item with 3 receipts and 4 issues still yields one row
                    // rather than 12, and IFNULL turns a missing side into 0.
                    string sql = $@"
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
                        ac.ALP_Id = @proyecto {parametros}";

                    // --- Aquí agregamos filtro de búsqueda si no está vacío ---
                    if (!string.IsNullOrWhiteSpace(parametro.Search))
                    {
                        // Appended after the WHERE and before the GROUP BY added below, so this
                        // must stay ahead of that line.
                        sql += @"
                        AND (ca.ALC_Nombre LIKE @search OR 
                             sc.ALS_Nombre LIKE @search OR 
                             m.ALM_Nombre LIKE @search)";
                        // Wrapped in % for a substring match on category, subcategory or material
                        // name; any % or _ typed by the user also acts as a wildcard.
                        cmd.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + parametro.Search + "%";
                    }

                    // Grouping by ac.ALA_Id keeps one row per store item even though the joins are
                    // many-to-one; results sort by category, then subcategory, then material name.
                    sql += " GROUP BY ac.ALA_Id ORDER BY ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                    cmd.CommandText = sql;

                    // Added after CommandText is set; only its presence before ExecuteReader
                    // matters.
                    cmd.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = parametro.ProyectoId;

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            // An empty result leaves the list empty.
                            if (reader.HasRows)
                            {
                                int rowNumber = 0;
                                while (reader.Read())
                                {
                                    // Counts every row read, including ones dropped below, so Fila
                                    // can have gaps: if the second row has no receipts, the list
                                    // holds rows 1 and 3.
                                    rowNumber++;
                                    StoreHomeModel fila = new StoreHomeModel
                                    {
                                        Fila = rowNumber,
                                        Id = reader["Id"] != DBNull.Value ? Convert.ToInt32(reader["Id"]) : 0,
                                        Codigo = reader["Codigo"]?.ToString(),
                                        Material = reader["Material"]?.ToString(),
                                        Categoria = reader["Categoria"]?.ToString(),
                                        SubCategoria = reader["SubCategoria"]?.ToString(),
                                        CantidadIngreso = reader["Ingresos"] != DBNull.Value ? Convert.ToDouble(reader["Ingresos"]) : 0,
                                        CantidadSalida = reader["Salidas"] != DBNull.Value ? Convert.ToDouble(reader["Salidas"]) : 0
                                    };
                                    // Salidas is a plain sum of ALSA_Cantidad, so negative
                                    // quantities reduce it: receipts 50, issues 10 and -3 give
                                    // Salidas 7 and Existencia 43.
                                    fila.Existencia = fila.CantidadIngreso - fila.CantidadSalida;
                                    // Copied from _permissions onto each row; a null _permissions
                                    // throws here and is caught below.
                                    fila.PermissionEditar = _permissions.PermissionEditar;
                                    fila.PermissionRegistrar = _permissions.PermissionRegistrar;

                                    // Agregar fila a la lista solo si tiene ingresos mayores a 0
                                    if (fila.CantidadIngreso > 0)
                                    {
                                        // Items with no receipts, or a receipt sum of 0 or less,
                                        // are left out even if they have issues.
                                        lista.Add(fila);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is only logged, so the caller gets the rows added before
                        // the failure, possibly none, and no error.
                        Console.WriteLine("Error al obtener datos: " + ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Returns receipt and issue movements of parametro.ProyectoId in one list, newest first,
        /// with each issue's useful-life countdown and a colour for it.
        /// </summary>
        public ObservableCollection<StoreHomeModel> GetByTransaccionesAlmacen(StoreHomeModel parametro)
        {
            ObservableCollection<StoreHomeModel> lista = new ObservableCollection<StoreHomeModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;

                    DateTime fechaDesde;
                    DateTime fechaHasta;

                    // Both dates must be given to be used; if either is empty, the range is the
                    // last 365 days up to now. Convert.ToDateTime runs outside the try below, so
                    // an unparsable date throws to the caller.
                    if (!string.IsNullOrEmpty(parametro.FechaDesde) && !string.IsNullOrEmpty(parametro.FechaHasta))
                    {
                        fechaDesde = Convert.ToDateTime(parametro.FechaDesde);
                        fechaHasta = Convert.ToDateTime(parametro.FechaHasta);
                    }
                    else
                    {
                        fechaDesde = DateTime.Now.AddDays(-365);
                        fechaHasta = DateTime.Now;
                    }

                    // Bound as Date and compared to DATE(FechaMovimiento), so both ends are whole
                    // days and inclusive.
                    cmd.Parameters.Add("@FechaDesde", MySqlDbType.Date).Value = fechaDesde;
                    cmd.Parameters.Add("@FechaHasta", MySqlDbType.Date).Value = fechaHasta;
                    cmd.Parameters.Add("@proyectoId", MySqlDbType.Int32).Value = parametro.ProyectoId;
                    cmd.Parameters.AddWithValue("@tipo", parametro.Tipo ?? "Todos");

                    // Writes the effective parameters to the console on every call.
                    Console.WriteLine($"Parámetros - ProyectoId: {parametro.ProyectoId}, FechaDesde: {fechaDesde.ToString("yyyy-MM-dd")}, FechaHasta: {fechaHasta.ToString("yyyy-MM-dd")}, Tipo: {parametro.Tipo}");

                    // Construir los filtros para cada parte de la consulta
                    StringBuilder filtrosIngreso = new StringBuilder();
                    // Each UNION branch has its own WHERE, so shared filters go into both builders
                    // while their parameters are added once on the shared command.
                    StringBuilder filtrosSalida = new StringBuilder();

                    // Filtros comunes a ambas partes (Ingreso y Salida)
                    if (parametro.CategoriaId > 0)
                    {
                        // m refers to the same material alias in both branches, so one fragment
                        // text serves both.
                        filtrosIngreso.Append(" AND m.ALC_Id = @categoria ");
                        filtrosSalida.Append(" AND m.ALC_Id = @categoria ");
                        cmd.Parameters.AddWithValue("@categoria", parametro.CategoriaId);
                    }

                    if (parametro.SubCategoriaId > 0)
                    {
                        filtrosIngreso.Append(" AND m.ALS_Id = @subcategoria ");
                        filtrosSalida.Append(" AND m.ALS_Id = @subcategoria ");
                        cmd.Parameters.AddWithValue("@subcategoria", parametro.SubCategoriaId);
                    }

                    if (parametro.MaterialId > 0)
                    {
                        filtrosIngreso.Append(" AND m.ALM_Id = @material ");
                        filtrosSalida.Append(" AND m.ALM_Id = @material ");
                        cmd.Parameters.AddWithValue("@material", parametro.MaterialId);
                    }

                    // Filtro específico para el tipo de movimiento
                    if (parametro.TipoMovimiento == "Reingreso")
                    {
                        // 1=0 empties the receipt branch; a Reingreso is an AL_Salida row with a
                        // negative quantity.
                        filtrosIngreso.Append(" AND 1=0 ");
                        filtrosSalida.Append(" AND s.ALSA_Cantidad < 0 ");
                    }
                    else if (parametro.TipoMovimiento == "Salida")
                    {
                        // Keeps only positive issue quantities and drops all receipts.
                        filtrosIngreso.Append(" AND 1=0 ");
                        filtrosSalida.Append(" AND s.ALSA_Cantidad > 0 ");
                    }
                    else if (parametro.TipoMovimiento == "Ingreso")
                    {
                        // Drops the issue branch; any other TipoMovimiento value, including null,
                        // adds no movement filter.
                        filtrosSalida.Append(" AND 1=0 ");
                    }

                    // Filtros por técnico (solo afecta a la parte de Salida)
                    if (parametro.PersonalId > 0)
                    {
                        // Only issue rows have a person, so receipts still show unless
                        // TipoMovimiento excludes them.
                        filtrosSalida.Append(" AND oac.RRHH_Id = @personal ");
                        cmd.Parameters.AddWithValue("@personal", parametro.PersonalId);
                    }

                    // Consulta SQL final
                    string consulta = $@"
                                SELECT * FROM (
                                    SELECT 
                                        'Ingreso' AS TipoMovimiento,
                                        i.ALI_Fecha AS FechaMovimiento,
                                        i.ALI_Transaccion AS Transaccion,
                                        NULL AS VidaParametro,
                                        NULL AS VidaPeriodo,
                                        i.ALI_Compra AS Compra,
                                        i.ALI_FechaCompra AS FechaCompra,
                                        ac.ALA_Id AS AlmacenId,
                                        m.ALM_Nombre AS Material,
                                        ca.ALC_Nombre AS Categoria,
                                        sc.ALS_Nombre AS SubCategoria,
                                        i.ALI_Cantidad AS Cantidad,
                                        i.ALI_Observacion AS Observacion, 
                                        NULL AS NombreTecnico
                                    FROM 
                                        AL_AlmacenCliente ac
                                        INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id
                                        INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id
                                        INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id
                                        INNER JOIN AL_Ingreso i ON ac.ALA_Id = i.ALA_Id
                                    WHERE ac.ALP_Id = @proyectoId {filtrosIngreso}

                                    UNION ALL

                                    SELECT 
                                        CASE WHEN s.ALSA_Cantidad > 0 THEN 'Salida' ELSE 'Reingreso' END AS TipoMovimiento,
                                        s.ALSA_Fecha AS FechaMovimiento,
                                        s.ALSA_Transaccion AS Transaccion,
                                        s.ALSA_VidaParametro AS VidaParametro,
                                        s.ALAV_Id AS VidaPeriodo,
                                        NULL AS Compra,
                                        NULL AS FechaCompra,
                                        ac.ALA_Id AS AlmacenId,
                                        m.ALM_Nombre AS Material,
                                        ca.ALC_Nombre AS Categoria,
                                        sc.ALS_Nombre AS SubCategoria, 
                                        -s.ALSA_Cantidad AS Cantidad,
                                        s.ALSA_Observacion AS Observacion,
                                        CONCAT(
                                            p.RRHH_ApellidoPaterno, ' ', 
                                            p.RRHH_ApellidoMaterno, ', ', 
                                            p.RRHH_Nombre, 
                                            COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')
                                        ) AS NombreTecnico
                                    FROM 
                                        AL_AlmacenCliente ac
                                        INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id
                                        INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id
                                        INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id
                                        INNER JOIN AL_Salida s ON ac.ALA_Id = s.ALA_Id
                                        INNER JOIN O_AsignacionMateriales asm ON s.ALSA_Id = asm.ALSA_Id
                                        INNER JOIN O_AsignacionCuadrilla oac ON asm.OAC_Id = oac.OAC_Id
                                        INNER JOIN RRHH_Personal p ON oac.RRHH_Id = p.RRHH_Id
                                    WHERE ac.ALP_Id = @proyectoId {filtrosSalida}
                                ) AS movimientos
                                WHERE DATE(FechaMovimiento) BETWEEN @FechaDesde AND @FechaHasta
                                        AND (@tipo = 'Todos' OR TipoMovimiento = @tipo)
                                ORDER BY FechaMovimiento DESC;";

                    // Both branches return the same columns in the same order, with NULL where a
                    // side lacks data. The issue branch negates the stored quantity, so an issue
                    // of 5 shows as -5 and a Reingreso of -2 as 2; a stored 0 is labelled
                    // Reingreso. Inner joins through assignment, crew and personnel leave out
                    // issues with no assignment and repeat an issue once per assignment link. Date
                    // range and @tipo apply to the merged rows.
                    cmd.CommandText = consulta;

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int rowNumber = 0;
                                while (reader.Read())
                                {
                                    // No rows are skipped here, so Fila runs 1, 2, 3 without gaps.
                                    rowNumber++;
                                    StoreHomeModel fila = new StoreHomeModel
                                    {
                                        Fila = rowNumber
                                    };
                                    // Each column is checked for NULL by ordinal before reading,
                                    // and a fallback text is used when it is NULL.
                                    fila.Transaccion = !reader.IsDBNull(reader.GetOrdinal("Transaccion"))
                                                       ? reader.GetString("Transaccion")
                                                       : "Desconocido";

                                    fila.TipoMovimiento = !reader.IsDBNull(reader.GetOrdinal("TipoMovimiento"))
                                                       ? reader.GetString("TipoMovimiento")
                                                       : "Desconocido";

                                    fila.FechaRegistro = !reader.IsDBNull(reader.GetOrdinal("FechaMovimiento"))
                                                        ? reader.GetString("FechaMovimiento")
                                                        : null;

                                    fila.Material = !reader.IsDBNull(reader.GetOrdinal("Material"))
                                                ? reader.GetString("Material")
                                                : "N/A";

                                    fila.Categoria = !reader.IsDBNull(reader.GetOrdinal("Categoria"))
                                                    ? reader.GetString("Categoria")
                                                    : "N/A";

                                    fila.SubCategoria = !reader.IsDBNull(reader.GetOrdinal("SubCategoria"))
                                                        ? reader.GetString("SubCategoria")
                                                        : "N/A";

                                    // Receipt rows always have NULL here and show "-". Issue rows
                                    // get NULL too when any name part except the second name is
                                    // NULL, because MySQL CONCAT returns NULL then; those show
                                    // "Sin técnico".
                                    fila.NombrePersonal = !reader.IsDBNull(reader.GetOrdinal("NombreTecnico"))
                                                        ? reader.GetString("NombreTecnico")
                                                        : reader.GetString("TipoMovimiento") == "Ingreso"? "-" : "Sin técnico";

                                    fila.Cantidad = !reader.IsDBNull(reader.GetOrdinal("Cantidad"))
                                                        ? reader.GetDouble("Cantidad")
                                                        : 0;

                                    fila.Observacion = !reader.IsDBNull(reader.GetOrdinal("Observacion"))
                                                        ? reader.GetString("Observacion")
                                                        : "-";

                                    fila.Compra = !reader.IsDBNull(reader.GetOrdinal("Compra"))
                                                        ? reader.GetString("Compra")
                                                        : string.Empty;
                                    // Keeps only the date part; issue rows always have NULL here
                                    // and get null.
                                    fila.FechaCompra = reader.IsDBNull(reader.GetOrdinal("FechaCompra")) ? (DateTime?)null : reader.GetDateTime(reader.GetOrdinal("FechaCompra")).Date;

                                    // Defaults kept by every row lacking life data, which includes
                                    // every receipt row, since its VidaPeriodo and VidaParametro
                                    // are NULL.
                                    fila.VidaUtilColor = "Transparent";
                                    fila.VidaUtilCantidad = "-";

                                    if (!reader.IsDBNull(reader.GetOrdinal("VidaPeriodo")) &&
                                    !reader.IsDBNull(reader.GetOrdinal("VidaParametro")) &&
                                    !reader.IsDBNull(reader.GetOrdinal("FechaMovimiento")))
                                    {
                                        int periodoId = reader.GetInt32("VidaPeriodo");
                                        double parametroValor = reader.GetDouble("VidaParametro");

                                        int multiplicadorDias;
                                        // Turns the period id into days per unit; any id other
                                        // than 1, 2 or 3 counts as 365. Parameter 3 with id 2
                                        // gives 21 days of life.
                                        switch (periodoId)
                                        {
                                            case 1: multiplicadorDias = 1; break;
                                            case 2: multiplicadorDias = 7; break;
                                            case 3: multiplicadorDias = 30; break;
                                            default: multiplicadorDias = 365; break;
                                        }

                                        // The movement date is parsed again from its text form; if
                                        // parsing fails, the row keeps the defaults above.
                                        if (DateTime.TryParse(reader["FechaMovimiento"].ToString(), out DateTime fechaSalida))
                                        {
                                            double totalDiasVida = parametroValor * multiplicadorDias;
                                           
                                            // Whole calendar days from the movement date to today,
                                            // ignoring time of day.
                                            int diasPasados = (DateTime.Now.Date - fechaSalida.Date).Days;
                                            double diasRestantes = totalDiasVida - diasPasados;
                                            // With 21 days of life and a movement 10 days ago this
                                            // reads "Falta 11 día(s)"; fractional totals are
                                            // rounded by the "0" format.
                                            fila.VidaUtilCantidad = $"Falta {(totalDiasVida - diasPasados).ToString("0")} día(s)";

                                            // Below 0 days the text becomes "Renovar". Otherwise
                                            // only the colour changes: 0 to 7 days, 7 to 30 days,
                                            // and more than 30 days each get their own. Exactly 0
                                            // remaining still shows "Falta 0 día(s)".
                                            if (diasRestantes < 0)
                                            {
                                                fila.VidaUtilCantidad = "Renovar";
                                                fila.VidaUtilColor = "#a93226";
                                            }
                                            else if (diasRestantes <= 7)
                                            {
                                                fila.VidaUtilColor = "#D13C2E"; // Rojo
                                            }
                                            else if (diasRestantes <= 30)
                                            {
                                                fila.VidaUtilColor = "#f39c12"; // Naranja
                                            }
                                            else
                                            {
                                                fila.VidaUtilColor = "#1e8449"; // Verde
                                            }
                                        }
                                    }

                                    // Agregar la fila a la lista
                                    lista.Add(fila);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; rows read before the failure are still returned.
                        Console.WriteLine("Error al obtener datos: " + ex.Message);
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }

            return lista;
        }


        /// <summary>
        /// Returns each person linked through crew assignments to at least one issue of
        /// parametro.ProyectoId that matches the date, material and sign filters, ordered by name.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByTecnicos(StoreHomeModel parametro)
        {
            var lista = new ObservableCollection<StoreMaterialModel>();
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;

                    // Query base con filtros dinámicos
                    var filtrosSQL = new StringBuilder();

                    // Each date bound applies on its own, so giving only FechaDesde leaves the
                    // range open at the end; an unparsable date throws before the try below.
                    if (!string.IsNullOrEmpty(parametro.FechaDesde))
                    {
                        filtrosSQL.Append(" AND DATE(s.ALSA_Fecha) >= @FechaDesde ");
                        DateTime fechaDesde = Convert.ToDateTime(parametro.FechaDesde.ToString());
                        // Sent as yyyy-MM-dd text and compared with DATE(s.ALSA_Fecha).
                        cmd.Parameters.AddWithValue("@FechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                    }

                    if (!string.IsNullOrEmpty(parametro.FechaHasta))
                    {
                        filtrosSQL.Append(" AND DATE(s.ALSA_Fecha) <= @FechaHasta ");
                        DateTime fechaHasta = Convert.ToDateTime(parametro.FechaHasta.ToString());
                        cmd.Parameters.AddWithValue("@FechaHasta", fechaHasta.ToString("yyyy-MM-dd"));
                    }

                    // Only when neither date was given does the range default to the last 30 days
                    // up to now.
                    if (filtrosSQL.Length == 0)
                    {
                        filtrosSQL.Append(" AND DATE(s.ALSA_Fecha) BETWEEN @FechaDesde AND @FechaHasta ");
                        DateTime fechaDesde = DateTime.Now.AddDays(-30);
                        DateTime fechaHasta = DateTime.Now;
                        cmd.Parameters.AddWithValue("@FechaDesde", fechaDesde.ToString("yyyy-MM-dd"));
                        cmd.Parameters.AddWithValue("@FechaHasta", fechaHasta.ToString("yyyy-MM-dd"));
                    }

                    if (parametro.CategoriaId > 0)
                    {
                        filtrosSQL.Append(" AND m.ALC_Id = @categoria ");
                        cmd.Parameters.AddWithValue("@categoria", parametro.CategoriaId);
                    }

                    if (parametro.SubCategoriaId > 0)
                    {
                        filtrosSQL.Append(" AND m.ALS_Id = @subcategoria ");
                        cmd.Parameters.AddWithValue("@subcategoria", parametro.SubCategoriaId);
                    }

                    if (parametro.MaterialId > 0)
                    {
                        filtrosSQL.Append(" AND m.ALM_Id = @material ");
                        cmd.Parameters.AddWithValue("@material", parametro.MaterialId);
                    }
                    // Picks issue rows by sign; other values, including "Ingreso", add no sign
                    // filter because this query reads only AL_Salida.
                    if (parametro.TipoMovimiento == "Reingreso")
                    {
                        filtrosSQL.Append(" AND s.ALSA_Cantidad < 0 ");
                    }
                    else if (parametro.TipoMovimiento == "Salida")
                    {
                        filtrosSQL.Append(" AND s.ALSA_Cantidad > 0 ");
                    }

                    // DISTINCT over id and full name collapses a person's many issues into one
                    // row. The material join exists so the category, subcategory and material
                    // filters can apply.
                    cmd.CommandText = $@"SELECT
                                            DISTINCT
                                            p.RRHH_Id AS TecnicoId,
                                            CONCAT(
                                                p.RRHH_ApellidoPaterno, ' ',
                                                p.RRHH_ApellidoMaterno, ', ',
                                                p.RRHH_Nombre,
                                                COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')
                                            ) AS NombreTecnico
                                        FROM
                                            AL_Salida s
                                            INNER JOIN O_AsignacionMateriales asm ON s.ALSA_Id = asm.ALSA_Id
                                            INNER JOIN O_AsignacionCuadrilla oac ON asm.OAC_Id = oac.OAC_Id
                                            INNER JOIN RRHH_Personal p ON oac.RRHH_Id = p.RRHH_Id
                                            INNER JOIN AL_AlmacenCliente ac ON s.ALA_Id = ac.ALA_Id
                                            INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id
                                        WHERE
                                            ac.ALP_Id = @proyectoId
                                            {filtrosSQL}
                                        ORDER BY NombreTecnico";

                    cmd.Parameters.Add("@proyectoId", MySqlDbType.Int32).Value = parametro.ProyectoId;

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                int rowNumber = 0;
                                while (reader.Read())
                                {
                                    rowNumber++;
                                    var tecnico = new StoreMaterialModel();
                                    tecnico.Fila = rowNumber;
                                    // The direct cast needs TecnicoId to come back as a 32-bit
                                    // integer.
                                    tecnico.PersonalId = (int)reader["TecnicoId"];
                                    tecnico.NombrePersonal = reader["NombreTecnico"].ToString();
                                    lista.Add(tecnico);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // No catch here, so any database or cast error reaches the caller once the
                        // connection is closed.
                        conn.Close();
                    }
                }
            }

            return lista;
        }

        /// <summary>
        /// Lists catalog materials with their category and subcategory names, filtered by
        /// CategoriaId, SubCategoriaId and Search; no project filter applies.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros)
        {
            ObservableCollection<StoreMaterialModel> lista = new ObservableCollection<StoreMaterialModel>();

            try
            {
                using (MySqlConnection conn = GetConnection())
                {
                    using (MySqlCommand sql = new MySqlCommand())
                    {
                        conn.Open();
                        sql.Connection = conn;

                        // Conditions are joined with AND and added after the base condition, so
                        // category 4 plus a search gives " AND m.ALC_Id = @categoria AND
                        // (m.ALM_Nombre LIKE @busqueda OR …)".
                        var condiciones = new List<string>();

                        if (parametros.CategoriaId > 0)
                        {
                            condiciones.Add("m.ALC_Id = @categoria");
                            sql.Parameters.AddWithValue("@categoria", parametros.CategoriaId);
                        }

                        if (parametros.SubCategoriaId > 0)
                        {
                            condiciones.Add("m.ALS_Id = @subcategoria");
                            sql.Parameters.AddWithValue("@subcategoria", parametros.SubCategoriaId);
                        }

                        // Only null or empty skips the search, so a search of a single space
                        // becomes "% %" and keeps only names that contain a space.
                        if (!string.IsNullOrEmpty(parametros.Search))
                        {
                            condiciones.Add("(m.ALM_Nombre LIKE @busqueda OR ca.ALC_Nombre LIKE @busqueda OR sc.ALS_Nombre LIKE @busqueda)");
                            sql.Parameters.AddWithValue("@busqueda", "%" + parametros.Search + "%");
                        }

                        // Concatenar condiciones adicionales
                        string filtroAdicional = condiciones.Count > 0
                            ? " AND " + string.Join(" AND ", condiciones)
                            : "";

                        // m.ALM_Id > 0 drops ids of 0 or below and gives the appended conditions a
                        // WHERE to follow. Inner joins leave out materials whose category or
                        // subcategory row is missing.
                        string consultaMateriales = $@"
                                    SELECT 
                                        m.ALM_Id AS Id,
                                        m.ALM_Nombre AS Material,
                                        ca.ALC_Nombre as Categoria,
                                        sc.ALS_Nombre as SubCategoria 
                                    FROM 
                                        AL_Material m 
                                        INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id 
                                        INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id 
                                    WHERE
                                        m.ALM_Id > 0 {filtroAdicional}  
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";



                        sql.CommandText = consultaMateriales;

                        // No HasRows check is needed, since Read returns false at once on an empty
                        // result.
                        using (MySqlDataReader reader = sql.ExecuteReader())
                        {
                            int rowNumber = 0;
                            while (reader.Read())
                            {
                                rowNumber++;
                                var material = new StoreMaterialModel
                                {
                                    Fila = rowNumber,
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    Categoria = reader.GetString("Categoria"),
                                    SubCategoria = reader.GetString("SubCategoria")
                                };
                                lista.Add(material);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Logged, then rethrown unchanged so the caller still sees the failure; MySQL
                // errors are caught before the general case.
                Console.WriteLine("Error de MySQL al obtener materiales: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, such as a NULL in a column read with GetString, is logged and
                // rethrown.
                Console.WriteLine("Error desconocido al obtener materiales: " + ex.Message);
                throw;
            }

            return lista;
        }
    }
}
