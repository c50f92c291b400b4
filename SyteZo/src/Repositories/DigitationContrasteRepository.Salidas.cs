/*
 * Data access for outgoing stock records (AL_Salida) and the tables around them: finding a record
 * by serial, technician and material; inserting, finding and deleting records by transaction id;
 * moving a serial to another record; linking a record to a crew assignment; reading a client name;
 * resetting a production sync flag; and listing materials for a client. Each method opens its own
 * connection from GetConnection and disposes it before returning, so no state is shared between
 * calls. Failures are handled differently per method: some wrap them in InvalidOperationException,
 * SyncDoc shows a message box and returns false, GetByMaterial logs and rethrows, and the rest let
 * them propagate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using SyteZo.Models;
using MySql.Data.MySqlClient;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
        /// <summary>
        /// Looks up the outgoing record that holds a given serial for one technician and one
        /// material. Returns null when nothing matches. Only Id, AlmacenCliente, Transaccion and
        /// Cantidad are filled on the returned model.
        /// </summary>
        public DigitationContrasteModel GetBySalidaSerie(DigitationContrasteModel datosRecibidos)
        {
            // Stays null unless the reader yields a row, so callers must check for null before
            // using the result.
            DigitationContrasteModel salida = null;

            using (MySqlConnection connection = GetConnection()) // se usa el metodo del RepositoryBase
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    //impresión de valores para efectos de depuración
                    Console.WriteLine("datosRecibidos.PdSerieInstalado " + datosRecibidos.PdSerieInstalado);
                    Console.WriteLine("datosRecibidos.PdInspectorId " + datosRecibidos.PdInspectorId);
                    Console.WriteLine("datosRecibidos.MaterialId " + datosRecibidos.MaterialId);

                    // The join chain runs from client warehouse to serial import, serial, outgoing
                    // record, material assignment and crew assignment. A row therefore matches
                    // only when the serial's outgoing record has been assigned to a crew whose
                    // RRHH_Id is the technician. Id comes from the serial's ALSA_Id, which is the
                    // same value as s.ALSA_Id through the join.
                    command.CommandText = @"
                                        SELECT ms.ALSA_Id AS Id, s.ALA_Id AS AlmacenCliente, s.ALSA_Transaccion AS Transaccion, s.ALSA_Cantidad AS Cantidad 
                                        FROM AL_AlmacenCliente ac 
                                        INNER JOIN AL_MaterialSerieImport mi ON mi.ALA_Id   =   ac.ALA_Id 
                                        INNER JOIN AL_MaterialSerie ms       ON ms.ALMI_Id  =   mi.ALMI_Id 
                                        INNER JOIN AL_Salida s               ON s.ALSA_Id   =   ms.ALSA_Id 
                                        INNER JOIN O_AsignacionMateriales am ON am.ALSA_Id  =   s.ALSA_Id 
                                        INNER JOIN O_AsignacionCuadrilla acd ON acd.OAC_Id  =   am.OAC_Id 
                                        WHERE ms.ALMS_Serie=@serie AND acd.RRHH_Id=@idTecnico AND ac.ALM_Id=@idMaterial";

                    // The three filters come from the received model, and the query text does not
                    // change with their values.
                    command.Parameters.Add("@serie", MySqlDbType.VarChar).Value = datosRecibidos.PdSerieInstalado;
                    command.Parameters.Add("@idTecnico", MySqlDbType.VarChar).Value = datosRecibidos.PdInspectorId;
                    command.Parameters.Add("@idMaterial", MySqlDbType.VarChar).Value = datosRecibidos.MaterialId;


                    Console.WriteLine(command.CommandText);
                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read, and the query has no ORDER BY, so if several
                        // rows match, which one is returned is not defined.
                        if (reader.Read())
                        {
                            // Convert.ToInt32 throws on a DBNull column, so a NULL in any of these
                            // four columns surfaces as an exception to the caller.
                            salida = new DigitationContrasteModel
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                AlmacenCliente = Convert.ToInt32(reader["AlmacenCliente"]),
                                Transaccion = Convert.ToInt32(reader["Transaccion"]),
                                Cantidad = Convert.ToInt32(reader["Cantidad"]),
                            };
                        }
                    }
                }

            }

            return salida;
        }


        /// <summary>
        /// Inserts one outgoing record stamped with the server's NOW(). The new ALSA_Id is not
        /// returned. GetSalidaByTransaccion can look it up afterwards by transaction id. Any
        /// failure, including a failure to connect, reaches the caller as an
        /// InvalidOperationException with the original exception as its inner exception.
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
                                            INSERT INTO AL_Salida (ALA_Id, U_Id, ALSA_Transaccion, ALSA_Cantidad, ALSA_Observacion, ALSA_Fecha) 
                                            VALUES (@almacen, @usuario, @transaccion, @cantidad, @observacion, NOW())";

                        command.Parameters.Add("@almacen", MySqlDbType.Int32).Value = datos.AlmacenId;
                        command.Parameters.Add("@usuario", MySqlDbType.Int32).Value = datos.UsuarioId;
                        command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                        // Cantidad is bound as Decimal, so fractional quantities reach the column
                        // unchanged by the parameter.
                        command.Parameters.Add("@cantidad", MySqlDbType.Decimal).Value = datos.Cantidad;
                        // A null observation is stored as an empty string rather than SQL NULL.
                        // Later lookups that filter on the observation must therefore pass an
                        // empty string to match it.
                        command.Parameters.Add("@observacion", MySqlDbType.VarChar).Value = datos.Observacion ?? string.Empty; // Manejo de nulos

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Maneja la excepción de MySQL
                throw new InvalidOperationException("Error de base de datos al registrar la salida: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Maneja otras excepciones
                throw new InvalidOperationException("Error al registrar la salida: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Deletes every AL_Salida row with the given transaction id, optionally narrowed by one
        /// extra filter. Example: (10, -1, null) runs WHERE ALSA_Transaccion = 10 AND
        /// ALSA_Cantidad=-1. Example: (10, 0, "X") deletes only the rows of transaction 10 whose
        /// observation is "X". When both a -1 type and an observation are given, the observation
        /// filter replaces the quantity filter, because condicion is reassigned rather than
        /// appended.
        /// </summary>
        public void DeleteSalidaByTransaccion(int _idTransaccion, int tipoTransaccion, string _observacion = null)
        {
            try
            {
                using (MySqlConnection connection = GetConnection())
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // With an empty condition, all rows of the transaction are deleted.
                        string condicion = "";
                        //si tipo de transaccion es -1 es devolucion 
                        if (tipoTransaccion == -1)
                        {
                            condicion = " AND ALSA_Cantidad=-1 ";
                        }
                        //si observacion no es nula es el tipo de transaccion por baja 
                        if (_observacion != null)
                        {
                            condicion = " AND ALSA_Observacion=@observacion ";
                            command.Parameters.Add("@observacion", MySqlDbType.VarChar).Value = _observacion;
                        }
                        // Only fixed text is concatenated into the statement; the observation
                        // itself goes in through its parameter.
                        command.CommandText = @"
                                            DELETE FROM AL_Salida 
                                            WHERE ALSA_Transaccion = @transaccionId " + condicion;

                        command.Parameters.Add("@transaccionId", MySqlDbType.Int32).Value = _idTransaccion;
                        // Deleting zero rows raises nothing, and the method returns normally
                        // either way.
                        int rowsAffected = command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Maneja la excepción de MySQL
                throw new InvalidOperationException("Error de base de datos al eliminar la salida: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Maneja otras excepciones
                throw new InvalidOperationException("Error al eliminar la salida: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the ALSA_Id of the first AL_Salida row for the transaction, using the same
        /// optional filters as DeleteSalidaByTransaccion, or -1 when none matches. Example: (25,
        /// -1, null) selects with AND ALSA_Cantidad=-1. Example: (25, -1, "baja") uses only the
        /// observation filter.
        /// </summary>
        public int GetSalidaByTransaccion(int _idTransaccion, int tipoTransaccion, string _observacion = null)
        {
            // -1 is the not-found value that callers compare against.
            int salida = -1;
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    string condicion = "";
                    if (tipoTransaccion == -1)
                    {
                        condicion = " AND ALSA_Cantidad=-1";
                    }
                    // As in the delete, a non-null observation overwrites the quantity condition
                    // instead of adding to it.
                    if (_observacion != null)
                    {
                        condicion = " AND ALSA_Observacion=@observacion ";
                        command.Parameters.Add("@observacion", MySqlDbType.VarChar).Value = _observacion;
                    }

                    command.CommandText = @"SELECT ALSA_Id AS Id 
                                        FROM AL_Salida 
                                        WHERE ALSA_Transaccion = @transaccion " + condicion;
                    command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = _idTransaccion;


                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        // Only the first row is read, and there is no ORDER BY, so with several
                        // matching rows any one of them may be returned.
                        if (reader.Read())
                        {
                            salida = (int)(reader["Id"]);

                        }
                    }
                }
            }

            return salida;
        }

        /// <summary>
        /// Re-points one serial from the outgoing record datos.Id to datos.SalidaId and refreshes
        /// its update timestamp. Both the old record id and the serial must match, so other serials
        /// on the same record stay where they are. If nothing matches, no error is raised. Database
        /// errors propagate unwrapped.
        /// </summary>
        public void EditAsignacionMaterialSerie(StoreMaterialModel datos)
        {
            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = @"UPDATE AL_MaterialSerie 
                                        SET ALSA_Id = @nuevaSalida, ALMS_FechaActualizacion = now() 
                                        WHERE ALSA_Id=@salida AND ALMS_Serie=@serie";

                    // Named parameters make their order irrelevant. AddWithValue infers each type
                    // from the model property's runtime value.
                    command.Parameters.AddWithValue("@salida", datos.Id);
                    command.Parameters.AddWithValue("@serie", datos.Serie);
                    command.Parameters.AddWithValue("@nuevaSalida", datos.SalidaId);
                    command.ExecuteNonQuery();
                }
            }

        }
        /// <summary>
        /// Links an outgoing record to a crew assignment (OAC_Id). This is the link
        /// GetBySalidaSerie joins through, so a serial only becomes findable for a technician after
        /// this row exists. Failures are wrapped in InvalidOperationException as in AddSalida.
        /// </summary>
        public void AddAsignacionMaterialesTecnico(int cuadrilla, int salida)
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
                                            INSERT INTO O_AsignacionMateriales (OAC_Id, ALSA_Id, OAM_Fecha) 
                                            VALUES (@cuadrilla, @salida, NOW())";

                        command.Parameters.Add("@cuadrilla", MySqlDbType.Int32).Value = cuadrilla;
                        command.Parameters.Add("@salida", MySqlDbType.Int32).Value = salida;
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Maneja la excepción de MySQL
                throw new InvalidOperationException("Error de base de datos al registrar la asignación de materiales: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Maneja otras excepciones
                throw new InvalidOperationException("Error al registrar la asignación de materiales: " + ex.Message, ex);
            }

        }


        /// <summary>
        /// Returns the client's name, or an empty string when the id has no row. A NULL name also
        /// yields an empty string, because DBNull.ToString returns an empty string.
        /// </summary>
        public string GetByCliente(int _idCliente)
        {
            string nombreCliente = string.Empty;

            using (MySqlConnection connection = GetConnection())
            {
                using (MySqlCommand command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    command.CommandText = @"SELECT ACLI_Nombre AS Nombre FROM ADM_Cliente WHERE ACLI_Id = @cliente";

                    command.Parameters.Add("@cliente", MySqlDbType.VarChar).Value = _idCliente;

                    using (MySqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            nombreCliente = reader["Nombre"].ToString();

                        }
                    }
                }
            }

            return nombreCliente;
        }
        /// <summary>
        /// Sets DPD_SincronizarDoc to "0" on every D_Produccion row with the given DNC_Id. Returns
        /// true when at least one row changed. On any exception it shows a message box and returns
        /// false, so callers cannot tell a failure apart from an id with no rows.
        /// </summary>
        public bool SyncDoc(int _id)
        {
            try
            {
                // Abrir la conexión
                using (MySqlConnection connection = GetConnection()) // Usa tu método GetConnection
                {
                    using (MySqlCommand command = new MySqlCommand())
                    {
                        // Abrir la conexión
                        connection.Open();
                        command.Connection = connection;

                        // SQL para actualizar la columna DPD_SincronizarDoc en la tabla D_Produccion
                        command.CommandText = "UPDATE D_Produccion SET DPD_SincronizarDoc=@syncDoc WHERE DNC_Id=@id";

                        command.Parameters.AddWithValue("@id", _id);
                        // The flag is written as the text "0", and MySQL converts it to the
                        // column's type.
                        command.Parameters.AddWithValue("@syncDoc", "0");

                        // Ejecutar la consulta y obtener el número de filas afectadas
                        int rowsAffected = command.ExecuteNonQuery();

                        return rowsAffected > 0; // Retornar true si se actualizó al menos una fila
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is reported to the user here and not rethrown, so the caller only sees
                // the false result.
                MessageBox.Show("Error syncing document: " + ex.Message);
                return false;
            }
        }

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


                        // Construir la cláusula WHERE dinámicamente
                        List<string> whereConditions = new List<string>();

                        // The client id is used only in the NOT EXISTS subquery below. It adds no
                        // condition to the outer WHERE, and the subquery always needs it.
                        command.Parameters.AddWithValue("@cliente", parametros.ClienteId);



                        // Zero or a negative id means no category filter; the same rule applies to
                        // the subcategory below.
                        if (parametros.CategoriaId > 0)
                        {
                            whereConditions.Add("m.ALC_Id = @categoria");
                            command.Parameters.AddWithValue("@categoria", parametros.CategoriaId);
                        }

                        if (parametros.SubCategoriaId > 0)
                        {
                            whereConditions.Add("m.ALS_Id = @subcategoria");
                            command.Parameters.AddWithValue("@subcategoria", parametros.SubCategoriaId);
                        }

                        // Null or empty text means no search filter. The text is wrapped in % on
                        // both sides, so it matches anywhere in the material, category or
                        // subcategory name. Any % or _ typed by the user also act as LIKE
                        // wildcards.
                        if (!string.IsNullOrEmpty(parametros.Search))
                        {
                            whereConditions.Add("(m.ALM_Nombre LIKE @busqueda OR ca.ALC_Nombre LIKE @busqueda OR sc.ALS_Nombre LIKE @busqueda)");
                            command.Parameters.AddWithValue("@busqueda", "%" + parametros.Search + "%");
                        }

                        // Combinar las condiciones WHERE
                        string whereClause = whereConditions.Count > 0
                            ? " AND " + string.Join(" AND ", whereConditions)
                            : "";

                        // m.ALM_Id > 0 gives the WHERE a first condition, so every optional filter
                        // can be joined with a leading AND. The NOT EXISTS subquery drops a
                        // material as soon as one import row exists for it in any warehouse
                        // belonging to @cliente. The sort is by category, then subcategory, then
                        // material name.
                        string query = @"
                                    SELECT 
                                        m.ALM_Id AS Id,
                                        m.ALM_Nombre AS Material,
                                        ca.ALC_Nombre as Categoria,
                                        sc.ALS_Nombre as SubCategoria, 
                                        sc.ALS_Id as SubCategoriaId 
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
                                                AND amc.ACLI_Id = @cliente
                                            )
                                    ORDER BY 
                                        ca.ALC_Nombre ASC, sc.ALS_Nombre ASC, m.ALM_Nombre ASC";

                        command.CommandText = query;

                        using (MySqlDataReader reader = command.ExecuteReader())
                        {
                            // index starts at 0 and is incremented before use, so the first row
                            // gets Fila 1.
                            int index = 0;
                            while (reader.Read())
                            {
                                index++;
                                // The typed getters read the aliases set in the SELECT. Properties
                                // not set here keep their defaults.
                                StoreMaterialModel model = new StoreMaterialModel
                                {
                                    Fila = index,
                                    MaterialId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                    Categoria = reader.GetString("Categoria"),
                                    SubCategoria = reader.GetString("SubCategoria"),
                                    SubCategoriaId = reader.GetInt32("SubCategoriaId")
                                };

                                materiales.Add(model);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Logs the error and rethrows it with its original stack trace. Unlike AddSalida,
                // the caller receives the MySqlException itself rather than a wrapper.
                Console.WriteLine("Error de MySQL al obtener materiales: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error desconocido al obtener materiales: " + ex.Message);
                throw;
            }

            // When nothing matches, an empty collection is returned, never null.
            return materiales;
        }
    }
}
