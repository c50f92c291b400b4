/*
 * Checks the serials typed into the three installed-seal boxes of the contrast registration window
 * and, when needed, moves a serial's warehouse assignment to the inspector of the record being
 * edited. Each LostFocus handler first rejects a serial equal to one of the other two boxes. It
 * then checks the serial through myRepository against the project's warehouse, its technician
 * assignment and existing production records, and copies it into the matching datosProduccion
 * field only once it passes. A confirmed reassignment writes an outgoing and an incoming stock
 * movement, relinks the serial to the new movement and reruns the same handler so the serial is
 * checked again. validateItemMedidorRetirado separately shows or hides the error labels of the
 * removed-meter fields, up to a given field position.
 */
using SyteZo.Models;
using SyteZo.ViewModel;
using System;
using System.Security.Policy;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Runs when box #1 loses focus, and also calls itself with null arguments after a
        /// completed reassignment; it never reads sender or e, so those nulls are harmless.
        /// datosProduccion.PdPrecintoInstalado1 ends up holding the trimmed upper-case serial only
        /// on the "No reasignar" path. Every rejection clears both the box and that field, so an
        /// empty model value means the box holds nothing accepted. The handler shares
        /// datosProduccion, myRepository, loadInit, IdProyecto, IdCliente, IdRegistroProduccion and
        /// IdUser with the rest of the window class.
        /// </summary>
        private void txtPrecintoInstalado1_LostFocus(object sender, RoutedEventArgs e)
        {
            // Duplicates are compared trimmed and upper-cased, the same form that gets stored
            // further down. On a match the field is cleared without any database lookup.
            if (txtPrecintoInstalado1.Text.Length > 0 && txtPrecintoInstalado2.Text.Length > 0 && txtPrecintoInstalado1.Text.Trim().ToUpper() == txtPrecintoInstalado2.Text.Trim().ToUpper())
            {
                // While loadInit is set, the alert is skipped but the box and the model value are
                // still cleared, so a duplicate seen during that phase is dropped without a
                // prompt.
                if (!loadInit) MessageBox.Show("Serie de precinto #1 NO DEBE SER IGUAL a la serie de precinto #2.", "Alerta");
                txtPrecintoInstalado1.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado1 = string.Empty;
            }
            else if (txtPrecintoInstalado1.Text.Length > 0 && txtPrecintoInstalado3.Text.Length > 0 && txtPrecintoInstalado1.Text.Trim().ToUpper() == txtPrecintoInstalado3.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #1 NO DEBE SER IGUAL a la serie de precinto #3.", "Alerta");
                txtPrecintoInstalado1.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado1 = string.Empty;
            }
            else
            {
                // Skips every lookup when the model already holds exactly the box text. After a
                // serial is accepted, both hold the same normalized string, so leaving the box
                // again without editing does nothing. Typing "ab1 " over an accepted "AB1" makes
                // them differ, so the serial is checked again.
                if (datosProduccion.PdPrecintoInstalado1 != txtPrecintoInstalado1.Text)
                {
                    // Cleared before any check, so every exit below except the "No reasignar"
                    // branch leaves the model empty. The accepted value is written back only at
                    // the very end.
                    datosProduccion.PdPrecintoInstalado1 = string.Empty;
                    if (txtPrecintoInstalado1.Text != string.Empty)
                    {
                        // Normalizes the box itself, so the lookups, the alert texts and the
                        // unchanged-value comparison on the next focus loss all work with the
                        // trimmed upper-case form.
                        txtPrecintoInstalado1.Text = txtPrecintoInstalado1.Text.Trim().ToUpper();
                        // The same material id string is sent to the warehouse and assignment
                        // lookups and parsed to an int for GetBySalidaSerie. Changing it here
                        // changes all of those queries together.
                        string materialId = "29";
                        // First gate: the serial must be registered in the warehouse of IdProyecto
                        // for this material. If it is not, the alert further down fires and both
                        // the box and the field are emptied.
                        if (myRepository.ValidateSerieAlmacen(txtPrecintoInstalado1.Text, IdProyecto, materialId))
                        {
                            // Second gate: finds the technician who currently holds the serial
                            // within IdCliente. A null result, or an Id of 0 or less, counts as
                            // unassigned and is refused with the "P1" alert.
                            DigitationContrasteModel datosAsignacion = myRepository.ValidateSerieAsignada(txtPrecintoInstalado1.Text, IdCliente, materialId);
                            if (datosAsignacion != null && datosAsignacion.Id > 0)
                            {
                                // flag is true when the holder's Id, turned into a string, differs
                                // from datosProduccion.PdInspectorId. A holder Id 15 against
                                // PdInspectorId "15" gives false; against "7" it gives true.
                                Boolean flag = false;
                                if (datosProduccion.PdInspectorId != datosAsignacion.Id.ToString())
                                {
                                    flag = true;
                                }
                                Console.WriteLine("datosProduccion.PdInspectorId " + datosProduccion.PdInspectorId);
                                Console.WriteLine("idTecnicoAsignado " + datosAsignacion.Id);
                                // excecute decides whether the reassignment branch runs. It is set
                                // only when the holder differs from the record's inspector and the
                                // serial is either unused in production or used by this very
                                // record.
                                Boolean excecute = false;

                                // Third gate: looks for a production record that already lists the
                                // serial as an installed seal for IdCliente. A non-null result
                                // means the serial is in use somewhere.
                                DigitationContrasteModel isExistingBySerieProduccion = myRepository.ValidateSerieProduccionPrecintoInstalado(txtPrecintoInstalado1.Text, IdCliente);
                                if (isExistingBySerieProduccion != null)
                                {
                                    Console.WriteLine("serie precinto Utilizada");
                                    // A record other than IdRegistroProduccion already uses the
                                    // serial. The serial is refused with that record's Suministro
                                    // in the alert, and the handler returns at once without
                                    // offering a reassignment.
                                    if (isExistingBySerieProduccion?.Id != IdRegistroProduccion)
                                    {
                                        Console.WriteLine("serie precinto otro suministro");
                                        MessageBox.Show("Serie de precinto #" + txtPrecintoInstalado1.Text + " ya ha sido utilizado en el suministro " + isExistingBySerieProduccion.Suministro, "Alerta");
                                        txtPrecintoInstalado1.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado1 = string.Empty;
                                        return;
                                    }
                                    else
                                    {
                                        // IF DIGITACION REASIGNA EL PRECINTO EN VISTA ALMACEN ACTUAL
                                        if ((IdRegistroProduccion > 0 && isExistingBySerieProduccion?.Id == IdRegistroProduccion) && flag == true)
                                        {
                                            excecute = true;
                                        }
                                    }

                                }
                                else
                                {
                                    // Unused serial: a reassignment is needed only when someone
                                    // other than the record's inspector holds it. If the inspector
                                    // already holds it, excecute stays false and the serial is
                                    // accepted directly.
                                    Console.WriteLine("serie No Utilizada");
                                    // IF BUSQUEDA REASIGNA EL INSPECTOR ACTUAL
                                    if (flag == true)
                                    {
                                        excecute = true;
                                    }
                                }

                                // Inside this branch the model field is never set directly. Only
                                // the rerun after a completed reassignment can fill it; every
                                // other outcome empties the box and the field.
                                if (excecute)
                                {

                                    Console.WriteLine("Reasignar");
                                    // Query key for the holder's current stock movement: the
                                    // serial, the holder's Id as a string and the material id as
                                    // an int.
                                    DigitationContrasteModel obj = new DigitationContrasteModel()
                                    {
                                        PdSerieInstalado = txtPrecintoInstalado1.Text,
                                        PdInspectorId = datosAsignacion.Id.ToString(),
                                        MaterialId = int.Parse(materialId)
                                    };
                                    // datosSalida supplies the movement Id, the client warehouse
                                    // and the transaction number that both stages below reuse. A
                                    // null result, or an Id of 0 or less, aborts with the "P2"
                                    // alert.
                                    DigitationContrasteModel datosSalida = myRepository.GetBySalidaSerie(obj);

                                    if (datosSalida != null && datosSalida.Id > 0)
                                    {
                                        // Asks the user to confirm moving the serial from the
                                        // holder's name to the record's inspector. Any answer but
                                        // Yes empties the box and the field without writing
                                        // anything to the repository.
                                        MessageBoxResult result = MessageBox.Show("El precinto #" + obj.PdSerieInstalado + " está asignado al técnico " + datosAsignacion.PdInspectorNombre +
                                            ".¿Desea reasignar la serie de precinto al técnico " + datosProduccion.PdInspectorNombreCompleto + "?",
                                                 "Derivar serie de precinto",
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
                                        if (result == MessageBoxResult.Yes)
                                        {
                                            // Stage one: a movement of Cantidad -1 in the same
                                            // client warehouse, under the holder's existing
                                            // transaction number, with an Observacion naming both
                                            // technicians.
                                            StoreMaterialModel salida = new StoreMaterialModel();
                                            salida.AlmacenId = datosSalida.AlmacenCliente;
                                            salida.TransaccionId = datosSalida.Transaccion;
                                            salida.UsuarioId = IdUser;
                                            salida.Cantidad = -1;
                                            salida.Observacion = "Derivación de serie de precinto #" + obj.PdSerieInstalado + ": De " + datosAsignacion.PdInspectorNombre + " a " + datosProduccion.PdInspectorNombreCompleto;
                                            // The id of the new row is then found again by
                                            // transaction, quantity and Observacion. The exact
                                            // Observacion text is therefore part of the lookup key
                                            // and must stay identical across insert, lookup and
                                            // delete.
                                            myRepository.AddSalida(salida);
                                            int salidaIdIs = myRepository.GetSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                            // A positive id confirms stage one. Otherwise the
                                            // stage-one row is deleted by the same three values
                                            // and the "primera etapa" alert is shown.
                                            if (salidaIdIs > 0)
                                            {

                                                // SEGUNDA ETAPA : AGREGAR A LA SALIDA EL NUEVO INSPECTOR ASINADO (Entrada en ala lista de inspector)
                                                Random r = new Random();
                                                // Stage two needs its own transaction number.
                                                // Random.Next with these bounds yields a value from
                                                // 10 to 10000000 inclusive, because its upper bound
                                                // is exclusive.
                                                int newTransaccionId = r.Next(10, 10000001);
                                                // The incoming movement mirrors stage one with
                                                // Cantidad 1 and the new transaction number, so the
                                                // serial is recorded as leaving the holder and
                                                // entering the inspector's side.
                                                StoreMaterialModel entrada = new StoreMaterialModel();
                                                entrada.AlmacenId = datosSalida.AlmacenCliente;
                                                entrada.TransaccionId = newTransaccionId;
                                                entrada.UsuarioId = IdUser;
                                                entrada.Cantidad = 1;
                                                entrada.Observacion = "Reasignación de serie de precinto #" + obj.PdSerieInstalado + ": A " + datosProduccion.PdInspectorNombreCompleto + " de " + datosAsignacion.PdInspectorNombre;
                                                myRepository.AddSalida(entrada);
                                                int salidaIdTs = myRepository.GetSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                // Both stages are confirmed. The assignment row
                                                // identified by datosSalida.Id is relinked to the
                                                // stage-two movement. Each crew is then linked to
                                                // its movement: the holder's CuadrillaId to stage
                                                // one and the record's crew to stage two.
                                                if (salidaIdTs > 0)
                                                {
                                                    StoreMaterialModel asignacion = new StoreMaterialModel();
                                                    asignacion.Id = datosSalida.Id;
                                                    asignacion.Serie = obj.PdSerieInstalado;
                                                    asignacion.SalidaId = salidaIdTs;
                                                    myRepository.EditAsignacionMaterialSerie(asignacion);

                                                    myRepository.AddAsignacionMaterialesTecnico(datosAsignacion.CuadrillaId, salidaIdIs);
                                                    // datosProduccion.PdCuadrilla must hold an integer
                                                    // string here, otherwise int.Parse throws
                                                    // FormatException.
                                                    myRepository.AddAsignacionMaterialesTecnico(int.Parse(datosProduccion.PdCuadrilla), salidaIdTs);

                                                    // The model field is still empty and the box still
                                                    // holds the serial, so the rerun passes the
                                                    // unchanged-value check and repeats every lookup. If
                                                    // the assignment now reports the record's inspector,
                                                    // flag is false and the serial is stored.
                                                    txtPrecintoInstalado1_LostFocus(null,null); // Volver a ejecutar funcion
                                                }
                                                else
                                                {
                                                    // Stage two could not be confirmed. Its row is
                                                    // deleted first, then the stage-one row, each
                                                    // matched by transaction, quantity and Observacion.
                                                    // EditAsignacionMaterialSerie is not called, so the
                                                    // holder's assignment stays as it was.
                                                    myRepository.DeleteSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                    myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                    MessageBox.Show("No se pudo verificar la segunda etapa de la reasignación de la serie precinto.", "Alerta");
                                                    txtPrecintoInstalado1.Text = string.Empty;
                                                    datosProduccion.PdPrecintoInstalado1 = string.Empty;
                                                }
                                            }
                                            else
                                            {
                                                myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                MessageBox.Show("No se pudo verificar la primera etapa de la reasignación de la serie precinto.", "Alerta");
                                                txtPrecintoInstalado1.Text = string.Empty;
                                                datosProduccion.PdPrecintoInstalado1 = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            txtPrecintoInstalado1.Text = string.Empty;
                                            datosProduccion.PdPrecintoInstalado1 = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        // The holder's movement could not be found, so nothing is
                                        // written and the serial is refused.
                                        MessageBox.Show("Error al obtener los datos de salida de la serie de precinto #1. P2", "Alerta");
                                        txtPrecintoInstalado1.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado1 = string.Empty;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("No reasignar");
                                    // Accepted path: the serial in the box is already normalized,
                                    // so the repeated Trim and ToUpper leave it unchanged. Box and
                                    // model now match, and the next focus loss skips the lookups.
                                    datosProduccion.PdPrecintoInstalado1 = txtPrecintoInstalado1.Text.Trim().ToUpper();
                                }

                            }
                            else
                            {
                                // "P1": the serial is in the warehouse but no technician holds it,
                                // so it cannot be recorded as installed.
                                MessageBox.Show("Serie de precinto no ha sido asignada a ningún técnico. P1", "Alerta");
                                txtPrecintoInstalado1.Text = string.Empty;
                                datosProduccion.PdPrecintoInstalado1 = string.Empty;
                            }
                        }
                        else
                        {
                            // The warehouse gate failed for this project and material, so the
                            // serial is refused before any assignment lookup.
                            MessageBox.Show("Serie de precinto no se encuentra registrada en almacén como Precinto de seguridad .", "Alerta");
                            txtPrecintoInstalado1.Text = string.Empty;
                            datosProduccion.PdPrecintoInstalado1 = string.Empty;
                        }
                    }
                    else
                    {
                        txtPrecintoInstalado1.Text = string.Empty;
                        datosProduccion.PdPrecintoInstalado1 = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same checks and reassignment flow as the box #1 handler to box #2 and
        /// datosProduccion.PdPrecintoInstalado2, rejecting a serial equal to box #1 or box #3. Its
        /// recursive call after a completed reassignment targets this handler, so each box only
        /// rechecks itself.
        /// </summary>
        private void txtPrecintoInstalado2_LostFocus(object sender, RoutedEventArgs e)
        {
            // Compared trimmed and upper-cased, so the field is cleared without any lookup.
            if (txtPrecintoInstalado2.Text.Length > 0 && txtPrecintoInstalado1.Text.Length > 0 && txtPrecintoInstalado2.Text.Trim().ToUpper() == txtPrecintoInstalado1.Text.Trim().ToUpper())
            {
                // As with box #1, the alert is skipped while loadInit is set, but the value is
                // still discarded from both the box and the model.
                if (!loadInit) MessageBox.Show("Serie de precinto #2 NO DEBE SER IGUAL a la serie de precinto #1.", "Alerta");
                txtPrecintoInstalado2.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado2 = string.Empty;
            }
            else if (txtPrecintoInstalado2.Text.Length > 0 && txtPrecintoInstalado3.Text.Length > 0 && txtPrecintoInstalado2.Text.Trim().ToUpper() == txtPrecintoInstalado3.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #2 NO DEBE SER IGUAL a la serie de precinto #3.", "Alerta");
                txtPrecintoInstalado2.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado2 = string.Empty;
            }
            else
            {
                // An unchanged normalized value means no lookups. Any difference clears
                // PdPrecintoInstalado2 before the checks, so only the accepted path fills it
                // again.
                if (datosProduccion.PdPrecintoInstalado2 != txtPrecintoInstalado2.Text)
                {
                    datosProduccion.PdPrecintoInstalado2 = string.Empty;
                    if (txtPrecintoInstalado2.Text != string.Empty)
                    {
                        // Normalized in place, so the value stored later matches the box exactly
                        // and the next focus loss without edits does nothing.
                        txtPrecintoInstalado2.Text = txtPrecintoInstalado2.Text.Trim().ToUpper();
                        string materialId = "29";
                        if (myRepository.ValidateSerieAlmacen(txtPrecintoInstalado2.Text, IdProyecto, materialId))
                        {
                            // Holder lookup for box #2. A null result, or an Id of 0 or less,
                            // gives the "P1" alert and clears the field.
                            DigitationContrasteModel datosAsignacion = myRepository.ValidateSerieAsignada(txtPrecintoInstalado2.Text, IdCliente, materialId);
                            if (datosAsignacion != null && datosAsignacion.Id > 0)
                            {
                                Boolean flag = false;
                                if (datosProduccion.PdInspectorId != datosAsignacion.Id.ToString())
                                {
                                    flag = true;
                                }
                                // obj starts empty and is replaced with the real query key only
                                // when excecute is true.
                                DigitationContrasteModel obj = new DigitationContrasteModel();

                                Boolean excecute = false;

                                DigitationContrasteModel isExistingBySerieProduccion = myRepository.ValidateSerieProduccionPrecintoInstalado(txtPrecintoInstalado2.Text, IdCliente);
                                if (isExistingBySerieProduccion != null)
                                {
                                    Console.WriteLine("serie precinto 2 Utilizada");
                                    // Used by another production record: refused, with that
                                    // record's Suministro shown, and the handler returns.
                                    if (isExistingBySerieProduccion?.Id != IdRegistroProduccion)
                                    {
                                        Console.WriteLine("serie precinto 2 otro suministro");
                                        MessageBox.Show("Serie de precinto #" + txtPrecintoInstalado2.Text + " ya ha sido utilizado en el suministro " + isExistingBySerieProduccion.Suministro, "Alerta");
                                        txtPrecintoInstalado2.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado2 = string.Empty;
                                        return;
                                    }
                                    else
                                    {
                                        // IF DIGITACION REASIGNA EL PRECINTO EN VISTA ALMACEN ACTUAL
                                        if ((IdRegistroProduccion > 0 && isExistingBySerieProduccion?.Id == IdRegistroProduccion) && flag == true)
                                        {
                                            excecute = true;

                                        }
                                    }

                                }
                                else
                                {
                                    // Unused serial: reassignment is needed only when it is held
                                    // by someone other than the record's inspector.
                                    Console.WriteLine("serie No Utilizada");
                                    // IF BUSQUEDA REASIGNA EL INSPECTOR ACTUAL
                                    if (flag == true)
                                    {
                                        excecute = true;
                                    }
                                }

                                if (excecute)
                                {

                                    Console.WriteLine("Reasignar");
                                    obj = new DigitationContrasteModel()
                                    {
                                        PdSerieInstalado = txtPrecintoInstalado2.Text,
                                        PdInspectorId = datosAsignacion.Id.ToString(),
                                        MaterialId = int.Parse(materialId)
                                    };
                                    // Looks up the holder's movement. A failure gives the "#2. P2"
                                    // alert and writes nothing.
                                    DigitationContrasteModel datosSalida = myRepository.GetBySalidaSerie(obj);
                                    if (datosSalida != null && datosSalida.Id > 0)
                                    {
                                        MessageBoxResult result = MessageBox.Show("El precinto #" + obj.PdSerieInstalado + " está asignado al técnico " + datosAsignacion.PdInspectorNombre +
                                            ".¿Desea reasignar la serie de precinto al técnico " + datosProduccion.PdInspectorNombreCompleto + "?",
                                                 "Derivar serie de precinto",
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
                                        // Yes starts the two stages; No clears box #2 and its
                                        // field.
                                        if (result == MessageBoxResult.Yes)
                                        {
                                            StoreMaterialModel salida = new StoreMaterialModel();
                                            salida.AlmacenId = datosSalida.AlmacenCliente;
                                            salida.TransaccionId = datosSalida.Transaccion;
                                            salida.UsuarioId = IdUser;
                                            salida.Cantidad = -1;
                                            salida.Observacion = "Derivación de serie de precinto #" + obj.PdSerieInstalado + ": De " + datosAsignacion.PdInspectorNombre + " a " + datosProduccion.PdInspectorNombreCompleto;
                                            myRepository.AddSalida(salida);
                                            // Found again by transaction, quantity -1 and the
                                            // exact Observacion, the same key used to delete it on
                                            // failure.
                                            int salidaIdIs = myRepository.GetSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                            if (salidaIdIs > 0)
                                            {

                                                // SEGUNDA ETAPA : AGREGAR A LA SALIDA EL NUEVO INSPECTOR ASINADO (Entrada en ala lista de inspector)
                                                Random r = new Random();
                                                // Fresh transaction number from 10 to 10000000 for
                                                // the incoming stage.
                                                int newTransaccionId = r.Next(10, 10000001);
                                                StoreMaterialModel entrada = new StoreMaterialModel();
                                                entrada.AlmacenId = datosSalida.AlmacenCliente;
                                                entrada.TransaccionId = newTransaccionId;
                                                entrada.UsuarioId = IdUser;
                                                entrada.Cantidad = 1;
                                                entrada.Observacion = "Reasignación de serie de precinto #" + obj.PdSerieInstalado + ": A " + datosProduccion.PdInspectorNombreCompleto + " de " + datosAsignacion.PdInspectorNombre;
                                                myRepository.AddSalida(entrada);
                                                int salidaIdTs = myRepository.GetSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                // Both stages confirmed: the assignment is relinked
                                                // to stage two and each crew is linked to its
                                                // movement; PdCuadrilla must parse as an int.
                                                if (salidaIdTs > 0)
                                                {
                                                    StoreMaterialModel asignacion = new StoreMaterialModel();
                                                    asignacion.Id = datosSalida.Id;
                                                    asignacion.Serie = obj.PdSerieInstalado;
                                                    asignacion.SalidaId = salidaIdTs;
                                                    myRepository.EditAsignacionMaterialSerie(asignacion);

                                                    myRepository.AddAsignacionMaterialesTecnico(datosAsignacion.CuadrillaId, salidaIdIs);
                                                    myRepository.AddAsignacionMaterialesTecnico(int.Parse(datosProduccion.PdCuadrilla), salidaIdTs);

                                                    // Reruns this handler with the model still empty, so
                                                    // the serial is checked again against the updated
                                                    // assignment.
                                                    txtPrecintoInstalado2_LostFocus(null, null); // Volver a ejecutar funcion
                                                }
                                                else
                                                {
                                                    // Rolls back both movements, newest first, then
                                                    // refuses the serial.
                                                    myRepository.DeleteSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                    myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                    MessageBox.Show("No se pudo verificar la segunda etapa de la reasignación de la serie precinto.", "Alerta");
                                                    txtPrecintoInstalado2.Text = string.Empty;
                                                    datosProduccion.PdPrecintoInstalado2 = string.Empty;
                                                }
                                            }
                                            else
                                            {
                                                myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                MessageBox.Show("No se pudo verificar la primera etapa de la reasignación de la serie precinto.", "Alerta");
                                                txtPrecintoInstalado2.Text = string.Empty;
                                                datosProduccion.PdPrecintoInstalado2 = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            txtPrecintoInstalado2.Text = string.Empty;
                                            datosProduccion.PdPrecintoInstalado2 = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Error al obtener los datos de salida de la serie de precinto #2. P2", "Alerta");
                                        txtPrecintoInstalado2.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado2 = string.Empty;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("No reasignar");
                                    // Accepted path for box #2: the normalized serial becomes
                                    // PdPrecintoInstalado2.
                                    datosProduccion.PdPrecintoInstalado2 = txtPrecintoInstalado2.Text.Trim().ToUpper();
                                }

                            }
                            else
                            {
                                MessageBox.Show("Serie de precinto no ha sido asignada a ningún técnico. P1", "Alerta");
                                txtPrecintoInstalado2.Text = string.Empty;
                                datosProduccion.PdPrecintoInstalado2 = string.Empty;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Serie de precinto no se encuentra registrada en almacén como Precinto de seguridad .", "Alerta");
                            txtPrecintoInstalado2.Text = string.Empty;
                            datosProduccion.PdPrecintoInstalado2 = string.Empty;
                        }
                    }
                    else
                    {
                        txtPrecintoInstalado2.Text = string.Empty;
                        datosProduccion.PdPrecintoInstalado2 = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same checks and reassignment flow as the box #1 handler to box #3 and
        /// datosProduccion.PdPrecintoInstalado3, rejecting a serial equal to box #1 or box #2. Its
        /// rerun after a completed reassignment calls this handler again.
        /// </summary>
        private void txtPrecintoInstalado3_LostFocus(object sender, RoutedEventArgs e)
        {
            // Compared trimmed and upper-cased, so the field is cleared without any lookup.
            if (txtPrecintoInstalado3.Text.Length > 0 && txtPrecintoInstalado1.Text.Length > 0 && txtPrecintoInstalado3.Text.Trim().ToUpper() == txtPrecintoInstalado1.Text.Trim().ToUpper())
            {
                // As for the other boxes, loadInit only suppresses the alert; the duplicate is
                // still cleared.
                if (!loadInit) MessageBox.Show("Serie de precinto #3 NO DEBE SER IGUAL a la serie de precinto #1.", "Alerta");
                txtPrecintoInstalado3.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado3 = string.Empty;
            }
            else if (txtPrecintoInstalado3.Text.Length > 0 && txtPrecintoInstalado2.Text.Length > 0 && txtPrecintoInstalado3.Text.Trim().ToUpper() == txtPrecintoInstalado2.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #3 NO DEBE SER IGUAL a la serie de precinto #2.", "Alerta");
                txtPrecintoInstalado3.Text = string.Empty;
                datosProduccion.PdPrecintoInstalado3 = string.Empty;
            }
            else
            {
                // No lookups when the model already equals the box text; otherwise the model is
                // emptied before checking.
                if (datosProduccion.PdPrecintoInstalado3 != txtPrecintoInstalado3.Text)
                {
                    datosProduccion.PdPrecintoInstalado3 = string.Empty;
                    if (txtPrecintoInstalado3.Text != string.Empty)
                    {
                        // In-place normalization keeps the box and the stored value identical once
                        // accepted.
                        txtPrecintoInstalado3.Text = txtPrecintoInstalado3.Text.Trim().ToUpper();
                        string materialId = "29";
                        if (myRepository.ValidateSerieAlmacen(txtPrecintoInstalado3.Text, IdProyecto, materialId))
                        {
                            DigitationContrasteModel datosAsignacion = myRepository.ValidateSerieAsignada(txtPrecintoInstalado3.Text, IdCliente, materialId);
                            if (datosAsignacion != null && datosAsignacion.Id > 0)
                            {
                                Boolean flag = false;
                                if (datosProduccion.PdInspectorId != datosAsignacion.Id.ToString())
                                {
                                    flag = true;
                                }
                                DigitationContrasteModel obj = new DigitationContrasteModel();

                                Boolean excecute = false;

                                // A non-null production match on a different record refuses the
                                // serial; a match on this record may still need a reassignment.
                                DigitationContrasteModel isExistingBySerieProduccion = myRepository.ValidateSerieProduccionPrecintoInstalado(txtPrecintoInstalado3.Text, IdCliente);
                                if (isExistingBySerieProduccion != null)
                                {
                                    Console.WriteLine("serie precinto 3 Utilizada");
                                    // Another record uses this serial, so the alert shows its
                                    // Suministro and the handler stops here.
                                    if (isExistingBySerieProduccion?.Id != IdRegistroProduccion)
                                    {
                                        Console.WriteLine("serie precinto 3 otro suministro");
                                        MessageBox.Show("Serie de precinto #" + txtPrecintoInstalado3.Text + " ya ha sido utilizado en el suministro " + isExistingBySerieProduccion.Suministro, "Alerta");
                                        txtPrecintoInstalado3.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado3 = string.Empty;
                                        return;
                                    }
                                    else
                                    {
                                        // IF DIGITACION REASIGNA EL PRECINTO EN VISTA ALMACEN ACTUAL
                                        if ((IdRegistroProduccion > 0 && isExistingBySerieProduccion?.Id == IdRegistroProduccion) && flag == true)
                                        {

                                            excecute = true;
                                        }
                                    }

                                }
                                else
                                {
                                    Console.WriteLine("serie No Utilizada");
                                    // IF BUSQUEDA REASIGNA EL INSPECTOR ACTUAL
                                    if (flag == true)
                                    {

                                        excecute = true;
                                    }
                                }

                                // Reassignment branch for box #3. The model field stays empty
                                // unless the rerun accepts the serial.
                                if (excecute)
                                {

                                    Console.WriteLine("Reasignar");
                                    obj = new DigitationContrasteModel()
                                    {
                                        PdSerieInstalado = txtPrecintoInstalado3.Text,
                                        PdInspectorId = datosAsignacion.Id.ToString(),
                                        MaterialId = int.Parse(materialId)
                                    };
                                    // Holder movement lookup; failure shows the "#3. P2" alert.
                                    DigitationContrasteModel datosSalida = myRepository.GetBySalidaSerie(obj);
                                    if (datosSalida != null && datosSalida.Id > 0)
                                    {
                                        MessageBoxResult result = MessageBox.Show("El precinto #" + obj.PdSerieInstalado + " está asignado al técnico " + datosAsignacion.PdInspectorNombre +
                                            ".¿Desea reasignar la serie de precinto al técnico " + datosProduccion.PdInspectorNombreCompleto + "?",
                                                 "Derivar serie de precinto",
                                                 MessageBoxButton.YesNo,
                                                 MessageBoxImage.Question);
                                        if (result == MessageBoxResult.Yes)
                                        {
                                            StoreMaterialModel salida = new StoreMaterialModel();
                                            salida.AlmacenId = datosSalida.AlmacenCliente;
                                            salida.TransaccionId = datosSalida.Transaccion;
                                            salida.UsuarioId = IdUser;
                                            salida.Cantidad = -1;
                                            salida.Observacion = "Derivación de serie de precinto #" + obj.PdSerieInstalado + ": De " + datosAsignacion.PdInspectorNombre + " a " + datosProduccion.PdInspectorNombreCompleto;
                                            myRepository.AddSalida(salida);
                                            // Stage-one confirmation uses the holder's existing
                                            // transaction, quantity -1 and the exact Observacion.
                                            int salidaIdIs = myRepository.GetSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                            if (salidaIdIs > 0)
                                            {

                                                // SEGUNDA ETAPA : AGREGAR A LA SALIDA EL NUEVO INSPECTOR ASINADO (Entrada en ala lista de inspector)
                                                Random r = new Random();
                                                // Fresh transaction number for stage two, from 10 to
                                                // 10000000 inclusive.
                                                int newTransaccionId = r.Next(10, 10000001);
                                                StoreMaterialModel entrada = new StoreMaterialModel();
                                                entrada.AlmacenId = datosSalida.AlmacenCliente;
                                                entrada.TransaccionId = newTransaccionId;
                                                entrada.UsuarioId = IdUser;
                                                entrada.Cantidad = 1;
                                                entrada.Observacion = "Reasignación de serie de precinto #" + obj.PdSerieInstalado + ": A " + datosProduccion.PdInspectorNombreCompleto + " de " + datosAsignacion.PdInspectorNombre;
                                                myRepository.AddSalida(entrada);
                                                int salidaIdTs = myRepository.GetSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                // Relinks the assignment to the stage-two movement
                                                // and links the old crew to stage one and the new
                                                // crew to stage two.
                                                if (salidaIdTs > 0)
                                                {
                                                    StoreMaterialModel asignacion = new StoreMaterialModel();
                                                    asignacion.Id = datosSalida.Id;
                                                    asignacion.Serie = obj.PdSerieInstalado;
                                                    asignacion.SalidaId = salidaIdTs;
                                                    myRepository.EditAsignacionMaterialSerie(asignacion);

                                                    myRepository.AddAsignacionMaterialesTecnico(datosAsignacion.CuadrillaId, salidaIdIs);
                                                    myRepository.AddAsignacionMaterialesTecnico(int.Parse(datosProduccion.PdCuadrilla), salidaIdTs);

                                                    // Rerun with the model still empty, so the serial is
                                                    // checked again end to end.
                                                    txtPrecintoInstalado3_LostFocus(null, null); // Volver a ejecutar funcion
                                                }
                                                else
                                                {
                                                    // Stage two unconfirmed: both inserted movements are
                                                    // deleted before the serial is refused.
                                                    myRepository.DeleteSalidaByTransaccion(newTransaccionId, 1, entrada.Observacion);
                                                    myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                    MessageBox.Show("No se pudo verificar la segunda etapa de la reasignación de la serie precinto.", "Alerta");
                                                    txtPrecintoInstalado3.Text = string.Empty;
                                                    datosProduccion.PdPrecintoInstalado3 = string.Empty;
                                                }
                                            }
                                            else
                                            {
                                                // Stage one unconfirmed: only its row exists, so
                                                // only that row is deleted.
                                                myRepository.DeleteSalidaByTransaccion(datosSalida.Transaccion, -1, salida.Observacion);
                                                MessageBox.Show("No se pudo verificar la primera etapa de la reasignación de la serie precinto.", "Alerta");
                                                txtPrecintoInstalado3.Text = string.Empty;
                                                datosProduccion.PdPrecintoInstalado3 = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            txtPrecintoInstalado3.Text = string.Empty;
                                            datosProduccion.PdPrecintoInstalado3 = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Error al obtener los datos de salida de la serie de precinto #3. P2", "Alerta");
                                        txtPrecintoInstalado3.Text = string.Empty;
                                        datosProduccion.PdPrecintoInstalado3 = string.Empty;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("No reasignar");
                                    // Accepted path for box #3: the normalized serial becomes
                                    // PdPrecintoInstalado3.
                                    datosProduccion.PdPrecintoInstalado3 = txtPrecintoInstalado3.Text.Trim().ToUpper();
                                }

                            }
                            else
                            {
                                // No holder for this serial, so it is refused with the "P1" alert.
                                MessageBox.Show("Serie de precinto no ha sido asignada a ningún técnico. P1", "Alerta");
                                txtPrecintoInstalado3.Text = string.Empty;
                                datosProduccion.PdPrecintoInstalado3 = string.Empty;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Serie de precinto no se encuentra registrada en almacén como Precinto de seguridad .", "Alerta");
                            txtPrecintoInstalado3.Text = string.Empty;
                            datosProduccion.PdPrecintoInstalado3 = string.Empty;
                        }
                    }
                    else
                    {
                        txtPrecintoInstalado3.Text = string.Empty;
                        datosProduccion.PdPrecintoInstalado3 = string.Empty;
                    }
                }
            }

        }   
        #region VALDIATE ITEM RETIRADO

        // Campo 0 por defecto, no valida nada
        private void validateItemMedidorRetirado(int campo)
        {
            // Shows each removed-meter error label only when its field is invalid and the field's
            // position is at most campo. The positions run 1 to 11 in the order of the checks
            // below. With campo 0 every label is hidden; with campo 3 only brand, model and
            // tension can show; with 11 or more every field is checked. While loadInit is set,
            // nothing changes and the labels keep their current visibility.
            if (!loadInit)
            {
                // Position 1: the brand is invalid when nothing is selected or
                // noCoincideMarcaRetirado equals 1. !(1 > campo) is the same as campo >= 1, and
                // the later checks follow that pattern.
                if (((comboMarcaRetirado.SelectedIndex < 0) || (noCoincideMarcaRetirado == 1)) && !(1 > campo))
                {
                    errorMessageMarcaRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    // Hidden rather than Collapsed keeps the label's layout space, so the form
                    // does not shift as errors come and go.
                    errorMessageMarcaRetirado.Visibility = Visibility.Hidden;
                }

                // Position 2: model combo, invalid only when nothing is selected.
                if ((comboModeloRetirado.SelectedIndex < 0) && !(2 > campo))
                {
                    errorMessageModeloRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageModeloRetirado.Visibility = Visibility.Hidden;
                }

                // Position 3: the tension box is only checked for emptiness; any non-empty text
                // passes here.
                if ((txtTensionRetirado.Text.Length == 0) && !(3 > campo))
                {
                    errorMessageTensionRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageTensionRetirado.Visibility = Visibility.Hidden;
                }

                // Position 4: minimum current, invalid when nothing is selected.
                if ((comboCorrienteMinRetirado.SelectedIndex < 0) && !(4 > campo))
                {
                    errorMessageCorrienteMinRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageCorrienteMinRetirado.Visibility = Visibility.Hidden;
                }

                // Solo si hay datos, validar, en caso no, no.

                if ((comboCorrienteMaxRetirado.Items.Count > 0) && (comboCorrienteMaxRetirado.SelectedIndex < 0) && !(5 > campo))
                {
                    errorMessageCorrienteMaxRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageCorrienteMaxRetirado.Visibility = Visibility.Hidden;
                }

                // Position 6: the reading is invalid when empty or when errorLecturaRetirado
                // equals 1. For example, "1234" with errorLecturaRetirado 1 still shows the label
                // once campo is 6 or more.
                if (((txtLecturaRetirado.Text.Length == 0) || ((txtLecturaRetirado.Text.Length > 0) && (errorLecturaRetirado == 1))) && !(6 > campo))
                {
                    errorMessageLecturaRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageLecturaRetirado.Visibility = Visibility.Hidden;
                }

                // Position 7: wire count combo, invalid when nothing is selected.
                if ((comboHilosRetirado.SelectedIndex < 0) && !(7 > campo))
                {
                    errorMessageHilosRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageHilosRetirado.Visibility = Visibility.Hidden;
                }

                // Position 8: the year is invalid when empty or when noCoincideAñoRetirado equals
                // 1.
                if (((txtAnioFabricacionRetirado.Text.Length == 0) || noCoincideAñoRetirado == 1) && !(8 > campo))
                {
                    errorMessageAñoRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageAñoRetirado.Visibility = Visibility.Hidden;
                }

                // Positions 9 and 10, phase and class, only require a selection.
                if ((comboFaseRetirado.SelectedIndex < 0) && !(9 > campo))
                {
                    errorMessageFaseRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageFaseRetirado.Visibility = Visibility.Hidden;
                }

                if ((comboClaseRetirado.SelectedIndex < 0) && !(10 > campo))
                {
                    errorMessageClaseRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageClaseRetirado.Visibility = Visibility.Hidden;
                }
                

                // Position 11, the last: the serial is invalid when empty or when
                // noCoincideSerieRetirado equals 1, and only campo 11 or higher reaches this
                // check.
                if (((txtSerieRetirado.Text.Length == 0) || (noCoincideSerieRetirado == 1)) && !(11 > campo))
                {
                    errorMessageSerieRetirado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageSerieRetirado.Visibility = Visibility.Hidden;
                }
            }
        }
        #endregion
    }
}
