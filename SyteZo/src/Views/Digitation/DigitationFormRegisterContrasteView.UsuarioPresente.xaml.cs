/*
 * Event handlers for part of a data-entry window copy what the user typed or picked into the
 * shared datosProduccion record, usually trimmed and upper-cased. The handlers for material slots
 * 11 and 12 also check stock through myRepository.ValidateMaterialDisponible and add accepted
 * quantities to the MaterialesInstalados list under IdRegistroProduccion. For slot 12, the combo's
 * LostFocus handler stores the chosen material id, which the quantity handler later parses with
 * int.Parse, so a material must be picked before its quantity can pass the check. Every material
 * path ends by calling validateItemMaterialNorte with the slot number. Two buttons open a single
 * reusable list window and an external document page.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyteZo.Models;
using SyteZo.Views.Operations;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Runs when the slot 11 quantity box loses focus. A quantity is only accepted if a
        /// material is chosen, the text parses as a double greater than zero, and the stock check
        /// passes.
        /// </summary>
        private void txtMaterial11Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            // Any failed condition goes to the else branch below: no material selected, empty
            // text, text that does not parse (for example "abc"), or a value of zero or less.
            if (comboMaterial11.SelectedIndex > -1 && txtMaterial11Cantidad.Text.Length > 0 && double.TryParse(txtMaterial11Cantidad.Text, out double cantidadTexto11) && cantidadTexto11 > 0)
            {
                string data = txtMaterial11Cantidad.Text.Trim().ToString();
                // The check compares text, not numbers. Leaving the box with the same text does
                // nothing, but "3" and "3.0" count as different and are checked again.
                if (datosProduccion.PdMaterial11CantidadInstalado != data)
                {
                    // The slot's current material id goes to quitarMaterialInstalado before any
                    // new entry can be added, so the slot does not keep two entries in
                    // MaterialesInstalados.
                    quitarMaterialInstalado(datosProduccion.PdMaterial11IdMaterialInstalado);

                    DigitationContrasteModel TotalMaterial = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial11IdMaterialInstalado)
                    };

                    double MaterialAlmacen = myRepository.ValidateMaterialDisponible(TotalMaterial, IdRegistroProduccion);
                    double cantidadInstalada = double.Parse(data);
                    // Example: if 5 is available, entering "3" is stored and added, while entering
                    // "7" is rejected. A stock of 0 is always rejected.
                    if (MaterialAlmacen >= cantidadInstalada && MaterialAlmacen > 0)
                    {
                        datosProduccion.PdMaterial11CantidadInstalado = data;

                        DigitationContrasteModel materialescontraste = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial11IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial11CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial11TipoInstalado
                        };

                        MaterialesInstalados.Add(materialescontraste);

                        errorMessageMaterial11Cantidad.Visibility = Visibility.Collapsed;
                        // The default text is put back while the message is hidden, so a later
                        // empty or invalid entry shows the required-field message instead of the
                        // old unavailable one.
                        errorMessageMaterial11Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The message shows the rejected text, for example "*(7) NO DiSPONIBLE".
                        // The box and the stored quantity are then cleared so the amount is not
                        // kept.
                        errorMessageMaterial11Cantidad.Text = "*(" + data + ") NO DiSPONIBLE";
                        errorMessageMaterial11Cantidad.Visibility = Visibility.Visible;
                        txtMaterial11Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial11CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // On invalid input the message is shown with whatever text it holds, normally the
                // default required-field text, and the quantity is cleared in both the box and the
                // record.
                quitarMaterialInstalado(datosProduccion.PdMaterial11IdMaterialInstalado);
                errorMessageMaterial11Cantidad.Visibility = Visibility.Visible;
                txtMaterial11Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial11CantidadInstalado = string.Empty;
            }
            // This call is reached on every path, including when the quantity did not change.
            validateItemMaterialNorte(11);
        }

        /// <summary>
        /// Runs when the slot 12 material combo loses focus. It records the chosen material id, or
        /// clears the slot's id, quantity and type when nothing is selected.
        /// </summary>
        private void comboMaterial12_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial12.SelectedIndex > -1)
            {
                string data = comboMaterial12.SelectedValue.ToString();
                // When the same material is still selected, the stored quantity and type stay as
                // they are.
                if (datosProduccion.PdMaterial12IdMaterialInstalado != data)
                {
                    // The previous material id is passed to quitarMaterialInstalado before the id
                    // is replaced, because afterwards the old id is no longer known.
                    quitarMaterialInstalado(datosProduccion.PdMaterial12IdMaterialInstalado);
                    datosProduccion.PdMaterial12IdMaterialInstalado = data;
                    // Selecting a different material sets the type to "0" and clears the stored
                    // quantity, so the quantity is checked again for the new material.
                    datosProduccion.PdMaterial12TipoInstalado = "0";     
                    datosProduccion.PdMaterial12CantidadInstalado = string.Empty;
                }
            }
            else
            {
                quitarMaterialInstalado(datosProduccion.PdMaterial12IdMaterialInstalado);
                datosProduccion.PdMaterial12IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial12CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial12TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(12);
        }

        /// <summary>
        /// Slot 12 version of the quantity handler. The checks and branches match slot 11, using
        /// slot 12's combo, box, error text and record fields.
        /// </summary>
        private void txtMaterial12Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial12.SelectedIndex > -1 && txtMaterial12Cantidad.Text.Length > 0 && double.TryParse(txtMaterial12Cantidad.Text, out double cantidadTexto12) && cantidadTexto12 > 0)
            {
                string data = txtMaterial12Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial12CantidadInstalado != data)
                {
                    quitarMaterialInstalado(datosProduccion.PdMaterial12IdMaterialInstalado);

                    DigitationContrasteModel TotalMaterial = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial12IdMaterialInstalado)
                    };

                    // The stock is looked up by the inspector id and the slot 12 material id
                    // within the current production record.
                    double MaterialAlmacen = myRepository.ValidateMaterialDisponible(TotalMaterial, IdRegistroProduccion);
                    double cantidadInstalada = double.Parse(data);
                    if (MaterialAlmacen >= cantidadInstalada && MaterialAlmacen > 0)
                    {
                        datosProduccion.PdMaterial12CantidadInstalado = data;

                        DigitationContrasteModel materialescontraste = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial12IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial12CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial12TipoInstalado
                        };

                        MaterialesInstalados.Add(materialescontraste);

                        errorMessageMaterial12Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial12Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        errorMessageMaterial12Cantidad.Text = "*(" + data + ") NO DiSPONIBLE";
                        errorMessageMaterial12Cantidad.Visibility = Visibility.Visible;
                        txtMaterial12Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial12CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                quitarMaterialInstalado(datosProduccion.PdMaterial12IdMaterialInstalado);
                errorMessageMaterial12Cantidad.Visibility = Visibility.Visible;
                txtMaterial12Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial12CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(12);
        }

        /// <summary>
        /// Saves the meter observation only when the box text differs from the stored value.
        /// </summary>
        private void txtObservacionDatosMedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdObservacionDatosMedidor != txtObservacionDatosMedidor.Text)
            {
                // Text of only spaces is not empty here, so it is trimmed to "" and stored as "".
                // For example, "  ok " becomes "OK".
                if (txtObservacionDatosMedidor.Text != string.Empty)
                {
                    // Calls the meter handler with no sender or event data before the observation
                    // is normalized and stored.
                    itemMedidor_LostFocus(null, null);
                    txtObservacionDatosMedidor.Text = txtObservacionDatosMedidor.Text.Trim().ToUpper();
                    datosProduccion.PdObservacionDatosMedidor = txtObservacionDatosMedidor.Text;
                }
                else
                {
                    txtObservacionDatosMedidor.Text = string.Empty;
                    datosProduccion.PdObservacionDatosMedidor = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same save pattern for the general observation: trim and upper-case non-empty text, and
        /// store "" otherwise.
        /// </summary>
        private void txtObservacion_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdObservacion != txtObservacion.Text)
            {
                if (txtObservacion.Text != string.Empty)
                {
                    txtObservacion.Text = txtObservacion.Text.Trim().ToUpper();
                    datosProduccion.PdObservacion = txtObservacion.Text;
                }
                else
                {
                    txtObservacion.Text = string.Empty;
                    datosProduccion.PdObservacion = string.Empty;
                }
            }
        }

        /// <summary>
        /// Saves the name of the person present. When the box ends up empty, it is filled with
        /// "AUSENTE".
        /// </summary>
        private void txtUsuarioPresente_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdUsuarioPresente != txtUsuarioPresente.Text)
            {
                if (txtUsuarioPresente.Text != string.Empty)
                {
                    txtUsuarioPresente.Text = txtUsuarioPresente.Text.Trim().ToUpper();
                    datosProduccion.PdUsuarioPresente = txtUsuarioPresente.Text;
                }
                else
                {
                    txtUsuarioPresente.Text = string.Empty;
                    datosProduccion.PdUsuarioPresente = string.Empty;
                }
            }

            // This check runs after the change check, so spaces-only input first becomes "" and is
            // then replaced. The field is also filled with the default when the box was already
            // empty and unchanged.
            if (txtUsuarioPresente.Text == string.Empty)
            {
                txtUsuarioPresente.Text = "AUSENTE";
                datosProduccion.PdUsuarioPresente = txtUsuarioPresente.Text;
            }
        }

        /// <summary>
        /// Copies the selected document type value into the record. When the selection is empty,
        /// the stored type is cleared.
        /// </summary>
        private void comboUsuarioPresenteTipoDni_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboUsuarioPresenteTipoDni.SelectedIndex > -1)
            {
                datosProduccion.PdUsuarioPresenteTipoDni = comboUsuarioPresenteTipoDni.SelectedValue.ToString();
            }
            else
            {
                // The warning appears only outside the loadInit and State_temp states, and only
                // when a document number has already been typed.
                if (!loadInit && !State_temp && txtUsuarioPresenteDni.Text != string.Empty)
                    MessageBox.Show("No se ha seleccionado el tipo de documento de identidad del usuario presente. Seleccione una de las opciones", "Error");

                comboUsuarioPresenteTipoDni.SelectedIndex = -1;
                datosProduccion.PdUsuarioPresenteTipoDni = string.Empty;

            }
        }

        /// <summary>
        /// Keeps focus on the document-type combo when Tab is pressed with nothing selected.
        /// Shift+Tab also reports Key.Tab, so it is blocked too.
        /// </summary>
        private void comboUsuarioPresenteTipoDni_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && comboUsuarioPresenteTipoDni.SelectedIndex < 0)
            {
                e.Handled = true; // Cancelar el cambio de enfoque
                // Focus is restored after the current key event has finished, through the
                // dispatcher, instead of inside the event itself.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    comboUsuarioPresenteTipoDni.Focus(); // Mantén el enfoque en el mismo ComboBox
                    comboUsuarioPresenteTipoDni.SelectedIndex = -1; // Asegúrate de que SelectedIndex sea -1
                    datosProduccion.PdUsuarioPresenteTipoDni = string.Empty; // Limpiar el valor también
                }));
            }
        }

        /// <summary>
        /// Saves the present user's document number, trimmed and upper-cased. Empty text clears the
        /// stored value.
        /// </summary>
        private void txtUsuarioPresenteDni_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdUsuarioPresenteDni != txtUsuarioPresenteDni.Text)
            {
                if (txtUsuarioPresenteDni.Text != string.Empty)
                {
                    txtUsuarioPresenteDni.Text = txtUsuarioPresenteDni.Text.Trim().ToUpper();
                    datosProduccion.PdUsuarioPresenteDni = txtUsuarioPresenteDni.Text;
                }
                else
                {
                    txtUsuarioPresenteDni.Text = string.Empty;
                    datosProduccion.PdUsuarioPresenteDni = string.Empty;
                }
            }
        }

        /// <summary>
        /// Saves the relationship field with the same trim, upper-case and clear rules.
        /// </summary>
        private void txtUsuarioPresenteParentesco_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdUsuarioPresenteParentesco != txtUsuarioPresenteParentesco.Text)
            {
                if (txtUsuarioPresenteParentesco.Text != string.Empty)
                {
                    txtUsuarioPresenteParentesco.Text = txtUsuarioPresenteParentesco.Text.Trim().ToUpper();
                    datosProduccion.PdUsuarioPresenteParentesco = txtUsuarioPresenteParentesco.Text;
                }
                else
                {
                    txtUsuarioPresenteParentesco.Text = string.Empty;
                    datosProduccion.PdUsuarioPresenteParentesco = string.Empty;
                }
            }
        }

        /// <summary>
        /// Allows only one list window at a time. A second click brings the existing window to the
        /// front instead of opening another.
        /// </summary>
        private void btnListMedidor_Click(object sender, RoutedEventArgs e)
        {
            if (_operationsFormListMarcasView == null)
            {
                _operationsFormListMarcasView = new OperationsFormListMarcasView(1, "Digitacion", myPermission);
                // Clearing the field when the window closes lets the next click create a new
                // window.
                _operationsFormListMarcasView.Closed += (s, args) => _operationsFormListMarcasView = null;
                // Setting Topmost to true and then back to false brings the new window to the
                // front once without keeping it above other windows.
                _operationsFormListMarcasView.Topmost = true;
                _operationsFormListMarcasView.Show();
                _operationsFormListMarcasView.Topmost = false;
            }
            else
            {
                _operationsFormListMarcasView.Activate();
            }
        }

        private void btnServconsaView_Click(object sender, RoutedEventArgs e)
        {
            // The page opens only when both synchronized certificate values are non-empty.
            // Otherwise the user gets a message box.
            if (numeroCertificadoSincronizado != string.Empty && codigoCertificadoSincronizado != string.Empty)
            {

                // The address is built by adding codigoCertificadoSincronizado as the ref query
                // value.
                string documentUrl = "https://servconsaview.com/doc.php?ref=" + codigoCertificadoSincronizado;
                // UseShellExecute = true lets the operating system open the address in the default
                // browser. Without it, .NET Core tries to run the address as an executable file.
                try
                {
                    // Abrir el navegador predeterminado con la URL
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = documentUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    // Errors from launching the browser are shown to the user with their message
                    // instead of being thrown from the click handler.
                    MessageBox.Show("Error al abrir el enlace: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("El valor de campo Número de certificado no coincide con el registrado previamente.");
            }


        }


    }

}
