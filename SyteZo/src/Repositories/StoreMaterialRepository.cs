/*
 * Reads and writes the MySQL warehouse tables behind project materials: the category, subcategory
 * and material catalog, stock per project warehouse entry, material handed out to crews, and
 * serial-numbered seals. Stock is never stored. It is derived as the sum of AL_Ingreso quantities
 * minus the sum of AL_Salida quantities for one AL_AlmacenCliente row (ALA_Id), which ties a
 * material to a project. Salidas reach a crew through O_AsignacionMateriales, and serial rows
 * switch between state 0 and 1 as they go out or come back. Each method opens and disposes its own
 * connection, so nothing is shared between calls.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Holds no fields, so an instance keeps no state between calls. Every query builds a fresh
    /// MySqlConnection from RepositoryBase.GetConnection and a fresh MySqlCommand, and using blocks
    /// dispose both when the method leaves, even on an exception.
    /// </summary>
    public class StoreMaterialRepository : RepositoryBase, IStoreMaterialRepository
    {
        /// <summary>
        /// Returns one entry per crew assignment (O_AsignacionCuadrilla row) of the given client,
        /// paired with the assigned person's full name and sorted by paternal surname. The query
        /// reads no material quantities. The result is filled into DigitationContrasteModel rather
        /// than StoreMaterialModel.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByTecnicosConMaterialDisponible(int _idCliente)
        {
            var _listData = new ObservableCollection<DigitationContrasteModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    // DISTINCT applies to the whole selected row; the parentheses around OAC_Id do
                    // not narrow it to that column. In MySQL, CONCAT returns NULL when any
                    // argument is NULL, so the inner COALESCE turns a missing second name into an
                    // empty string instead of blanking the whole name. A row therefore reads
                    // "Paterno Materno, Nombre" with " Segundo" appended only when present.
                    var _query = "select distinct(ac.OAC_Id) as Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreInspector from O_AsignacionCuadrilla ac inner join RRHH_Personal p on ac.RRHH_Id=p.RRHH_Id where ac.ACLI_Id = @cliente order by p.RRHH_ApellidoPaterno ASC";
                    // The connection is opened before the command is bound to it. Parameters are
                    // added after the text is set; they only need to be present before
                    // ExecuteReader runs.
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = _query;
                    command.Parameters.AddWithValue("@cliente", _idCliente);

                    // No catch is present, so a failure while reading still propagates to the
                    // caller. The finally block closes the connection first, and the outer using
                    // disposes it as well.
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // With no rows the loop is skipped and the caller gets an empty
                            // collection, never null.
                            if (reader.HasRows)
                            {
                                var count = 0;
                                while (reader.Read())
                                {
                                    count++;
                                    var _data = new DigitationContrasteModel();
                                    // count is incremented before it is assigned, so Fila is
                                    // 1-based: the first row gets 1, the second 2, and so on.
                                    _data.Fila = count;
                                    // The cast unboxes the raw value, so it succeeds only when the
                                    // provider returns the Id column as an Int32. A column typed
                                    // as unsigned or bigint would make this line throw
                                    // InvalidCastException.
                                    _data.CuadrillaId = (int)reader["Id"];
                                    // For a NULL name the indexer returns DBNull.Value, whose
                                    // ToString gives an empty string, so NombrePersonal is then ""
                                    // rather than null.
                                    _data.NombrePersonal = reader["NombreInspector"].ToString();
                                    _listData.Add(_data);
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
            // An unknown client id yields an empty collection, not an error.
            return _listData;
        }

        /// <summary>
        /// Returns every row of AL_Categoria sorted by name, with CategoriaId and the name filled
        /// and the subcategory and material fields left at their defaults. It takes no filter.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByCategorias()
        {
            ObservableCollection<StoreMaterialModel> categorias = new ObservableCollection<StoreMaterialModel>();
            // The try covers connection creation, opening and reading, so a connection failure is
            // logged the same way as a query failure.
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        var _query = @"
                                    SELECT 
                                        ca.ALC_Id AS Id,
                                        ca.ALC_Nombre as Categoria 
                                    FROM 
                                        AL_Categoria ca
                                    ORDER BY 
                                        ca.ALC_Nombre ASC";

                        command.CommandText = _query;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // Fila is numbered from 1 in reading order, which follows the ORDER BY
                            // on the category name.
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // GetInt32 and GetString are the MySqlDataReader overloads that
                                // look a column up by its alias. GetString throws on a NULL value,
                                // so a category with a NULL name would abort the whole read.
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    CategoriaId = reader.GetInt32("Id"),
                                    Categoria = reader.GetString("Categoria")
                                };

                                categorias.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // MySqlException is caught before the general Exception, since C# rejects a catch
                // for a derived type after one for its base. Both handlers only write to the
                // console, and the bare throw passes the original exception and its stack trace on
                // to the caller.
                Console.WriteLine("Error de MySQL al obtener categorias: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener categorias: " + ex.Message);
                throw;
            }
            // Reached only when no exception escaped, so the caller either gets the full list or
            // an exception, never a partial list.
            return categorias;
        }

        /// <summary>
        /// Returns the subcategories of one category, sorted by name. An id with no subcategories
        /// yields an empty collection.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetBySubCategorias(int categoria)
        {
            ObservableCollection<StoreMaterialModel> categorias = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        var _query = @"
                                    SELECT 
                                        sc.ALS_Id AS Id,
                                        sc.ALS_Nombre as SubCategoria 
                                    FROM 
                                        AL_SubCategoria sc
                                    WHERE
                                        sc.ALC_Id=@categoria 
                                    ORDER BY 
                                        sc.ALS_Nombre ASC";

                        command.CommandText = _query;
                        // Unlike the AddWithValue calls elsewhere, this parameter's MySQL type is
                        // fixed to Int32 rather than inferred from the value.
                        command.Parameters.Add("@categoria", MySqlDbType.Int32).Value = categoria;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // Only SubCategoriaId and SubCategoria are set. CategoriaId is
                                // left at its default even though the rows were filtered by it.
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    SubCategoriaId = reader.GetInt32("Id"),
                                    SubCategoria = reader.GetString("SubCategoria")
                                };

                                categorias.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener subcategoria: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener subcategoria: " + ex.Message);
                throw;
            }
            return categorias;
        }

        /// <summary>
        /// Same as GetBySubCategorias, but drops any subcategory that already has a material with
        /// serial imports in the given project.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetBySubCategoriasNoSeries(int categoria, int proyecto)
        {
            ObservableCollection<StoreMaterialModel> categorias = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The NOT EXISTS walks from a serial import (AL_MaterialSerieImport) to
                        // its warehouse entry and material. It removes a subcategory as soon as
                        // one of its materials has any import row in that project. For example, if
                        // subcategory 4 holds materials 10 and 11, and material 11 has an import
                        // in project 2, subcategory 4 disappears for project 2 but still shows for
                        // every other project.
                        var _query = @"
                                    SELECT 
                                        sc.ALS_Id AS Id,
                                        sc.ALS_Nombre as SubCategoria 
                                    FROM 
                                        AL_SubCategoria sc
                                    WHERE
                                        sc.ALC_Id=@categoria 
                                        AND NOT EXISTS (
                                                SELECT 1 
                                                FROM AL_MaterialSerieImport imp
                                                INNER JOIN AL_AlmacenCliente amc ON imp.ALA_Id = amc.ALA_Id
                                                INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                                WHERE am.ALS_Id = sc.ALS_Id
                                                AND amc.ALP_Id = @proyectoId
                                            )
                                    ORDER BY 
                                        sc.ALS_Nombre ASC";

                        command.CommandText = _query;
                        command.Parameters.Add("@categoria", MySqlDbType.Int32).Value = categoria;
                        // @proyectoId is used only inside the subquery. A project id with no
                        // imports excludes nothing, so the result then matches GetBySubCategorias.
                        command.Parameters.Add("@proyectoId", MySqlDbType.Int32).Value = proyecto;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    SubCategoriaId = reader.GetInt32("Id"),
                                    SubCategoria = reader.GetString("SubCategoria")
                                };

                                categorias.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener subcategoria: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener subcategoria: " + ex.Message);
                throw;
            }
            return categorias;
        }

        /// <summary>
        /// Searches the material catalog with optional filters taken from the parametros model. It
        /// returns one row per material with its category and subcategory names, sorted by
        /// category, then subcategory, then material name.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByAllMaterial(StoreMaterialModel parametros)
        {
            ObservableCollection<StoreMaterialModel> materiales = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // Each active filter adds one SQL fragment to this list and binds its own
                        // parameter on the same command. Only fixed text goes into the SQL string,
                        // while caller values travel as parameters.
                        var condicion = new List<string>();
                        // A CategoriaId or SubCategoriaId of zero or below means "no filter", so a
                        // model that has not been filled still returns the whole catalog.
                        if (parametros.CategoriaId > 0)
                        {
                            condicion.Add("m.ALC_Id = @categoria");
                            command.Parameters.AddWithValue("@categoria", parametros.CategoriaId);
                        }

                        if (parametros.SubCategoriaId > 0)
                        {
                            condicion.Add("m.ALS_Id = @subcategoria");
                            command.Parameters.AddWithValue("@subcategoria", parametros.SubCategoriaId);
                        }

                        // An empty or null Search adds nothing. Any other text, even whitespace,
                        // adds the three-way LIKE.
                        if (!string.IsNullOrEmpty(parametros.Search))
                        {
                            condicion.Add("(m.ALM_Nombre LIKE @busqueda OR ca.ALC_Nombre LIKE @busqueda OR sc.ALS_Nombre LIKE @busqueda)");
                            // The same @busqueda value is matched against the material, category
                            // and subcategory names, so a term that appears only in a category
                            // name still returns every material under that category. A % or _
                            // inside Search keeps its LIKE wildcard meaning.
                            command.Parameters.AddWithValue("@busqueda", $"%{parametros.Search}%");
                        }

                        // Construir la cláusula WHERE de forma segura
                        string whereClause = condicion.Count > 0 ? " AND " + string.Join(" AND ", condicion) : "";

                        // The fixed predicate m.ALM_Id > 0 gives the optional fragments a
                        // condition to attach to with AND, so the WHERE stays valid when the list
                        // is empty. Example: CategoriaId 3 with Search "tubo" produces "WHERE
                        // m.ALM_Id > 0 AND m.ALC_Id = @categoria AND (m.ALM_Nombre LIKE @busqueda
                        // OR …)" with @busqueda bound to "%tubo%".
                        var _query = @"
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
                                        m.ALM_Id > 0 " + whereClause + @" 
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                        command.CommandText = _query;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // The INNER JOINs mean a material whose category or subcategory
                                // row is missing never appears here. CategoriaId and
                                // SubCategoriaId are not copied into the result rows.
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    Categoria = reader.GetString("Categoria"),
                                    SubCategoria = reader.GetString("SubCategoria")
                                };

                                materiales.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener materiales: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener materiales: " + ex.Message);
                throw;
            }
            return materiales;
        }

        /// <summary>
        /// Loads one material with its category and subcategory ids and names. It returns null when
        /// no material has that id, or when its category or subcategory row is missing, because of
        /// the INNER JOINs.
        /// </summary>
        public StoreMaterialModel GetByMaterialId(int id)
        {
            StoreMaterialModel material = null;
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        var _query = @"
                                    SELECT 
                                        m.ALM_Id AS Id,
                                        m.ALM_Nombre AS Material,
                                        m.ALC_Id AS CategoriaId,
                                        m.ALS_Id AS SubCategoriaId,
                                        ca.ALC_Nombre AS Categoria,
                                        sc.ALS_Nombre AS SubCategoria 
                                    FROM 
                                        AL_Material m 
                                        INNER JOIN AL_Categoria ca ON m.ALC_Id = ca.ALC_Id 
                                        INNER JOIN AL_SubCategoria sc ON m.ALS_Id = sc.ALS_Id 
                                    WHERE
                                        m.ALM_Id = @materialId
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                        command.CommandText = _query;
                        command.Parameters.AddWithValue("@materialId", id);

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read; a match on the id yields at most one row
                            // per join path, so the ORDER BY has no effect here.
                            if (reader.Read())
                            {
                                material = new StoreMaterialModel
                                {
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    CategoriaId = reader.GetInt32("CategoriaId"),
                                    Categoria = reader.GetString("Categoria"),
                                    SubCategoriaId = reader.GetInt32("SubCategoriaId"),
                                    SubCategoria = reader.GetString("SubCategoria"),
                                };
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener material: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener material: " + ex.Message);
                throw;
            }
            // Callers must check for null before reading properties of the result.
            return material;
        }

        /// <summary>
        /// Same filtered catalog search as GetByAllMaterial, but it also drops materials that have
        /// serial imports in parametros.ProyectoId. It serves lists where serial-tracked materials
        /// must be left out for that project.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterial(StoreMaterialModel parametros)
        {
            ObservableCollection<StoreMaterialModel> materiales = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // The filter rules match GetByAllMaterial: ids of zero or below are
                        // ignored, and an empty Search adds no LIKE.
                        var condicion = new List<string>();
                        if (parametros.CategoriaId > 0)
                        {
                            condicion.Add("m.ALC_Id = @categoria");
                            command.Parameters.AddWithValue("@categoria", parametros.CategoriaId);
                        }

                        if (parametros.SubCategoriaId > 0)
                        {
                            condicion.Add("m.ALS_Id = @subcategoria");
                            command.Parameters.AddWithValue("@subcategoria", parametros.SubCategoriaId);
                        }

                        if (!string.IsNullOrEmpty(parametros.Search))
                        {
                            condicion.Add("(m.ALM_Nombre LIKE @busqueda OR ca.ALC_Nombre LIKE @busqueda OR sc.ALS_Nombre LIKE @busqueda)");
                            command.Parameters.AddWithValue("@busqueda", $"%{parametros.Search}%");
                        }

                        // Construir la cláusula WHERE de forma segura
                        string whereClause = condicion.Count > 0 ? " AND " + string.Join(" AND ", condicion) : "";

                        // The NOT EXISTS removes a material when any of its warehouse entries in
                        // the project has a row in AL_MaterialSerieImport. A material imported
                        // with serials in project 5 is hidden for project 5 but still listed for
                        // project 6.
                        var _query = @"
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
                                        m.ALM_Id > 0 " + whereClause + @"  
                                        AND NOT EXISTS (
                                                SELECT 1 
                                                FROM AL_MaterialSerieImport imp
                                                INNER JOIN AL_AlmacenCliente amc ON imp.ALA_Id = amc.ALA_Id
                                                INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                                WHERE amc.ALM_Id = m.ALM_Id
                                                AND amc.ALP_Id = @proyectoId
                                            )
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                        command.CommandText = _query;
                        // @proyectoId is always bound, since the subquery is always present. A
                        // ProyectoId of 0 normally matches no warehouse entry, so nothing is
                        // excluded and the result equals GetByAllMaterial.
                        command.Parameters.AddWithValue("@proyectoId", parametros.ProyectoId);

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    Categoria = reader.GetString("Categoria"),
                                    SubCategoria = reader.GetString("SubCategoria")
                                };

                                materiales.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener materiales: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener materiales: " + ex.Message);
                throw;
            }
            return materiales;
        }

        /// <summary>
        /// Returns every useful-life period from AL_VidaUtil, sorted by name, as PeriodoId and
        /// Periodo. AddSalida can store the chosen PeriodoId with a salida.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByVidaUtilPeriodos()
        {
            ObservableCollection<StoreMaterialModel> vidaUtilPeriodos = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        var _query = @"
                                    SELECT 
                                        ALAV_Id AS Id,
                                        ALAV_Nombre as Periodo 
                                    FROM 
                                        AL_VidaUtil ca
                                    ORDER BY 
                                        ALAV_Nombre ASC";

                        command.CommandText = _query;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // Fila is 1-based, as in the other catalog lists.
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    PeriodoId = reader.GetInt32("Id"),
                                    Periodo = reader.GetString("Periodo")
                                };

                                vidaUtilPeriodos.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener Periodos: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener Periodos: " + ex.Message);
                throw;
            }
            return vidaUtilPeriodos;
        }

        /// <summary>
        /// Computes, per material, how much a crew still holds: the assigned total from
        /// GetByMaterialAsignado minus the used total from GetByMaterialUtilizado. datosRecibidos
        /// must carry CuadrillaId, ProyectoId, ClienteId, CategoriaId and SubCategoriaId, because
        /// the two queries read different fields from it.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterialDisponibleFromResults(StoreMaterialModel datosRecibidos)
        {
            // 1. Obtener asignados y utilizados
            var _materialesAsignados = GetByMaterialAsignado(datosRecibidos);
            // The two reads run one after the other on separate connections, so the figures come
            // from two separate queries, not one snapshot.
            var _materialesUtilizados = GetByMaterialUtilizado(datosRecibidos);

            // 2. Indexar utilizados por (cuadrillaId, materialId) y sumar cantidades por llave (en caso- de que existan varias entradas de un mismo material en usos)
            var utilizadosPorCuadrillaMaterial = _materialesUtilizados
                .GroupBy(m => new { m.CuadrillaId, m.MaterialId })
                .ToDictionary(
                    g => g.Key,
                    g => g.Sum(m => m.MaterialCantidad)
                );
            // 3. Construir la lista de disponibles comparando contra la versión agrupada
            var _materialesDisponibles = new ObservableCollection<StoreMaterialModel>();
            int _cont = 0;

            foreach (var _mAsignado in _materialesAsignados)
            {
                // In C#, anonymous types with the same property names, types and order in one
                // assembly are the same type and compare by value, so this key matches dictionary
                // keys built in the GroupBy. Neither query fills CuadrillaId, so both sides carry
                // the model's default and the match in effect turns on MaterialId.
                var llave = new { _mAsignado.CuadrillaId, _mAsignado.MaterialId };

                // A material with no recorded usage is missing from the dictionary and counts as 0
                // used, so its full assigned amount is available.
                double _cantidadUtilizada = utilizadosPorCuadrillaMaterial.ContainsKey(llave)
                    ? utilizadosPorCuadrillaMaterial[llave]
                    : 0.0;

                // Example: 10 assigned and 3.5 used gives 6.5 available. Sums of doubles can leave
                // tiny remainders, which then show in the label text.
                double _disponible = _mAsignado.MaterialCantidad - _cantidadUtilizada;

                // Zero is skipped, and so is a negative result, where usage exceeds the
                // assignment. Only materials with something left are listed.
                if (_disponible > 0)
                {
                    // Fila takes _cont before incrementing, so this list starts at 0, unlike the
                    // 1-based catalog lists. The label puts the available amount in front of the
                    // name, for example "(6.5) Cable". The number is formatted with the current
                    // culture, so the decimal separator may differ.
                    _materialesDisponibles.Add(new StoreMaterialModel
                    {
                        Fila = _cont++,
                        CuadrillaId = _mAsignado.CuadrillaId,
                        NombrePersonal = _mAsignado.NombrePersonal,
                        MaterialId = _mAsignado.MaterialId,
                        Material = $"({_disponible}) {_mAsignado.Material}",
                        MaterialCantidad = _disponible
                    });
                }
                // Si _disponible <= 0 no se agrega
            }
            // Order follows GetByMaterialAsignado, which is material name descending.
            return _materialesDisponibles;
        }



        /// <summary>
        /// Sums the quantities of every salida linked to one crew assignment, per material, limited
        /// to one project, category and subcategory. It returns only materials with a positive
        /// total.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterialAsignado(StoreMaterialModel datosRecibidos)
        {
            var materiales = new ObservableCollection<StoreMaterialModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // The chain runs material → project warehouse entry (AL_AlmacenCliente) →
                    // salidas from that entry → link rows in O_AsignacionMateriales → crew
                    // assignment. A salida counts for the crew only if it has a link row, so a
                    // salida registered without AddAsignacionMateriales is not included. HAVING
                    // drops totals of zero or below.
                    var query = @"
                                        SELECT 
                                            m.ALM_Id AS Id,
                                            m.ALM_Nombre AS Nombre,
                                            SUM(s.ALSA_Cantidad) AS CantidadAsignada 
                                        FROM AL_Material AS m
                                        INNER JOIN AL_AlmacenCliente a          ON a.ALM_Id   = m.ALM_Id
                                        INNER JOIN AL_Salida s                  ON s.ALA_Id   = a.ALA_Id
                                        INNER JOIN O_AsignacionMateriales am    ON am.ALSA_Id = s.ALSA_Id
                                        INNER JOIN O_AsignacionCuadrilla ac     ON ac.OAC_Id  = am.OAC_Id
                                        WHERE ac.OAC_Id = @cuadrilla 
                                          AND a.ALP_Id = @proyecto 
                                          AND m.ALC_Id = @categoria 
                                          AND m.ALS_Id = @subcategoria 
                                        GROUP BY m.ALM_Id, m.ALM_Nombre 
                                        HAVING CantidadAsignada > 0
                                        ORDER BY m.ALM_Nombre DESC";
                    command.CommandText = query;

                    // All four filters are mandatory equality matches, so an unset id such as 0
                    // normally returns nothing rather than acting as a wildcard.
                    command.Parameters.AddWithValue("@cuadrilla", datosRecibidos.CuadrillaId);
                    command.Parameters.AddWithValue("@proyecto", datosRecibidos.ProyectoId);
                    command.Parameters.AddWithValue("@categoria", datosRecibidos.CategoriaId);
                    command.Parameters.AddWithValue("@subcategoria", datosRecibidos.SubCategoriaId);

                    // Any failure is written to the console and rethrown unchanged. The using
                    // blocks outside the try still dispose the connection.
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // Rows get no Fila and no CuadrillaId. The result is meant as raw
                            // input for GetByMaterialDisponibleFromResults rather than as a
                            // display list.
                            while (reader.Read())
                            {
                                // The SQL SUM is read back as a double, so the assigned total keeps
                                // its fractional part in the later subtraction.
                                var material = new StoreMaterialModel
                                {
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadAsignada"),
                                };
                                materiales.Add(material);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                        throw;
                    }
                }
            }
            return materiales;
        }

        /// <summary>
        /// Sums recorded usage (D_MaterialUtilizado through D_Produccion) per material for one crew
        /// assignment, filtered by client, category and subcategory. Unlike the assigned side, it
        /// filters by ClienteId rather than by project.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByMaterialUtilizado(StoreMaterialModel datosRecibidos)
        {
            var materiales = new ObservableCollection<StoreMaterialModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // The LEFT JOINs are followed by an INNER JOIN on mu.ALM_Id and by filters on
                    // m. Together these drop any assignment with no usage rows, so only materials
                    // with recorded usage come back. HAVING then removes totals of zero, which
                    // also leaves the COALESCE default unreachable in the output.
                    var query = @"
                                        SELECT 
                                            m.ALM_Id AS Id,
                                            m.ALM_Nombre AS Nombre, 
                                            COALESCE(SUM(mu.DMU_Cantidad), 0) AS CantidadUtilizada 
                                        FROM O_AsignacionCuadrilla ac  
                                        LEFT JOIN D_Produccion dp               ON dp.OAC_Id  = ac.OAC_Id
                                        LEFT JOIN D_MaterialUtilizado mu        ON mu.DPD_Id  = dp.DPD_Id 
                                        INNER JOIN AL_Material m                ON m.ALM_Id  = mu.ALM_Id 
                                        WHERE ac.OAC_Id = @cuadrilla 
                                          AND ac.ACLI_Id = @cliente 
                                          AND m.ALC_Id = @categoria 
                                          AND m.ALS_Id = @subcategoria 
                                        GROUP BY m.ALM_Id, m.ALM_Nombre
                                        HAVING CantidadUtilizada > 0
                                        ORDER BY m.ALM_Nombre DESC";
                    command.CommandText = query;

                    command.Parameters.AddWithValue("@cuadrilla", datosRecibidos.CuadrillaId);
                    // @cliente matches the client stored on the assignment row, so a crew id
                    // paired with another client's id returns nothing.
                    command.Parameters.AddWithValue("@cliente", datosRecibidos.ClienteId);
                    command.Parameters.AddWithValue("@categoria", datosRecibidos.CategoriaId);
                    command.Parameters.AddWithValue("@subcategoria", datosRecibidos.SubCategoriaId);

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Fila and CuadrillaId stay at their defaults. The only consumer
                                // in this class groups these rows by CuadrillaId and MaterialId.
                                var material = new StoreMaterialModel
                                {
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Nombre"),
                                    MaterialCantidad = reader.GetDouble("CantidadUtilizada"),
                                };
                                materiales.Add(material);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error al obtener materiales asignados: " + ex.Message);
                        throw;
                    }
                }
            }
            return materiales;
        }


        /// <summary>
        /// Lists the project's warehouse entries for one category and subcategory, each with its
        /// current stock. The stock is shown both as a number and as a prefix in the display label.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByAlmacenMaterial(int _idProyecto, int _idCategoria, int _idSubCategoria)
        {
            ObservableCollection<StoreMaterialModel> materiales = new ObservableCollection<StoreMaterialModel>();
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // Each derived table totals its movements per ALA_Id across the whole
                        // table before joining. IFNULL turns "no movements" into 0. Example:
                        // ingresos 50 and salidas 20 give Existencia 30 and the label "(30)
                        // Cable". An entry with no movements at all shows "(0) Cable". The same
                        // formula drives ValidateExistencia.
                        var _query = @"
                                    SELECT 
                                        ac.ALA_Id AS Id, 
                                        CONCAT('(', IFNULL(ingresos.TotalIngresos, 0) - IFNULL(salidas.TotalSalidas, 0), ') ', m.ALM_Nombre) AS Material,
                                        IFNULL(ingresos.TotalIngresos, 0) - IFNULL(salidas.TotalSalidas, 0) AS Existencia 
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
                                        ac.ALP_Id = @proyecto AND ca.ALC_Id = @categoria AND sc.ALS_Id = @subCategoria
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                        command.CommandText = _query;
                        // The parameter names are matched in the SQL exactly as written, including
                        // the capital C in @subCategoria.
                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = _idProyecto;
                        command.Parameters.Add("@categoria", MySqlDbType.Int32).Value = _idCategoria;
                        command.Parameters.Add("@subCategoria", MySqlDbType.Int32).Value = _idSubCategoria;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // Id here is the warehouse entry (ALA_Id), stored in AlmacenId.
                                // MaterialId is not filled, so callers that need the material must
                                // resolve it from the entry.
                                var _data = new StoreMaterialModel
                                {
                                    Fila = count,
                                    AlmacenId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    Existencia = reader.GetDouble("Existencia")
                                };

                                materiales.Add(_data);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Error de MySQL al obtener materiales: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener materiales: " + ex.Message);
                throw;
            }
            return materiales;
        }

        /// <summary>
        /// Lists the client's personnel with full names, sorted by paternal surname. It does not
        /// involve crew assignments.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByTecnico(int cliente)
        {
            var _listData = new ObservableCollection<StoreMaterialModel>();
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    // The name is built as in GetByTecnicosConMaterialDisponible, but the Id is
                    // RRHH_Id, the personnel id, and it is stored in CuadrillaId. Callers must
                    // read CuadrillaId as a person id for rows from this method.
                    var _query = "select distinct(p.RRHH_Id) as Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreTecnico from RRHH_Personal p where p.ACLI_Id=@cliente order by p.RRHH_ApellidoPaterno ASC";
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = _query;
                    command.Parameters.AddWithValue("@cliente", cliente);
                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                var count = 0;
                                while (reader.Read())
                                {
                                    count++;
                                    // Fila is 1-based. The Int32 unboxing and the
                                    // DBNull-to-empty-string rules described for the other
                                    // technician list apply here too.
                                    var _data = new StoreMaterialModel
                                    {
                                        Fila = count,
                                        CuadrillaId = (int)reader["Id"],
                                        NombrePersonal = reader["NombreTecnico"].ToString(),
                                    };
                                    _listData.Add(_data);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // As in the other technician list, failures propagate after the connection
                        // is closed here.
                        connection.Close();
                    }
                }
            }

            return _listData;
        }

        /// <summary>
        /// Returns true when a material with exactly this name already exists in the given category
        /// and subcategory. It is a duplicate check before AddNuevoMaterial, which does no such
        /// check itself.
        /// </summary>
        public bool ValidateNuevoMaterial(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The name is compared with =, so whether case or trailing spaces matter
                        // depends on the column's collation, not on this code.
                        command.CommandText = @"
                                            SELECT COUNT(*) 
                                            FROM AL_Material 
                                            WHERE ALM_Nombre = @material AND ALC_Id = @categoria AND ALS_Id = @subcategoria";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@material", MySqlDbType.VarChar).Value = datos.Material;
                        command.Parameters.Add("@categoria", MySqlDbType.Int32).Value = datos.CategoriaId;
                        command.Parameters.Add("@subcategoria", MySqlDbType.Int32).Value = datos.SubCategoriaId;

                        // Ejecutar la consulta y devolver el resultado
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a connection error, is rethrown as
                // InvalidOperationException with the original as InnerException, so callers catch
                // one exception type.
                throw new InvalidOperationException("Error al validar el registro: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true when the warehouse entry already has an ingreso with this transaction
        /// number in this project. It lets a caller refuse a repeated transaction before
        /// AddIngreso.
        /// </summary>
        public bool ValidateIngreso(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The project filter is on the joined AL_AlmacenCliente row, so an almacen
                        // id that belongs to another project counts as "not found" even if the
                        // transaction exists there.
                        command.CommandText = @"
                                            SELECT COUNT(*) 
                                            FROM AL_AlmacenCliente ac 
                                            INNER JOIN AL_Ingreso i ON ac.ALA_Id = i.ALA_Id 
                                            WHERE ac.ALP_Id = @proyecto AND i.ALA_Id = @almacen AND i.ALI_Transaccion = @transaccion";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                        command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;

                        // Ejecutar la consulta y devolver el resultado
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al validar el ingreso: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the current stock of one warehouse entry in one project, computed as total
        /// ingresos minus total salidas.
        /// </summary>
        public double ValidateExistencia(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // Example: ingresos of 40 and 60 and one salida of 30 give 100 − 30 = 70.
                        // An entry with no movements gives 0 through the IFNULLs. Since ALA_Id
                        // identifies one entry, at most one row comes back.
                        command.CommandText = @"
                                            SELECT 
                                                IFNULL(ingresos.TotalIngresos, 0) - IFNULL(salidas.TotalSalidas, 0) AS Existencia 
                                            FROM 
                                                AL_AlmacenCliente ac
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
                                                ac.ALP_Id = @proyecto AND ac.ALA_Id = @almacen ";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                        command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;

                        // Ejecutar la consulta y devolver el resultado
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // When the project and almacen pair matches no row, the reader is
                            // empty and the method falls through to return 0. A missing entry and
                            // an empty one both give 0.
                            if (reader.Read())
                            {
                                var _data = reader.GetDouble("Existencia");
                                return _data;
                            }
                        }
                    }
                }
                return 0;
            }
            catch (MySqlException ex)
            {
                // Database errors and other errors are wrapped in InvalidOperationException with
                // different message prefixes. The original exception is kept as InnerException.
                throw new InvalidOperationException("Error en la base de datos al validar existencia: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error desconocido al validar existencia: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Looks up the salida registered with a given transaction number on a warehouse entry of
        /// the project. It returns its ALSA_Id, or -1 when none exists.
        /// </summary>
        public int GetValidateSalida(StoreMaterialModel datos)
        {
            int _data = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // There is no ORDER BY, so if several salidas share the transaction number,
                    // which Id is returned is left to the database.
                    command.CommandText = @"
                                            SELECT s.ALSA_Id as Id 
                                            FROM AL_AlmacenCliente ac 
                                            INNER JOIN AL_Salida s ON ac.ALA_Id = s.ALA_Id 
                                            WHERE ac.ALP_Id = @proyecto AND s.ALA_Id = @almacen AND s.ALSA_Transaccion = @transaccion";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                    command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;

                    // Ejecutar la consulta y devolver el resultado
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read, so the -1 default survives only when there
                        // is no match at all.
                        if (reader.Read())
                        {
                            _data = reader.GetInt32("Id");
                        }
                    }
                }
            }
            // No try/catch is present: connection or query errors reach the caller as raw MySQL
            // exceptions rather than being wrapped.
            return _data;
        }

        /// <summary>
        /// Returns the OAC_Id of the crew assignment for a client and person, or -1 when that
        /// person has no assignment with the client. AddAsignacionCuadrilla returns nothing, so
        /// this lookup is how its new id can be read back.
        /// </summary>
        public int GetValidateAsignacionCuadrilla(StoreMaterialModel datos)
        {
            int _data = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"
                                            SELECT OAC_Id as Id  
                                            FROM O_AsignacionCuadrilla 
                                            WHERE ACLI_Id = @cliente AND RRHH_Id = @personal";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@cliente", MySqlDbType.Int32).Value = datos.ClienteId;
                    command.Parameters.Add("@personal", MySqlDbType.Int32).Value = datos.PersonalId;

                    // Ejecutar la consulta y devolver el resultado
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // With duplicate assignments for the same pair, the first row the database
                        // returns wins, since there is no ORDER BY.
                        if (reader.Read())
                        {
                            _data = reader.GetInt32("Id");
                        }
                    }
                }
            }
            return _data;
        }

        /// <summary>
        /// Returns true when the crew assignment is already linked to this salida. It allows a
        /// check before AddAsignacionMateriales inserts a second link row.
        /// </summary>
        public bool ValidateAsignacionMateriales(int cuadrilla, int salida)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = @"
                                            SELECT COUNT(*) 
                                            FROM O_AsignacionMateriales  
                                            WHERE OAC_Id = @cuadrilla AND ALSA_Id = @salida";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@cuadrilla", MySqlDbType.Int32).Value = cuadrilla;
                        command.Parameters.Add("@salida", MySqlDbType.Int32).Value = salida;

                        // Ejecutar la consulta y devolver el resultado
                        return Convert.ToInt32(command.ExecuteScalar()) > 0;
                    }
                }
            }
            catch (Exception ex)
            {
                // Wraps any failure in InvalidOperationException, keeping the original as
                // InnerException.
                throw new InvalidOperationException("Error al validar la asignacion de materiales: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns true when the project already has a warehouse entry for the material. It is the
        /// existence test that fits before AddAlmacen.
        /// </summary>
        public bool ValidateAlmacen(int proyecto, int material)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"
                                        SELECT ALA_Id as Id 
                                        FROM AL_AlmacenCliente 
                                        WHERE ALP_Id = @proyecto AND ALM_Id = @material";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = proyecto;
                    command.Parameters.Add("@material", MySqlDbType.Int32).Value = material;

                    // ExecuteScalar returns null when the query yields no rows, so null means "no
                    // entry". Any returned Id, the first of several if duplicates exist, means
                    // true.
                    return command.ExecuteScalar() == null ? false : true;
                }
            }
        }

        /// <summary>
        /// Creates the warehouse entry that ties a material to a project, stamped with the server's
        /// current time. Ingresos, salidas and serial imports all hang off the ALA_Id this row
        /// receives.
        /// </summary>
        public void AddAlmacen(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The insert does not check for an existing entry for the same project and
                        // material. ValidateAlmacen or GetAlmacen answer that beforehand.
                        command.CommandText = @"
                                            INSERT INTO AL_AlmacenCliente (ALP_Id, ALM_Id, ALA_Codigo, ALA_Fecha) 
                                            VALUES (@proyecto, @material, @codigo, NOW())";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                        command.Parameters.Add("@material", MySqlDbType.Int32).Value = datos.MaterialId;
                        command.Parameters.Add("@codigo", MySqlDbType.VarChar).Value = datos.CodigoMaterial;

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Both handlers wrap the error in InvalidOperationException with the original kept
                // as InnerException.
                throw new InvalidOperationException("Error de base de datos al registrar el ingreso: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar el ingreso: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Inserts a catalog material under a category and subcategory, stamped with NOW(). The new
        /// id is not returned, so callers that need it must query for it.
        /// </summary>
        public void AddNuevoMaterial(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The material name goes in as given. ValidateNuevoMaterial is the
                        // duplicate check for the same name, category and subcategory.
                        command.CommandText = @"
                                            INSERT INTO AL_Material (ALM_Nombre, ALC_Id, ALS_Id, ALM_Fecha) 
                                            VALUES (@material, @categoria, @subcategoria, NOW())";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@material", MySqlDbType.VarChar).Value = datos.Material;
                        command.Parameters.Add("@categoria", MySqlDbType.Int32).Value = datos.CategoriaId;
                        command.Parameters.Add("@subcategoria", MySqlDbType.Int32).Value = datos.SubCategoriaId;

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al registrar el ingreso: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar el ingreso: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Records a stock entry against a warehouse entry. Its Cantidad raises the stock that
        /// ValidateExistencia and GetByAlmacenMaterial compute.
        /// </summary>
        public void AddIngreso(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // ALI_Fecha is the server time at insert. ALI_FechaCompra is the purchase
                        // date supplied by the caller.
                        command.CommandText = @"
                                            INSERT INTO AL_Ingreso (ALA_Id, U_Id, ALI_Transaccion, ALI_Cantidad, ALI_Observacion, ALI_FechaCompra, ALI_Compra, ALI_Fecha) 
                                            VALUES (@almacen, @usuario, @transaccion, @cantidad, @observacion, @fechaCompra, @compra, NOW())";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;
                        command.Parameters.Add("@usuario", MySqlDbType.Int32).Value = datos.UsuarioId;
                        command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                        command.Parameters.Add("@cantidad", MySqlDbType.Double).Value = datos.Cantidad;
                        // A null Observacion is stored as an empty string, not NULL. The same
                        // applies to Compra below.
                        command.Parameters.Add("@observacion", MySqlDbType.VarChar).Value = datos.Observacion ?? string.Empty;
                        // Writes the raw purchase date to the console. A null FechaCompra prints
                        // as an empty value, because ToString on an empty nullable returns "".
                        Console.WriteLine(" datos.FechaCompra " + datos.FechaCompra.ToString());
                        // A FechaCompra without a value is stored as SQL NULL. The cast to object
                        // is needed so both branches of the conditional share one type.
                        command.Parameters.Add("@fechaCompra", MySqlDbType.Date).Value = datos.FechaCompra.HasValue ? (object)datos.FechaCompra.Value : DBNull.Value;
                        command.Parameters.Add("@compra", MySqlDbType.VarChar).Value = datos.Compra ?? string.Empty;

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al registrar el ingreso: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar el ingreso: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Records a stock exit from a warehouse entry, which lowers the computed stock by
        /// Cantidad. The row carries optional useful-life data and is stamped with the server time.
        /// </summary>
        public void AddSalida(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = @"
                                            INSERT INTO AL_Salida (ALA_Id, U_Id, ALSA_Transaccion, ALSA_Cantidad, ALSA_VidaParametro, ALAV_Id, ALSA_Observacion, ALSA_Fecha) 
                                            VALUES (@almacen, @usuario, @transaccion, @cantidad, @vidaParametro, @vidaPeriodo, @observacion, NOW())";

                        // Agregar parametros
                        command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;
                        command.Parameters.Add("@usuario", MySqlDbType.Int32).Value = datos.UsuarioId;
                        command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                        command.Parameters.Add("@cantidad", MySqlDbType.Double).Value = datos.Cantidad;
                        // A VidaUtilCantidad without a value becomes SQL NULL.
                        command.Parameters.Add("@vidaParametro", MySqlDbType.Double).Value = datos.VidaUtilCantidad.HasValue ? (object)datos.VidaUtilCantidad.Value : DBNull.Value;
                        // A PeriodoId of 0 or below is stored as NULL. For example, PeriodoId 0
                        // gives NULL, and PeriodoId 2 stores 2.
                        command.Parameters.Add("@vidaPeriodo", MySqlDbType.Int32).Value = datos.PeriodoId > 0 ? (object)datos.PeriodoId : DBNull.Value;
                        command.Parameters.Add("@observacion", MySqlDbType.VarChar).Value = datos.Observacion ?? string.Empty;


                        // Debug
                        Console.WriteLine(command.CommandText);
                        Console.WriteLine("almacen " + datos.AlmacenId.ToString());
                        Console.WriteLine("usuario " + datos.UsuarioId.ToString());
                        Console.WriteLine("transaccion " + datos.TransaccionId.ToString());
                        Console.WriteLine("cantidad " + datos.Cantidad.ToString());
                        Console.WriteLine("vidaParametro " + (datos.VidaUtilCantidad.HasValue ? datos.VidaUtilCantidad.Value.ToString() : "NULL"));
                        Console.WriteLine("vidaPeriodo " + (datos.PeriodoId > 0 ? datos.PeriodoId.ToString() : "NULL"));

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al registrar la salida: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar la salida: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a crew assignment row for a client and a person. GetValidateAsignacionCuadrilla
        /// finds its OAC_Id afterwards, and it returns -1 until this insert has run.
        /// </summary>
        public void AddAsignacionCuadrilla(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // Nothing here prevents a second assignment for the same client and
                        // person. GetValidateAsignacionCuadrilla is the lookup that shows whether
                        // one exists.
                        command.CommandText = @"
                                            INSERT INTO O_AsignacionCuadrilla (ACLI_Id, RRHH_Id, OAC_Fecha) 
                                            VALUES (@cliente, @personal,  NOW())";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@cliente", MySqlDbType.Int32).Value = datos.ClienteId;
                        command.Parameters.Add("@personal", MySqlDbType.Int32).Value = datos.PersonalId;

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al registrar la asignación de cuadrilla: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar la asignación de cuadrilla: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Links a salida to a crew assignment. Only linked salidas count toward the assigned
        /// totals in GetByMaterialAsignado.
        /// </summary>
        public void AddAsignacionMateriales(int cuadrilla, int salida)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // Both ids are inserted as given, with no check in this code that the
                        // assignment or salida exists. ValidateAsignacionMateriales tells whether
                        // the link is already present.
                        command.CommandText = @"
                                            INSERT INTO O_AsignacionMateriales (OAC_Id, ALSA_Id, OAM_Fecha) 
                                            VALUES (@cuadrilla, @salida, NOW())";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@cuadrilla", MySqlDbType.Int32).Value = cuadrilla;
                        command.Parameters.Add("@salida", MySqlDbType.Int32).Value = salida;

                        // Ejecutar la consulta
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al registrar la asignación de materiales: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al registrar la asignación de materiales: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Renames a material by id. Only ALM_Nombre changes; category and subcategory stay as they
        /// are.
        /// </summary>
        public void EditMaterial(StoreMaterialModel datos)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        command.CommandText = @"
                                            UPDATE AL_Material 
                                            SET 
                                                ALM_Nombre = @material
                                            WHERE 
                                                ALM_Id = @id";

                        // Agregar parámetros para evitar inyección SQL
                        command.Parameters.Add("@material", MySqlDbType.VarChar).Value = datos.Material;
                        command.Parameters.Add("@id", MySqlDbType.Int32).Value = datos.MaterialId;

                        // Ejecutar la consulta
                        int filasAfectadas = command.ExecuteNonQuery();
                        // Zero affected rows means no material has that id. MySQL can also report
                        // 0 when the new name equals the stored one, since by default it counts
                        // changed rows rather than matched ones.
                        if (filasAfectadas == 0)
                        {
                            // This exception is raised inside the try, so the general catch below
                            // wraps it again. The caller sees "Error al actualizar el material: No
                            // se encontró…" with this exception as InnerException.
                            throw new InvalidOperationException($"No se encontró el material con ID {datos.MaterialId} para actualizar.");
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                throw new InvalidOperationException("Error de base de datos al actualizar el material: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException("Error al actualizar el material: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the ALA_Id of the project's warehouse entry for a material, or -1 when none
        /// exists. It is the id-returning form of ValidateAlmacen.
        /// </summary>
        public int GetAlmacen(StoreMaterialModel datos)
        {
            int almacen = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"
                                        SELECT ALA_Id as Id 
                                        FROM AL_AlmacenCliente 
                                        WHERE ALP_Id = @proyecto AND ALM_Id = @material";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;
                    command.Parameters.Add("@material", MySqlDbType.Int32).Value = datos.MaterialId;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read; duplicate entries for the same pair would be
                        // ignored.
                        if (reader.Read())
                        {
                            almacen = reader.GetInt32("Id");
                        }
                    }
                }
            }
            return almacen;
        }

        /// <summary>
        /// Counts the serial rows imported into one warehouse entry. A result of 0 means the entry
        /// holds no serial-tracked stock.
        /// </summary>
        public int TieneRegistrosMaterialSerie(int almacenCliente)
        {
            int count = 0;

            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // Serials reach the entry only through their import batch
                        // (AL_MaterialSerieImport), so serials whose batch points to another entry
                        // are not counted.
                        var _query = @"
                                    SELECT 
                                        COUNT(*) AS Total
                                    FROM 
                                        AL_MaterialSerie ms
                                        INNER JOIN AL_MaterialSerieImport msi ON ms.ALMI_Id = msi.ALMI_Id
                                        INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                                    WHERE 
                                        ac.ALA_Id = @almacenCliente";

                        command.CommandText = _query;
                        command.Parameters.AddWithValue("@almacenCliente", almacenCliente);

                        object result = command.ExecuteScalar();
                        // COUNT(*) always returns a row, so the scalar is never null, and an entry
                        // without serials converts to 0.
                        count = Convert.ToInt32(result);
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

            return count;
        }

        /// <summary>
        /// Finds a serial on the given warehouse entry of the project that is in state 0 and
        /// returns its ALMS_Id, or -1 when there is none. EditSalidaSerie moves a found serial to
        /// state 1, after which this lookup no longer finds it.
        /// </summary>
        public int ValidateSerieMaterial(StoreMaterialModel datos)
        {
            var _ids = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // The state is compared with the literal '0'. A serial already in state 1 is
                    // treated exactly like an unknown serial.
                    command.CommandText = @"SELECT ALMS_Id as Id   
                                        FROM
                                        AL_MaterialSerie ms
                                        INNER JOIN AL_MaterialSerieImport msi ON ms.ALMI_Id = msi.ALMI_Id
                                        INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                                        WHERE ac.ALP_Id = @proyecto AND ac.ALA_Id = @almacen AND ms.ALMS_Serie=@serie AND ms.ALMS_Estado='0'";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@proyecto", MySqlDbType.VarChar).Value = datos.ProyectoId;
                    command.Parameters.Add("@almacen", MySqlDbType.VarChar).Value = datos.AlmacenId;
                    command.Parameters.Add("@serie", MySqlDbType.VarChar).Value = datos.Serie;

                    // Ejecutar la consulta y devolver el resultado
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _ids = reader.GetInt32("Id");
                        }
                    }
                }
            }
            return _ids;
        }

        /// <summary>
        /// Mirror of ValidateSerieMaterial for returns: it finds the serial only while it is in
        /// state 1. EditSalidaSerieReingreso puts it back to state 0.
        /// </summary>
        public int ValidateSerieMaterialReingreso(StoreMaterialModel datos)
        {
            var _ids = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // Only the state literal differs from ValidateSerieMaterial, so the two
                    // lookups together split serials into "available" (0) and "out" (1).
                    command.CommandText = @"SELECT ALMS_Id as Id   
                                        FROM
                                        AL_MaterialSerie ms
                                        INNER JOIN AL_MaterialSerieImport msi ON ms.ALMI_Id = msi.ALMI_Id
                                        INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id
                                        WHERE ac.ALP_Id = @proyecto AND ac.ALA_Id = @almacen AND ms.ALMS_Serie=@serie AND ms.ALMS_Estado='1'";

                    // Agregar parámetros para evitar inyección SQL
                    command.Parameters.Add("@proyecto", MySqlDbType.VarChar).Value = datos.ProyectoId;
                    command.Parameters.Add("@almacen", MySqlDbType.VarChar).Value = datos.AlmacenId;
                    command.Parameters.Add("@serie", MySqlDbType.VarChar).Value = datos.Serie;

                    // Ejecutar la consulta y devolver el resultado
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            _ids = reader.GetInt32("Id");
                        }
                    }
                }
            }
            return _ids;
        }

        /// <summary>
        /// Lists the seal serials of a project with the client name and, when a production record
        /// used the serial, the technician, contrast date and supply number. Each row also carries
        /// the caller's edit and delete permissions.
        /// </summary>
        public ObservableCollection<StoreMaterialModel> GetByAllPrecintos(string dataSearch, int proyecto, int filterEstadoPrecinto, PermissionModel permissions)
        {
            var precintos = new ObservableCollection<StoreMaterialModel>();

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // The fixed ac.ALM_Id = 29 limits the list to that one material. The LEFT JOIN
                    // matches a serial against any of the three seal columns of D_Produccion, so a
                    // serial used in several production rows appears once per match. A serial
                    // never used still appears, with NULL production fields.
                    var query = new StringBuilder(@"
                                                        SELECT 
                                                            ms.ALMS_Id AS Id, 
                                                            ms.ALMS_Serie AS Serie, 
                                                            cl.ACLI_Nombre AS Cliente,
                                                            pd.DPD_InspectorNombreCompleto AS NombreTecnico, 
                                                            DATE_FORMAT(pd.DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                                            pr.DPR_Suministro AS Suministro 
                                                        FROM AL_MaterialSerie ms 
                                                        INNER JOIN AL_MaterialSerieImport im ON im.ALMI_Id = ms.ALMI_Id 
                                                        INNER JOIN AL_AlmacenCliente ac ON ac.ALA_Id = im.ALA_Id 
                                                        INNER JOIN AL_Proyecto p ON ac.ALP_Id = p.ALP_Id
                                                        INNER JOIN ADM_Cliente cl ON p.ACLI_Id = cl.ACLI_Id 
                                                        LEFT JOIN D_Produccion pd ON 
                                                            ms.ALMS_Serie = pd.DPD_PrecintoColocado1 OR 
                                                            ms.ALMS_Serie = pd.DPD_PrecintoColocado2 OR 
                                                            ms.ALMS_Serie = pd.DPD_PrecintoColocado3 
                                                        LEFT JOIN D_Programacion pr ON pd.DPR_Id = pr.DPR_Id 
                                                        WHERE ac.ALP_Id = @proyecto AND ac.ALM_Id = 29");

                    // Condicional por texto de búsqueda
                    if (!string.IsNullOrWhiteSpace(dataSearch))
                    {
                        // The search text is appended as a parameter, and only fixed SQL fragments
                        // are added to the builder. Blank or whitespace-only text adds no filter.
                        query.Append(" AND ms.ALMS_Serie LIKE @dataSearch");
                        command.Parameters.Add("@dataSearch", MySqlDbType.VarChar).Value = $"%{dataSearch}%";
                    }

                    // Condicional por estado del precinto
                    switch (filterEstadoPrecinto)
                    {
                        // Any other value, such as 0, adds no condition and lists all seals. Value
                        // 1 keeps serials with no matching production row; value 2 keeps serials
                        // with at least one.
                        case 1: // Solo precintos SIN contraste
                            query.Append(" AND pd.DPD_Id IS NULL");
                            break;
                        case 2: // Solo precintos CON contraste
                            query.Append(" AND pd.DPD_Id IS NOT NULL");
                            break;
                    }

                    // The serial is sorted as text, descending, so "100" comes before "99".
                    query.Append(" ORDER BY ms.ALMS_Serie DESC");
                    command.CommandText = query.ToString();

                    // @proyecto is bound after the SQL text is assembled; order does not matter as
                    // long as it happens before execution.
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = proyecto;

                    try
                    {
                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            var count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // The reader's indexer returns DBNull.Value for NULL, not null, so
                                // ?. does not trigger, and DBNull.ToString gives "". That is why a
                                // missing contrast date or supply becomes "-", while a missing
                                // technician name stays "". A null permissions argument only
                                // throws here, once at least one row exists.
                                var precinto = new StoreMaterialModel
                                {
                                    Fila = count,
                                    Id = reader.GetInt32("Id"),
                                    Serie = reader["Serie"]?.ToString(),
                                    NombrePersonal = reader["NombreTecnico"]?.ToString(),
                                    Cliente = reader["Cliente"]?.ToString(),
                                    FechaContraste = string.IsNullOrWhiteSpace(reader["FechaContraste"]?.ToString()) ? "-" : reader["FechaContraste"].ToString(),
                                    Suministro = string.IsNullOrWhiteSpace(reader["Suministro"]?.ToString()) ? "-" : reader["Suministro"].ToString(),
                                    PermissionEditar = permissions.PermissionEditar,
                                    PermissionEliminar = permissions.PermissionEliminar
                                };

                                precintos.Add(precinto);
                            }
                        }
                    }
                    finally
                    {
                        // The finally closes the connection even if reading throws, and without a
                        // catch the exception still reaches the caller.
                        connection.Close();
                    }
                }
            }

            return precintos;
        }

        /// <summary>
        /// Marks one serial as issued: sets state 1, links it to the salida in SalidaId and stamps
        /// the update time. After this, ValidateSerieMaterial no longer finds it and
        /// ValidateSerieMaterialReingreso does.
        /// </summary>
        public void EditSalidaSerie(StoreMaterialModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // The update matches by ALMS_Id alone and does not check the current state, so
                    // an already issued serial is simply relinked to the new salida.
                    command.CommandText = "UPDATE AL_MaterialSerie SET ALMS_Estado=1,ALSA_Id=@salida,ALMS_FechaActualizacion=now() WHERE ALMS_Id=@id";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.Parameters.AddWithValue("@salida", datos.SalidaId);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns one serial to stock: sets state 0, clears its salida link and stamps the update
        /// time. This undoes EditSalidaSerie for that row.
        /// </summary>
        public void EditSalidaSerieReingreso(StoreMaterialModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    // An id that matches no row changes nothing and raises no error, since the
                    // affected-row count is not checked.
                    command.CommandText = "UPDATE AL_MaterialSerie SET ALMS_Estado=0,ALSA_Id=null,ALMS_FechaActualizacion=now() WHERE ALMS_Id=@id";
                    command.Parameters.AddWithValue("@id", datos.Id);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
