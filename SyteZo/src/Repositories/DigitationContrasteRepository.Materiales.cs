/*
 * Reads material availability and impediment catalogues from MySQL, opening a fresh connection
 * through GetConnection in every method and mapping rows into DigitationContrasteModel objects.
 * Available quantity is computed in two ways: GetByMaterialDisponible subtracts inside one SQL
 * statement, while GetByMaterialDisponibleFromResults and ValidateMaterialDisponible call
 * GetByMaterialAsignado and GetByMaterialUtilizado and subtract per MaterialId in memory. Those
 * two queries share optional material and subcategory filters, appended as parameterized
 * conditions only when the id is positive, plus a mandatory technician filter. The impediment
 * methods list types and subtypes with a 1-based row number, resolve a code by substring match, or
 * test whether a production row exists.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
	
	   /// <summary>
	   /// Returns materials of one subcategory whose total exits minus total recorded usage is
	   /// above zero. The technician id only appears inside EXISTS, so it works as a gate: if that
	   /// technician has no O_AsignacionCuadrilla row the list is empty, otherwise the totals are
	   /// not narrowed by technician.
	   /// </summary>
	   public ObservableCollection<DigitationContrasteModel> GetByMaterialDisponible(DigitationContrasteModel datosRecibidos)
		{
			ObservableCollection<DigitationContrasteModel> list = new ObservableCollection<DigitationContrasteModel>();

			using (MySqlConnection conexion = GetConnection())
			using (MySqlCommand comando = new MySqlCommand())
			{
				conexion.Open();
				comando.Connection = conexion;

				// Each derived table sums per ALM_Id before joining, so every material meets at
				// most one row from each side; joining raw exit and usage rows instead would
				// multiply one sum by the other's row count. COALESCE turns a missing side into 0,
				// e.g. 10 exited and no usage gives 10 available, while 10 exited and 4 used gives
				// 6. HAVING on the alias drops materials at zero or below.
				comando.CommandText = @"
                                        SELECT 
                                            m.ALM_Id AS Id,
                                            m.ALM_Nombre AS Nombre,
                                            COALESCE(SUM(s.ALSA_Cantidad), 0) AS CantidadAsignada,
                                            COALESCE(SUM(mu.DMU_Cantidad), 0) AS CantidadUtilizada,
                                            (COALESCE(SUM(s.ALSA_Cantidad), 0) - COALESCE(SUM(mu.DMU_Cantidad), 0)) AS CantidadDisponible
                                        FROM AL_Material m
                                        LEFT JOIN (
                                            SELECT a.ALM_Id, SUM(sa.ALSA_Cantidad) AS ALSA_Cantidad
                                            FROM AL_AlmacenCliente a
                                            INNER JOIN AL_Salida sa ON sa.ALA_Id = a.ALA_Id
                                            GROUP BY a.ALM_Id
                                        ) s                                      ON s.ALM_Id = m.ALM_Id
                                        LEFT JOIN (
                                            SELECT ALM_Id, SUM(DMU_Cantidad) AS DMU_Cantidad
                                            FROM D_MaterialUtilizado
                                            GROUP BY ALM_Id
                                        ) mu                                     ON mu.ALM_Id = m.ALM_Id
                                        WHERE EXISTS (
                                            SELECT 1
                                            FROM O_AsignacionCuadrilla ac
                                            WHERE ac.RRHH_Id = @tecnico
                                        ) AND m.ALS_Id = @subcategoria
                                        GROUP BY m.ALM_Id, m.ALM_Nombre
                                        HAVING CantidadDisponible > 0
                                        ORDER BY m.ALM_Nombre DESC";

				// Both parameters are required here; unlike the filtered queries below, a zero
				// subcategory is not skipped and simply matches no material with that ALS_Id.
				comando.Parameters.AddWithValue("@tecnico", datosRecibidos.TecnicoId);
				comando.Parameters.AddWithValue("@subcategoria", datosRecibidos.SubcategoriaId);

				try
				{
					using (MySqlDataReader reader = comando.ExecuteReader())
					{
						while (reader.Read())
						{
							// The label embeds the available amount ahead of the name, e.g. 6
							// available of a material named Cable becomes "(6) Cable", while
							// MaterialCantidad keeps the number for later checks.
							var model = new DigitationContrasteModel
							{
								MaterialId = reader.GetInt32("Id"),
								Material = $"({reader.GetDouble("CantidadDisponible")}) {reader.GetString("Nombre")}",
                                MaterialCantidad = reader.GetDouble("CantidadDisponible")
                            };
							list.Add(model);
						}
					}
				}
				catch (Exception ex)
				{
					// The message goes to the console and the bare throw rethrows with the
					// original stack trace, so callers still receive the failure; the using blocks
					// dispose the command and connection on the way out.
					Console.WriteLine($"Error al obtener materiales disponibles: {ex.Message}");
					throw;
				}
			}

			return list;
		}

        /// <summary>
        /// Computes availability per material for the technician from two separate queries, each on
        /// its own connection, using the same material, subcategory and technician filters from
        /// datosRecibidos. Passing a positive _idProduccion removes that production record's own
        /// usage from the used totals.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByMaterialDisponibleFromResults(DigitationContrasteModel datosRecibidos, int _idProduccion)
        {
            // 1) Traer listas
            var paraAsignados = GetByMaterialAsignado(datosRecibidos);      // cantidad asignada al técnico
            var paraUtilizados = GetByMaterialUtilizado(datosRecibidos, _idProduccion); // cantidad consumida por el técnico en campo, si un material
                                                                                        // no tiene cantidad utilizada, la consulta no lo trae y se considera disponible

            // 2) Diccionario utilizado por MaterialId
            var diccUtilizados = paraUtilizados
                                 .ToDictionary(m => m.MaterialId, m => m.MaterialCantidad);

            // Only materials that appear in the assigned list can end up here; usage of a material
            // with no assignment to this technician is never reported.
            var resultado = new ObservableCollection<DigitationContrasteModel>();

            foreach (var asignado in paraAsignados)
            {
                // The dictionary above relies on GetByMaterialUtilizado grouping by ALM_Id, since
                // ToDictionary throws on a repeated key. A material missing from it had no
                // recorded usage and counts as 0 used.
                double usado = diccUtilizados.ContainsKey(asignado.MaterialId)
                               ? diccUtilizados[asignado.MaterialId]
                               : 0;

                // Example: 12 assigned and 5 used gives 7, so the entry is labelled "(7) Cable"
                // with MaterialCantidad 7.
                double disponible = asignado.MaterialCantidad - usado;

                // Strictly positive only: a material used exactly up to its assignment, or beyond
                // it, is left out of the result.
                if (disponible > 0)
                {
                    resultado.Add(new DigitationContrasteModel
                    {
                        MaterialId = asignado.MaterialId,
                        Material = $"({disponible}) {asignado.Material}",
                        MaterialCantidad = disponible
                    });
                }
            }
            // The returned collection is new on every call and ordered as the assigned query
            // returned it, by name descending.
            return resultado;
        }

        /// <summary>
        /// Sums exit quantities per material that reach the technician through the chain material,
        /// client warehouse, exit, material assignment and crew assignment. INNER JOINs mean a
        /// material with no such chain for this technician is absent rather than returned with 0.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByMaterialAsignado(DigitationContrasteModel datosRecibidos)
		{
			ObservableCollection<DigitationContrasteModel> list = new ObservableCollection<DigitationContrasteModel>();

			using (MySqlConnection conexion = GetConnection())
			using (MySqlCommand comando = new MySqlCommand())
			{
				conexion.Open();
				comando.Connection = conexion;

				// Conditions are collected only for positive ids, so 0 means "no filter" for
				// material and subcategory.
				List<string> condiciones = new List<string>();

				if (datosRecibidos.MaterialId > 0)
				{
					condiciones.Add("m.ALM_Id = @material");
					comando.Parameters.AddWithValue("@material", datosRecibidos.MaterialId);
				}

				if (datosRecibidos.SubcategoriaId > 0)
				{
					condiciones.Add("m.ALS_Id = @subcategoria");
					comando.Parameters.AddWithValue("@subcategoria", datosRecibidos.SubcategoriaId);
				}

				// Example: MaterialId 5 and SubcategoriaId 0 give " AND m.ALM_Id = @material";
				// both zero give an empty string and only the technician filter applies. Only
				// fixed condition text is interpolated into the SQL, the values travel as
				// parameters.
				string filtro = condiciones.Count > 0 ? " AND " + string.Join(" AND ", condiciones) : "";

				comando.CommandText = $@"
                                        SELECT 
                                            m.ALM_Id AS Id,
                                            m.ALM_Nombre AS Nombre,
                                            SUM(s.ALSA_Cantidad) AS CantidadAsignada 
                                        FROM AL_Material AS m
                                        INNER JOIN AL_AlmacenCliente a          ON a.ALM_Id   = m.ALM_Id
                                        INNER JOIN AL_Salida s                  ON s.ALA_Id   = a.ALA_Id
                                        INNER JOIN O_AsignacionMateriales am    ON am.ALSA_Id = s.ALSA_Id
                                        INNER JOIN O_AsignacionCuadrilla ac     ON ac.OAC_Id  = am.OAC_Id
                                        WHERE ac.RRHH_Id = @tecnico
                                           {filtro} 
                                        GROUP BY m.ALM_Id
                                        HAVING CantidadAsignada > 0
                                        ORDER BY m.ALM_Nombre DESC";

				// The technician parameter can be added after the text is set because parameters
				// are bound by name when the command executes.
				comando.Parameters.AddWithValue("@tecnico", datosRecibidos.TecnicoId);

				try
				{
					using (MySqlDataReader reader = comando.ExecuteReader())
					{
						while (reader.Read())
						{
							var model = new DigitationContrasteModel
							{
								MaterialId = reader.GetInt32("Id"),
								Material = reader.GetString("Nombre"),
                                MaterialCantidad = reader.GetDouble("CantidadAsignada")
                            };
							list.Add(model);
						}
					}
				}
				catch (Exception ex)
				{
					// Logged and rethrown, same as the other material queries.
					Console.WriteLine($"Error al obtener materiales asignados: {ex.Message}");
					throw;
				}
			}

			return list;
		}
        /// <summary>
        /// Sums recorded usage per material over the production records attached to the
        /// technician's crew assignments, with the same optional material and subcategory filters.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByMaterialUtilizado(DigitationContrasteModel datosRecibidos, int _idProduccion)
        {
            ObservableCollection<DigitationContrasteModel> list = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                List<string> condiciones = new List<string>();

                // A positive _idProduccion adds DPD_Id <> that id, so that production record's own
                // consumption is left out of the total; 0 or below includes every record.
                if (_idProduccion > 0)
                {
                    condiciones.Add("dp.DPD_Id <> @idProduccion");
                    comando.Parameters.AddWithValue("@idProduccion", _idProduccion);
                }
                if (datosRecibidos.MaterialId > 0)
                {
                    condiciones.Add("m.ALM_Id = @material");
                    comando.Parameters.AddWithValue("@material", datosRecibidos.MaterialId);
                }

                if (datosRecibidos.SubcategoriaId > 0)
                {
                    condiciones.Add("m.ALS_Id = @subcategoria");
                    comando.Parameters.AddWithValue("@subcategoria", datosRecibidos.SubcategoriaId);
                }

                string filtro = condiciones.Count > 0 ? " AND " + string.Join(" AND ", condiciones) : "";

                // Although production and usage are LEFT JOINed, the INNER JOIN on mu.ALM_Id and
                // the WHERE conditions on dp remove rows without usage, and HAVING drops totals of
                // zero, so only materials with some consumption are returned.
                comando.CommandText = $@"
                                        SELECT 
                                            m.ALM_Id AS Id,
                                            m.ALM_Nombre AS Nombre, 
                                            COALESCE(SUM(mu.DMU_Cantidad), 0) AS CantidadUtilizada 
                                        FROM O_AsignacionCuadrilla ac  
                                        LEFT JOIN D_Produccion dp               ON dp.OAC_Id  = ac.OAC_Id
                                        LEFT JOIN D_MaterialUtilizado mu        ON mu.DPD_Id  = dp.DPD_Id 
                                        INNER JOIN AL_Material m                ON m.ALM_Id  = mu.ALM_Id 
                                        WHERE ac.RRHH_Id = @tecnico
                                           {filtro}
                                        GROUP BY m.ALM_Id
                                        HAVING CantidadUtilizada > 0
                                        ORDER BY m.ALM_Nombre DESC";

                // Required in every case; without crew assignments for this technician the list is
                // empty.
                comando.Parameters.AddWithValue("@tecnico", datosRecibidos.TecnicoId);

                try
                {
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var model = new DigitationContrasteModel
                            {
                                MaterialId = reader.GetInt32("Id"),
                                Material = reader.GetString("Nombre"),
                                MaterialCantidad = reader.GetDouble("CantidadUtilizada")
                            };
                            list.Add(model);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown, same as the other material queries.
                    Console.WriteLine($"Error al obtener materiales utilizados: {ex.Message}");
                    throw;
                }
            }

            return list;
        }

        /// <summary>
        /// Returns one number: assigned minus used for the materials matching the filters, without
        /// the positive check used by GetByMaterialDisponibleFromResults, so 10 assigned and 12
        /// used yields -2.
        /// </summary>
        public double ValidateMaterialDisponible(DigitationContrasteModel datosRecibidos, int _idProduccion)
        {
            // 1) Traer listas
            var paraAsignados = GetByMaterialAsignado(datosRecibidos);        // filtra por material/subcat./técnico
            var paraUtilizados = GetByMaterialUtilizado(datosRecibidos, _idProduccion); // filtra por material/subcat./técnico

            // 2) Diccionario utilizado por MaterialId
            var diccUtilizados = paraUtilizados
                                 .ToDictionary(m => m.MaterialId, m => m.MaterialCantidad);

            // This variable holds the used quantity of the current material, taken from the
            // dictionary or 0 when absent.
            double sinUtilizar = 0;
            double asignadoPedido = 0;
            // Each pass overwrites the result, so it reflects the last material in the assigned
            // list (ordered by name descending). With a MaterialId filter there is at most one row
            // and the value is that material's balance; with no assigned rows the method returns
            // 0.
            foreach (var asignado in paraAsignados)
            {
                sinUtilizar = diccUtilizados.ContainsKey(asignado.MaterialId)
                               ? diccUtilizados[asignado.MaterialId]
                               : 0;

                asignadoPedido = asignado.MaterialCantidad - sinUtilizar;
            }

            return asignadoPedido;
        }

        /// <summary>
        /// Lists every impediment type ordered by code ascending, numbering rows from 1 in Fila. An
        /// empty table returns an empty collection.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetByTipoImpedimento()
        {
            ObservableCollection<DigitationContrasteModel> list = new ObservableCollection<DigitationContrasteModel>();
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT DTI_Id AS Id, DTI_Codigo AS Nombre FROM D_TipoImpedimento ORDER BY DTI_Codigo Asc ";
                try
                {
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int contador = 0;
                            while (reader.Read())
                            {
                                contador = contador + 1;
                                DigitationContrasteModel model = new DigitationContrasteModel();
                                model.Fila = contador;
                                // The direct cast requires the Id column to come back as a 32-bit
                                // integer; any other type throws InvalidCastException.
                                model.ImpedimentoId = (int)reader["Id"];
                                model.Impedimento = reader["Nombre"].ToString();
                                list.Add(model);
                            }
                        }
                    }
                }
                finally
                {
                    // The connection is closed even if reading throws; there is no catch, so the
                    // exception still reaches the caller.
                    conexion.Close();
                }
            }
            return list;
        }
        /// <summary>
        /// Lists the subtypes of one impediment type, reusing ImpedimentoId and Impedimento for the
        /// subtype id and code, numbered from 1 like GetByTipoImpedimento.
        /// </summary>
        public ObservableCollection<DigitationContrasteModel> GetBySubTipoImpedimento(int impedimento)
        {
            ObservableCollection<DigitationContrasteModel> list = new ObservableCollection<DigitationContrasteModel>();
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT DSTI_Id AS Id, DSTI_Codigo AS Nombre FROM D_SubTipoImpedimento WHERE DTI_Id=@impedimento ORDER BY DSTI_Codigo Asc ";
                // The int id is declared as a VarChar parameter; matching it against DTI_Id is
                // left to MySQL's comparison conversion.
                comando.Parameters.Add("@impedimento", MySqlDbType.VarChar).Value = impedimento;
                try
                {
                    using (MySqlDataReader reader = comando.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int contador = 0;
                            while (reader.Read())
                            {
                                contador = contador + 1;
                                DigitationContrasteModel model = new DigitationContrasteModel();
                                model.Fila = contador;
                                model.ImpedimentoId = (int)reader["Id"];
                                model.Impedimento = reader["Nombre"].ToString();
                                list.Add(model);
                            }
                        }
                    }
                }
                finally
                {
                    conexion.Close();
                }
            }
            return list;
        }
        /// <summary>
        /// Resolves a type code by substring match: the input is wrapped in %, so any code
        /// containing it qualifies, and DESC with LIMIT 1 keeps the highest matching code. Example:
        /// input A with codes A1 and BA2 returns BA2. Any % or _ typed by the user also acts as a
        /// wildcard. Returns null when nothing matches.
        /// </summary>
        public DigitationContrasteModel validateImpedimentoCodigo(DigitationContrasteModel datosRecibidos)
        {
            DigitationContrasteModel user = null;
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT DTI_Id AS Id, DTI_Codigo AS Nombre FROM D_TipoImpedimento WHERE (DTI_Codigo like @codigo)  ORDER BY DTI_Codigo Desc Limit 1";
                comando.Parameters.AddWithValue("@codigo", "%" + datosRecibidos.PdImpedimentoCodigo + "%");
                using (MySqlDataReader reader = comando.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        user = new DigitationContrasteModel
                        {
                            Id = (int)reader["Id"],
                            PdImpedimentoCodigo = reader["Nombre"].ToString()
                        };
                    }
                }
            }
            return user;
        }
        /// <summary>
        /// Same substring lookup on subtype codes; the matched code is returned in Impedimento
        /// rather than PdImpedimentoCodigo, and null means no match.
        /// </summary>
        public DigitationContrasteModel validateSubTipoImpedimentoCodigo(string codigo)
        {
            DigitationContrasteModel user = null;
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT DSTI_Id AS Id, DSTI_Codigo AS Nombre FROM D_SubTipoImpedimento WHERE DSTI_Codigo like @codigo ORDER BY DSTI_Codigo Desc Limit 1";
                comando.Parameters.AddWithValue("@codigo", "%" + codigo + "%");
                using (MySqlDataReader reader = comando.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        user = new DigitationContrasteModel
                        {
                            Id = (int)reader["Id"],
                            Impedimento = reader["Nombre"].ToString()
                        };
                    }
                }
            }
            return user;
        }
        /// <summary>
        /// Reports whether any production row has this DPR_Id. ExecuteScalar gives the first column
        /// of the first row or null when there are no rows; a row whose first column is NULL comes
        /// back as DBNull.Value and still counts as found.
        /// </summary>
        public bool Validate(int IdRegistro)
        {
            bool valido;
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT * FROM D_Produccion WHERE DPR_Id=@idSuministro";
                comando.Parameters.Add("@idSuministro", MySqlDbType.VarChar).Value = IdRegistro;
                valido = (comando.ExecuteScalar()) == null ? false : true;
            }
            return valido;
        } 
        /// <summary>
        /// Same existence check as Validate, but against the production primary key DPD_Id.
        /// </summary>
        public bool ValidateProduccion(int IdRegistro)
        {
            bool valido;
            using (MySqlConnection conexion = GetConnection())
            using (MySqlCommand comando = new MySqlCommand())
            {
                conexion.Open();
                comando.Connection = conexion;
                comando.CommandText = "SELECT * FROM D_Produccion WHERE DPD_Id=@idProduccion";
                comando.Parameters.Add("@idProduccion", MySqlDbType.VarChar).Value = IdRegistro;
                valido = (comando.ExecuteScalar()) == null ? false : true;
            }
            return valido;
        }
    }
}
