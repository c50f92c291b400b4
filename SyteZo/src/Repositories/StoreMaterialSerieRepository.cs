/*
 * Reads store material data from MySQL through RepositoryBase.GetConnection and turns each result
 * row into a StoreMaterialSerieModel inside an ObservableCollection. GetByTecnico lists the people
 * assigned to a cliente, GetByMateriales lists the AL_AlmacenCliente entries of a project that
 * have imported series, and GetByAll lists the series of a project under optional filters.
 * GetByTecnico and GetByMateriales fill PersonalId and AlmacenId, which are the same fields
 * GetByAll reads as filters. Each method opens and closes its own connection, so no state is
 * shared between calls and they can run in any order.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Text;
using SyteZo.Models;
using MySql.Data.MySqlClient;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Has no fields, so every method depends only on its arguments and the database.
    /// </summary>
    public class StoreMaterialSerieRepository : RepositoryBase, IStoreMaterialSerieRepository
    {
        /// <summary>
        /// Returns one model per person linked to the cliente through O_AsignacionCuadrilla, with
        /// only Fila, PersonalId and NombrePersonal set.
        /// </summary>
        public ObservableCollection<StoreMaterialSerieModel> GetByTecnico(int cliente)
        {
            var personalList = new ObservableCollection<StoreMaterialSerieModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // DISTINCT applies to the whole (Id, NombreTecnico) pair, and the name comes
                    // from the same RRHH_Personal row, so a person with several assignments
                    // appears once. COALESCE keeps names without RRHH_SegundoNombre: CONCAT(' ',
                    // NULL) is NULL, so the suffix becomes '' and no trailing space is added.
                    string query = @"
                                                        SELECT 
                                                            distinct(p.RRHH_Id) as Id, 
                                                            CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreTecnico 
                                                        FROM O_AsignacionCuadrilla acu  
                                                        INNER JOIN RRHH_Personal p ON acu.RRHH_Id=p.RRHH_Id 
                                                        WHERE acu.ACLI_Id = @cliente ";
                    query += $" ORDER BY p.RRHH_ApellidoPaterno ASC,p.RRHH_Nombre ASC ";

                    command.CommandText = query;
                    // The cliente value is bound as a parameter rather than spliced into the SQL
                    // text.
                    command.Parameters.Add("@cliente", MySqlDbType.Int32).Value = cliente;

                    // There is no catch here, so a query or read error reaches the caller after
                    // finally closes the connection.
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // When nothing matches, the collection is returned empty rather than
                            // null.
                            if (reader.HasRows)
                            {
                                // Fila is a 1-based position in the sorted result, so the first
                                // technician has Fila 1, the second Fila 2, and so on.
                                var row = 0;

                                while (reader.Read())
                                {
                                    row++;
                                    // MySQL CONCAT returns NULL if any surname or the first name
                                    // is NULL, and DBNull.ToString() yields an empty string, so
                                    // such a person gets NombrePersonal "".
                                    var personal = new StoreMaterialSerieModel
                                    {
                                        Fila = row,
                                        PersonalId = (int)reader["Id"],
                                        NombrePersonal = reader["NombreTecnico"].ToString()
                                    };

                                    personalList.Add(personal);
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

            return personalList;
        }

        /// <summary>
        /// Builds the WHERE clause from the non-empty fields of datos. ProyectoId is always
        /// applied, and each other filter is added only when its field is set.
        /// </summary>
        public ObservableCollection<StoreMaterialSerieModel> GetByAll(StoreMaterialSerieModel datos)
        {
            var personalList = new ObservableCollection<StoreMaterialSerieModel>();

            using (var connection = GetConnection())
            {
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;

                    // The inner joins require every series to have an import, an AlmacenCliente
                    // entry and a material. The left joins keep series with no salida, assignment,
                    // person or production. D_Produccion only joins when the material's ALS_Id is
                    // 1, so other materials always get a NULL ProduccionId.
                    string query = @"
                                                        SELECT 
                                                            ms.ALMS_Id AS Id, 
                                                            ms.ALMS_Serie AS Serie, 
                                                            m.ALM_Nombre AS Material, 
                                                            ms.ALMS_Estado AS Estado,
                                                            s.ALSA_Transaccion AS Transaccion,
                                                            CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) as NombreTecnico,
                                                            pmed.DPD_Id AS ProduccionId
                                                        FROM
                                                            AL_MaterialSerie ms 
                                                            INNER JOIN AL_MaterialSerieImport msi ON ms.ALMI_Id = msi.ALMI_Id 
                                                            INNER JOIN AL_AlmacenCliente ac ON msi.ALA_Id = ac.ALA_Id 
                                                            INNER JOIN AL_Material m ON m.ALM_Id = ac.ALM_Id 
                                                            LEFT JOIN AL_Salida s ON ms.ALSA_Id = s.ALSA_Id 
                                                            LEFT JOIN O_AsignacionMateriales am ON s.ALSA_Id = am.ALSA_Id 
                                                            LEFT JOIN O_AsignacionCuadrilla acu ON am.OAC_Id = acu.OAC_Id 
                                                            LEFT JOIN RRHH_Personal p ON acu.RRHH_Id = p.RRHH_Id 
                                                            LEFT JOIN D_Produccion pmed ON ms.ALMS_Serie = pmed.DPD_SerieInstalado AND m.ALS_Id = 1
                                                        WHERE 
                                                            ac.ALP_Id = @proyecto";

                    // The search text is wrapped in wildcards, so "123" becomes "%123%" and
                    // matches any series containing it. A % or _ typed by the user also acts as a
                    // wildcard.
                    if (!string.IsNullOrWhiteSpace(datos.Search))
                    {
                        query += " AND ms.ALMS_Serie LIKE @dataSearch";
                        command.Parameters.Add("@dataSearch", MySqlDbType.VarString).Value = "%" + datos.Search + "%";
                    }

                    // Estado is compared with the raw ALMS_Estado column, not with the display
                    // text that the reader builds later.
                    if (!string.IsNullOrWhiteSpace(datos.Estado))
                    {
                        query += " AND ms.ALMS_Estado = @estado";
                        command.Parameters.Add("@estado", MySqlDbType.VarString).Value = datos.Estado;
                    }

                    // Any non-blank value turns this on; the text itself is never read, and it
                    // keeps only series with a matching production row.
                    if (!string.IsNullOrWhiteSpace(datos.Instalado))
                    {
                        query += " AND pmed.DPD_Id IS NOT NULL ";
                    }

                    // A value of zero or less means no filter on the AlmacenCliente entry.
                    if (datos.AlmacenId > 0)
                    {
                        query += " AND ac.ALA_Id = @material";
                        command.Parameters.Add("@material", MySqlDbType.Int32).Value = datos.AlmacenId;
                    }

                    // Because acu is left-joined, this condition also drops series that have no
                    // assignment at all.
                    if (datos.PersonalId > 0)
                    {
                        query += " AND acu.RRHH_Id = @tecnico";
                        command.Parameters.Add("@tecnico", MySqlDbType.Int32).Value = datos.PersonalId;
                    }

                    if (datos.TransaccionId > 0)
                    {
                        query += " AND s.ALSA_Transaccion = @transaccion";
                        command.Parameters.Add("@transaccion", MySqlDbType.Int32).Value = datos.TransaccionId;
                    }

                    // The ORDER BY is appended after all optional conditions so that it stays at
                    // the end of the SQL.
                    query += $" ORDER BY ms.ALMS_Serie DESC";

                    // Parameters only need to be present before ExecuteReader, so adding @proyecto
                    // after setting CommandText still binds correctly.
                    command.CommandText = query;

                    // Asignación del parámetro después de construir el comando
                    command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = datos.ProyectoId;

                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                var row = 0;

                                while (reader.Read())
                                {
                                    row++;
                                    // Estado is derived in priority order: a ProduccionId gives
                                    // "Instalado"; otherwise a NULL ALMS_Estado gives
                                    // "Desconocido", "0" gives "En Existencia", and any other
                                    // value gives "Con Salida". Transaccion and NombreTecnico fall
                                    // back to "-" when NULL.
                                    var personal = new StoreMaterialSerieModel
                                    {
                                        Fila = row,
                                        Id = reader.GetInt32("Id"),
                                        Material = reader.GetString("Material"),
                                        Serie = reader.GetString("Serie"),
                                        Estado = reader.IsDBNull(reader.GetOrdinal("ProduccionId")) ? (reader.IsDBNull(reader.GetOrdinal("Estado")) ? "Desconocido" : reader.GetString("Estado") == "0" ? "En Existencia" : "Con Salida") : "Instalado",
                                        TransaccionString = reader.IsDBNull(reader.GetOrdinal("Transaccion")) ? "-" : reader.GetString("Transaccion"),
                                        NombrePersonal = reader.IsDBNull(reader.GetOrdinal("NombreTecnico")) ? "-" : reader.GetString("NombreTecnico")
                                    };

                                    personalList.Add(personal);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are written to the console and not rethrown, so the caller
                        // receives the rows read before the failure, or an empty collection.
                        Console.WriteLine("Error al ejecutar la consulta: " + ex.Message);
                    }
                    finally
                    {
                        connection.Close();
                    }
                }
            }

            return personalList;
        }

        /// <summary>
        /// Returns one model per AlmacenCliente entry of the project, with Fila, AlmacenId and
        /// Material set.
        /// </summary>
        public ObservableCollection<StoreMaterialSerieModel> GetByMateriales(int proyecto)
        {
            var materialList = new ObservableCollection<StoreMaterialSerieModel>();

            try
            {
                using (var connection = GetConnection())
                {
                    using (var command = new MySqlCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // The EXISTS subquery keeps only entries that have at least one
                        // AL_MaterialSerieImport row, so materials with no imported series are
                        // left out. The same @proyecto parameter is used in both places.
                        string query = @"
                                    SELECT 
                                        ac.ALA_Id AS Id,
                                        m.ALM_Nombre as Material 
                                    FROM 
                                         AL_AlmacenCliente ac
                                         INNER JOIN AL_Material m ON ac.ALM_Id = m.ALM_Id
                                    WHERE
                                        ac.ALP_Id = @proyecto
                                        AND EXISTS (
                                                SELECT 1 
                                                FROM AL_MaterialSerieImport imp
                                                INNER JOIN AL_AlmacenCliente amc ON imp.ALA_Id = amc.ALA_Id
                                                INNER JOIN AL_Material am ON amc.ALM_Id = am.ALM_Id
                                                WHERE amc.ALA_Id = ac.ALA_Id
                                                AND amc.ALP_Id = @proyecto
                                            )
                                    ORDER BY 
                                        m.ALM_Nombre ASC";

                        command.CommandText = query;
                        command.Parameters.Add("@proyecto", MySqlDbType.Int32).Value = proyecto;

                        using (var reader = command.ExecuteReader())
                        {
                            // There is no HasRows check; with no rows the loop does not run and an
                            // empty collection is returned.
                            var enumerator = 0;

                            while (reader.Read())
                            {
                                enumerator++;
                                var materialData = new StoreMaterialSerieModel
                                {
                                    Fila = enumerator,
                                    AlmacenId = reader.GetInt32("Id"),
                                    Material = reader.GetString("Material"),
                                };

                                materialList.Add(materialData);
                            }
                        }
                    }
                }
            }
            catch (MySqlException ex)
            {
                // Unlike GetByAll, both handlers log the error and then rethrow it with a bare
                // throw, which keeps the original stack trace for the caller.
                Console.WriteLine("Error de MySQL al obtener subcategoria: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                // Any non-MySQL exception, such as a failure while opening the connection or
                // reading a column, ends up here and is also rethrown.
                Console.WriteLine("Error desconocido al obtener subcategoria: " + ex.Message);
                throw;
            }

            return materialList;
        }
    }

}
