/*
 * Saves contrast-digitization results to MySQL. Add or AddImpedimento writes one D_Produccion row
 * from a DigitationContrasteModel, GetByAdd reads back a DPD_Id for a given DPR_Id, and the
 * material methods write child rows into D_MaterialUtilizado and D_MaterialRecupero under that
 * DPD_Id. Each public method opens its own connection from GetConnection and disposes it on exit,
 * and none of them opens a transaction, so rows written by separate calls are not tied together
 * here. Empty text fields are sent as null, dates parsed from text are reformatted before sending,
 * and the server's NOW() supplies the end and registration stamps. The two Validate methods only
 * report whether a child row already exists; deciding whether to insert is left to the caller.
 */
using System;
using System.ComponentModel.Design;
using System.Data;
using System.Reflection;
using System.Windows;
using SyteZo.Core;
using SyteZo.Models;
using MySql.Data.MySqlClient;

namespace SyteZo.Repositories
{
    public partial class DigitationContrasteRepository : RepositoryBase, IDigitationContrasteRepository
    {
        /// <summary>
        /// Inserts a full D_Produccion row, covering the meter box, the installed meter, the
        /// removed meter, their seals and the person present. DPD_Borrador is always written as 0,
        /// while DPD_HoraFinDigitacion and DPD_Fecha come from the database server's NOW(). Every
        /// failure inside, including ones from the model's property getters, reaches the caller as
        /// an InvalidOperationException that keeps the original exception as its inner exception.
        /// </summary>
        public void Add(DigitationContrasteModel datos)
        {
            // The try covers the reflection dump, opening the connection and executing the
            // command, so an exception from any of these is wrapped by the catch clauses below.
            try
            {

                // Both the connection and the command are disposed when this block ends, even when
                // an exception leaves it.
                using (MySqlConnection conn = GetConnection())
                using (MySqlCommand command = new MySqlCommand())
                {
                    // Writes every public property of the model to the console as "Name: value"
                    // lines before anything touches the database. The model therefore shows up in
                    // the output even when the insert later fails.
                    Type type = datos.GetType();
                    PropertyInfo[] properties = type.GetProperties();
                    foreach (var property in properties)
                    {
                        object value = property.GetValue(datos, null);
                        Console.WriteLine($"{property.Name}: {value}");
                    }
                    // Prints a line of 50 dashes to separate this model dump from the next one.
                    Console.WriteLine(new string('-', 50));

                    // The connection is opened only after the dump, and the command is attached to
                    // it before the text and parameters are set.
                    conn.Open();
                    command.Connection = conn;
                    // The column list and the VALUES list are matched by position, for example
                    // ALM_IdInstalado receives @materialSerieIdInstalado. Adding or removing a
                    // column means changing both lists at the same position and also adding or
                    // removing its AddWithValue call, or the values will go into the wrong
                    // columns. The literal 0 and the two NOW() calls are the only values that do
                    // not come from parameters.
                    command.CommandText = @"
                                            INSERT INTO D_Produccion (
                                                DPR_Id, DSD_Codigo, OAC_Id, U_Id, DNC_Id, 
                                                DPD_FechaContraste, DPD_HoraInicio, DPD_HoraFin, 
                                                DPD_InspectorNombreCompleto, DPD_InspectorNombre, DPD_InspectorApellidos, DPD_InspectorDni, 
                                                DPD_AsistenteNombreCompleto, DPD_AsistenteNombre, DPD_AsistenteApellidos, DPD_AsistenteDni, 
                                                DPD_NumeroCertificado, 

                                                DPD_UbicacionCajaPortamedidor, DPD_EstadoCajaPortamedidor, DPD_TipoCajaPortamedidor, 
                                                DPD_PrecintoCajaPortamedidor, DPD_ProteccionCajaPortamedidor, 

                                                DPD_MarcaInstalado, DPD_MarcaInstaladoAbreviatura, 
                                                DPD_ModeloInstalado, DPD_TensionInstalado, DPD_ClaseInstalado, DPD_HilosInstalado, DPD_CorrienteMinInstalado, DPD_CorrienteMaxInstalado, 
                                                DPD_FaseInstalado, DPD_SerieInstalado,  ALM_IdInstalado, DPD_AnioFabricacionInstalado,
                                                DPD_LecturaInstalado,

                                                DPD_PrecintoTipoInstalado, DPD_PrecintoColorInstalado,
                                                DPD_PrecintoInstalado1, DPD_PrecintoInstalado2, DPD_PrecintoInstalado3, 

                                                DPD_MarcaRetirado, DPD_MarcaRetiradoAbreviatura,  
                                                DPD_ModeloRetirado, DPD_TensionRetirado, DPD_ClaseRetirado, DPD_HilosRetirado, DPD_CorrienteMinRetirado, DPD_CorrienteMaxRetirado, 
                                                DPD_FaseRetirado, DPD_SerieRetirado, DPD_AnioFabricacionRetirado,
                                                DPD_LecturaRetirado, 

                                                DPD_PrecintoTipoRetirado, DPD_PrecintoColorRetirado,
                                                DPD_PrecintoRetirado1, DPD_PrecintoRetirado2, DPD_PrecintoRetirado3, 
                                                
                                                DPD_ObservacionDatosMedidor, DPD_Realizado, DPD_Observacion, 
                                                DPD_UsuarioPresenteNombre, DPD_UsuarioPresenteTipoDni, DPD_UsuarioPresenteDni, 
                                                DPD_UsuarioPresenteParentesco, DPD_Borrador, DPD_HoraInicioDigitacion, DPD_HoraFinDigitacion, 
                                                DPD_Fecha
                                            ) VALUES (
                                                @idSuministro, @codigoImport, @cuadrilla, @idUser, @idCertificado, 
                                                @fechaContraste, @horaInicio, @horaFin, 
                                                @inspectorNombreCompleto, @inspectorNombre, @inspectorApellido, @inspectorDni, 
                                                @asistenteNombreCompleto, @asistenteNombre, @asistenteApellido, @asistenteDni, 

                                                @numeroCertificado, 


                                                @ubicacionCajaPortamedidor, @estadoCajaPortamedidor, @tipoCajaPortamedidor, 
                                                @precintoCajaPortamedidor, @proteccionCajaPortamedidor, 

                                                @marcaInstalado, @marcaInstaladoAbreviatura,
                                                @modeloInstalado,@tensionInstalado,@claseInstalado,@hilosInstalado,@corrienteMinInstalado,@corrienteMaxInstalado,
                                                @faseInstalado, @serieInstalado, @materialSerieIdInstalado, @anioFabricacionInstalado, 
                                                @lecturaInstalado, 

                                                @precintoTipoInstalado, @precintoColorInstalado,
                                                @precintoInstalado1, @precintoInstalado2, @precintoInstalado3, 

                                                @marcaRetirado, @marcaRetiradoAbreviatura,
                                                @modeloRetirado,@tensionRetirado,@claseRetirado,@hilosRetirado,@corrienteMinRetirado,@corrienteMaxRetirado,
                                                @faseRetirado, @serieRetirado, @anioFabricacionRetirado, 
                                                @lecturaRetirado, 

                                                @precintoTipoRetirado, @precintoColorRetirado,
                                                @precintoRetirado1, @precintoRetirado2, @precintoRetirado3, 

                                                @observacionDatosMedidor, @realizado, @observacion, 
                                                @usuarioPresenteNombre, @usuarioPresenteTipoDni, @usuarioPresenteDni, 
                                                @usuarioPresenteParentesco, 0, @horaInicioDigitacion, NOW(), 
                                                NOW()
                                            )";

                    // The supplier id, import code and registering user are passed as they are,
                    // with no empty check or conversion.
                    command.Parameters.AddWithValue("@idSuministro", datos.PdSuministroId);
                    command.Parameters.AddWithValue("@codigoImport", datos.PdCodigoImport);
                    // Only an exact empty string is turned into null here. A null crew value stays
                    // null, and a value made only of spaces is kept as it is.
                    command.Parameters.AddWithValue("@cuadrilla", datos.PdCuadrilla != string.Empty ? datos.PdCuadrilla : null);
                    command.Parameters.AddWithValue("@idUser", datos.PdUsuarioRegistradorId);
                    // The certificate id follows the same rule: "" becomes null and any other
                    // value, null included, passes through unchanged.
                    command.Parameters.AddWithValue("@idCertificado", datos.PdNumeroCertificadoId != string.Empty ? datos.PdNumeroCertificadoId : null);
                    // TryParse uses the current culture, so the accepted input layout depends on
                    // the machine's regional settings. Text that cannot be parsed, null or empty
                    // included, stores a database null instead of raising an error.
                    bool isConverted = DateTime.TryParse(datos.PdFechaContraste, out DateTime fechaContraste);
                    if (isConverted)
                    {
                        // The date is sent as text, with the time part dropped. In a custom .NET
                        // format the "/" is replaced by the current culture's date separator, so
                        // the exact text sent depends on that setting.
                        command.Parameters.AddWithValue("@fechaContraste", fechaContraste.ToString("yyyy/MM/dd"));
                    }
                    else
                    {
                        // DBNull.Value is used here, whereas the text fields below pass a plain C#
                        // null for empty values.
                        command.Parameters.AddWithValue("@fechaContraste", DBNull.Value);
                    }

                    // From here on every text field uses IsNullOrEmpty, so both null and "" give a
                    // null parameter, while whitespace-only text is stored as typed.
                    command.Parameters.AddWithValue("@horaInicio", !string.IsNullOrEmpty(datos.PdHoraInicio) ? datos.PdHoraInicio : null);
                    command.Parameters.AddWithValue("@horaFin", !string.IsNullOrEmpty(datos.PdHoraFin) ? datos.PdHoraFin : null);
                    command.Parameters.AddWithValue("@inspectorNombreCompleto", !string.IsNullOrEmpty(datos.PdInspectorNombreCompleto) ? datos.PdInspectorNombreCompleto : null);
                    command.Parameters.AddWithValue("@inspectorNombre", !string.IsNullOrEmpty(datos.PdInspectorNombre) ? datos.PdInspectorNombre : null);
                    command.Parameters.AddWithValue("@inspectorApellido", !string.IsNullOrEmpty(datos.PdInspectorApellido) ? datos.PdInspectorApellido : null);
                    command.Parameters.AddWithValue("@inspectorDni", !string.IsNullOrEmpty(datos.PdInspectorDni) ? datos.PdInspectorDni : null);
                    command.Parameters.AddWithValue("@asistenteNombreCompleto", !string.IsNullOrEmpty(datos.PdAsistenteNombreCompleto) ? datos.PdAsistenteNombreCompleto : null);
                    command.Parameters.AddWithValue("@asistenteNombre", !string.IsNullOrEmpty(datos.PdAsistenteNombre) ? datos.PdAsistenteNombre : null);
                    command.Parameters.AddWithValue("@asistenteApellido", !string.IsNullOrEmpty(datos.PdAsistenteApellido) ? datos.PdAsistenteApellido : null);
                    command.Parameters.AddWithValue("@asistenteDni", !string.IsNullOrEmpty(datos.PdAsistenteDni) ? datos.PdAsistenteDni : null);
                    command.Parameters.AddWithValue("@numeroCertificado", !string.IsNullOrEmpty(datos.PdNumeroCertificado) ? datos.PdNumeroCertificado : null);

                    // Meter box fields: location, state, type, seal and protection, each stored as
                    // null when left empty.
                    command.Parameters.AddWithValue("@ubicacionCajaPortamedidor", !string.IsNullOrEmpty(datos.PdUbicacionCajaPortamedidor) ? datos.PdUbicacionCajaPortamedidor : null);
                    command.Parameters.AddWithValue("@estadoCajaPortamedidor", !string.IsNullOrEmpty(datos.PdEstadoCajaPortamedidor) ? datos.PdEstadoCajaPortamedidor : null);
                    command.Parameters.AddWithValue("@tipoCajaPortamedidor", !string.IsNullOrEmpty(datos.PdTipoCajaPortamedidor) ? datos.PdTipoCajaPortamedidor : null);
                    command.Parameters.AddWithValue("@precintoCajaPortamedidor", !string.IsNullOrEmpty(datos.PdPrecintoCajaPortamedidor) ? datos.PdPrecintoCajaPortamedidor : null);
                    command.Parameters.AddWithValue("@proteccionCajaPortamedidor", !string.IsNullOrEmpty(datos.PdProteccionCajaPortamedidor) ? datos.PdProteccionCajaPortamedidor : null);

                    // Installed-meter block. All values, including tension, currents, year of
                    // manufacture and reading, are sent as strings, and any conversion to numbers
                    // is left to the column types on the server.
                    command.Parameters.AddWithValue("@marcaInstalado", !string.IsNullOrEmpty(datos.PdMarcaInstalado) ? datos.PdMarcaInstalado : null);
                    command.Parameters.AddWithValue("@marcaInstaladoAbreviatura", !string.IsNullOrEmpty(datos.PdMarcaInstaladoAbreviatura) ? datos.PdMarcaInstaladoAbreviatura : null);
                    command.Parameters.AddWithValue("@modeloInstalado", !string.IsNullOrEmpty(datos.PdModeloInstalado) ? datos.PdModeloInstalado : null);
                    command.Parameters.AddWithValue("@tensionInstalado", !string.IsNullOrEmpty(datos.PdTensionInstalado) ? datos.PdTensionInstalado : null);
                    command.Parameters.AddWithValue("@claseInstalado", !string.IsNullOrEmpty(datos.PdClaseInstalado) ? datos.PdClaseInstalado : null);
                    command.Parameters.AddWithValue("@hilosInstalado", !string.IsNullOrEmpty(datos.PdHilosInstalado) ? datos.PdHilosInstalado : null);
                    command.Parameters.AddWithValue("@corrienteMinInstalado", !string.IsNullOrEmpty(datos.PdCorrienteMinInstalado) ? datos.PdCorrienteMinInstalado : null);
                    command.Parameters.AddWithValue("@corrienteMaxInstalado", !string.IsNullOrEmpty(datos.PdCorrienteMaxInstalado) ? datos.PdCorrienteMaxInstalado : null);
                    command.Parameters.AddWithValue("@faseInstalado", !string.IsNullOrEmpty(datos.PdFaseInstalado) ? datos.PdFaseInstalado : null);
                    command.Parameters.AddWithValue("@serieInstalado", !string.IsNullOrEmpty(datos.PdSerieInstalado) ? datos.PdSerieInstalado : null);
                    // This material series id feeds the ALM_IdInstalado column. The removed-meter
                    // block below has no matching column.
                    command.Parameters.AddWithValue("@materialSerieIdInstalado", !string.IsNullOrEmpty(datos.PdMaterialSerieIdInstalado) ? datos.PdMaterialSerieIdInstalado : null);
                    command.Parameters.AddWithValue("@anioFabricacionInstalado", !string.IsNullOrEmpty(datos.PdAnioFabricacionInstalado) ? datos.PdAnioFabricacionInstalado : null);
                    command.Parameters.AddWithValue("@lecturaInstalado", !string.IsNullOrEmpty(datos.PdLecturaInstalado) ? datos.PdLecturaInstalado : null);

                    command.Parameters.AddWithValue("@precintoTipoInstalado", !string.IsNullOrEmpty(datos.PdPrecintoTipoInstalado) ? datos.PdPrecintoTipoInstalado : null);
                    command.Parameters.AddWithValue("@precintoColorInstalado", !string.IsNullOrEmpty(datos.PdPrecintoColorInstalado) ? datos.PdPrecintoColorInstalado : null);
                    command.Parameters.AddWithValue("@precintoInstalado1", !string.IsNullOrEmpty(datos.PdPrecintoInstalado1) ? datos.PdPrecintoInstalado1 : null);
                    command.Parameters.AddWithValue("@precintoInstalado2", !string.IsNullOrEmpty(datos.PdPrecintoInstalado2) ? datos.PdPrecintoInstalado2 : null);
                    command.Parameters.AddWithValue("@precintoInstalado3", !string.IsNullOrEmpty(datos.PdPrecintoInstalado3) ? datos.PdPrecintoInstalado3 : null);

                    // Removed-meter block, parallel to the installed one but without a material
                    // id, followed by its seal type, color and three seal numbers.
                    command.Parameters.AddWithValue("@marcaRetirado", !string.IsNullOrEmpty(datos.PdMarcaRetirado) ? datos.PdMarcaRetirado : null);
                    command.Parameters.AddWithValue("@marcaRetiradoAbreviatura", !string.IsNullOrEmpty(datos.PdMarcaRetiradoAbreviatura) ? datos.PdMarcaRetiradoAbreviatura : null);
                    command.Parameters.AddWithValue("@modeloRetirado", !string.IsNullOrEmpty(datos.PdModeloRetirado) ? datos.PdModeloRetirado : null);
                    command.Parameters.AddWithValue("@tensionRetirado", !string.IsNullOrEmpty(datos.PdTensionRetirado) ? datos.PdTensionRetirado : null);
                    command.Parameters.AddWithValue("@claseRetirado", !string.IsNullOrEmpty(datos.PdClaseRetirado) ? datos.PdClaseRetirado : null);
                    command.Parameters.AddWithValue("@hilosRetirado", !string.IsNullOrEmpty(datos.PdHilosRetirado) ? datos.PdHilosRetirado : null);
                    command.Parameters.AddWithValue("@corrienteMinRetirado", !string.IsNullOrEmpty(datos.PdCorrienteMinRetirado) ? datos.PdCorrienteMinRetirado : null);
                    command.Parameters.AddWithValue("@corrienteMaxRetirado", !string.IsNullOrEmpty(datos.PdCorrienteMaxRetirado) ? datos.PdCorrienteMaxRetirado : null);
                    command.Parameters.AddWithValue("@faseRetirado", !string.IsNullOrEmpty(datos.PdFaseRetirado) ? datos.PdFaseRetirado : null);
                    command.Parameters.AddWithValue("@serieRetirado", !string.IsNullOrEmpty(datos.PdSerieRetirado) ? datos.PdSerieRetirado : null);
                    command.Parameters.AddWithValue("@anioFabricacionRetirado", !string.IsNullOrEmpty(datos.PdAnioFabricacionRetirado) ? datos.PdAnioFabricacionRetirado : null);
                    command.Parameters.AddWithValue("@lecturaRetirado", !string.IsNullOrEmpty(datos.PdLecturaRetirado) ? datos.PdLecturaRetirado : null);
                    command.Parameters.AddWithValue("@precintoTipoRetirado", !string.IsNullOrEmpty(datos.PdPrecintoTipoRetirado) ? datos.PdPrecintoTipoRetirado : null);
                    command.Parameters.AddWithValue("@precintoColorRetirado", !string.IsNullOrEmpty(datos.PdPrecintoColorRetirado) ? datos.PdPrecintoColorRetirado : null);
                    command.Parameters.AddWithValue("@precintoRetirado1", !string.IsNullOrEmpty(datos.PdPrecintoRetirado1) ? datos.PdPrecintoRetirado1 : null);
                    command.Parameters.AddWithValue("@precintoRetirado2", !string.IsNullOrEmpty(datos.PdPrecintoRetirado2) ? datos.PdPrecintoRetirado2 : null);
                    command.Parameters.AddWithValue("@precintoRetirado3", !string.IsNullOrEmpty(datos.PdPrecintoRetirado3) ? datos.PdPrecintoRetirado3 : null);

                    // Closing block: observations, the realized flag, and the name, document type,
                    // document number and relationship of the person present.
                    command.Parameters.AddWithValue("@observacionDatosMedidor", !string.IsNullOrEmpty(datos.PdObservacionDatosMedidor) ? datos.PdObservacionDatosMedidor : null);
                    command.Parameters.AddWithValue("@realizado", !string.IsNullOrEmpty(datos.PdRealizado) ? datos.PdRealizado : null);
                    command.Parameters.AddWithValue("@observacion", !string.IsNullOrEmpty(datos.PdObservacion) ? datos.PdObservacion : null);
                    // The value for @usuarioPresenteNombre is read from PdUsuarioPresente.
                    command.Parameters.AddWithValue("@usuarioPresenteNombre", !string.IsNullOrEmpty(datos.PdUsuarioPresente) ? datos.PdUsuarioPresente : null);
                    command.Parameters.AddWithValue("@usuarioPresenteTipoDni", !string.IsNullOrEmpty(datos.PdUsuarioPresenteTipoDni) ? datos.PdUsuarioPresenteTipoDni : null);
                    command.Parameters.AddWithValue("@usuarioPresenteDni", !string.IsNullOrEmpty(datos.PdUsuarioPresenteDni) ? datos.PdUsuarioPresenteDni : null);
                    command.Parameters.AddWithValue("@usuarioPresenteParentesco", !string.IsNullOrEmpty(datos.PdUsuarioPresenteParentesco) ? datos.PdUsuarioPresenteParentesco : null);

                    // The start-of-digitization time comes from the model when it parses.
                    // Otherwise the client's local clock at this moment is used, so the column is
                    // never left null.
                    if (DateTime.TryParse(datos.PdHoraInicioDigitacion, out DateTime horaInicio))
                    {
                        // The format keeps the date together with a 24-hour time down to the
                        // second, because this column stores a full timestamp and not just a date.
                        command.Parameters.AddWithValue("@horaInicioDigitacion", horaInicio.ToString("yyyy/MM/dd HH:mm:ss"));
                    }
                    else
                    {
                        // The start value here comes from the client's clock, while the end value
                        // DPD_HoraFinDigitacion comes from the server's NOW(). A clock difference
                        // between the two machines shows up directly in their gap.
                        DateTime now = DateTime.Now;
                        command.Parameters.AddWithValue("@horaInicioDigitacion", now.ToString("yyyy/MM/dd HH:mm:ss"));
                    }

                    // The affected-row count is not checked, and no generated id is read back.
                    // GetByAdd is the shown way to get a DPD_Id for a DPR_Id.
                    command.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                // The MySqlException clause has to come before the general one; C# rejects a catch
                // that follows one for a base type. Its message names a database error and keeps
                // the driver text.
                throw new InvalidOperationException("Error de base de datos al registrar la salida: " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Every other exception, for example from reflection or parameter setup, is
                // wrapped the same way with a general message.
                throw new InvalidOperationException("Error al registrar la salida: " + ex.Message, ex);
            }
        }


        /// <summary>
        /// Looks up the DPD_Id stored in D_Produccion for a supplier id held in DPR_Id. It returns
        /// -1 when no row matches.
        /// </summary>
        public int GetByAdd(int _idSuministro)
        {
            // -1 is the not-found result, because real ids are expected to be positive database
            // keys.
            int idProduccion = -1;

            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {

                conn.Open();
                command.Connection = conn;
                // The alias Id is the name the reader looks up below, so it must change together
                // with the reader["Id"] lookup. Several rows can share a DPR_Id, and with no ORDER
                // BY the row returned first is not defined.
                command.CommandText = "SELECT DPD_Id AS Id FROM D_Produccion WHERE DPR_Id=@idSuministro";
                // The integer argument is assigned to a parameter declared as VarChar, so the
                // driver sends it as text to compare against DPR_Id.
                command.Parameters.Add("@idSuministro", MySqlDbType.VarChar).Value = _idSuministro;

                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is read. Any further matches are ignored, and with no
                    // rows the method keeps -1.
                    if (reader.Read())
                    {
                        // The direct cast requires the column to come back as a boxed int. A value
                        // of another numeric type or a database null would throw
                        // InvalidCastException here.
                        idProduccion = (int)reader["Id"];
                    }
                }
            }

            return idProduccion;
        }
        /// <summary>
        /// Inserts one D_MaterialUtilizado row linking a material and quantity to a production
        /// record. The caller must first set datos.IdProduccion to the parent DPD_Id, for example
        /// the value GetByAdd returned. There is no try/catch, so driver exceptions reach the
        /// caller unwrapped.
        /// </summary>
        public void AddMaterialesUtilizados(DigitationContrasteModel datos)
        {

            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {

                conn.Open();
                command.Connection = conn;
                // DMU_Fecha is stamped by the server's NOW() and not by the model.
                command.CommandText = @"
                                            INSERT INTO D_MaterialUtilizado (
                                                DPD_Id, 
                                                ALM_Id, DMU_Cantidad, DMU_Tipo, 
                                                DMU_Fecha
                                            ) VALUES (
                                                @idProduccion, @idMaterial, @cantidad, @tipo, 
                                                NOW()
                                            )";

                // The values are passed as they are, with no null or empty mapping.
                // ValidateAddMaterialUtilizado is what can detect an existing pair beforehand,
                // because this insert itself does not check for one.
                command.Parameters.AddWithValue("@idProduccion", datos.IdProduccion);
                command.Parameters.AddWithValue("@idMaterial", datos.MaterialId);
                command.Parameters.AddWithValue("@cantidad", datos.MaterialCantidad);
                command.Parameters.AddWithValue("@tipo", datos.MaterialTipo);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true when D_MaterialUtilizado already holds a row for this production id and
        /// material id, and false when none does. It only reads; nothing is inserted here.
        /// </summary>
        public bool ValidateAddMaterialUtilizado(int IdProduccion, int IdMaterial)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                conn.Open();
                command.Connection = conn;
                // SELECT * is used only to test whether a row exists. Which columns come back does
                // not matter, as long as at least one row is returned.
                command.CommandText = "SELECT * FROM D_MaterialUtilizado WHERE DPD_Id=@idProduccion AND ALM_Id=@idMaterial";
                command.Parameters.Add("@idProduccion", MySqlDbType.VarChar).Value = IdProduccion;
                command.Parameters.Add("@idMaterial", MySqlDbType.VarChar).Value = IdMaterial;
                // ExecuteScalar returns null only when the query yields no rows. A matching row
                // whose first column were null would come back as DBNull.Value and still count as
                // true.
                return command.ExecuteScalar() == null ? false : true;
            }
        }

        /// <summary>
        /// Inserts one D_MaterialRecupero row for a production record, identified by a subcategory
        /// id plus the material's index, name and quantity. As with the used-materials insert,
        /// IdProduccion must already be set and exceptions are not wrapped.
        /// </summary>
        public void AddMaterialesRecupero(DigitationContrasteModel datos)
        {

            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                conn.Open();
                command.Connection = conn;
                // DMR_Fecha is set by the server. DMR_Index and DMR_Nombre come from MaterialIndex
                // and Material on the model.
                command.CommandText = @"
                                            INSERT INTO D_MaterialRecupero (
                                                DPD_Id, ALS_Id, 
                                                DMR_Index, DMR_Nombre, DMR_Cantidad, 
                                                DMR_Fecha 
                                            ) VALUES (
                                                @idProduccion, @idSubcategoria, 
                                                @index, @nombre, @cantidad, 
                                                NOW()
                                            )";

                command.Parameters.AddWithValue("@idProduccion", datos.IdProduccion);
                command.Parameters.AddWithValue("@idSubcategoria", datos.SubcategoriaId);
                command.Parameters.AddWithValue("@index", datos.MaterialIndex);
                command.Parameters.AddWithValue("@nombre", datos.Material);
                command.Parameters.AddWithValue("@cantidad", datos.MaterialCantidad);

                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Reports whether D_MaterialRecupero already has a row for this production id and
        /// subcategory id. It matches on ALS_Id, the same column AddMaterialesRecupero fills from
        /// SubcategoriaId.
        /// </summary>
        public bool ValidateAddMaterialRecupero(int IdProduccion, int IdSubcategoria)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                conn.Open();
                command.Connection = conn;
                // Both integer arguments are sent through parameters declared as VarChar, in the
                // same way as in ValidateAddMaterialUtilizado.
                command.CommandText = "SELECT * FROM D_MaterialRecupero WHERE DPD_Id=@idProduccion AND ALS_Id=@idSubcategoria";
                command.Parameters.Add("@idProduccion", MySqlDbType.VarChar).Value = IdProduccion;
                command.Parameters.Add("@idSubcategoria", MySqlDbType.VarChar).Value = IdSubcategoria;
                // true means one or more rows exist; the number of rows is not counted.
                return command.ExecuteScalar() == null ? false : true;
            }
        }
        /// <summary>
        /// Helper that adds a parameter and replaces a C# null with DBNull.Value, so the null is
        /// sent explicitly as a database null.
        /// </summary>
        private void AddParameter(MySqlCommand command, String paramName, Object value)
        {
            command.Parameters.AddWithValue(paramName, value ?? DBNull.Value);
        }
        /// <summary>
        /// Inserts a D_Produccion row for a visit that ended in an impediment. It fills the reason
        /// not done, the impediment code and the two sub-codes, and it leaves out the meter box,
        /// the meter, the seal columns, DPD_HoraInicio and DPD_HoraFin. Like Add, it writes
        /// DPD_Borrador as 0 and takes the end and registration times from NOW(), but it has no
        /// try/catch, so exceptions arrive unwrapped.
        /// </summary>
        public void AddImpedimento(DigitationContrasteModel datos)
        {
            using (MySqlConnection conn = GetConnection())
            using (MySqlCommand command = new MySqlCommand())
            {
                // This console line is printed before the connection is opened, so it appears even
                // when opening fails.
                Console.WriteLine("entra modelo 1");
                conn.Open();
                command.Connection = conn;
                // This is a single-line statement whose column and VALUES lists are matched by
                // position, like the one in Add. Its last three values are 0,
                // @horaInicioDigitacion and two server NOW() calls.
                command.CommandText = @"insert into D_Produccion (DPR_Id, DSD_Codigo, OAC_Id, U_Id, DNC_Id, DPD_FechaContraste, DPD_InspectorNombreCompleto, DPD_InspectorNombre, DPD_InspectorApellidos, DPD_InspectorDni,DPD_NumeroCertificado, DPD_ObservacionDatosMedidor,DPD_Realizado,DPD_Observacion,DPD_MotivoNoRealizado,DPD_CodigoImpedimento,DPD_SubCodigoImpedimento1,DPD_SubCodigoImpedimento2,DPD_UsuarioPresenteNombre,DPD_UsuarioPresenteTipoDni,DPD_UsuarioPresenteDni,DPD_UsuarioPresenteParentesco,DPD_Borrador,DPD_HoraInicioDigitacion,DPD_HoraFinDigitacion,DPD_Fecha) values (@idSuministro,@codigoImport,@cuadrilla,@idUser,@idCertificado,@fechaContraste, @inspectorNombreCompleto, @inspectorNombre, @inspectorApellido,@inspectorDni,@numeroCertificado,@observacionDatosMedidor,@realizado,@observacion,@motivoNoRealizado,@codigoImpedimento,@subCodigoImpedimento1,@subCodigoImpedimento2,@usuarioPresenteNombre,@usuarioPresenteTipoDni,@usuarioPresenteDni,@usuarioPresenteParentesco,0,@horaInicioDigitacion,now(),now())";

                command.Parameters.AddWithValue("@idSuministro", datos.PdSuministroId);
                command.Parameters.AddWithValue("@codigoImport", datos.PdCodigoImport);
                // The id fields get the same treatment as in Add: supplier, import code and user
                // are passed as they are, and "" becomes null for crew and certificate id.
                command.Parameters.AddWithValue("@cuadrilla", datos.PdCuadrilla != string.Empty ? datos.PdCuadrilla : null);
                command.Parameters.AddWithValue("@idUser", datos.PdUsuarioRegistradorId);
                command.Parameters.AddWithValue("@idCertificado", datos.PdNumeroCertificadoId != string.Empty ? datos.PdNumeroCertificadoId : null);
                bool isConverted = DateTime.TryParse(datos.PdFechaContraste, out DateTime fechaContraste);
                if (isConverted)
                {
                    command.Parameters.AddWithValue("@fechaContraste", fechaContraste.ToString("yyyy/MM/dd"));
                }
                else
                {
                    command.Parameters.AddWithValue("@fechaContraste", DBNull.Value);
                }
                // This method checks only for an exact "" instead of using IsNullOrEmpty. For
                // strings the stored result is the same either way, because a null passes through
                // as null, and whitespace-only text is kept in both methods.
                command.Parameters.AddWithValue("@inspectorNombreCompleto", datos.PdInspectorNombreCompleto != string.Empty ? datos.PdInspectorNombreCompleto : null);
                command.Parameters.AddWithValue("@inspectorNombre", datos.PdInspectorNombre != string.Empty ? datos.PdInspectorNombre : null);
                command.Parameters.AddWithValue("@inspectorApellido", datos.PdInspectorApellido != string.Empty ? datos.PdInspectorApellido : null);
                command.Parameters.AddWithValue("@inspectorDni", datos.PdInspectorDni != string.Empty ? datos.PdInspectorDni : null);
                command.Parameters.AddWithValue("@numeroCertificado", datos.PdNumeroCertificado != string.Empty ? datos.PdNumeroCertificado : null);
                command.Parameters.AddWithValue("@observacionDatosMedidor", datos.PdObservacionDatosMedidor != string.Empty ? datos.PdObservacionDatosMedidor : null);
                command.Parameters.AddWithValue("@realizado", datos.PdRealizado != string.Empty ? datos.PdRealizado : null);
                command.Parameters.AddWithValue("@observacion", datos.PdObservacion != string.Empty ? datos.PdObservacion : null);
                // The three impediment values and the reason not done exist only in this insert.
                // Add never writes them, so they are null in rows created by Add, unless the table
                // gives those columns defaults.
                command.Parameters.AddWithValue("@motivoNoRealizado", datos.PdMotivoNoRealizado != string.Empty ? datos.PdMotivoNoRealizado : null);
                command.Parameters.AddWithValue("@codigoImpedimento", datos.PdImpedimentoCodigo != string.Empty ? datos.PdImpedimentoCodigo : null);
                command.Parameters.AddWithValue("@subCodigoImpedimento1", datos.PdSubCodigoImpedimento1 != string.Empty ? datos.PdSubCodigoImpedimento1 : null);
                command.Parameters.AddWithValue("@subCodigoImpedimento2", datos.PdSubCodigoImpedimento2 != string.Empty ? datos.PdSubCodigoImpedimento2 : null);
                command.Parameters.AddWithValue("@usuarioPresenteNombre", datos.PdUsuarioPresente != string.Empty ? datos.PdUsuarioPresente : null);
                command.Parameters.AddWithValue("@usuarioPresenteTipoDni", datos.PdUsuarioPresenteTipoDni != string.Empty ? datos.PdUsuarioPresenteTipoDni : null);
                command.Parameters.AddWithValue("@usuarioPresenteDni", datos.PdUsuarioPresenteDni != string.Empty ? datos.PdUsuarioPresenteDni : null);
                command.Parameters.AddWithValue("@usuarioPresenteParentesco", datos.PdUsuarioPresenteParentesco != string.Empty ? datos.PdUsuarioPresenteParentesco : null);

                // The same fallback as in Add: unparseable or missing start text takes the
                // client's current local time, formatted with a 24-hour clock.
                if (DateTime.TryParse(datos.PdHoraInicioDigitacion, out DateTime horaInicio))
                {
                    command.Parameters.AddWithValue("@horaInicioDigitacion", horaInicio.ToString("yyyy/MM/dd HH:mm:ss"));
                }
                else
                {
                    DateTime now = DateTime.Now;
                    command.Parameters.AddWithValue("@horaInicioDigitacion", now.ToString("yyyy/MM/dd HH:mm:ss"));
                }

                // The affected-row count is not checked, and no generated id is returned. The row
                // can be found afterwards by its DPR_Id through GetByAdd.
                command.ExecuteNonQuery();
            }
        }
    }
}
