/*
 * Reads and writes material import batches and their serial numbers in MySQL, and each database
 * call opens its own connection through the inherited GetConnection. An import row in
 * AL_MaterialSerieImport hangs off a project–material link row in AL_AlmacenCliente, and each
 * series row in AL_MaterialSerie hangs off an import, so each write needs the id made by the step
 * before it. GetValidateAlmacen finds the link id, or AddAlmacen creates the link. AddImportacion
 * then inserts the import under that link id, GetByImportacion reads it back by code, name and
 * link id because the insert returns nothing, and Add stores series under the import id.
 * ValidateImportacion and ExisteSerieMaterial test for duplicates first, while GetByAll,
 * GetByMaterial and GetCountByCodigo feed lists and counts.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyteZo.Repositories
{
    public class StoreImportRepository : RepositoryBase, IStoreImportRepository
    {

        /// <summary>
        /// Lists one project's imports with how many series rows each holds. Rows start from
        /// AL_MaterialSerie and are inner-joined up through the import, link and material, so an
        /// import with no series rows does not appear. COUNT(DISTINCT ms.ALMS_Id) per import id
        /// gives CantidadImportada. The permissions argument supplies the edit and delete values
        /// copied into every model, and a null or empty search adds no filter.
        /// </summary>
        public ObservableCollection<StoreImportModel> GetByAll(int proyecto, string search, PermissionModel permissions)
        {
            var imports = new ObservableCollection<StoreImportModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    var conditions = new List<string>();

                    if (!string.IsNullOrEmpty(search))
                    {
                        // The same @search value is tested against four columns, so a hit in any
                        // one of them keeps the row.
                        conditions.Add(@"(msi.ALMI_Codigo LIKE @search 
                            OR msi.ALMI_Nombre LIKE @search 
                            OR msi.ALMI_Fecha LIKE @search 
                            OR msi.ALMI_FechaActualizacion LIKE @search)");
                        // The % wrapping turns the search into a substring match; for example,
                        // "ab" becomes "%ab%" and matches a code such as "CAB-01".
                        command.Parameters.AddWithValue("@search", $"%{search}%");
                    }

                    // Each fragment is prefixed with AND because the WHERE clause already holds
                    // the project test; with no fragments the string is empty and only the project
                    // filter applies.
                    string additionalConditions = conditions.Any() ? " AND " + string.Join(" AND ", conditions) : "";

                    // Only additionalConditions is spliced into the SQL text, and it holds fixed
                    // fragments while values travel as parameters. DATE_FORMAT returns the dates
                    // already as day/month/year text, and a NULL date stays NULL, which the
                    // IsDBNull checks below rely on.
                    string sql = $@"
                        SELECT 
                            msi.ALMI_Id AS Id,
                            m.ALM_Id AS MaterialId,
                            msi.ALMI_Codigo AS CodigoImport,
                            msi.ALMI_Nombre AS Importacion,
                            m.ALM_Nombre AS Material,
                            DATE_FORMAT(msi.ALMI_Fecha, '%d/%m/%Y') AS FechaImport,
                            DATE_FORMAT(msi.ALMI_FechaActualizacion, '%d/%m/%Y') AS FechaUpdate,
                            COUNT(DISTINCT ms.ALMS_Id) AS CantidadImportada 
                        FROM 
                            AL_MaterialSerie ms 
                            INNER JOIN AL_MaterialSerieImport msi ON ms.ALMI_Id = msi.ALMI_Id 
                            INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id 
                            INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id 
                        WHERE 
                            ac.ALP_Id = @proyecto {additionalConditions}
                        GROUP BY 
                            msi.ALMI_Id, msi.ALMI_Codigo
                        ORDER BY 
                            msi.ALMI_Fecha DESC";

                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@proyecto", proyecto);

                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // With no rows the method returns an empty collection, never null.
                            if (reader.HasRows)
                            {
                                // Fila numbers rows from 1 in query order, which is newest import
                                // date first.
                                int row = 0;
                                while (reader.Read())
                                {
                                    row++;
                                    // When the import holds any series (CantidadImportada above
                                    // zero), PermissionEliminar is set to the literal "Collapsed";
                                    // otherwise the caller's delete value is passed through. Edit
                                    // permission is always copied from the caller, and either date
                                    // field is null when its column is NULL.
                                    var import = new StoreImportModel
                                    {
                                        Fila = row,
                                        Id = reader.GetInt32("Id"),
                                        MaterialId = reader.GetInt32("MaterialId"),
                                        Codigo = reader.GetString("CodigoImport"),
                                        Nombre = reader.GetString("Importacion"),
                                        Material = reader.GetString("Material"),
                                        TotalRegistrosImportados = reader.GetInt32("CantidadImportada"),
                                        FechaRegistro = reader.IsDBNull(reader.GetOrdinal("FechaImport")) ? null : reader.GetString("FechaImport"),
                                        FechaActualizacion = reader.IsDBNull(reader.GetOrdinal("FechaUpdate")) ? null : reader.GetString("FechaUpdate"),
                                        PermissionEliminar = reader.GetInt32("CantidadImportada")>0 ? "Collapsed": permissions.PermissionEliminar,
                                        PermissionEditar = permissions.PermissionEditar
                                    };
                                    imports.Add(import);
                                }
                            }
                        }
                    }
                    catch (MySqlException ex)
                    {
                        // Both handlers log and rethrow with a bare throw, which keeps the
                        // original stack trace, so the caller gets the exception and no partial
                        // collection.
                        Console.WriteLine("Error de MySQL al obtener importaciones: " + ex.Message);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error desconocido al obtener importaciones: " + ex.Message);
                        throw;
                    }
                }
            }

            return imports;
        }


        /// <summary>
        /// Returns materials with their category and subcategory names, filtered by the optional
        /// category, subcategory and search values in parametros and by project-based EXISTS tests
        /// on ProyectoId. Only Fila, MaterialId, Material, Categoria and SubCategoria are set on
        /// each returned model.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros)
        {
            var registros = new ObservableCollection<StoreMaterialModel>();

            try
            {
                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Construir condiciones adicionales dinámicamente
                    var conditions = new List<string>();

                    // A zero or negative CategoriaId means no category filter; SubCategoriaId
                    // below follows the same rule.
                    if (parametros.CategoriaId > 0)
                    {
                        conditions.Add("m.ALC_Id = @categoria");
                        command.Parameters.AddWithValue("@categoria", parametros.CategoriaId);
                    }

                    if (parametros.SubCategoriaId > 0)
                    {
                        conditions.Add("m.ALS_Id = @subcategoria");
                        command.Parameters.AddWithValue("@subcategoria", parametros.SubCategoriaId);
                    }

                    if (!string.IsNullOrEmpty(parametros.Search))
                    {
                        // One search term matches the material, category or subcategory name.
                        conditions.Add("(m.ALM_Nombre LIKE @busqueda OR ca.ALC_Nombre LIKE @busqueda OR sc.ALS_Nombre LIKE @busqueda)");
                        command.Parameters.AddWithValue("@busqueda", $"%{parametros.Search}%");
                    }

                    // Parámetros base
                    command.Parameters.AddWithValue("@proyecto", parametros.ProyectoId);

                    // Construir condición adicional si hay filtros
                    string additionalConditions = conditions.Count > 0 ? " AND " + string.Join(" AND ", conditions) : "";

                    // Construcción final del SQL
                    string sql = $@"
                            SELECT 
                                m.ALM_Id AS Id,
                                m.ALM_Nombre AS Material,
                                ca.ALC_Nombre AS Categoria,
                                sc.ALS_Nombre AS SubCategoria
                            FROM 
                                AL_Material m
                                INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id
                                INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id
                            WHERE
                                m.ALM_Id > 0 {additionalConditions}
                                AND (
                                    EXISTS (
                                        SELECT 1 
                                        FROM AL_Ingreso i
                                        INNER JOIN AL_AlmacenCliente amc ON i.ALA_Id = amc.ALA_Id
                                        INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                        INNER JOIN AL_MaterialSerieImport imp ON amc.ALA_Id = imp.ALA_Id
                                        WHERE am.ALM_Id = m.ALM_Id 
                                        AND amc.ALP_Id = @proyecto
                                    )
                                    OR (
                                        NOT EXISTS (
                                            SELECT 1 
                                            FROM AL_Ingreso i
                                            INNER JOIN AL_AlmacenCliente amc ON i.ALA_Id = amc.ALA_Id
                                            WHERE amc.ALM_Id = m.ALM_Id 
                                            AND amc.ALP_Id = @proyecto
                                        )
                                        AND EXISTS (
                                            SELECT 1 
                                            FROM AL_MaterialSerieImport imp
                                            INNER JOIN AL_AlmacenCliente amc ON imp.ALA_Id = amc.ALA_Id
                                            INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                            WHERE amc.ALM_Id = m.ALM_Id
                                            AND amc.ALP_Id = @proyecto
                                        )
                                    )
                                    OR (
                                        NOT EXISTS (
                                            SELECT 1 
                                            FROM AL_Ingreso i
                                            INNER JOIN AL_AlmacenCliente amc ON i.ALA_Id = amc.ALA_Id
                                            WHERE amc.ALM_Id = m.ALM_Id 
                                            AND amc.ALP_Id = @proyecto
                                        )
                                        AND NOT EXISTS (
                                            SELECT 1 
                                            FROM AL_MaterialSerieImport imp
                                            INNER JOIN AL_AlmacenCliente amc ON imp.ALA_Id = amc.ALA_Id
                                            INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                            WHERE amc.ALM_Id = m.ALM_Id
                                            AND amc.ALP_Id = @proyecto
                                        )
                                    )
                                )
                            ORDER BY 
                                ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                    // A material is kept when any of three branches holds for @proyecto. A
                    // material with an AL_Ingreso row through a project link that also has an
                    // import passes branch one. One with no ingreso but with an import passes
                    // branch two. One with neither passes branch three, and that includes a
                    // material never linked to the project. A material with an ingreso for the
                    // project but no import on a link carrying that ingreso fails all three and is
                    // left out. The m.ALM_Id > 0 term gives the WHERE a first condition, so the
                    // optional filters can start with AND. Results sort by category, then
                    // subcategory, then material name.
                    command.CommandText = sql;

                    // Depurar parámetros
                    foreach (MySqlParameter param in command.Parameters)
                    {
                        // Writes every bound parameter's name and value to the console before the
                        // query runs.
                        Console.WriteLine($"{param.ParameterName}: {param.Value}");
                    }

                    // Ejecutar consulta
                    using (var reader = command.ExecuteReader())
                    {
                        // Rows are numbered from 1 in the category, subcategory, material sort
                        // order.
                        int row = 0;
                        while (reader.Read())
                        {
                            row++;
                            var material = new StoreMaterialModel
                            {
                                Fila = row,
                                MaterialId = reader.GetInt32("Id"),
                                Material = reader.GetString("Material"),
                                Categoria = reader.GetString("Categoria"),
                                SubCategoria = reader.GetString("SubCategoria")
                            };
                            registros.Add(material);
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // The try wraps the using blocks, so the connection is already disposed when these
                // handlers log and rethrow.
                Console.WriteLine($"Error de MySQL al obtener materiales: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error desconocido al obtener materiales: {ex.Message}");
                throw;
            }

            return registros;
        }

        /// <summary>
        /// Returns true when the project–material link already has an import with the same name,
        /// meaning the name is taken. A blank Nombre or a non-positive ProyectoId returns false
        /// without querying, so false covers both "no duplicate" and "input rejected". MaterialId
        /// is not checked here; when no link matches it, no row matches and the result is false.
        /// </summary>
        public bool ValidateImportacion(StoreImportModel datos)
        {
            try
            {
                // IsNullOrWhiteSpace also rejects a name made only of spaces.
                if (string.IsNullOrWhiteSpace(datos.Nombre))
                {
                    Console.WriteLine("Error: Nombre es nulo o vacío.");
                    return false;
                }

                if (datos.ProyectoId <= 0)
                {
                    Console.WriteLine("Error: ClienteId no es válido.");
                    return false;
                }

                Console.WriteLine("Iniciando validación de importación...");
                Console.WriteLine($"Parámetros: ClienteId={datos.ClienteId}, Nombre={datos.Nombre}, Id={datos.Id}");

                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Construir dinámicamente la lista de condiciones
                    var conditions = new List<string>
                    {
                        "ac.ALP_Id = @proyecto",
                        "ac.ALM_Id = @material",
                        "msi.ALMI_Nombre = @nombre"
                    };

                    // Si hay un ID (edición), añadirlo como condición y parámetro
                    if (datos.Id > 0)
                    {
                        // When Id is set, that import row is excluded from the match, so only
                        // other imports with the same name count.
                        conditions.Add("msi.ALMI_Id <> @id");
                        command.Parameters.AddWithValue("@id", datos.Id);
                    }

                    // Construir consulta SQL
                    string sql = @"
                            SELECT 1
                            FROM AL_MaterialSerieImport msi
                            INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                            WHERE " + string.Join(" AND ", conditions);

                    // All conditions are fixed strings joined by AND. For example, with Id 7 the
                    // WHERE reads ac.ALP_Id = @proyecto AND ac.ALM_Id = @material AND
                    // msi.ALMI_Nombre = @nombre AND msi.ALMI_Id <> @id.
                    command.CommandText = sql;

                    // Definir parámetros
                    command.Parameters.AddWithValue("@proyecto", datos.ProyectoId);
                    command.Parameters.AddWithValue("@material", datos.MaterialId);
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);

                    // Ejecutar consulta
                    var result = command.ExecuteScalar();
                    // ExecuteScalar returns null when the query yields no row, so any match, which
                    // selects the constant 1, gives true.
                    bool exists = result != null;

                    Console.WriteLine($"Validación de importación completada. Resultado: {exists}");
                    return exists;
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine($"Error de MySQL al validar importación: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error desconocido al validar importación: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Looks up the AL_AlmacenCliente id that links ProyectoId and MaterialId. It returns -1
        /// when no link exists, which is the case where AddAlmacen creates one. If several rows
        /// match, only the first one read is returned, and the query sets no order. This method has
        /// no catch, so database errors reach the caller without being logged.
        /// </summary>
        public int GetValidateAlmacen(StoreImportModel datos)
        {
            int id = -1;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"
                                        SELECT ALA_Id as Id 
                                        FROM AL_AlmacenCliente 
                                        WHERE ALP_Id = @proyecto AND ALM_Id = @material";
                    // Typed Int32 parameters bind the two ids without relying on AddWithValue type
                    // inference.
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                    command.Parameters.Add("@material", MySqlDbType.Int32).Value = datos.MaterialId;

                    using (var reader = command.ExecuteReader())
                    {
                        // Read is called once, so any further matching rows are ignored.
                        if (reader.Read())
                        {
                            id =  reader.GetInt32("Id");
                        }
                    }
                }
            }
            return id;
        }
        /// <summary>
        /// Inserts a new import under the link id held in AlmacenId, dated with the server's NOW();
        /// ALMI_FechaActualizacion is not set by this insert. The new ALMI_Id is not returned, and
        /// GetByImportacion can find the row afterwards by code, name and link id.
        /// </summary>
        public void AddImportacion(StoreImportModel datos)
        {
            try
            {
                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Comando SQL para insertar una nueva importación
                    string sql = @"
                                    INSERT INTO AL_MaterialSerieImport (
                                        ALA_Id, ALMI_Nombre, ALMI_Codigo, ALMI_Fecha
                                    ) 
                                    VALUES (
                                        @almacen, @nombre, @codigo, NOW()
                                    )";

                    command.CommandText = sql;

                    // Añadir los parámetros al comando SQL
                    command.Parameters.AddWithValue("@almacen", datos.AlmacenId);
                    // Nombre and Codigo are the pair that GetByImportacion later matches exactly,
                    // together with AlmacenId.
                    command.Parameters.AddWithValue("@nombre", datos.Nombre);
                    command.Parameters.AddWithValue("@codigo", datos.Codigo);

                    // Ejecutar el comando
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                // Logs and rethrows with a bare throw, so the caller still receives the original
                // exception.
                Console.WriteLine("Error de MySQL al agregar semana: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al agregar semana: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Finds one import by exact code, name and link id in AlmacenId. It returns null without
        /// querying when parametros is null, Codigo or Nombre is blank, or MaterialId is not
        /// positive; MaterialId is checked but not used in the query. It also returns null when
        /// nothing matches, and with several matches only the first row read is used.
        /// </summary>
        public StoreImportModel GetByImportacion(StoreImportModel parametros)
        {
            if (parametros == null || string.IsNullOrWhiteSpace(parametros.Codigo) || string.IsNullOrWhiteSpace(parametros.Nombre) || parametros.MaterialId <= 0)
            {
                Console.WriteLine("Error: Los parámetros proporcionados no son válidos.");
                return null;
            }

            StoreImportModel registro = null;

            try
            {
                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Comando SQL con seguridad contra inyección SQL
                    string consulta = @"
                                    SELECT 
                                        msi.ALMI_Id AS Id, 
                                        msi.ALMI_Nombre AS Nombre, 
                                        msi.ALMI_Codigo AS Codigo, 
                                        msi.ALMI_FechaActualizacion AS FechaActualizacion, 
                                        msi.ALMI_Fecha AS Fecha 
                                    FROM AL_MaterialSerieImport  msi
                                    INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                                    WHERE 
                                        msi.ALMI_Codigo = @codigo 
                                        AND msi.ALMI_Nombre = @nombre 
                                        AND ac.ALA_Id = @almacen";

                    command.CommandText = consulta;

                    // Usar parámetros para evitar inyección SQL
                    command.Parameters.AddWithValue("@codigo", parametros.Codigo);
                    command.Parameters.AddWithValue("@nombre", parametros.Nombre);
                    command.Parameters.AddWithValue("@almacen", parametros.AlmacenId);

                    using (var reader = command.ExecuteReader())
                    {
                        // A single Read means only the first matching import is turned into a
                        // model.
                        if (reader.Read())
                        {
                            // The as string cast yields null for any value that is not a string,
                            // DBNull included, and ?? turns that into an empty string, so both
                            // date fields come back non-null. Fields such as MaterialId and
                            // AlmacenId on the returned model are left unset.
                            registro = new StoreImportModel
                            {
                                Id = reader.GetInt32("Id"),
                                Nombre = reader.GetString("Nombre"),
                                Codigo = reader.GetString("Codigo"),
                                FechaActualizacion = reader["FechaActualizacion"] as string ?? string.Empty,
                                FechaRegistro = reader["Fecha"] as string ?? string.Empty
                            };
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine($"Error de MySQL al obtener importación: {ex.Message}");
                throw; // Relanzar la excepción para manejo externo si es necesario
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error desconocido al obtener importación: {ex.Message}");
                throw;
            }

            // This line runs only when no exception was thrown, whether or not a row was found.
            Console.WriteLine("Búsqueda de importación completada.");
            return registro;
        }

        /// <summary>
        /// Returns true when a series row with the same serial and brand exists under any import on
        /// the project–material link. A blank Serie or Marca, or a non-positive ProyectoId or
        /// MaterialId, returns false without querying, which is the same value as "not found". Both
        /// values are compared with equality rather than LIKE, so the same serial with a different
        /// brand counts as absent.
        /// </summary>
        public bool ExisteSerieMaterial(StoreImportModel datos)
        {
            try
            {
                // The input checks run in order, and the first failing one logs its message and
                // returns false.
                if (string.IsNullOrWhiteSpace(datos.Serie))
                {
                    Console.WriteLine("Error: Serie es nulo o vacío.");
                    return false;
                }
                if (string.IsNullOrWhiteSpace(datos.Marca))
                {
                    Console.WriteLine("Error: Marca es nulo o vacío.");
                    return false;
                }

                if (datos.ProyectoId <= 0)
                {
                    Console.WriteLine("Error: ProyectoId no es válido.");
                    return false;
                }

                if (datos.MaterialId <= 0)
                {
                    Console.WriteLine("Error: MaterialId no es válido.");
                    return false;
                }

                Console.WriteLine("Iniciando validación de serie...");
                Console.WriteLine($"Parámetros: Proyecto={datos.ProyectoId}, Serie={datos.Serie}, Material={datos.MaterialId}");

                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // Construir dinámicamente la lista de condiciones
                    var conditions = new List<string>
                    {
                        "ac.ALP_Id = @proyecto",
                        "ac.ALM_Id = @material",
                        "ms.ALMS_Serie = @serie",
                        "ms.ALMS_Marca = @marca"
                    };

                    // Construir consulta SQL
                    string sql = @"
                            SELECT 1
                            FROM AL_MaterialSerie ms
                            INNER JOIN AL_MaterialSerieImport msi ON msi.ALMI_Id = ms.ALMI_Id
                            INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                            WHERE " + string.Join(" AND ", conditions);

                    command.CommandText = sql;

                    // Definir parámetros
                    command.Parameters.AddWithValue("@proyecto", datos.ProyectoId);
                    command.Parameters.AddWithValue("@material", datos.MaterialId);
                    command.Parameters.AddWithValue("@serie", datos.Serie);
                    command.Parameters.AddWithValue("@marca", datos.Marca);

                    // Ejecutar consulta
                    var result = command.ExecuteScalar();
                    // A null scalar means no matching series row, so the serial and brand pair is
                    // free on this link.
                    bool exists = result != null;

                    Console.WriteLine($"Validación completada. Resultado: {exists}");
                    return exists;
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine($"Error de MySQL al validar importación: {ex.Message}");
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error desconocido al validar importación: {ex.Message}");
                throw;
            }
        }

        /// <summary>
        /// Creates the link row for ProyectoId and MaterialId, with CodigoMaterial as its code and
        /// NOW() as its date. This method does not look for an existing link first;
        /// GetValidateAlmacen returning -1 is the check this class offers. Errors are wrapped in
        /// InvalidOperationException with the original as the inner exception instead of being
        /// logged and rethrown, so a caller that catches only MySqlException will not catch them
        /// from here.
        /// </summary>
        public void AddAlmacen(StoreImportModel datos)
        {
            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        command.CommandText = @"
                                            INSERT INTO AL_AlmacenCliente (ALP_Id, ALM_Id, ALA_Codigo, ALA_Fecha) 
                                            VALUES (@proyecto, @material, @codigo, NOW())";

                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                        command.Parameters.Add("@material", MySqlDbType.Int32).Value = datos.MaterialId;
                        // The material code is bound as VarChar, while the two ids above are bound
                        // as Int32.
                        command.Parameters.Add("@codigo", MySqlDbType.VarChar).Value = datos.CodigoMaterial;

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException($"Error de base de datos al registrar el ingreso: {ex.Message}", ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Error al registrar el ingreso: {ex.Message}", ex);
            }
        }
        /// <summary>
        /// Inserts one series row under the import whose id is in ImportId, dated with the server's
        /// current time. ExisteSerieMaterial is the duplicate check for the same serial and brand,
        /// and it must run before this call because the insert itself tests nothing.
        /// </summary>
        public void Add(StoreImportModel datos)
        {
            try
            {
                using (var connection = GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    Console.WriteLine("Iniciando inserción de serie...");
                    Console.WriteLine($"Parámetros: ImportId={datos.ImportId}, Serie={datos.Serie}, Marca={datos.Marca}");

                    string sql = @"
                                    INSERT INTO AL_MaterialSerie (
                                        ALMI_Id, 
                                        ALMS_Serie, 
                                        ALMS_Marca, 
                                        ALMS_Fecha
                                    ) 
                                    VALUES (
                                        @import, 
                                        @serie, 
                                        @marca, 
                                        NOW()
                                    )";

                    command.CommandText = sql;

                    command.Parameters.AddWithValue("@import", datos.ImportId);
                    command.Parameters.AddWithValue("@serie", datos.Serie);
                    // A null Marca is stored as SQL NULL through DBNull.Value, while Serie is
                    // passed without that substitution.
                    command.Parameters.AddWithValue("@marca", datos.Marca ?? (object)DBNull.Value);

                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al agregar un registro: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al agregar un registro: " + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Counts series rows across every import with the given code, over all projects and links,
        /// because only the code is filtered. The result is 0 when no import has that code or its
        /// imports hold no series.
        /// </summary>
        public int GetCountByCodigo(string codigo)
        {
            int count = 0;
            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;


                    string sql = @"
                        SELECT COUNT(*) 
                        FROM AL_MaterialSerie m
                        INNER JOIN AL_MaterialSerieImport imp ON m.ALMI_Id=imp.ALMI_Id 
                        WHERE imp.ALMI_Codigo = @codigo";

                    command.CommandText = sql;
                    command.Parameters.AddWithValue("@codigo", codigo);

                    try
                    {
                        // COUNT(*) comes back as a 64-bit value, and Convert.ToInt32 narrows it to
                        // int.
                        count = Convert.ToInt32(command.ExecuteScalar());
                    }
                    catch (MySqlException ex)
                    {
                        Console.WriteLine("Error de MySQL al contar registros: " + ex.Message);
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error desconocido al contar registros: " + ex.Message);
                        throw;
                    }
                    finally
                    {
                        // The finally block closes the connection on success and on error, before
                        // the using blocks dispose it.
                        connection.Close();
                    }
                }
            }
            return count;
        }
    }
}
