/*
 * Writes edits to a stored production record and to its lists of used and recovered materials in a
 * MySQL database. Each method opens its own connection from GetConnection, runs one parameterised
 * statement and lets the using blocks dispose the command and connection, so no state is shared
 * between calls. Edit and EditImpedimento both update a D_Produccion row by DPD_Id. Edit covers
 * the full set of meter, box and seal columns, while EditImpedimento writes the impediment codes
 * and a smaller set of shared columns. Material rows are read by production id and are edited or
 * deleted by the pair of production id and material or subcategory id. DeleteProduccion removes
 * the D_Produccion row itself.
 */
using SyteZo.Models;
using MySql.Data.MySqlClient;
using System;
using System.Collections.ObjectModel;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
        /// <summary>
        /// Updates every editable column of one D_Produccion row from the model, matched on
        /// datos.Id. Text fields that are empty are sent as null instead of as an empty string. The
        /// contrast date is reparsed so that the column receives either a formatted date or DBNull.
        /// The row's update time and end-of-entry time come from the server's now(). No value is
        /// returned, and a failure in the database surfaces as an exception from ExecuteNonQuery.
        /// </summary>
        public void Edit(DigitationContrasteModel datos)
        {
            // The connection and command are scoped to this call, so both are disposed when the
            // block exits, even if a step below throws.
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                // The connection must be open before ExecuteNonQuery runs, and it is opened before
                // any parameters are built.
                conn.Open();

                cmd.Connection = conn;
                // All columns are set in one UPDATE statement, so a row is either fully rewritten
                // or left untouched. If no row has that DPD_Id, nothing changes and no error is
                // raised. DPD_HoraFinDigitacion and DPD_FechaActualizacion take the database
                // clock, not the client's.
                cmd.CommandText = $@"UPDATE D_Produccion 
                                        SET OAC_Id=@cuadrilla,U_Id=@idUser,DNC_Id=@idCertificado,
                                            DPD_FechaContraste=@fechaContraste,DPD_HoraInicio=@horaInicio,DPD_HoraFin=@horaFin,

                                            DPD_InspectorNombreCompleto=@inspectorNombreCompleto,DPD_InspectorNombre=@inspectorNombre,DPD_InspectorApellidos=@inspectorApellido,DPD_InspectorDni=@inspectorDni,
                                            DPD_AsistenteNombreCompleto=@asistenteNombreCompleto,DPD_AsistenteNombre=@asistenteNombre,DPD_AsistenteApellidos=@asistenteApellido,DPD_AsistenteDni=@asistenteDni,

                                            DPD_NumeroCertificado=@numeroCertificado,


                                            DPD_UbicacionCajaPortamedidor=@ubicacionCajaPortamedidor, DPD_EstadoCajaPortamedidor=@estadoCajaPortamedidor, DPD_TipoCajaPortamedidor=@tipoCajaPortamedidor, 
                                            DPD_PrecintoCajaPortamedidor=@precintoCajaPortamedidor, DPD_ProteccionCajaPortamedidor=@proteccionCajaPortamedidor, 


                                            DPD_MarcaInstalado=@marcaInstalado,DPD_MarcaInstaladoAbreviatura=@marcaInstaladoAbreviatura,                                             
                                            DPD_ModeloInstalado=@modeloInstalado, DPD_TensionInstalado=@tensionInstalado, DPD_ClaseInstalado=@claseInstalado, DPD_HilosInstalado=@hilosInstalado, 
                                            DPD_CorrienteMinInstalado=@corrienteMinInstalado, DPD_CorrienteMaxInstalado=@corrienteMaxInstalado,  
                                            DPD_FaseInstalado=@faseInstalado,DPD_SerieInstalado=@serieInstalado,ALM_IdInstalado=@IdMaterialInstalado,
                                            DPD_AnioFabricacionInstalado=@anioFabricacionInstalado,
                                            DPD_LecturaInstalado=@lecturaInstalado,

                                            DPD_PrecintoTipoInstalado=@precintoTipoInstalado,DPD_PrecintoColorInstalado=@precintoColorInstalado,
                                            DPD_PrecintoInstalado1=@precintoInstalado1,DPD_PrecintoInstalado2=@precintoInstalado2,DPD_PrecintoInstalado3=@precintoInstalado3,


                                            DPD_MarcaRetirado=@marcaRetirado,DPD_MarcaRetiradoAbreviatura=@marcaRetiradoAbreviatura,                                             
                                            DPD_ModeloRetirado=@modeloRetirado, DPD_TensionRetirado=@tensionRetirado, DPD_ClaseRetirado=@claseRetirado, DPD_HilosRetirado=@hilosRetirado, 
                                            DPD_CorrienteMinRetirado=@corrienteMinRetirado, DPD_CorrienteMaxRetirado=@corrienteMaxRetirado,  
                                            DPD_FaseRetirado=@faseRetirado,DPD_SerieRetirado=@serieRetirado,
                                            DPD_AnioFabricacionRetirado=@anioFabricacionRetirado,
                                            DPD_LecturaRetirado=@lecturaRetirado,


                                            DPD_PrecintoTipoRetirado=@precintoTipoRetirado,DPD_PrecintoColorRetirado=@precintoColorRetirado,
                                            DPD_PrecintoRetirado1=@precintoRetirado1,DPD_PrecintoRetirado2=@precintoRetirado2,DPD_PrecintoRetirado3=@precintoRetirado3,

                                            
                                            DPD_ObservacionDatosMedidor=@observacionDatosMedidor,DPD_Realizado=@realizado,DPD_Observacion=@observacion,

                                            DPD_UsuarioPresenteNombre=@usuarioPresenteNombre,DPD_UsuarioPresenteDni=@usuarioPresenteDni,DPD_UsuarioPresenteTipoDni=@usuarioPresenteTipoDni,
                                            DPD_UsuarioPresenteParentesco=@usuarioPresenteParentesco,

                                            DPD_HoraFinDigitacion=now(),
                                            DPD_FechaActualizacion=now() 
                                        WHERE DPD_Id=@id";

                // @id is the only key in the WHERE clause, so it alone decides which row changes.
                cmd.Parameters.AddWithValue("@id", datos.Id);

                // An empty string is replaced by null. A null value also passes through as null,
                // because null != string.Empty is true, so only a non-empty text reaches the
                // column as text.
                cmd.Parameters.AddWithValue("@cuadrilla", (datos.PdCuadrilla != string.Empty ? datos.PdCuadrilla : null));
                // The registering user id is passed as it is, with no empty check, so whatever the
                // model holds is written to U_Id.
                cmd.Parameters.AddWithValue("@idUser", datos.PdUsuarioRegistradorId);
                cmd.Parameters.AddWithValue("@idCertificado", (datos.PdNumeroCertificadoId != string.Empty ? datos.PdNumeroCertificadoId : null));


                // TryParse uses the current culture and returns false for null, empty or
                // unparseable text, so every bad input takes the DBNull branch instead of
                // throwing.
                if (DateTime.TryParse(datos.PdFechaContraste, out DateTime fecha)) 
                {
                    // The parsed date is sent back as text in a fixed year/month/day pattern and
                    // not as a DateTime. Any time part of the input is dropped.
                    cmd.Parameters.AddWithValue("@fechaContraste", fecha.ToString("yyyy/MM/dd"));
                }
                else
                {
                    // DBNull.Value is set explicitly here, so an unreadable date clears
                    // DPD_FechaContraste rather than keeping the old value.
                    cmd.Parameters.AddWithValue("@fechaContraste", DBNull.Value);
                }

                // Start and end times are passed as raw text with no parsing, so their format is
                // whatever the model holds.
                cmd.Parameters.AddWithValue("@horaInicio", (datos.PdHoraInicio != string.Empty ? datos.PdHoraInicio : null));
                cmd.Parameters.AddWithValue("@horaFin", (datos.PdHoraFin != string.Empty ? datos.PdHoraFin : null));

                // From here on, IsNullOrEmpty is used. For both null and "" it gives the same
                // outcome as the != string.Empty checks above: null is passed.
                cmd.Parameters.AddWithValue("@inspectorNombreCompleto", (!string.IsNullOrEmpty(datos.PdInspectorNombreCompleto) ? datos.PdInspectorNombreCompleto : null));
                cmd.Parameters.AddWithValue("@inspectorNombre", (!string.IsNullOrEmpty(datos.PdInspectorNombre) ? datos.PdInspectorNombre : null));
                cmd.Parameters.AddWithValue("@inspectorApellido", (!string.IsNullOrEmpty(datos.PdInspectorApellido) ? datos.PdInspectorApellido : null));
                cmd.Parameters.AddWithValue("@inspectorDni", (!string.IsNullOrEmpty(datos.PdInspectorDni) ? datos.PdInspectorDni : null));

                cmd.Parameters.AddWithValue("@asistenteNombreCompleto", (!string.IsNullOrEmpty(datos.PdAsistenteNombreCompleto) ? datos.PdAsistenteNombreCompleto : null));
                cmd.Parameters.AddWithValue("@asistenteNombre", (!string.IsNullOrEmpty(datos.PdAsistenteNombre) ? datos.PdAsistenteNombre : null));
                cmd.Parameters.AddWithValue("@asistenteApellido", (!string.IsNullOrEmpty(datos.PdAsistenteApellido) ? datos.PdAsistenteApellido : null));
                cmd.Parameters.AddWithValue("@asistenteDni", (!string.IsNullOrEmpty(datos.PdAsistenteDni) ? datos.PdAsistenteDni : null));

                cmd.Parameters.AddWithValue("@numeroCertificado", (!string.IsNullOrEmpty(datos.PdNumeroCertificado) ? datos.PdNumeroCertificado : null));


                // These five values describe the meter box and are written to the matching
                // DPD_*CajaPortamedidor columns.
                cmd.Parameters.AddWithValue("@ubicacionCajaPortamedidor", (!string.IsNullOrEmpty(datos.PdUbicacionCajaPortamedidor) ? datos.PdUbicacionCajaPortamedidor : null));
                cmd.Parameters.AddWithValue("@estadoCajaPortamedidor", (!string.IsNullOrEmpty(datos.PdEstadoCajaPortamedidor) ? datos.PdEstadoCajaPortamedidor : null));
                cmd.Parameters.AddWithValue("@tipoCajaPortamedidor", (!string.IsNullOrEmpty(datos.PdTipoCajaPortamedidor) ? datos.PdTipoCajaPortamedidor : null));
                cmd.Parameters.AddWithValue("@precintoCajaPortamedidor", (!string.IsNullOrEmpty(datos.PdPrecintoCajaPortamedidor) ? datos.PdPrecintoCajaPortamedidor : null));
                cmd.Parameters.AddWithValue("@proteccionCajaPortamedidor", (!string.IsNullOrEmpty(datos.PdProteccionCajaPortamedidor) ? datos.PdProteccionCajaPortamedidor : null));


                // This block holds the data of the installed meter. Each value is either its
                // non-empty text or null.
                cmd.Parameters.AddWithValue("@marcaInstalado", (!string.IsNullOrEmpty(datos.PdMarcaInstalado) ? datos.PdMarcaInstalado : null));
                cmd.Parameters.AddWithValue("@marcaInstaladoAbreviatura", (!string.IsNullOrEmpty(datos.PdMarcaInstaladoAbreviatura) ? datos.PdMarcaInstaladoAbreviatura : null));
                cmd.Parameters.AddWithValue("@modeloInstalado", (!string.IsNullOrEmpty(datos.PdModeloInstalado) ? datos.PdModeloInstalado : null));
                cmd.Parameters.AddWithValue("@tensionInstalado", (!string.IsNullOrEmpty(datos.PdTensionInstalado) ? datos.PdTensionInstalado : null));
                cmd.Parameters.AddWithValue("@claseInstalado", (!string.IsNullOrEmpty(datos.PdClaseInstalado) ? datos.PdClaseInstalado : null));
                cmd.Parameters.AddWithValue("@hilosInstalado", (!string.IsNullOrEmpty(datos.PdHilosInstalado) ? datos.PdHilosInstalado : null));
                cmd.Parameters.AddWithValue("@corrienteMinInstalado", (!string.IsNullOrEmpty(datos.PdCorrienteMinInstalado) ? datos.PdCorrienteMinInstalado : null));
                cmd.Parameters.AddWithValue("@corrienteMaxInstalado", (!string.IsNullOrEmpty(datos.PdCorrienteMaxInstalado) ? datos.PdCorrienteMaxInstalado : null));
                cmd.Parameters.AddWithValue("@faseInstalado", (!string.IsNullOrEmpty(datos.PdFaseInstalado) ? datos.PdFaseInstalado : null));
                cmd.Parameters.AddWithValue("@serieInstalado", (!string.IsNullOrEmpty(datos.PdSerieInstalado) ? datos.PdSerieInstalado : null));
                // The material id for the installed meter is the one found for its serial, as in
                // Add. It is the value that links the installed meter to an ALM row.
                cmd.Parameters.AddWithValue("@IdMaterialInstalado", (!string.IsNullOrEmpty(datos.PdMaterialSerieIdInstalado) ? datos.PdMaterialSerieIdInstalado : null));
                cmd.Parameters.AddWithValue("@anioFabricacionInstalado", (!string.IsNullOrEmpty(datos.PdAnioFabricacionInstalado) ? datos.PdAnioFabricacionInstalado : null));
                cmd.Parameters.AddWithValue("@lecturaInstalado", (!string.IsNullOrEmpty(datos.PdLecturaInstalado) ? datos.PdLecturaInstalado : null));


                // The three installed seal numbers are independent parameters, so any of them can
                // be null while the others are set.
                cmd.Parameters.AddWithValue("@precintoTipoInstalado", (!string.IsNullOrEmpty(datos.PdPrecintoTipoInstalado) ? datos.PdPrecintoTipoInstalado : null));
                cmd.Parameters.AddWithValue("@precintoColorInstalado", (!string.IsNullOrEmpty(datos.PdPrecintoColorInstalado) ? datos.PdPrecintoColorInstalado : null));
                cmd.Parameters.AddWithValue("@precintoInstalado1", (!string.IsNullOrEmpty(datos.PdPrecintoInstalado1) ? datos.PdPrecintoInstalado1 : null));
                cmd.Parameters.AddWithValue("@precintoInstalado2", (!string.IsNullOrEmpty(datos.PdPrecintoInstalado2) ? datos.PdPrecintoInstalado2 : null));
                cmd.Parameters.AddWithValue("@precintoInstalado3", (!string.IsNullOrEmpty(datos.PdPrecintoInstalado3) ? datos.PdPrecintoInstalado3 : null));


                // The removed-meter block has the same fields as the installed one, except that no
                // material id is written for it.
                cmd.Parameters.AddWithValue("@marcaRetirado", (!string.IsNullOrEmpty(datos.PdMarcaRetirado) ? datos.PdMarcaRetirado : null));
                cmd.Parameters.AddWithValue("@marcaRetiradoAbreviatura", (!string.IsNullOrEmpty(datos.PdMarcaRetiradoAbreviatura) ? datos.PdMarcaRetiradoAbreviatura : null));
                cmd.Parameters.AddWithValue("@modeloRetirado", (!string.IsNullOrEmpty(datos.PdModeloRetirado) ? datos.PdModeloRetirado : null));
                cmd.Parameters.AddWithValue("@tensionRetirado", (!string.IsNullOrEmpty(datos.PdTensionRetirado) ? datos.PdTensionRetirado : null));
                cmd.Parameters.AddWithValue("@claseRetirado", (!string.IsNullOrEmpty(datos.PdClaseRetirado) ? datos.PdClaseRetirado : null));
                cmd.Parameters.AddWithValue("@hilosRetirado", (!string.IsNullOrEmpty(datos.PdHilosRetirado) ? datos.PdHilosRetirado : null));
                cmd.Parameters.AddWithValue("@corrienteMinRetirado", (!string.IsNullOrEmpty(datos.PdCorrienteMinRetirado) ? datos.PdCorrienteMinRetirado : null));
                cmd.Parameters.AddWithValue("@corrienteMaxRetirado", (!string.IsNullOrEmpty(datos.PdCorrienteMaxRetirado) ? datos.PdCorrienteMaxRetirado : null));
                cmd.Parameters.AddWithValue("@faseRetirado", (!string.IsNullOrEmpty(datos.PdFaseRetirado) ? datos.PdFaseRetirado : null));
                cmd.Parameters.AddWithValue("@serieRetirado", (!string.IsNullOrEmpty(datos.PdSerieRetirado) ? datos.PdSerieRetirado : null));
                cmd.Parameters.AddWithValue("@anioFabricacionRetirado", (!string.IsNullOrEmpty(datos.PdAnioFabricacionRetirado) ? datos.PdAnioFabricacionRetirado : null));
                cmd.Parameters.AddWithValue("@lecturaRetirado", (!string.IsNullOrEmpty(datos.PdLecturaRetirado) ? datos.PdLecturaRetirado : null));

                cmd.Parameters.AddWithValue("@precintoTipoRetirado", (!string.IsNullOrEmpty(datos.PdPrecintoTipoRetirado) ? datos.PdPrecintoTipoRetirado : null));
                cmd.Parameters.AddWithValue("@precintoColorRetirado", (!string.IsNullOrEmpty(datos.PdPrecintoColorRetirado) ? datos.PdPrecintoColorRetirado : null));
                cmd.Parameters.AddWithValue("@precintoRetirado1", (!string.IsNullOrEmpty(datos.PdPrecintoRetirado1) ? datos.PdPrecintoRetirado1 : null));
                cmd.Parameters.AddWithValue("@precintoRetirado2", (!string.IsNullOrEmpty(datos.PdPrecintoRetirado2) ? datos.PdPrecintoRetirado2 : null));
                cmd.Parameters.AddWithValue("@precintoRetirado3", (!string.IsNullOrEmpty(datos.PdPrecintoRetirado3) ? datos.PdPrecintoRetirado3 : null));


                // The observation fields and the done flag are stored as text. An empty flag
                // becomes null, like any other field.
                cmd.Parameters.AddWithValue("@observacionDatosMedidor", (!string.IsNullOrEmpty(datos.PdObservacionDatosMedidor) ? datos.PdObservacionDatosMedidor : null));
                cmd.Parameters.AddWithValue("@realizado", (!string.IsNullOrEmpty(datos.PdRealizado) ? datos.PdRealizado : null));
                cmd.Parameters.AddWithValue("@observacion", (!string.IsNullOrEmpty(datos.PdObservacion) ? datos.PdObservacion : null));

                // The parameters are bound by name, so the order in which they are added need not
                // match the order of the SET list. Here TipoDni is added before Dni.
                cmd.Parameters.AddWithValue("@usuarioPresenteNombre", (!string.IsNullOrEmpty(datos.PdUsuarioPresente) ? datos.PdUsuarioPresente : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteTipoDni", (!string.IsNullOrEmpty(datos.PdUsuarioPresenteTipoDni) ? datos.PdUsuarioPresenteTipoDni : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteDni", (!string.IsNullOrEmpty(datos.PdUsuarioPresenteDni) ? datos.PdUsuarioPresenteDni : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteParentesco", (!string.IsNullOrEmpty(datos.PdUsuarioPresenteParentesco) ? datos.PdUsuarioPresenteParentesco : null));

                // The count of affected rows is discarded, so callers cannot tell an update from a
                // missing id.
                cmd.ExecuteNonQuery();
            }
        }

        //Materiales utilizados
        public ObservableCollection<DigitationContrasteModel> GetByMaterialesUtilizados(int _idProduccion)
        {
            // The collection is created before querying, so a production with no used materials
            // yields an empty collection, never null.
            ObservableCollection<DigitationContrasteModel> lista = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Only the material id column is read and aliased as Id. Every other property of
                // each returned model keeps its default value.
                cmd.CommandText = $@"SELECT ALM_Id AS Id FROM D_MaterialUtilizado 
                                        WHERE DPD_Id=@idProduccion";

                // The parameter is declared with a string type but given the int id, and the
                // connector sends that value for the DPD_Id comparison.
                cmd.Parameters.Add("@idProduccion", MySqlDbType.VarString).Value = _idProduccion;

                // The finally block closes the connection even if reading throws, and the
                // enclosing using then disposes it.
                try
                {
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        // If there are no rows, the loop is skipped and the empty collection is
                        // returned.
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // The unboxing cast needs the column to come back as a 32-bit int.
                                // A NULL or a different numeric type would throw
                                // InvalidCastException.
                                DigitationContrasteModel item = new DigitationContrasteModel
                                {
                                    MaterialId = (int)(reader["Id"])
                                };

                                // Each row adds one model, so two rows with the same ALM_Id give
                                // two entries.
                                lista.Add(item);
                            }
                        }
                    }
                }
                finally
                {
                    conn.Close();
                }
            }

            return lista;
        }
        /// <summary>
        /// Sets the quantity and type of one used-material row, found by the production id and
        /// material id pair in datos, and stamps its update time with NOW().
        /// </summary>
        public void EditMaterialUtilizado(DigitationContrasteModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Both key columns must match. A pair that has no row changes nothing, and if
                // several rows share the pair, all of them are updated.
                cmd.CommandText = $@"UPDATE D_MaterialUtilizado 
                                        SET DMU_Cantidad=@cantidad, DMU_Tipo=@tipo, 
                                            DMU_FechaActualizacion=NOW() 
                                        WHERE DPD_Id = @idProduccion AND ALM_Id = @idMaterial";

                // The keys come from IdProduccion and MaterialId, so the model must hold both
                // before this call.
                cmd.Parameters.AddWithValue("@idProduccion", datos.IdProduccion);
                cmd.Parameters.AddWithValue("@idMaterial", datos.MaterialId);

                // Quantity and type are passed without any empty-to-null mapping, unlike the
                // production fields in Edit.
                cmd.Parameters.AddWithValue("@cantidad", datos.MaterialCantidad);
                cmd.Parameters.AddWithValue("@tipo", datos.MaterialTipo);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Removes the used-material rows for one production and material pair. A pair that is not
        /// found deletes nothing and raises no error.
        /// </summary>
        public void DeleteMaterialUtilizado(int idProduccion, int idMaterial)
        {
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Filtering on both ids limits the delete to that one material of that one
                // production.
                cmd.CommandText = $@"DELETE FROM D_MaterialUtilizado 
                                        WHERE DPD_Id = @idProduccion AND ALM_Id = @idMaterial";

                cmd.Parameters.AddWithValue("@idProduccion", idProduccion);
                cmd.Parameters.AddWithValue("@idMaterial", idMaterial);

                // The number of deleted rows is not returned to the caller.
                cmd.ExecuteNonQuery();
            }
        }

        //Materiales Recuperados
        public ObservableCollection<DigitationContrasteModel> GetByMaterialesRecuperados(int _idProduccion)
        {
            // Reads the recovered-material subcategory ids for one production. Each row becomes a
            // model with only SubcategoriaId set, and no rows yields an empty collection.
            ObservableCollection<DigitationContrasteModel> lista = new ObservableCollection<DigitationContrasteModel>();

            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // ALS_Id is aliased as Id, so the reader below uses the same column name as the
                // used-material query.
                cmd.CommandText = $@"SELECT ALS_Id AS Id FROM D_MaterialRecupero 
                                        WHERE DPD_Id=@idProduccion";

                cmd.Parameters.Add("@idProduccion", MySqlDbType.VarString).Value = _idProduccion;

                try
                {
                    using (MySqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.HasRows)
                        {
                            while (reader.Read())
                            {
                                // As with the used materials, the unboxing cast throws if the
                                // value is NULL or is not a 32-bit int.
                                DigitationContrasteModel item = new DigitationContrasteModel
                                {
                                    SubcategoriaId = (int)(reader["Id"])
                                };

                                lista.Add(item);
                            }
                        }
                    }
                }
                finally
                {
                    // The connection is closed in finally whether or not reading succeeds.
                    conn.Close();
                }
            }

            return lista;
        }
        /// <summary>
        /// Updates the name, index and quantity of one recovered-material row, found by production
        /// id and subcategory id, and sets its update time from the server clock.
        /// </summary>
        public void EditMaterialRecuperado(DigitationContrasteModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Rows are matched on DPD_Id and ALS_Id together. A missing pair updates nothing
                // and raises no error.
                cmd.CommandText = $@"UPDATE D_MaterialRecupero 
                                        SET DMR_Nombre=@nombre, DMR_Index=@index, DMR_Cantidad=@cantidad, 
                                            DMR_FechaActualizacion=NOW() 
                                        WHERE DPD_Id = @idProduccion AND ALS_Id = @idSubcategoria";

                cmd.Parameters.AddWithValue("@idProduccion", datos.IdProduccion);
                cmd.Parameters.AddWithValue("@idSubcategoria", datos.SubcategoriaId);

                // MaterialIndex, Material and MaterialCantidad are written as they are, with no
                // null or empty handling.
                cmd.Parameters.AddWithValue("@index", datos.MaterialIndex);
                cmd.Parameters.AddWithValue("@nombre", datos.Material);
                cmd.Parameters.AddWithValue("@cantidad", datos.MaterialCantidad);

                cmd.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Deletes the recovered-material rows for one production and subcategory pair, and returns
        /// nothing to show whether any were found.
        /// </summary>
        public void DeleteMaterialRecuperado(int idProduccion, int idSubcategoria)
        {
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Both conditions are required, so the other recovered materials of the same
                // production stay in place.
                cmd.CommandText = $@"DELETE FROM D_MaterialRecupero 
                                        WHERE DPD_Id = @idProduccion AND ALS_Id = @idSubcategoria";

                cmd.Parameters.AddWithValue("@idProduccion", idProduccion);
                cmd.Parameters.AddWithValue("@idSubcategoria", idSubcategoria);

                cmd.ExecuteNonQuery();
            }
        }

        //Impedimento
        public void EditImpedimento(DigitationContrasteModel datos)
        {
            // Updates a D_Produccion row for a job that records an impediment. It writes the
            // impediment reason, code and two sub-codes along with the crew, user, certificate,
            // date, inspector, observation and present-person fields, matched on datos.Id. Columns
            // not in its SET list, such as the start and end hours and all meter and box data,
            // keep their stored values.
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Like Edit, this statement sets DPD_HoraFinDigitacion and DPD_FechaActualizacion
                // with the server's now(), so both methods stamp the row the same way.
                cmd.CommandText = $@"update D_Produccion set OAC_Id=@cuadrilla,U_Id=@idUser,DNC_Id=@idCertificado,DPD_FechaContraste=@fechaContraste,DPD_InspectorNombreCompleto=@inspectorNombreCompleto,DPD_InspectorNombre=@inspectorNombre,DPD_InspectorApellidos=@inspectorApellido,DPD_InspectorDni=@inspectorDni,DPD_NumeroCertificado=@numeroCertificado, DPD_ObservacionDatosMedidor=@observacionDatosMedidor,DPD_Realizado=@realizado,DPD_Observacion=@observacion,DPD_MotivoNoRealizado=@motivoNoRealizado,DPD_CodigoImpedimento=@codigoImpedimento,DPD_SubCodigoImpedimento1=@subCodigoImpedimento1,DPD_SubCodigoImpedimento2=@subCodigoImpedimento2,DPD_UsuarioPresenteNombre=@usuarioPresenteNombre,DPD_UsuarioPresenteDni=@usuarioPresenteDni,DPD_UsuarioPresenteTipoDni=@usuarioPresenteTipoDni,DPD_UsuarioPresenteParentesco=@usuarioPresenteParentesco,DPD_HoraFinDigitacion=now(),DPD_FechaActualizacion=now() WHERE DPD_Id=@id";

                cmd.Parameters.AddWithValue("@id", datos.Id);

                cmd.Parameters.AddWithValue("@cuadrilla", (datos.PdCuadrilla != string.Empty ? datos.PdCuadrilla : null));
                cmd.Parameters.AddWithValue("@idUser", datos.PdUsuarioRegistradorId);
                // The certificate id and crew go through the same empty-to-null mapping as in
                // Edit, while the user id is passed as it is.
                cmd.Parameters.AddWithValue("@idCertificado", (datos.PdNumeroCertificadoId != string.Empty ? datos.PdNumeroCertificadoId : null));

                // The date handling matches Edit: a parsed date is sent in year/month/day form,
                // and any unparseable, null or empty text sends DBNull.Value.
                if (DateTime.TryParse(datos.PdFechaContraste, out DateTime fecha)) 
                {
                    cmd.Parameters.AddWithValue("@fechaContraste", fecha.ToString("yyyy/MM/dd"));
                }
                else
                {
                    cmd.Parameters.AddWithValue("@fechaContraste", DBNull.Value);
                }

                // These checks compare only with string.Empty. A null value still passes as null,
                // so the outcome is the same as with IsNullOrEmpty.
                cmd.Parameters.AddWithValue("@inspectorNombreCompleto", (datos.PdInspectorNombreCompleto != string.Empty ? datos.PdInspectorNombreCompleto : null));
                cmd.Parameters.AddWithValue("@inspectorNombre", (datos.PdInspectorNombre != string.Empty ? datos.PdInspectorNombre : null));
                cmd.Parameters.AddWithValue("@inspectorApellido", (datos.PdInspectorApellido != string.Empty ? datos.PdInspectorApellido : null));
                cmd.Parameters.AddWithValue("@inspectorDni", (datos.PdInspectorDni != string.Empty ? datos.PdInspectorDni : null));
                cmd.Parameters.AddWithValue("@numeroCertificado", (datos.PdNumeroCertificado != string.Empty ? datos.PdNumeroCertificado : null));
                cmd.Parameters.AddWithValue("@observacionDatosMedidor", (datos.PdObservacionDatosMedidor != string.Empty ? datos.PdObservacionDatosMedidor : null));
                cmd.Parameters.AddWithValue("@realizado", (datos.PdRealizado != string.Empty ? datos.PdRealizado : null));
                cmd.Parameters.AddWithValue("@observacion", (datos.PdObservacion != string.Empty ? datos.PdObservacion : null));
                // The reason for not doing the job and the three impediment codes are written only
                // by this method, not by Edit.
                cmd.Parameters.AddWithValue("@motivoNoRealizado", (datos.PdMotivoNoRealizado != string.Empty ? datos.PdMotivoNoRealizado : null));
                cmd.Parameters.AddWithValue("@codigoImpedimento", (datos.PdImpedimentoCodigo != string.Empty ? datos.PdImpedimentoCodigo : null));
                cmd.Parameters.AddWithValue("@subCodigoImpedimento1", (datos.PdSubCodigoImpedimento1 != string.Empty ? datos.PdSubCodigoImpedimento1 : null));
                cmd.Parameters.AddWithValue("@subCodigoImpedimento2", (datos.PdSubCodigoImpedimento2 != string.Empty ? datos.PdSubCodigoImpedimento2 : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteNombre", (datos.PdUsuarioPresente != string.Empty ? datos.PdUsuarioPresente : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteDni", (datos.PdUsuarioPresenteDni != string.Empty ? datos.PdUsuarioPresenteDni : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteTipoDni", (datos.PdUsuarioPresenteTipoDni != string.Empty ? datos.PdUsuarioPresenteTipoDni : null));
                cmd.Parameters.AddWithValue("@usuarioPresenteParentesco", (datos.PdUsuarioPresenteParentesco != string.Empty ? datos.PdUsuarioPresenteParentesco : null));

                // Any database error propagates to the caller, and the affected row count is
                // discarded.
                cmd.ExecuteNonQuery();
            }
        }

        //Eliminar 
        public void DeleteProduccion(int id)
        {
            // Deletes the D_Produccion row with the given id. An id that matches nothing leaves
            // the table unchanged and raises no error.
            using (MySqlConnection conn = GetConnection())
            using (var cmd = new MySqlCommand())
            {
                conn.Open();

                cmd.Connection = conn;
                // Only DPD_Id is used to filter, so at most the rows with that id are removed by
                // this statement.
                cmd.CommandText = $@"delete FROM D_Produccion WHERE DPD_Id=@id";

                cmd.Parameters.AddWithValue("@id", id);

                // The number of deleted rows is not returned, so callers cannot check whether the
                // id existed.
                cmd.ExecuteNonQuery();
            }
        }

    }
}
