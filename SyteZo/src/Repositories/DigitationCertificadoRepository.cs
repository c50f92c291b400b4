/*
 * Reads and changes certificate-number rows in MySQL, along with the production, material, year
 * and inspector rows linked to them. Results come back as ObservableCollection lists or as single
 * models. Every method gets a fresh connection from GetConnection, runs one command, and disposes
 * both before returning, so no state carries over between calls. Removing a certificate that has
 * production data takes several of these methods, such as the material deletes, then
 * DeleteProduccion, then Delete. Each step runs as its own command on its own connection, with no
 * transaction joining them.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Holds no fields of its own. GetConnection comes from RepositoryBase, and every query below
    /// depends on it to return an unopened MySqlConnection.
    /// </summary>
    public class DigitationCertificadoRepository : RepositoryBase, IDigitationCertificadoRepository
    {
        /// <summary>
        /// Builds the WHERE clause from fixed pieces. Client and year scope always apply, and the
        /// search, status and inspector filters are appended only when set. For example, _cliente
        /// 5, anio "2023", filter 1 and no search or inspector give WHERE c.ACLI_Id='5' AND
        /// (c.DNC_Numero LIKE '2023-%' or c.DNC_Numero not LIKE '%-%') AND c.DNC_Id &gt; 0 AND
        /// pd.DPD_Id IS NULL. Each row also gets the edit and delete flags from _permissions.
        /// </summary>
        public ObservableCollection<DigitationCertificadoModel> GetByAll(string _dataSearch, int _cliente, string anio, int _inspector,int _filterEstadoCertificado, PermissionModel _permissions) 
        {
            var models = new ObservableCollection<DigitationCertificadoModel>();
            string buscar = "";
            // Only an exact empty string skips the search filter. A null value still adds it and
            // binds "%%", which matches every non-null number.
            if (_dataSearch != "")
            {
                buscar = " AND c.DNC_Numero LIKE @dataSearch ";
            }
            // Filter 1 keeps certificates with no linked production row, and 2 keeps those that
            // have one. Any other value, including 0, adds no status condition.
            switch (_filterEstadoCertificado)
            {
                case 1:
                    buscar += " AND pd.DPD_Id IS NULL ";
                    break;
                case 2:
                    buscar += " AND pd.DPD_Id IS NOT NULL ";
                    break;
                default:
                    break;
            }
            // Zero or a negative id means any inspector. A positive id is written into the SQL as
            // an integer literal.
            if (_inspector > 0)
            {
                buscar += " AND c.RRHH_Id = " + _inspector;
            }
            // The year scope matches numbers that start with the year and a hyphen, such as
            // 2023-0015. Numbers with no hyphen at all are always listed, whatever year is chosen.
            string alcanceCliente = "c.ACLI_Id='" + _cliente + "' AND (c.DNC_Numero LIKE @anioPrefijo or c.DNC_Numero not LIKE '%-%')";

            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // The LEFT JOINs keep certificates that have no production, so their inspector,
                // date and supply come back as NULL. A certificate with several production rows
                // appears once per row, and the second ORDER BY key sorts those duplicates by
                // inspector name.
                command.CommandText = @"SELECT c.DNC_Id AS Id, c.DNC_Numero AS NumeroCertificado, 
                                      cl.ACLI_Nombre AS Cliente, 
                                      pd.DPD_InspectorNombreCompleto AS NombreInspector, 
                                      date_format(pd.DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, 
                                      pr.DPR_Suministro AS Suministro 
                                      FROM ((((((D_NumeroCertificado c 
                                      INNER JOIN ADM_Cliente cl ON c.ACLI_Id=cl.ACLI_Id)
                                      LEFT JOIN D_Produccion pd ON c.DNC_Id=pd.DNC_Id) 
                                      LEFT JOIN D_Programacion pr ON pd.DPR_Id=pr.DPR_Id) 
                                      LEFT JOIN D_SemanaDetalle sd ON pr.DSD_Id=sd.DSD_Id) 
                                      LEFT JOIN D_Semana s ON sd.DSE_Id=s.DSE_Id) 
                                      LEFT JOIN ADM_ClienteNormaAnio acna ON s.ACNA_Id=acna.ACNA_Id) 
                                      WHERE " + alcanceCliente + " AND c.DNC_Id > 0 " +buscar+ @"
                                      ORDER BY c.DNC_Id DESC, pd.DPD_InspectorNombreCompleto ASC";
                // @dataSearch must be bound only when its placeholder was added above, so this
                // test mirrors that earlier condition.
                if (_dataSearch != "")
                {
                    command.Parameters.AddWithValue("@dataSearch", "%" + _dataSearch + "%");
                }
                // For example, anio "2023" binds "2023-%". An empty anio binds "-%", which matches
                // only numbers that begin with a hyphen.
                command.Parameters.AddWithValue("@anioPrefijo", anio + "-%");
                          
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        // When there are no rows, the loop is skipped and an empty collection is
                        // returned rather than null.
                        if (reader.HasRows)
                        {
                            // count gives Fila a 1-based row number that follows the query's sort
                            // order.
                            int count = 0;
                            while (reader.Read())
                            {
                                count++;
                                // Id is unboxed directly to int, so the DNC_Id column must come
                                // back as a 32-bit integer. A NULL date or supply becomes ""
                                // through DBNull.ToString and is then shown as "-".
                                var model = new DigitationCertificadoModel
                                {
                                    Fila        = count,
                                    Id   = (int)reader["Id"],
                                    NumeroCertificado = reader["NumeroCertificado"].ToString(),
                                    NombreInspector = reader["NombreInspector"].ToString(),
                                    Cliente = reader["Cliente"].ToString(),
                                    FechaContraste  = (reader["FechaContraste"].ToString() == "" || reader["FechaContraste"].ToString() == null) ? "-" : reader["FechaContraste"].ToString(),
                                    Suministro = (reader["Suministro"].ToString() == "" || reader["Suministro"].ToString() == null) ? "-" : reader["Suministro"].ToString(),
                                    PermissionEditar = _permissions.PermissionEditar,
                                    PermissionEliminar = _permissions.PermissionEliminar,
                                };
                                models.Add(model);

                            }

                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            return models;
        }

        /// <summary>
        /// Resolves a client-norm-year id to the name of its year. It returns "" when no row
        /// matches, and only the first row is read.
        /// </summary>
        public string GetAnio(int acna)
        {
            var anio = "";
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT AANO_Nombre FROM ADM_ClienteNormaAnio acna INNER JOIN ADM_Anio a ON acna.AANO_Id=a.AANO_Id WHERE acna.ACNA_Id=@acna ";
                command.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        anio = reader["AANO_Nombre"].ToString();
                    }
                }
            }
            return anio;
        }

        /// <summary>
        /// Lists the distinct years the user has ADM_EntornoPermiso rows for, skipping AANO_Id 1.
        /// Years are sorted by name in descending order, and Fila numbers them from 1.
        /// </summary>
        public ObservableCollection<DigitationCertificadoModel> GetByAnio(int _idUser)
        {
            var models = new ObservableCollection<DigitationCertificadoModel>();
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // DISTINCT collapses a year that several client-norm rows share into one entry for
                // this user.
                command.CommandText = "SELECT DISTINCT(acna.AANO_Id) AS Id, a.AANO_Nombre AS Anio FROM (ADM_ClienteNormaAnio acna INNER JOIN ADM_Anio a ON acna.AANO_Id=a.AANO_Id) INNER JOIN ADM_EntornoPermiso ep ON acna.ACNA_Id=ep.ACNA_Id WHERE ep.U_Id=@user AND a.AANO_Id<>'1'ORDER BY AANO_Nombre DESC";
                command.Parameters.Add("@user", MySqlDbType.VarChar).Value = _idUser;
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int count = 0;
                            while (reader.Read())
                            {
                                count++;
                                var model = new DigitationCertificadoModel
                                {
                                    Fila        = count,
                                    AnioAsignadoId  = (int)reader["Id"],
                                    AnioAsignado = reader["Anio"].ToString()
                                };
                                models.Add(model);

                            }

                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            return models;
        }


        /// <summary>
        /// Lists the client's personnel with RRHHC_Id 1 and RRHH_Estado 1, sorted by first surname.
        /// Each person's id and formatted name fill NombreInspectorId and NombreInspector.
        /// </summary>
        public ObservableCollection<DigitationCertificadoModel> GetByInspector(int _idCliente)
        {
            var models = new ObservableCollection<DigitationCertificadoModel>();
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // In MySQL, CONCAT returns NULL if any argument is NULL, so COALESCE turns a
                // missing second name into "". For example, surnames Diaz and Soto with first name
                // Ana and no second name give "Diaz Soto, Ana".
                command.CommandText = "SELECT DISTINCT(p.RRHH_Id) AS Id, CONCAT(p.RRHH_ApellidoPaterno, ' ', p.RRHH_ApellidoMaterno, ', ', p.RRHH_Nombre, COALESCE(CONCAT(' ', p.RRHH_SegundoNombre), '')) AS NombreInspector FROM RRHH_Personal p WHERE p.ACLI_Id=@cliente AND p.RRHHC_Id=1 AND p.RRHH_Estado=1 ORDER BY p.RRHH_ApellidoPaterno ASC";
                command.Parameters.AddWithValue("@cliente", _idCliente);
                try
                {
                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            int count = 0;
                            while (reader.Read())
                            {
                                count++;
                                var model = new DigitationCertificadoModel
                                {
                                    Fila                = count,
                                    NombreInspectorId   = (int)reader["Id"],
                                    NombreInspector     = reader["NombreInspector"].ToString()
                                };
                                models.Add(model);

                            }

                        }
                    }
                }
                finally
                {
                    connection.Close();
                }
            }

            return models;
        }

        /// <summary>
        /// Returns true when a certificate with this number exists. The check is narrowed to the
        /// same DNC_Id when datos.Id is positive, and to the year AnioAsignadoId when DentroAlcance
        /// is set.
        /// </summary>
        public bool Validate(DigitationCertificadoModel datos)
        {

            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // The optional conditions and their parameter bindings use the same two tests, so
                // each placeholder in the SQL always has a value bound.
                var _id = "";
                if (datos.Id > 0)
                {
                    _id += " AND DNC_Id=@id";
                }
                if (datos.DentroAlcance)
                {
                    _id += " AND AANO_Id=@anio";
                }
                command.CommandText = "SELECT * FROM D_NumeroCertificado WHERE DNC_Numero=@certificado " + _id;
                if (datos.Id > 0) command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                if (datos.DentroAlcance) command.Parameters.Add("@anio", MySqlDbType.VarChar).Value = datos.AnioAsignadoId;
                command.Parameters.Add("@certificado", MySqlDbType.VarChar).Value = datos.NumeroCertificado;
                // ExecuteScalar returns null only when no row comes back, so any matching row
                // counts as found.
                return command.ExecuteScalar() == null ? false : true;
            }

        }

        /// <summary>
        /// Inserts one certificate row for the given number, year id and client id. DNC_Fecha is
        /// set from the database server's clock through now().
        /// </summary>
        public void Add(DigitationCertificadoModel datos)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // Writes the client id to the console before the insert runs.
                System.Console.WriteLine("cliente " + datos.ClienteId.ToString());
                command.CommandText = "INSERT INTO D_NumeroCertificado (DNC_Numero, AANO_Id, ACLI_Id, DNC_Fecha) VALUES (@certificado,@anio,@cliente,now())";
                command.Parameters.AddWithValue("@certificado", datos.NumeroCertificado);
                command.Parameters.AddWithValue("@anio", datos.AnioAsignadoId);
                command.Parameters.AddWithValue("@cliente", datos.ClienteId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when at least one production row references this certificate id.
        /// </summary>
        public bool ValidateCheckCertificado(int _id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM D_Produccion  WHERE DNC_Id=@id ";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                return command.ExecuteScalar() == null ? false : true;
            }

        }

        /// <summary>
        /// Fetches supply, contrast date, number and document-sync fields for the production of a
        /// certificate. The production row must match both the certificate id and the certificate
        /// number stored on the production row. Only the first row is read, and null is returned
        /// when none matches.
        /// </summary>
        public DigitationCertificadoModel GetCertificadoProduccion(DigitationCertificadoModel datosRecibidos)
        {
            DigitationCertificadoModel model = null;
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                // Because the WHERE tests columns of pd, rows with no production are filtered out,
                // and the LEFT JOIN behaves like an inner join here.
                command.CommandText = "SELECT p.DPR_Suministro AS Suministro, date_format(pd.DPD_FechaContraste, '%d/%m/%Y') AS FechaContraste, pd.DPD_NumeroCertificado AS NumeroCertificado,pd.DPD_SincronizarDoc AS SincronizarDoc,pd.DPD_CodigoDoc AS CodigoDoc FROM D_Programacion p LEFT JOIN D_Produccion pd ON p.DPR_Id=pd.DPR_Id WHERE pd.DNC_Id=@id AND pd.DPD_NumeroCertificado=@numeroCertificado";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = datosRecibidos.Id;
                command.Parameters.Add("@numeroCertificado", MySqlDbType.VarChar).Value = datosRecibidos.NumeroCertificado;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        model = new DigitationCertificadoModel
                        {
                            Suministro  = reader["Suministro"].ToString(),
                            NumeroCertificado = reader["NumeroCertificado"].ToString(),
                            FechaContraste  = reader["FechaContraste"].ToString(),
                            SincronizarDoc = reader["SincronizarDoc"].ToString(),
                            CodigoDoc = reader["CodigoDoc"].ToString()
                        };
                    }
                }
            }
            return model;
        }


        /// <summary>
        /// Loads one certificate with its year name and, if one exists, its production id and
        /// inspector. It returns null when the id is not found, or when the certificate's AANO_Id
        /// has no ADM_Anio row, because that join is INNER.
        /// </summary>
        public DigitationCertificadoModel GetByCertificado(int _id)
        {
            DigitationCertificadoModel model = null;
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT pd.DPD_Id as IdProduccion, c.DNC_Id AS Id, c.DNC_Numero AS NumeroCertificado, a.AANO_Nombre AS AnioAsignado, pd.DPD_InspectorNombreCompleto AS NombreInspector FROM (D_NumeroCertificado c LEFT JOIN D_Produccion pd ON c.DNC_Id=pd.DNC_Id) INNER JOIN ADM_Anio a ON c.AANO_Id=a.AANO_Id WHERE c.DNC_Id = @id ";
                command.Parameters.Add("@id", MySqlDbType.Int32).Value = _id;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        model = new DigitationCertificadoModel
                        {
                            Id  = (int)reader["Id"],
                            IdProduccion  = (reader["IdProduccion"] != DBNull.Value) ? System.Convert.ToInt32(reader["IdProduccion"]) : 0,
                            NumeroCertificado = reader["NumeroCertificado"].ToString(),
                            NombreInspector = reader["NombreInspector"].ToString() == string.Empty ? "Sin Inspector" : reader["NombreInspector"].ToString(),
                            AnioAsignado = reader["AnioAsignado"].ToString(),
                        };
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Looks up a certificate id by number, limited to one year when AnioAsignadoId is
        /// positive. It returns a model holding only Id, or null when there is no match. Only the
        /// first match is used if several rows share the number.
        /// </summary>
        public DigitationCertificadoModel GetByCertificadoAllDelete(DigitationCertificadoModel datosRecibidos)
        {
            DigitationCertificadoModel model = null;
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                string filtroAnio = "";
                if (datosRecibidos.AnioAsignadoId > 0)
                {
                    // The trailing AND keeps the SQL valid because the number condition always
                    // follows.
                    filtroAnio = "c.AANO_Id = @anio AND ";
                }
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT c.DNC_Id AS Id FROM D_NumeroCertificado c WHERE " + filtroAnio + " c.DNC_Numero = @certificado ";
                if (datosRecibidos.AnioAsignadoId > 0) {
                    command.Parameters.Add("@anio", MySqlDbType.VarChar).Value = datosRecibidos.AnioAsignadoId;
                }
                command.Parameters.Add("@certificado", MySqlDbType.VarChar).Value = datosRecibidos.NumeroCertificado;
                using (var reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        model = new DigitationCertificadoModel
                        {
                            Id = (int)reader["Id"]
                        };
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Removes the certificate row with this id. Rows in other tables that point to it are not
        /// touched by this method.
        /// </summary>
        public void Delete(int id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "DELETE FROM D_NumeroCertificado WHERE DNC_Id=@id";
                command.Parameters.AddWithValue("@id", id);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk-deletes certificates that no production row references and whose number starts with
        /// the trimmed year. For example, " 2023 " binds "2023%". The pattern has no hyphen, unlike
        /// the year filter in GetByAll. An empty string binds "%" and so targets every unused
        /// certificate, and a null argument throws at Trim.
        /// </summary>
        public void DeleteAllCertificados(string anio)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                anio = anio.Trim();
                command.CommandText = @"DELETE FROM D_NumeroCertificado c WHERE NOT EXISTS (SELECT 1 FROM D_Produccion p WHERE p.DNC_Id = c.DNC_Id) AND c.DNC_Numero LIKE @anio";
                command.Parameters.AddWithValue("@anio", anio + "%");
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Bulk-deletes unused certificates whose number has no hyphen. This is the same set that
        /// GetByAll lists under every year.
        /// </summary>
        public void DeleteAllCertificadosSinAlcance()
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = @"DELETE FROM D_NumeroCertificado c WHERE NOT EXISTS (SELECT 1 FROM D_Produccion p WHERE p.DNC_Id = c.DNC_Id) AND c.DNC_Numero NOT LIKE '%-%'";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Removes every production row for the certificate id. It returns true if at least one row
        /// was deleted, and false when there was nothing to delete.
        /// </summary>
        public bool DeleteProduccion(int id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                System.Console.WriteLine("DeleteProduccion " + id.ToString());
                command.CommandText = "DELETE FROM D_Produccion WHERE DNC_Id=@id";
                command.Parameters.AddWithValue("@id", id);
                int num_rows =  command.ExecuteNonQuery();
                // Verify deletion
                return num_rows > 0;
            }
        }

        /// <summary>
        /// The id here is a production id (DPD_Id), not a certificate id. It returns true only if
        /// at least one recovered-material row was removed.
        /// </summary>
        public bool DeleteMaterialRecuperado(int id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                System.Console.WriteLine("DeleteMaterialRecuperado " + id.ToString());
                command.CommandText = @"DELETE FROM D_MaterialRecupero 
                                        WHERE DPD_Id = @idProduccion";
                command.Parameters.AddWithValue("@idProduccion", id);
                int num_rows = command.ExecuteNonQuery();
                // Verify deletion material recupero
                return num_rows > 0;
            }
        }

        /// <summary>
        /// Takes the production id (DPD_Id), like DeleteMaterialRecuperado. It returns true only if
        /// at least one used-material row was removed.
        /// </summary>
        public bool DeleteMaterialUtilizado(int id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                System.Console.WriteLine("DeleteMaterialUtilizado " + id.ToString());
                command.CommandText = @"DELETE FROM D_MaterialUtilizado 
                                        WHERE DPD_Id = @idProduccion";
                command.Parameters.AddWithValue("@idProduccion", id);
                int num_rows = command.ExecuteNonQuery();
                // Verify deletion material utilizado
                return num_rows > 0;
            }
        }



        /// <summary>
        /// Returns true when any recovered-material row exists for this production id. A caller can
        /// use it to decide whether DeleteMaterialRecuperado has work to do.
        /// </summary>
        public bool ValidateMaterialRecuperado(int _id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM D_MaterialRecupero  WHERE DPD_Id=@id ";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                return command.ExecuteScalar() == null ? false : true;
            }
        }

        /// <summary>
        /// Returns true when any used-material row exists for this production id.
        /// </summary>
        public bool ValidateMaterialUtilizado(int _id)
        {
            using (var connection = this.GetConnection())
            using (var command = new MySqlCommand())
            {
                connection.Open();
                command.Connection = connection;
                command.CommandText = "SELECT * FROM D_MaterialUtilizado  WHERE DPD_Id=@id ";
                command.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                return command.ExecuteScalar() == null ? false : true;
            }
        }



        /// <summary>
        /// Sets DPD_SincronizarDoc to "0" on every production row of the certificate, and returns
        /// true when at least one row was updated.
        /// </summary>
        public bool SyncDoc(int _id)
        {
            try
            {
                using (var connection = this.GetConnection())
                using (var command = new MySqlCommand())
                {
                    connection.Open();
                    command.Connection = connection;
                    command.CommandText = "UPDATE D_Produccion SET DPD_SincronizarDoc=@syncDoc WHERE DNC_Id=@id";
                    command.Parameters.AddWithValue("@id", _id);
                    command.Parameters.AddWithValue("@syncDoc", "0");
                    int num_rows = command.ExecuteNonQuery();
                    return num_rows > 0;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is caught here and shown to the user in a message box, then
                // reported as false. Callers therefore get the same result for a failure as for a
                // certificate with no production rows.
                MessageBox.Show("Error syncing document: " + ex.Message);
                return false;
            }
            
        }
    }
}
