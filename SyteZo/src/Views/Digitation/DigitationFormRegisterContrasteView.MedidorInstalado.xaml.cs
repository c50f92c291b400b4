/*
 * Event handlers for the installed-meter fields of the contrast registration window. Each handler
 * checks its control and copies the accepted value into datosProduccion, or clears both the
 * control and the stored field. The meter combos form a chain (marca, modelo, corriente mínima and
 * máxima, hilos, fase, clase): each combo is looked up through myRepository using the earlier
 * selections, and an accepted value fills the ItemsSource of the next combo. Each handler passes
 * its own step number (5 to 11) to validateItemMedidorInstalado, and to
 * LimpiarCamposItemMedidorInstalado when a combo changes. While loadInit is set, several dialogs
 * and those LimpiarCampos calls are skipped. The serial handler also checks warehouse stock and
 * technician assignment, and can move a serial to the current crew through paired stock movements.
 */
using ExcelDataReader;
using SyteZo.Models;
using SyteZo.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Validates the maximum-current combo of the installed meter and, on success, loads the
        /// wire-count (hilos) list. It does nothing unless campoRequeridoPorCliente is set. Step
        /// number 5 is passed to the LimpiarCampos and validate calls.
        /// </summary>
        private void comboCorrienteMaxInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboCorrienteMaxInstalado.Text == string.Empty || datosProduccion.PdCorrienteMaxInstalado == string.Empty)
                {
                    errorMessageCorrienteMaxInstalado.Text = "*Campo requerido";
                }
                // Also entered when a minimum current is picked and the maximum list has no items.
                // In that case SelectedIndex is still -1, so the four-selection test below fails
                // and the field is cleared through the alert branch.
                if (comboCorrienteMaxInstalado.SelectedIndex > -1
                    || (comboCorrienteMinInstalado.SelectedIndex > -1 && comboCorrienteMaxInstalado.Items.Count == 0))
                {
                    // Only a changed value, or an empty text, is re-checked. Reselecting the value
                    // already stored in PdCorrienteMaxInstalado leaves everything as it is, apart
                    // from the final validate call.
                    if (datosProduccion.PdCorrienteMaxInstalado != comboCorrienteMaxInstalado.Text
                        || comboCorrienteMaxInstalado.Text == string.Empty)
                    {
                        // The step-5 call runs before the lookup, on every change, so it happens
                        // whether or not the new value is accepted. It is skipped during loadInit.
                        if (!loadInit)
                            LimpiarCamposItemMedidorInstalado(5);
                        // The lookup needs marca, modelo, minimum and maximum all selected.
                        // Missing any earlier choice sends control to the alert branch, which
                        // clears this field.
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1
                            && comboCorrienteMinInstalado.SelectedIndex > -1 && comboCorrienteMaxInstalado.SelectedIndex > -1)
                        {
                            // The SelectedValue of the model combo is cast straight to int, so the
                            // combo's value path must yield an int. The two currents travel as the
                            // combos' display text.
                            DigitationContrasteModel newCorrienteMaxInstalado = new DigitationContrasteModel()
                            {
                                ModeloId = (int)comboModeloInstalado.SelectedValue,
                                CorrienteMin = comboCorrienteMinInstalado.Text.ToString(),
                                CorrienteMax = comboCorrienteMaxInstalado.Text.ToString()
                            };
                            // A result counts as valid only when it is non-null and its
                            // CorrienteMax is non-empty. That returned value, not the typed text,
                            // is what gets stored.
                            var corrienteMaxInstalado = myRepository.validateCorrienteMax(newCorrienteMaxInstalado);
                            if (corrienteMaxInstalado != null && !string.IsNullOrEmpty(corrienteMaxInstalado.CorrienteMax))
                            {
                                datosProduccion.PdCorrienteMaxInstalado = corrienteMaxInstalado.CorrienteMax.ToString();
                                // The same query object fetches the wire counts for the next
                                // combo. An empty result leaves comboHilosInstalado with its
                                // previous items.
                                var hilosInstalado = myRepository.GetByHilos(newCorrienteMaxInstalado);
                                if (hilosInstalado.Any())
                                {
                                    comboHilosInstalado.ItemsSource = hilosInstalado;
                                }
                            }
                            else
                            {
                                // An invalid maximum current always shows this dialog, even during
                                // loadInit, and resets the selection, text and stored value
                                // together.
                                MessageBox.Show("Corriente Máxima no existe o es incorrecta.", "Error");
                                comboCorrienteMaxInstalado.SelectedIndex = -1;
                                comboCorrienteMaxInstalado.Text = string.Empty;
                                datosProduccion.PdCorrienteMaxInstalado = string.Empty;
                            }
                        }
                        else
                        {
                            if (!loadInit)
                                MessageBox.Show("Alguno de los datos requeridos del medidor, previos a este campo, no ha sido ingresado.", "Alerta");
                            comboCorrienteMaxInstalado.SelectedIndex = -1;
                            comboCorrienteMaxInstalado.Text = string.Empty;
                            datosProduccion.PdCorrienteMaxInstalado = string.Empty;
                        }
                    }
                }
                else
                {
                    // No usable selection: the combo and stored value are emptied. The step-5 call
                    // is skipped during loadInit.
                    comboCorrienteMaxInstalado.SelectedIndex = -1;
                    comboCorrienteMaxInstalado.Text = string.Empty;
                    datosProduccion.PdCorrienteMaxInstalado = string.Empty;
                    if (!loadInit)
                        LimpiarCamposItemMedidorInstalado(5);
                }
                // Runs on every pass through the required-field branch, including when the value
                // was unchanged.
                validateItemMedidorInstalado(5);
            }
        }

        /// <summary>
        /// Accepts the installed meter reading. It is not gated by campoRequeridoPorCliente, and it
        /// does nothing beyond the required-message check unless the text differs from
        /// PdLecturaInstalado.
        /// </summary>
        private void txtLecturaInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            // errorLecturaInstalado is reset to 0 whenever either the box or the stored reading is
            // empty.
            if (txtLecturaInstalado.Text == string.Empty || datosProduccion.PdLecturaInstalado == string.Empty)
            {
                errorLecturaInstalado = 0;
                errorMessageLecturaInstalado.Text = "*Campo requerido";
            }
            if (datosProduccion.PdLecturaInstalado != txtLecturaInstalado.Text)
            {
                // val0 rejects an empty box and a lone "-". val1 lets through numeric text and any
                // text containing "/". The "/" case is accepted only so that the next test can
                // clear it.
                var val0 = txtLecturaInstalado.Text != string.Empty && txtLecturaInstalado.Text != "-";
                var val1 = IsNumeric(txtLecturaInstalado.Text) || txtLecturaInstalado.Text.IndexOf("/") > -1;
                if (val0 && val1)
                {
                    // Text containing "/" is never stored. For example, "12/5" passes val1 but
                    // ends up clearing the stored reading.
                    if (txtLecturaInstalado.Text.IndexOf("/") < 0)
                    {
                        // double.Parse uses the current culture. A value below zero, such as -3,
                        // clears the stored reading, while 0 or 12.5 is stored trimmed.
                        if (double.Parse(txtLecturaInstalado.Text) < 0)
                        {
                            // During loadInit the box keeps the bad text, but the stored reading
                            // is still emptied.
                            if (!loadInit)
                                txtLecturaInstalado.Text = string.Empty;
                            datosProduccion.PdLecturaInstalado = string.Empty;
                        }
                        else
                        {
                            datosProduccion.PdLecturaInstalado = txtLecturaInstalado.Text.Trim().ToString();
                        }
                    }
                    else
                    {
                        if (!loadInit)
                            txtLecturaInstalado.Text = string.Empty;
                        datosProduccion.PdLecturaInstalado = string.Empty;
                    }
                }
                else
                {
                    if (!loadInit)
                        txtLecturaInstalado.Text = string.Empty;
                    datosProduccion.PdLecturaInstalado = string.Empty;
                }
                // Step 6 is validated only when the value changed. An unchanged reading skips it.
                validateItemMedidorInstalado(6);
            }
        }
        /// <summary>
        /// Before focus leaves the reading box, plain numeric text must pass ValidDecimal and
        /// CountIntsOrPoint(text, 4, 9). Setting e.Handled cancels the focus change, so the cursor
        /// stays in the box. Empty text and text with "/" are not checked here. During loadInit
        /// focus is never held.
        /// </summary>
        private void txtLecturaInstalado_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (txtLecturaInstalado.Text != string.Empty && txtLecturaInstalado.Text.IndexOf("/") < 0)
            {
                if (!ValidDecimal(txtLecturaInstalado.Text) || !CountIntsOrPoint(txtLecturaInstalado.Text, 4, 9))
                {
                    if (!loadInit)
                        e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Validates the wire-count combo (step 7) against model and currents and, on success,
        /// loads the phase list. It does nothing unless campoRequeridoPorCliente is set.
        /// </summary>
        private void comboHilosInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboHilosInstalado.Text == string.Empty || datosProduccion.PdHilosInstalado == string.Empty)
                {
                    errorMessageHilosInstalado.Text = "*Campo requerido";
                }
                if (comboHilosInstalado.SelectedIndex > -1)
                {
                    if (datosProduccion.PdHilosInstalado != comboHilosInstalado.Text)
                    {
                        if (!loadInit)
                            LimpiarCamposItemMedidorInstalado(7);
                        // Only marca, modelo, minimum current and hilos are required here. The
                        // maximum current is read as text even when nothing is selected in it.
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1
                            && comboCorrienteMinInstalado.SelectedIndex > -1 && comboHilosInstalado.SelectedIndex > -1)
                        {
                            // Both the displayed Hilos text and the int SelectedValue are sent. A
                            // non-int value in the combo would make the cast throw.
                            DigitationContrasteModel newHilosInstalado = new DigitationContrasteModel()
                            {
                                ModeloId = (int)comboModeloInstalado.SelectedValue,
                                CorrienteMin = comboCorrienteMinInstalado.Text.ToString(),
                                CorrienteMax = comboCorrienteMaxInstalado.Text.ToString(),
                                Hilos = comboHilosInstalado.Text.ToString(),
                                HilosId = (int)comboHilosInstalado.SelectedValue
                            };
                            // A result is accepted only when it has Id > 0. The stored text is the
                            // Hilos returned by the repository.
                            var hilosInstalado = myRepository.validateHilos(newHilosInstalado);
                            if (hilosInstalado != null && hilosInstalado.Id > 0)
                            {
                                datosProduccion.PdHilosInstalado = hilosInstalado.Hilos.ToString();
                                // Unlike the hilos loading above, a non-null but empty phase list
                                // still replaces comboFaseInstalado's items.
                                var faseInstalado = myRepository.GetByFase(newHilosInstalado);
                                if (faseInstalado != null)
                                {
                                    comboFaseInstalado.ItemsSource = faseInstalado;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Número De Hilos no existe o es incorrecto.", "Error");
                                comboHilosInstalado.SelectedIndex = -1;
                                comboHilosInstalado.Text = string.Empty;
                                datosProduccion.PdHilosInstalado = string.Empty;
                            }
                        }
                        else
                        {
                            if (!loadInit)
                                MessageBox.Show("Alguno de los datos requeridos del medidor, previos a este campo, no ha sido ingresado.", "Alerta");
                            comboHilosInstalado.SelectedIndex = -1;
                            comboHilosInstalado.Text = string.Empty;
                            datosProduccion.PdHilosInstalado = string.Empty;
                        }
                    }
                }
                else
                {
                    comboHilosInstalado.SelectedIndex = -1;
                    comboHilosInstalado.Text = string.Empty;
                    datosProduccion.PdHilosInstalado = string.Empty;
                    if (!loadInit)
                        LimpiarCamposItemMedidorInstalado(7);
                }
                validateItemMedidorInstalado(7);
            }
        }

        /// <summary>
        /// Checks the installed meter's year of manufacture (step 8) when campoRequeridoPorCliente
        /// is set. noCoincideAñoInstalado ends at 1 whenever the field is empty or rejected, and at
        /// 0 otherwise.
        /// </summary>
        private void txtAnioFabricacionInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                // The flag is reset first, so a valid year entered after an error clears the
                // earlier mismatch.
                noCoincideAñoInstalado = 0;
                if (txtAnioFabricacionInstalado.Text == string.Empty || datosProduccion.PdAnioFabricacionInstalado == string.Empty)
                {
                    noCoincideAñoInstalado = 1;
                    errorMessageAñoInstalado.Text = "*Campo requerido";
                }
                // Re-checked when both box and stored value are empty, or when they differ. An
                // unchanged valid year goes straight to the validate call.
                if ((txtAnioFabricacionInstalado.Text == string.Empty && datosProduccion.PdAnioFabricacionInstalado == string.Empty)
                    || datosProduccion.PdAnioFabricacionInstalado != txtAnioFabricacionInstalado.Text)
                {
                    // "NT" and "-" skip the range checks and are not written to
                    // PdAnioFabricacionInstalado here, so the stored value stays as it was.
                    if (txtAnioFabricacionInstalado.Text != string.Empty && txtAnioFabricacionInstalado.Text != "NT" && txtAnioFabricacionInstalado.Text != "-")
                    {
                        // The accepted range is 1950 up to the current year. 1949 is rejected, and
                        // so is any year after the one returned by DateTime.Today. Text that is not
                        // a whole number gets the first message.
                        if (!int.TryParse(txtAnioFabricacionInstalado.Text, out int anioFabricacion) || anioFabricacion < 1950)
                        {
                            MessageBox.Show("El Año De Fabricación del medidor instalado es menor que 1950. Ingrese un valor válido.", "Error");
                            txtAnioFabricacionInstalado.Text = string.Empty;
                            datosProduccion.PdAnioFabricacionInstalado = string.Empty;
                            noCoincideAñoInstalado = 1;
                            validateItemMedidorInstalado(8);
                            return;
                        }
                        // The upper bound is the year of DateTime.Today. Both rejection paths call
                        // validate(8) themselves and return, because the empty-text block below
                        // would otherwise run again on the cleared box.
                        if (anioFabricacion > int.Parse(DateTime.Today.ToString("yyyy")))
                        {
                            MessageBox.Show("El Año De Fabricación del medidor instalado es mayor que el año actual. Ingrese un valor válido.", "Error");
                            txtAnioFabricacionInstalado.Text = string.Empty;
                            datosProduccion.PdAnioFabricacionInstalado = string.Empty;
                            noCoincideAñoInstalado = 1;
                            validateItemMedidorInstalado(8);
                            return;
                        }
                        datosProduccion.PdAnioFabricacionInstalado = txtAnioFabricacionInstalado.Text.Trim().ToString();
                    }
                    // During loadInit only the stored year is emptied. The flag is set only
                    // outside loadInit.
                    if (txtAnioFabricacionInstalado.Text == string.Empty)
                    {
                        if (!loadInit)
                        {
                            txtAnioFabricacionInstalado.Text = string.Empty;
                            datosProduccion.PdAnioFabricacionInstalado = string.Empty;
                            noCoincideAñoInstalado = 1;
                        }
                        datosProduccion.PdAnioFabricacionInstalado = string.Empty;
                    }
                }
                validateItemMedidorInstalado(8);
            }
        }
        /// <summary>
        /// When the box holds exactly "NT" and a character is typed, the box and stored year are
        /// emptied first. The typed character is not handled, so it becomes the start of a fresh
        /// entry.
        /// </summary>
        private void txtAnioFabricacionInstalado_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (txtAnioFabricacionInstalado.Text == "NT")
            {
                txtAnioFabricacionInstalado.Text = string.Empty;
                datosProduccion.PdAnioFabricacionInstalado = string.Empty;
                validateItemMedidorInstalado(8);
            }
        }

        /// <summary>
        /// Validates the phase combo (step 9). Unlike the other combo handlers, it also runs when
        /// campoRequeridoPorCliente is not set.
        /// </summary>
        private void comboFaseInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboFaseInstalado.SelectedIndex > -1)
            {
                if (datosProduccion.PdFaseInstalado != comboFaseInstalado.Text)
                {
                    // On a change, the stored phase and the whole serial (box and stored value)
                    // are emptied before anything is checked. As a result, a phase that fails
                    // validation leaves no phase or serial stored.
                    if (!loadInit)
                    LimpiarCamposItemMedidorInstalado(9);
                    datosProduccion.PdFaseInstalado = string.Empty;
                    txtSerieInstalado.Text = string.Empty;
                    datosProduccion.PdSerieInstalado = string.Empty;
                    // With campoRequeridoPorCliente set, the phase is looked up against model,
                    // currents and hilos. If those earlier combos lack a selection, nothing is
                    // shown and the phase simply stays empty.
                    if (campoRequeridoPorCliente)
                    {
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1
                        && comboCorrienteMinInstalado.SelectedIndex > -1 && comboHilosInstalado.SelectedIndex > -1)
                        {
                            // FaseId and HilosId are both int casts of SelectedValue, so both
                            // combos must bind int values.
                            DigitationContrasteModel newFaseMedidorInstalado = new DigitationContrasteModel()
                            {
                                ModeloId = (int)comboModeloInstalado.SelectedValue,
                                CorrienteMin = comboCorrienteMinInstalado.Text.ToString(),
                                CorrienteMax = comboCorrienteMaxInstalado.Text.ToString(),
                                HilosId = (int)comboHilosInstalado.SelectedValue,
                                Fase = comboFaseInstalado.Text.ToString(),
                                FaseId = (int)comboFaseInstalado.SelectedValue
                            };
                            var faseInstalado = myRepository.validateFase(newFaseMedidorInstalado);
                            // A match with Id > 0 stores the repository's Fase text and loads the
                            // class list for comboClaseInstalado.
                            if (faseInstalado != null && faseInstalado.Id > 0)
                            {
                                datosProduccion.PdFaseInstalado = faseInstalado.Fase.ToString();
                                var claseInstalado = myRepository.GetByClase(newFaseMedidorInstalado);
                                if (claseInstalado != null)
                                {
                                    comboClaseInstalado.ItemsSource = claseInstalado;
                                }
                            }
                            else
                            {
                                MessageBox.Show("Fase no existe o es incorrecto.", "Error");
                                comboFaseInstalado.SelectedIndex = -1;
                                comboFaseInstalado.Text = string.Empty;
                                datosProduccion.PdFaseInstalado = string.Empty;
                            }
                        }
                    }
                    else if (comboFaseInstalado.Visibility == System.Windows.Visibility.Visible)
                    {
                        datosProduccion.PdFaseInstalado = comboFaseInstalado.Text.ToString();
                    }
                    else
                    {
                        // This branch is reached only when campoRequeridoPorCliente is off and the
                        // phase combo is not visible.
                        if (!loadInit)
                            MessageBox.Show("Alguno de los datos requeridos del medidor instalado, previos a este campo, no ha sido ingresado.", "Error");
                        comboFaseInstalado.SelectedIndex = -1;
                        comboFaseInstalado.Text = string.Empty;
                        datosProduccion.PdFaseInstalado = string.Empty;
                    }
                }
            }
            else
            {
                comboFaseInstalado.SelectedIndex = -1;
                comboFaseInstalado.Text = string.Empty;
                datosProduccion.PdFaseInstalado = string.Empty;
                if (!loadInit)
                    LimpiarCamposItemMedidorInstalado(9);
            }
            // Step 9 is validated on every lost focus, whether or not the value changed and
            // whatever the client flag.
            validateItemMedidorInstalado(9);
        }

        /// <summary>
        /// Validates the meter class combo (step 10), the last link of the chain. It does nothing
        /// unless campoRequeridoPorCliente is set, and it loads no further list.
        /// </summary>
        private void comboClaseInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboClaseInstalado.Text == string.Empty || datosProduccion.PdClaseInstalado == string.Empty)
                {
                    errorMessageClaseInstalado.Text = "*Campo requerido";
                }
                if (comboClaseInstalado.SelectedIndex > -1)
                {
                    if (datosProduccion.PdClaseInstalado != comboClaseInstalado.Text)
                    {
                        if (!loadInit)
                            LimpiarCamposItemMedidorInstalado(10);
                        // All six earlier selections, including fase and clase, must be present
                        // before the lookup.
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1
                        && comboCorrienteMinInstalado.SelectedIndex > -1 && comboHilosInstalado.SelectedIndex > -1
                        && comboFaseInstalado.SelectedIndex > -1 && comboClaseInstalado.SelectedIndex > -1)
                        {
                            DigitationContrasteModel newClaseMedidorInstalado = new DigitationContrasteModel()
                            {
                                ModeloId = (int)comboModeloInstalado.SelectedValue,
                                CorrienteMin = comboCorrienteMinInstalado.Text.ToString(),
                                CorrienteMax = comboCorrienteMaxInstalado.Text.ToString(),
                                HilosId = (int)comboHilosInstalado.SelectedValue,
                                FaseId = (int)comboFaseInstalado.SelectedValue,
                                Clase = comboClaseInstalado.Text.ToString()
                            };
                            // The class lookup sends ids for model, hilos and fase and text for
                            // the currents and class. A result with Id > 0 stores the returned
                            // Clase.
                            var claseInstalado = myRepository.validateClase(newClaseMedidorInstalado);
                            if (claseInstalado != null && claseInstalado.Id > 0)
                            {
                                datosProduccion.PdClaseInstalado = claseInstalado.Clase.ToString();
                            }
                            else
                            {
                                MessageBox.Show("Clase del medidor instalado no existe o es incorrecto.", "Error");
                                comboClaseInstalado.SelectedIndex = -1;
                                comboClaseInstalado.Text = string.Empty;
                                datosProduccion.PdClaseInstalado = string.Empty;
                            }
                        }
                        else
                        {
                            if (!loadInit)
                                MessageBox.Show("Alguno de los datos requeridos del medidor instalado, previos a este campo, no ha sido ingresado.", "Alerta");
                            comboClaseInstalado.SelectedIndex = -1;
                            comboClaseInstalado.Text = string.Empty;
                            datosProduccion.PdClaseInstalado = string.Empty;
                        }
                    }
                }
                else
                {
                    comboClaseInstalado.SelectedIndex = -1;
                    comboClaseInstalado.Text = string.Empty;
                    datosProduccion.PdClaseInstalado = string.Empty;
                    if (!loadInit)
                        LimpiarCamposItemMedidorInstalado(10);
                }
                validateItemMedidorInstalado(10);
            }
        }

        /// <summary>
        /// Checks the installed meter serial against warehouse stock, technician assignment and
        /// earlier production use, then stores it or offers to move it to the current inspector.
        /// Step 11.
        /// </summary>
        private void txtSerieInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtSerieInstalado.Text == string.Empty || datosProduccion.PdSerieInstalado == string.Empty)
            {
                errorMessageSerieInstalado.Text = "*Campo requerido";
            }
            if (datosProduccion.PdSerieInstalado != txtSerieInstalado.Text)
            {
                // Both stored serial fields are emptied before the checks. Any path that fails or
                // returns early therefore leaves no serial stored.
                datosProduccion.PdSerieInstalado = string.Empty;
                datosProduccion.PdMaterialSerieIdInstalado = string.Empty;
                if (txtSerieInstalado.Text != string.Empty)
                {
                    // First check: the serial exists in stock for IdProyecto. Only then is the box
                    // normalized, with trimming and upper case, and used for the later lookups.
                    if (myRepository.ValidateSerieAlmacen0(txtSerieInstalado.Text, IdProyecto))
                    {
                        txtSerieInstalado.Text = txtSerieInstalado.Text.Trim().ToUpper();
                        var material = myRepository.GetIdMaterial(txtSerieInstalado.Text, IdProyecto, IdRegistroProduccion);
                        Console.WriteLine("txtSerieInstalado.Text " + txtSerieInstalado.Text);
                        Console.WriteLine("IdProyecto " + IdProyecto.ToString());
                        // The material id is stored as soon as it is found, even if later checks
                        // reject the serial. Those rejection branches then empty it again. The
                        // "Reasignación" decline and failure branches do not.
                        datosProduccion.PdMaterialSerieIdInstalado = material?.Id.ToString() ?? string.Empty;
                        Console.WriteLine("idMaterial " + material);
                        // Second check: the serial must exist in stock as this material for the
                        // project. Otherwise the message names the current phase text.
                        if (material != null && material.Id > 0 && myRepository.ValidateSerieAlmacen(txtSerieInstalado.Text, IdProyecto, material.Id.ToString()))
                        {
                            // Looks up the technician that the serial is assigned to, for this
                            // client and material. Without one (null or Id ≤ 0), the serial is
                            // rejected.
                            var tecnicoInstalado = myRepository.ValidateSerieAsignada(txtSerieInstalado.Text, IdCliente, material.Id.ToString());
                            if (tecnicoInstalado != null && tecnicoInstalado.Id > 0)
                            {
                                // Reassignment is needed when the assigned technician differs from
                                // PdInspectorId, comparing both as strings.
                                bool reasignar = datosProduccion.PdInspectorId != tecnicoInstalado.Id.ToString();
                                bool asignarActual = false;
                                // Finds the production record, if any, that already uses this
                                // serial.
                                var serieUtilizada = myRepository.ValidateSerieProduccion(txtSerieInstalado.Text, IdCliente, material.Id.ToString());
                                if (serieUtilizada != null)
                                {
                                    // Use by a different record rejects the serial and returns, so
                                    // validateItemMedidorInstalado(11) is not called on this path.
                                    if (serieUtilizada?.Id != IdRegistroProduccion)
                                    {
                                        MessageBox.Show("Serie de medidor instalado #" + txtSerieInstalado.Text + " ya ha sido utilizado en el suministro " + serieUtilizada.Suministro, "Alerta");
                                        txtSerieInstalado.Text = string.Empty;
                                        datosProduccion.PdSerieInstalado = string.Empty;
                                        return;
                                    }
                                    // The serial is already used by this same record. It is moved
                                    // only when IdRegistroProduccion is positive and the
                                    // technician differs. Otherwise it is stored below as is.
                                    asignarActual = IdRegistroProduccion > 0 && serieUtilizada?.Id == IdRegistroProduccion && reasignar;
                                }
                                else
                                {
                                    Console.WriteLine("serie No Utilizada");
                                    // An unused serial is moved only when it belongs to another
                                    // technician.
                                    if (reasignar)
                                        asignarActual = true;
                                }
                                if (asignarActual)
                                {
                                    Console.WriteLine("Reasignar");
                                    DigitationContrasteModel newMaterialSerie = new DigitationContrasteModel()
                                    {
                                        PdSerieInstalado = txtSerieInstalado.Text,
                                        PdInspectorId = tecnicoInstalado.Id.ToString(),
                                        MaterialId = int.Parse(material.Id.ToString())
                                    };
                                    // Finds the stock exit that holds the serial for that
                                    // technician and material. Its AlmacenCliente, Transaccion and
                                    // Id drive the two movements below.
                                    DigitationContrasteModel materialSerie = myRepository.GetBySalidaSerie(newMaterialSerie);
                                    if (materialSerie != null && materialSerie.Id > 0)
                                    {
                                        // The move happens only on Yes. No clears the serial in
                                        // the Yes/No branch further down.
                                        MessageBoxResult resultMessageBox = MessageBox.Show("Serie de medidor instalado #" + newMaterialSerie.PdSerieInstalado + " está asignado al técnico " + tecnicoInstalado.PdInspectorNombre + ".¿Desea reasignar la serie de medidor al técnico " + datosProduccion.PdInspectorNombreCompleto + "?", "Derivar serie de medidor", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                        if (resultMessageBox == MessageBoxResult.Yes)
                                        {
                                            // First movement: quantity -1 on the original
                                            // transaction, recording the move away from the
                                            // previous technician.
                                            StoreMaterialModel salidaA = new StoreMaterialModel
                                            {
                                                AlmacenId = materialSerie.AlmacenCliente,
                                                TransaccionId = materialSerie.Transaccion,
                                                UsuarioId = IdUser,
                                                Cantidad = -1,
                                                Observacion = "Derivación de serie de medidor #" + newMaterialSerie.PdSerieInstalado + ": De " + tecnicoInstalado.PdInspectorNombre + " a " + datosProduccion.PdInspectorNombreCompleto
                                            };
                                            myRepository.AddSalida(salidaA);
                                            // AddSalida returns nothing, so the new exit's id is
                                            // looked up by transaction, quantity and observation
                                            // text. A value ≤ 0 counts as failure.
                                            int salidaIdA = myRepository.GetSalidaByTransaccion(materialSerie.Transaccion, -1, salidaA.Observacion);
                                            if (salidaIdA > 0)
                                            {
                                                // Second movement: quantity +1 under a new
                                                // transaction number drawn from 10 to 10,000,000
                                                // inclusive, since the upper bound of Random.Next is
                                                // exclusive.
                                                Random rnd = new Random();
                                                int number = rnd.Next(10, 10000001);
                                                StoreMaterialModel salidaB = new StoreMaterialModel
                                                {
                                                    AlmacenId = materialSerie.AlmacenCliente,
                                                    TransaccionId = number,
                                                    UsuarioId = IdUser,
                                                    Cantidad = 1,
                                                    Observacion = "Reasignación de serie de medidor #" + newMaterialSerie.PdSerieInstalado + ": A " + datosProduccion.PdInspectorNombreCompleto + " de " + tecnicoInstalado.PdInspectorNombre
                                                };
                                                myRepository.AddSalida(salidaB);
                                                // The lookup uses the same triple (random number, 1,
                                                // observation) that was just written.
                                                int salidaIdB = myRepository.GetSalidaByTransaccion(number, 1, salidaB.Observacion);
                                                if (salidaIdB > 0)
                                                {
                                                    StoreMaterialModel asignacionMaterialSerie = new StoreMaterialModel
                                                    {
                                                        Id = materialSerie.Id,
                                                        Serie = newMaterialSerie.PdSerieInstalado,
                                                        SalidaId = salidaIdB
                                                    };
                                                    // Points the serial's assignment at exit B. Then
                                                    // exit A is recorded against the previous
                                                    // technician's crew, and exit B against the current
                                                    // crew, parsed from PdCuadrilla.
                                                    myRepository.EditAsignacionMaterialSerie(asignacionMaterialSerie);
                                                    myRepository.AddAsignacionMaterialesTecnico(tecnicoInstalado.CuadrillaId, salidaIdA);
                                                    myRepository.AddAsignacionMaterialesTecnico(int.Parse(datosProduccion.PdCuadrilla), salidaIdB);
                                                    
                                                    // Re-runs the whole handler on the same text.
                                                    // Because PdSerieInstalado was emptied above, the
                                                    // change test passes again. If the repository now
                                                    // reports the current inspector, the no-reassign
                                                    // branch stores the serial and calls validate(11).
                                                    // This path itself does not call validate before
                                                    // returning to the outer run.
                                                    txtSerieInstalado_LostFocus(null, null);
                                                }
                                                else
                                                {
                                                    // Undoes both movements, found by the same
                                                    // transaction, quantity and observation keys, when
                                                    // exit B cannot be found.
                                                    myRepository.DeleteSalidaByTransaccion(number, 1, salidaB.Observacion);
                                                    myRepository.DeleteSalidaByTransaccion(materialSerie.Transaccion, -1, salidaA.Observacion);
                                                    MessageBox.Show("No se pudo verificar la segunda etapa de la reasignación de la serie medidor.", "Alerta");
                                                    txtSerieInstalado.Text = string.Empty;
                                                    datosProduccion.PdSerieInstalado = string.Empty;
                                                }
                                            }
                                            else
                                            {
                                                // Only exit A exists at this point, so only it is
                                                // deleted.
                                                myRepository.DeleteSalidaByTransaccion(materialSerie.Transaccion, -1, salidaA.Observacion);
                                                MessageBox.Show("No se pudo verificar la primera etapa de la reasignación de la serie medidor.", "Alerta");
                                                txtSerieInstalado.Text = string.Empty;
                                                datosProduccion.PdSerieInstalado = string.Empty;
                                            }
                                        }
                                        else
                                        {
                                            txtSerieInstalado.Text = string.Empty;
                                            datosProduccion.PdSerieInstalado = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        MessageBox.Show("Error al obtener los datos de salida de la serie de medidor instalado. P2", "Alerta");
                                        txtSerieInstalado.Text = string.Empty;
                                        datosProduccion.PdSerieInstalado = string.Empty;
                                    }
                                }
                                else
                                {
                                    Console.WriteLine("No reasignar");
                                    // No move needed: the normalized serial is stored and control
                                    // falls through to validate(11).
                                    datosProduccion.PdSerieInstalado = txtSerieInstalado.Text.Trim().ToUpper();
                                }
                            }
                            else
                            {
                                MessageBox.Show("Serie de medidor no ha sido asignada a ningún técnico. P1", "Alerta");
                                txtSerieInstalado.Text = string.Empty;
                                datosProduccion.PdSerieInstalado = string.Empty;
                                datosProduccion.PdMaterialSerieIdInstalado = string.Empty;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Serie de medidor no se encuentra registrada en almacén como medidor " + comboFaseInstalado.Text + ".", "Alerta");
                            txtSerieInstalado.Text = string.Empty;
                            datosProduccion.PdSerieInstalado = string.Empty;
                            datosProduccion.PdMaterialSerieIdInstalado = string.Empty;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Serie de medidor no se encuentra registrada en almacén.", "Alerta");
                        txtSerieInstalado.Text = string.Empty;
                        datosProduccion.PdSerieInstalado = string.Empty;
                        datosProduccion.PdMaterialSerieIdInstalado = string.Empty;
                    }
                }
                else
                {
                    // An empty box: all serial fields are emptied, then step 11 is validated.
                    txtSerieInstalado.Text = string.Empty;
                    datosProduccion.PdSerieInstalado = string.Empty;
                    datosProduccion.PdMaterialSerieIdInstalado = string.Empty;
                }
                // Reached on every path except the early return for a serial already used by
                // another record.
                validateItemMedidorInstalado(11);
            }
        }



        /// <summary>
        /// Stores the seal type when it changed and is non-empty. An emptied box shows an error,
        /// except during loadInit, and no step validation follows.
        /// </summary>
        private void txtPrecintoTipoInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdPrecintoTipoInstalado != txtPrecintoTipoInstalado.Text)
            {
                if (txtPrecintoTipoInstalado.Text != string.Empty)
                {
                    datosProduccion.PdPrecintoTipoInstalado = txtPrecintoTipoInstalado.Text.Trim().ToString();
                }
                else
                {
                    if (!loadInit)
                        MessageBox.Show("Error en el tipo de precinto del medidor instalado. Ingrese un valor válido.", "Error");
                    txtPrecintoTipoInstalado.Text = string.Empty;
                    datosProduccion.PdPrecintoTipoInstalado = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same rule as the seal type, applied to the seal colour: a changed non-empty value is
        /// stored trimmed, and an empty value is cleared with a message outside loadInit.
        /// </summary>
        private void txtPrecintoColorInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdPrecintoColorInstalado != txtPrecintoColorInstalado.Text)
            {
                if (txtPrecintoColorInstalado.Text != string.Empty)
                {
                    datosProduccion.PdPrecintoColorInstalado = txtPrecintoColorInstalado.Text.Trim().ToString();
                }
                else
                {
                    if (!loadInit)
                        MessageBox.Show("Error en el Color de precinto del medidor instalado. Ingrese un valor válido.", "Error");
                    txtPrecintoColorInstalado.Text = string.Empty;
                    datosProduccion.PdPrecintoColorInstalado = string.Empty;
                }
            }
        }
    }
}
