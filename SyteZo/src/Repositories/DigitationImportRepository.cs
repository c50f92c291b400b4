/*
 * Reads and writes imported weekly programming data in MySQL, in four tables: weeks (D_Semana) per
 * ACNA_Id, import batches (D_SemanaDetalle) per week, imported rows (D_Programacion) per batch,
 * and production rows (D_Produccion) linked to imported rows. Every method opens its own
 * connection from GetConnection, runs a single parameterized statement and disposes the
 * connection, so no state is shared between calls and no transaction spans several of them. Adding
 * data builds the hierarchy top-down: a week must exist before a batch can carry its SemanaId, and
 * a batch id must exist before rows are added with it. Deleting works bottom-up through the
 * Delete* methods, with the Validate*Delete queries reporting whether a level still has rows.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SyteZo.Repositories
{
    /// <summary>
    /// Stateless apart from what RepositoryBase provides; each public method is independent and may
    /// be called in any order, though the insert and delete methods only make sense in the
    /// hierarchy order described above.
    /// </summary>
    public class DigitationImportRepository : RepositoryBase, IDigitationImportRepository
    {
        /*Obtener todas las digitaciones por norma */
        public ObservableCollection<DigitationImportModel> GetByAll(int acna,string _search, PermissionModel _permissions)
        {
            // Builds one row per import batch of the given ACNA_Id, newest DSD_Fecha first; the
            // collection is empty, never null, when nothing matches.
            ObservableCollection<DigitationImportModel> listDigitationImport = new ObservableCollection<DigitationImportModel>();

            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;

                    //Agregar parametros de busqueda
                    string filterSearch = "";
                    // A null search also enters this branch, since null differs from string.Empty,
                    // and then binds "%%" as the pattern.
                    if (_search != string.Empty)
                    {
                        // The four LIKE tests are wrapped in one parenthesized OR group so they
                        // are ANDed as a whole with the ACNA_Id condition.
                        filterSearch = filterSearch + " and (d.DSD_Codigo like @search";
                        filterSearch = filterSearch + " or s.DSE_Nombre like @search";
                        filterSearch = filterSearch + " or d.DSD_Fecha like @search";
                        filterSearch = filterSearch + " or d.DSD_FechaActualizacion like @search) ";
                    }

                    // The inner join from D_Programacion means a batch with no imported rows is
                    // not listed at all; the left join to D_Produccion leaves pd.DPR_Id null for
                    // unused rows, so COUNT(DISTINCT pd.DPR_Id) counts only imported rows that
                    // have production.
                    cmd.CommandText = @"select d.DSD_Id as Id, d.DSE_Id as IdSemana, d.DSD_Codigo as CodigoImport, s.DSE_Nombre as Semana, d.DSD_Adicional as Adicional, 
                                        date_format(d.DSD_Fecha, '%d/%m/%Y') as FechaImport, date_format(d.DSD_FechaActualizacion, '%d/%m/%Y') as FechaUpdate, 
                                        COUNT(DISTINCT p.DPR_Id) AS CantidadProgramacion, COUNT(DISTINCT pd.DPR_Id) AS CantidadProduccion 
                                        from ((D_Programacion p 
                                        inner join D_SemanaDetalle d on p.DSD_Id=d.DSD_Id) 
                                        inner join D_Semana s on d.DSE_Id=s.DSE_Id) 
                                        left join D_Produccion pd on p.DPR_Id=pd.DPR_Id 
                                        where s.ACNA_Id=@acna " + filterSearch + @"
                                        GROUP BY d.DSD_Id, d.DSD_Codigo, s.DSE_Nombre, d.DSD_Adicional, d.DSD_Fecha, d.DSD_FechaActualizacion 
                                        ORDER BY d.DSD_Fecha DESC";

                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;
                    // The parameter is bound only when the filter text references it; the
                    // surrounding % make it a contains match on each column, dates included as
                    // text.
                    if (_search != string.Empty) cmd.Parameters.Add("@search", MySqlDbType.VarChar).Value = "%" + _search + "%";

                    try
                    {
                        using (MySqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                // Fila is a 1-based running position in the query's date order,
                                // not a database id.
                                int item = 0;
                                while (reader.Read())
                                {
                                    item++;
                                    var dato = new DigitationImportModel();
                                    dato.Fila = item;
                                    // Id and IdSemana are unboxed directly as int, so the columns
                                    // must come back as 32-bit integers or the cast throws.
                                    dato.Id = (int)reader["Id"];
                                    dato.SemanaId = (int)reader["IdSemana"];
                                    dato.Codigo = reader["CodigoImport"].ToString();
                                    dato.Semana = reader["Semana"].ToString();
                                    dato.Adicional = reader["Adicional"].ToString() == "1" ? "Si" : "No";
                                    // MySQL COUNT yields a 64-bit value, so it is parsed from text
                                    // rather than cast to int.
                                    dato.TotalRegistrosImportados = int.Parse(reader["CantidadProgramacion"].ToString());
                                    dato.TotalRegistrosUtilizados = int.Parse(reader["CantidadProduccion"].ToString());
                                    // Example: 10 imported rows of which 4 have production gives 6
                                    // unused rows.
                                    dato.TotalRegistrosNoUtilizados = dato.TotalRegistrosImportados - dato.TotalRegistrosUtilizados;
                                    dato.FechaRegistro = reader["FechaImport"].ToString();
                                    dato.FechaActualizacion = reader["FechaUpdate"].ToString();

                                    //Botones para operaciones
                                    dato.PermissionEliminar = dato.TotalRegistrosUtilizados > 0 ? "Collapsed" : _permissions.PermissionEliminar;
                                    dato.PermissionEditar = _permissions.PermissionEditar;
                                    listDigitationImport.Add(dato);
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The using blocks also dispose the connection; this close runs even when
                        // reading throws, and the exception still propagates.
                        conn.Close();
                    }
                }
            }

            return listDigitationImport;
        }

        //Verificar si existe
        public bool ValidateSemana(DigitationImportModel datos)
        {
            // Returns true when a week with this name exists for the ACNA_Id; when Id is positive
            // the match is further restricted to that DSE_Id.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    string id = "";
                    if (datos.Id > 0)
                    {
                        id = " AND DSE_Id=@id";
                    }

                    cmd.CommandText = "select * from D_Semana where ACNA_Id=@acna AND DSE_Nombre=@semana " + id;
                    if (id != "") cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = datos.Acna;
                    cmd.Parameters.Add("@semana", MySqlDbType.VarChar).Value = datos.Semana;
                    // ExecuteScalar gives the first column of the first row, or null when the
                    // query returns no rows, so any matching row yields true.
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }

        //Obtener el id de cliente de la tabla ADM_ClienteNormaAnio.
        public int GetCliente(int acna)
        {
            // Returns the ACLI_Id of the first matching ADM_ClienteNormaAnio row, or -1 when there
            // is none.
            int result = -1;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select ACLI_Id from ADM_ClienteNormaAnio where ACNA_Id=@acna ";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = acna;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            result = reader.GetInt32("ACLI_Id");
                        }
                    }
                }
            }

            return result;
        }
        //Verificar si existe
        public bool Validate(DigitationImportModel datos)
        {
            // Checks whether the week already has a batch matching the Adicional flag, joining
            // weeks to their details.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    string id = "";
                    if (datos.Id > 0)
                    {
                        id = " AND s.DSE_Id=@id";
                    }
                    string adicional = "";
                    // For "0" the batch flag is compared through @adicional; for "1" a fixed
                    // literal comparison is appended instead; any other value adds no Adicional
                    // condition at all.
                    if (datos.Adicional == "0") //No es adicional
                    {
                        adicional = " AND d.DSD_Adicional=@adicional";
                    }

                    if (datos.Adicional == "1") //Si es adicional, se comprueba si existe adicional
                    {
                        adicional = " AND d.DSD_Adicional='zzz'";
                    }


                    cmd.CommandText = "select * from D_Semana s inner join D_SemanaDetalle d on s.DSE_Id=d.DSE_Id where s.ACNA_Id=@acna AND s.DSE_Nombre=@semana " + adicional + id;
                    if (id != "") cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = datos.Id;
                    // @adicional is bound only in the "0" case, the only branch whose SQL uses it.
                    if (datos.Adicional == "0") cmd.Parameters.Add("@adicional", MySqlDbType.VarChar).Value = datos.Adicional;
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = datos.Acna;
                    cmd.Parameters.Add("@semana", MySqlDbType.VarChar).Value = datos.Semana;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }
        //Agregar semana
        public void AddSemana(DigitationImportModel datos)
        {
            // Inserts a week row stamped with the server's now(); the new DSE_Id is not returned,
            // so GetBySemana is the way to read it back by ACNA_Id and name.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "insert into D_Semana (DSE_Nombre, ACNA_Id, DSE_Fecha) values (@semana,@acna,now())";
                    cmd.Parameters.AddWithValue("@semana", datos.Semana);
                    cmd.Parameters.AddWithValue("@acna", datos.Acna);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        //Agregar semana detalle
        public void AddSemanaDetalle(DigitationImportModel datos)
        {
            // Inserts a batch under the week whose id is in SemanaId; Adicional is stored as the
            // raw string given.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "insert into D_SemanaDetalle (DSE_Id, DSD_Codigo, DSD_Adicional, DSD_Fecha) values (@semana,@codigo,@adicional,now())";
                    cmd.Parameters.AddWithValue("@semana", datos.SemanaId);
                    cmd.Parameters.AddWithValue("@codigo", datos.Codigo);
                    cmd.Parameters.AddWithValue("@adicional", datos.Adicional);
                    cmd.ExecuteNonQuery();
                }
            }
        }
        //Obtener semana
        public DigitationImportModel GetBySemana(DigitationImportModel datosRecibidos)
        {
            // Looks up a week by ACNA_Id and name and returns null when absent; the week id is
            // placed in SemanaId while Id keeps its default.
            DigitationImportModel datos = null;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select DSE_Id as Id, DSE_Nombre as Semana, DSE_FechaActualizacion as FechaActualizacion, DSE_Fecha as Fecha from D_Semana where ACNA_Id=@acna AND DSE_Nombre=@semana";
                    cmd.Parameters.Add("@acna", MySqlDbType.VarChar).Value = datosRecibidos.Acna;
                    cmd.Parameters.Add("@semana", MySqlDbType.VarChar).Value = datosRecibidos.Semana;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // A null update date reads as DBNull and ToString turns it into an
                            // empty string.
                            datos = new DigitationImportModel {
                                SemanaId = (int)reader["Id"],
                                Semana = reader["Semana"].ToString(),
                                FechaActualizacion = reader["FechaActualizacion"].ToString(),
                                FechaRegistro = reader["Fecha"].ToString()                            
                            };
                        }
                    }
                }
            }

            return datos;
        }
        //Obtener semana detalle
        public DigitationImportModel GetBySemanaDetalle(DigitationImportModel datosRecibidos)
        {
            // Looks up a batch by its code within one week and returns null when absent.
            DigitationImportModel datos = null;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select DSD_Id as Id, DSD_Codigo as Codigo, DSD_FechaActualizacion as FechaActualizacion, DSD_Fecha as Fecha from D_SemanaDetalle where DSD_Codigo=@codigo AND DSE_Id=@semana";
                    cmd.Parameters.Add("@codigo", MySqlDbType.VarChar).Value = datosRecibidos.Codigo;
                    cmd.Parameters.Add("@semana", MySqlDbType.VarChar).Value = datosRecibidos.SemanaId;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            Console.WriteLine("id " + reader["Id"].ToString());
                            // The batch id DSD_Id is returned in SemanaId and Id keeps its
                            // default, so the caller reads the batch id from SemanaId.
                            datos = new DigitationImportModel
                            {
                                SemanaId = (int)reader["Id"],
                                Codigo = reader["Codigo"].ToString(),
                                FechaActualizacion = reader["FechaActualizacion"].ToString(),
                                FechaRegistro = reader["Fecha"].ToString()
                            };
                        }
                    }
                }
            }

            return datos;
        }       
        //Agregar programacion
        public void Add(int _idSemana, string _codigo, DigitationImportModel datos)
        {
            // Inserts one imported row under batch _idSemana with code _codigo; every string field
            // that is trimmed must be non-null, or Trim throws before anything is written.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;

                    cmd.CommandText = "insert into D_Programacion " +
                        "(DPR_SST, DPR_Suministro, DPR_Manser, DPR_Nombre, DPR_Direccion, DPR_Distrito, DPR_SE, DPR_Coordenadas, " +
                        "DPR_Consumo, DPR_Lectura, DPR_RutaLectura, DPR_Marca, DPR_Serie, DPR_Fase, DPR_FechaProgramada, " +
                        "DPR_Observacion, DPR_Tecnico, DSD_Id, DSD_Codigo, DPR_Fecha) " +
                        " values (@sst,@suministro,@manser,@nombre,@direccion,@distrito,@se,@coordenadas,@consumo,@lectura,@rutaLectura,@marca,@serie,@fase,@fechaProgramada,@observacion,@tecnico,@semanaDetalle,@codigo,now())";

                    cmd.Parameters.AddWithValue("@sst", datos.SST.Trim());
                    cmd.Parameters.AddWithValue("@suministro", datos.Suministro.Trim());
                    cmd.Parameters.AddWithValue("@manser", datos.Manser.Trim());
                    cmd.Parameters.AddWithValue("@nombre", datos.UsuarioNombre.Trim());
                    cmd.Parameters.AddWithValue("@direccion", datos.UsuarioDireccion.Trim());
                    cmd.Parameters.AddWithValue("@distrito", datos.UsuarioDistrito.Trim());
                    cmd.Parameters.AddWithValue("@se", datos.Se.Trim());
                    cmd.Parameters.AddWithValue("@coordenadas", datos.Coordenadas.Trim());
                    // Empty or null Consumo and Lectura are stored as SQL NULL; other text is
                    // parsed as a double using the current culture and throws FormatException if
                    // it is not numeric.
                    cmd.Parameters.AddWithValue("@consumo", string.IsNullOrEmpty(datos.Consumo) ? DBNull.Value : (object)Double.Parse(datos.Consumo));
                    cmd.Parameters.AddWithValue("@lectura", string.IsNullOrEmpty(datos.Lectura) ? DBNull.Value : (object)Double.Parse(datos.Lectura));
                    cmd.Parameters.AddWithValue("@rutaLectura", datos.RutaLectura.Trim());
                    cmd.Parameters.AddWithValue("@marca", datos.Marca.Trim());
                    cmd.Parameters.AddWithValue("@serie", datos.Serie.Trim());
                    // Only the first character of Fase is kept, for example "Trifasico" is stored
                    // as "T"; a null or empty Fase stores an empty string.
                    cmd.Parameters.AddWithValue("@fase", !string.IsNullOrEmpty(datos.Fase) ? datos.Fase[0].ToString() : "".Trim());
                    // FechaProgramada is turned into text and parsed with the current culture,
                    // then written as year, month, day; the "/" in the pattern is the current
                    // culture's date separator.
                    DateTime fecha = Convert.ToDateTime(datos.FechaProgramada.ToString().Trim());
                    cmd.Parameters.AddWithValue("@fechaProgramada", fecha.ToString("yyyy/MM/dd"));
                    cmd.Parameters.AddWithValue("@observacion", datos.Observacion.Trim());
                    cmd.Parameters.AddWithValue("@tecnico", datos.Tecnico.Trim());
                    // _idSemana is written to DSD_Id, so it is the batch id, not the week id.
                    cmd.Parameters.AddWithValue("@semanaDetalle", _idSemana);
                    cmd.Parameters.AddWithValue("@codigo", _codigo.Trim());

                    cmd.ExecuteNonQuery();
                }
            }
        }

        //Delete Digitation
        //Obtener semana detalle para validar elimianr
        public DigitationImportModel GetBySemanaDetalleDelete(int _id)
        {
            // Re-runs the batch summary for a single DSD_Id so a delete can be checked; because of
            // the inner join it returns null when the batch has no imported rows left.
            DigitationImportModel datos = null;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    // The left join to D_Produccion does not change the count here, since only
                    // distinct imported-row ids are counted.
                    cmd.CommandText = @"select d.DSD_Id as Id, s.DSE_Id as IdSemana, d.DSD_Codigo as CodigoImport, s.DSE_Nombre as Semana, d.DSD_Adicional as Adicional, date_format(d.DSD_Fecha, '%d/%m/%Y') as FechaImport, COUNT(DISTINCT p.DPR_Id) AS CantidadProgramacion from ((D_Programacion p inner join D_SemanaDetalle d on p.DSD_Id=d.DSD_Id) inner join D_Semana s on d.DSE_Id=s.DSE_Id) left join D_Produccion pd on p.DPR_Id=pd.DPR_Id where d.DSD_Id=@id GROUP BY d.DSD_Id, d.DSD_Codigo, s.DSE_Nombre, d.DSD_Adicional, d.DSD_Fecha, d.DSD_FechaActualizacion ORDER BY d.DSD_Fecha DESC";
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            datos = new DigitationImportModel
                            {
                                Id = (int)reader["Id"],
                                SemanaId = (int)reader["IdSemana"],
                                Semana = reader["Semana"].ToString(),
                                TotalRegistrosImportados = int.Parse(reader["CantidadProgramacion"].ToString()),
                                FechaRegistro = reader["FechaImport"].ToString()
                            };
                        }
                    }
                }
            }

            return datos;
        }

        //Verificar si existe la semana
        public bool ValidateSemanaDelete(int _id)
        {
            Console.WriteLine(_id);
            // True when a week row with this DSE_Id still exists.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select * from D_Semana where DSE_Id=@id";
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }   

        //Verificar si existe semana detalle
        public bool ValidateSemanaDetalleDelete(int _id)
        {
            // True when a batch row with this DSD_Id still exists.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select * from D_SemanaDetalle where DSD_Id=@id ";
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }
        //Verificar si existe el codigo de semana detalle en produccion
        public bool ValidateSemanaDetalleProduccionDelete(string _codigo)
        {
            // Matches production rows by batch code, not by batch id, so batches in different
            // weeks that share a code are not told apart here.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select * from D_Produccion where DSD_Codigo=@codigo ";
                    cmd.Parameters.Add("@codigo", MySqlDbType.VarChar).Value = _codigo;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }

        //Eliminar programacion
        public void DeleteProgramacion(int _id)
        {
            // Removes every imported row of the batch in one statement; it is the first step of
            // the bottom-up delete and does not touch D_Produccion.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "delete from D_Programacion where DSD_Id=@id";
                    cmd.Parameters.AddWithValue("@id", _id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        //Verificar si existe
        public bool ValidateSemanaDetalleProgramacionDelete(int _id)
        {
            // True while any imported row still references the batch, which lets a caller confirm
            // DeleteProgramacion took effect before removing the batch.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "select * from D_Programacion where DSD_Id=@id ";
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }

        //Eliminar Semana Detalle
        public void DeleteSemanaDetalle(int _id)
        {
            // Removes the batch row itself; its imported rows are expected to be gone already
            // through DeleteProgramacion.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "delete from D_SemanaDetalle where DSD_Id=@id";
                    cmd.Parameters.AddWithValue("@id", _id);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        //Verificar si existe semana detalle para la semana
        public bool ValidateSemanaDetalleBySemanaDelete(int _id)
        {
            // True while any batch still references the week; a week can be removed only when this
            // returns false, or other batches would lose their parent.
            bool result = false;
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    Console.WriteLine(_id);
                    cmd.CommandText = "select * from D_SemanaDetalle where DSE_Id=@id ";
                    cmd.Parameters.Add("@id", MySqlDbType.VarChar).Value = _id;
                    result = cmd.ExecuteScalar() != null ? true : false;
                }
            }

            return result;
        }

        //Eliminar Semana
        public void DeleteSemana(int _id)
        {
            // Removes the week row by DSE_Id; it is the last step of the bottom-up delete.
            using (MySqlConnection conn = GetConnection())
            {
                using (MySqlCommand cmd = new MySqlCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    cmd.CommandText = "delete from D_Semana where DSE_Id=@id";
                    cmd.Parameters.AddWithValue("@id", _id);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
