/*
 * Handles focus loss on the numbered material slots 02 to 11 of the window. It keeps each slot's
 * stored material id, amount and type in datosProduccion in step with its list and amount box, and
 * with the shared MaterialesInstalados collection. A material handler records the chosen material.
 * An amount handler then checks the typed amount against the figure returned by
 * myRepository.ValidateMaterialDisponible before adding an entry to MaterialesInstalados. Whenever
 * a slot's material or amount changes, quitarMaterialInstalado is called with the old stored id
 * before anything new is added. Every handler ends by calling validateItemMaterialNorte with its
 * slot number.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SyteZo.Models;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Runs when the slot 02 amount box loses focus. A valid, changed amount is checked against
        /// the stock reported for the slot's stored material and, if it fits, becomes the slot's
        /// entry in MaterialesInstalados. A blank, unparseable or non-positive amount empties the
        /// slot's amount and calls for removal of its entry. PdMaterial02IdMaterialInstalado must
        /// already hold integer text, because int.Parse reads it below and throws a FormatException
        /// otherwise.
        /// </summary>
        private void txtMaterial02Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            // All four tests must pass: a material is chosen, the text is not empty,
            // double.TryParse accepts it under the current culture, and the value is above zero.
            // For example, "0", "-2" or "abc" fall to the else branch, while " 3 " passes because
            // TryParse allows surrounding spaces by default.
            if (comboMaterial02.SelectedIndex > -1 && txtMaterial02Cantidad.Text.Length > 0 && double.TryParse(txtMaterial02Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                // The trimmed text is what gets stored and compared, so " 3 " and "3" count as the
                // same amount. The comparison is a plain string compare, so two spellings of one
                // number still count as a change and cause one more stock check.
                String txtMaterial02CantidadPost = txtMaterial02Cantidad.Text.Trim().ToString();
                // An amount equal to the stored one skips all work below, so leaving the box again
                // without editing it neither queries stock nor touches the list. Only
                // validateItemMaterialNorte still runs.
                if (datosProduccion.PdMaterial02CantidadInstalado != txtMaterial02CantidadPost)
                {
                    // The slot's current entry is removed before the stock check, using the stored
                    // material id. If the check then fails, the slot is left with no entry rather
                    // than its previous amount.
                    quitarMaterialInstalado(datosProduccion.PdMaterial02IdMaterialInstalado);

                    // This model carries only the technician, taken from PdInspectorId, and the
                    // material for the stock query. The production id is passed to the repository
                    // as a separate argument.
                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial02IdMaterialInstalado)
                    };
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    // This parse cannot fail here: the untrimmed text already passed
                    // double.TryParse, and trimming only removes whitespace that the default
                    // number style already accepts.
                    double txtMaterial02CantidadPostD = double.Parse(txtMaterial02CantidadPost);
                    // Accepts when the reported stock covers the amount. For example, with 10
                    // available, an amount of 4 gives 10 >= 4 and 10 > 0, so it is accepted. With
                    // 3 available the same 4 fails, and the label reads "*(4) NO DiSPONIBLE".
                    if (materialNuevoDisponible >= txtMaterial02CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Stored before the entry is built, because MaterialCantidad below is
                        // parsed back from this stored value.
                        datosProduccion.PdMaterial02CantidadInstalado = txtMaterial02CantidadPost;

                        // The entry added to the list carries the production id, material id,
                        // amount and the slot's stored type. The material handler sets that type
                        // to "0" whenever a new material is chosen.
                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial02IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial02CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial02TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        // The label is hidden and its text set back to the required-field message.
                        // The rejection branch overwrites the text with the stock message, and the
                        // invalid-input branch shows the label without changing its text.
                        errorMessageMaterial02Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial02Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The rejection message repeats the trimmed amount the user typed.
                        errorMessageMaterial02Cantidad.Text = "*(" + txtMaterial02CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial02Cantidad.Visibility = Visibility.Visible;
                        // Clearing both the box and the stored amount keeps them equal. Typing the
                        // same rejected amount again therefore counts as a change and is checked
                        // against stock afresh.
                        txtMaterial02Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial02CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Invalid or missing input drops the slot's entry and empties both the box and the
                // stored amount. The label is only made visible, so it shows whatever text it last
                // held: the required-field text after a success, or the stock message after a
                // rejection.
                quitarMaterialInstalado(datosProduccion.PdMaterial02IdMaterialInstalado);
                errorMessageMaterial02Cantidad.Visibility = Visibility.Visible;
                txtMaterial02Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial02CantidadInstalado = string.Empty;
            }
            // Called with slot number 2 on every path, including when the amount was unchanged.
            validateItemMaterialNorte(2);
        }

        /// <summary>
        /// Runs when the slot 03 material list loses focus. Choosing a different material replaces
        /// the stored id, blanks the amount and sets the type. Choosing the same material changes
        /// nothing. Having no selection clears id, amount and type. In both change cases the old
        /// entry is removed first.
        /// </summary>
        private void comboMaterial03_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial03.SelectedIndex > -1)
            {
                // SelectedValue is compared with the stored id as text. The stored id therefore
                // holds the ToString form of the list's value, which the amount handler later
                // reads with int.Parse.
                String comboMaterial03IdMaterialPost = comboMaterial03.SelectedValue.ToString();
                if (datosProduccion.PdMaterial03IdMaterialInstalado != comboMaterial03IdMaterialPost)
                {
                    // The removal uses the old id, so it must run before the assignment on the
                    // next line. Swapping the two would pass the new material's id instead.
                    quitarMaterialInstalado(datosProduccion.PdMaterial03IdMaterialInstalado);
                    datosProduccion.PdMaterial03IdMaterialInstalado = comboMaterial03IdMaterialPost;
                    datosProduccion.PdMaterial03CantidadInstalado = string.Empty;
                    // A newly chosen material always starts with type "0". The stored quantity is
                    // cleared, so the quantity handler checks the amount again for the new material.
                    datosProduccion.PdMaterial03TipoInstalado = "0";
                }
            }
            else
            {
                // With nothing selected the slot is fully reset. The amount box is not touched, so
                // it can still show a number while the stored amount is empty.
                quitarMaterialInstalado(datosProduccion.PdMaterial03IdMaterialInstalado);
                datosProduccion.PdMaterial03IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial03CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial03TipoInstalado = string.Empty;
            }
            // txtMaterial03Cantidad is left as it is. The amount is only checked again when that
            // box itself loses focus.
            validateItemMaterialNorte(3);
        }

        /// <summary>
        /// Same flow as the slot 02 amount handler, applied to comboMaterial03,
        /// txtMaterial03Cantidad and the PdMaterial03 fields. It reports to
        /// validateItemMaterialNorte(3).
        /// </summary>
        private void txtMaterial03Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is tested first, so with no material chosen even a valid number is
            // cleared. Text such as "0" or "-1" is also cleared because of the positive test.
            if (comboMaterial03.SelectedIndex > -1 && txtMaterial03Cantidad.Text.Length > 0 && double.TryParse(txtMaterial03Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial03CantidadPost = txtMaterial03Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial03CantidadInstalado != txtMaterial03CantidadPost)
                {
                    // The removal happens before stock is queried, so a rejected new amount leaves
                    // slot 03 with no entry.
                    quitarMaterialInstalado(datosProduccion.PdMaterial03IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial03IdMaterialInstalado)
                    };
                    // Example: if 2.5 is reported available and 5 is requested, 2.5 >= 5 is false,
                    // so the rejection branch clears the box.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial03CantidadPostD = double.Parse(txtMaterial03CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial03CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Set first, because MaterialCantidad below is parsed from
                        // PdMaterial03CantidadInstalado.
                        datosProduccion.PdMaterial03CantidadInstalado = txtMaterial03CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial03IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial03CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial03TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial03Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial03Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The message embeds the trimmed text exactly as typed, for example "*(5)
                        // NO DiSPONIBLE".
                        errorMessageMaterial03Cantidad.Text = "*(" + txtMaterial03CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial03Cantidad.Visibility = Visibility.Visible;
                        txtMaterial03Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial03CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // This branch also runs when an already empty box loses focus again, so the
                // removal and clearing repeat on each such focus loss.
                quitarMaterialInstalado(datosProduccion.PdMaterial03IdMaterialInstalado);
                errorMessageMaterial03Cantidad.Visibility = Visibility.Visible;
                txtMaterial03Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial03CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(3);
        }

        /// <summary>
        /// Material handler for slot 04, with the same rules as slot 03. A changed choice removes
        /// the old entry, stores the new id, blanks the amount and sets the type to "0". An empty
        /// selection resets all three fields.
        /// </summary>
        private void comboMaterial04_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial04.SelectedIndex > -1)
            {
                String comboMaterial04IdMaterialPost = comboMaterial04.SelectedValue.ToString();
                if (datosProduccion.PdMaterial04IdMaterialInstalado != comboMaterial04IdMaterialPost)
                {
                    // Must run while PdMaterial04IdMaterialInstalado still holds the old id.
                    quitarMaterialInstalado(datosProduccion.PdMaterial04IdMaterialInstalado);
                    datosProduccion.PdMaterial04IdMaterialInstalado = comboMaterial04IdMaterialPost;
                    datosProduccion.PdMaterial04CantidadInstalado = string.Empty;
                    // This "0" is what a later accepted amount sends as MaterialTipo for slot 04.
                    datosProduccion.PdMaterial04TipoInstalado = "0";
                }
            }
            else
            {
                // The reset branch runs whenever nothing is selected, even if the slot was already
                // empty. quitarMaterialInstalado then receives whatever id is stored, possibly an
                // empty string.
                quitarMaterialInstalado(datosProduccion.PdMaterial04IdMaterialInstalado);
                datosProduccion.PdMaterial04IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial04CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial04TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(4);
        }

        /// <summary>
        /// Amount handler for slot 04, following the same checks, removal and stock comparison as
        /// slot 02.
        /// </summary>
        private void txtMaterial04Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial04.SelectedIndex > -1 && txtMaterial04Cantidad.Text.Length > 0 && double.TryParse(txtMaterial04Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial04CantidadPost = txtMaterial04Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial04CantidadInstalado != txtMaterial04CantidadPost)
                {
                    // The old slot 04 entry goes before the stock query, using the id the material
                    // handler stored.
                    quitarMaterialInstalado(datosProduccion.PdMaterial04IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial04IdMaterialInstalado)
                    };
                    // If 0 is reported, every positive amount fails, since 0 >= amount is false
                    // for any amount above zero.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial04CantidadPostD = double.Parse(txtMaterial04CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial04CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Assigned before the entry below, whose MaterialCantidad is parsed from
                        // this field.
                        datosProduccion.PdMaterial04CantidadInstalado = txtMaterial04CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial04IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial04CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial04TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial04Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial04Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The box and the stored amount are then both cleared, so the next focus
                        // loss with the same number is treated as a new amount.
                        errorMessageMaterial04Cantidad.Text = "*(" + txtMaterial04CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial04Cantidad.Visibility = Visibility.Visible;
                        txtMaterial04Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial04CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Also reached when comboMaterial04 has no selection, even if the box holds a
                // valid number.
                quitarMaterialInstalado(datosProduccion.PdMaterial04IdMaterialInstalado);
                errorMessageMaterial04Cantidad.Visibility = Visibility.Visible;
                txtMaterial04Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial04CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(4);
        }

        /// <summary>
        /// Material handler for slot 05: it stores the new id, blanks the amount and sets the type
        /// to "0" on a change, or clears everything when nothing is selected.
        /// </summary>
        private void comboMaterial05_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial05.SelectedIndex > -1)
            {
                String comboMaterial05IdMaterialPost = comboMaterial05.SelectedValue.ToString();
                if (datosProduccion.PdMaterial05IdMaterialInstalado != comboMaterial05IdMaterialPost)
                {
                    // The removal must precede the id assignment below so that it targets the
                    // material being replaced.
                    quitarMaterialInstalado(datosProduccion.PdMaterial05IdMaterialInstalado);
                    datosProduccion.PdMaterial05IdMaterialInstalado = comboMaterial05IdMaterialPost;
                    // With the stored amount blank, any number still in txtMaterial05Cantidad
                    // differs from it. The next focus loss on that box therefore checks stock for
                    // the new material.
                    datosProduccion.PdMaterial05CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial05TipoInstalado = "0";
                }
            }
            else
            {
                quitarMaterialInstalado(datosProduccion.PdMaterial05IdMaterialInstalado);
                datosProduccion.PdMaterial05IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial05CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial05TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(5);
        }

        /// <summary>
        /// Amount handler for slot 05, with the same flow as slot 02.
        /// </summary>
        private void txtMaterial05Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            // A value that TryParse rejects, or one at or below zero, sends control to the
            // clearing branch rather than to the stock query.
            if (comboMaterial05.SelectedIndex > -1 && txtMaterial05Cantidad.Text.Length > 0 && double.TryParse(txtMaterial05Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial05CantidadPost = txtMaterial05Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial05CantidadInstalado != txtMaterial05CantidadPost)
                {
                    quitarMaterialInstalado(datosProduccion.PdMaterial05IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial05IdMaterialInstalado)
                    };
                    // Boundary example: with 6 available and 6 requested, 6 >= 6 and 6 > 0 both
                    // hold, so an amount equal to the full stock is accepted.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial05CantidadPostD = double.Parse(txtMaterial05CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial05CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Stored first, because the entry below reads the amount back from this
                        // field.
                        datosProduccion.PdMaterial05CantidadInstalado = txtMaterial05CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial05IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial05CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial05TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial05Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial05Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The label text is replaced here and is only reset by a later accepted
                        // amount.
                        errorMessageMaterial05Cantidad.Text = "*(" + txtMaterial05CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial05Cantidad.Visibility = Visibility.Visible;
                        txtMaterial05Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial05CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Clears the box and the stored amount together so that they stay equal for the
                // next change test.
                quitarMaterialInstalado(datosProduccion.PdMaterial05IdMaterialInstalado);
                errorMessageMaterial05Cantidad.Visibility = Visibility.Visible;
                txtMaterial05Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial05CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(5);
        }

        /// <summary>
        /// Material handler for slot 06, with the same three-way outcome as the other slots: a new
        /// choice, the same choice (no action) or no choice (full reset).
        /// </summary>
        private void comboMaterial06_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial06.SelectedIndex > -1)
            {
                String comboMaterial06IdMaterialPost = comboMaterial06.SelectedValue.ToString();
                if (datosProduccion.PdMaterial06IdMaterialInstalado != comboMaterial06IdMaterialPost)
                {
                    // Removal by the previous id, before that id is overwritten.
                    quitarMaterialInstalado(datosProduccion.PdMaterial06IdMaterialInstalado);
                    datosProduccion.PdMaterial06IdMaterialInstalado = comboMaterial06IdMaterialPost;
                    datosProduccion.PdMaterial06CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial06TipoInstalado = "0";
                }
            }
            else
            {
                // Type, amount and id are all blanked, unlike the change case, where the type
                // becomes "0".
                quitarMaterialInstalado(datosProduccion.PdMaterial06IdMaterialInstalado);
                datosProduccion.PdMaterial06IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial06CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial06TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(6);
        }

        /// <summary>
        /// Amount handler for slot 06, with the same flow as slot 02.
        /// </summary>
        private void txtMaterial06Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial06.SelectedIndex > -1 && txtMaterial06Cantidad.Text.Length > 0 && double.TryParse(txtMaterial06Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial06CantidadPost = txtMaterial06Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial06CantidadInstalado != txtMaterial06CantidadPost)
                {
                    // The old slot 06 entry is removed before stock is queried, so a failed check
                    // leaves the slot without an entry.
                    quitarMaterialInstalado(datosProduccion.PdMaterial06IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial06IdMaterialInstalado)
                    };
                    // Decimal example: if 1.5 is available and 2 is requested, 1.5 >= 2 is false,
                    // so the amount is refused and the box emptied.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial06CantidadPostD = double.Parse(txtMaterial06CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial06CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Must come before the entry is built, because MaterialCantidad is parsed
                        // from this field.
                        datosProduccion.PdMaterial06CantidadInstalado = txtMaterial06CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial06IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial06CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial06TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial06Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial06Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The refusal message embeds the trimmed amount, for example "*(2) NO
                        // DiSPONIBLE".
                        errorMessageMaterial06Cantidad.Text = "*(" + txtMaterial06CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial06Cantidad.Visibility = Visibility.Visible;
                        txtMaterial06Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial06CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Invalid input shows the label with its current text and empties both the box and
                // the stored amount.
                quitarMaterialInstalado(datosProduccion.PdMaterial06IdMaterialInstalado);
                errorMessageMaterial06Cantidad.Visibility = Visibility.Visible;
                txtMaterial06Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial06CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(6);
        }

        /// <summary>
        /// Material handler for slot 07: a changed choice stores the new id with a blank amount and
        /// type "0"; an empty choice clears all three.
        /// </summary>
        private void comboMaterial07_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial07.SelectedIndex > -1)
            {
                String comboMaterial07IdMaterialPost = comboMaterial07.SelectedValue.ToString();
                if (datosProduccion.PdMaterial07IdMaterialInstalado != comboMaterial07IdMaterialPost)
                {
                    // Removal with the outgoing id, before the assignment replaces it.
                    quitarMaterialInstalado(datosProduccion.PdMaterial07IdMaterialInstalado);
                    datosProduccion.PdMaterial07IdMaterialInstalado = comboMaterial07IdMaterialPost;
                    datosProduccion.PdMaterial07CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial07TipoInstalado = "0";
                }
            }
            else
            {
                // The reset also runs when the slot was already empty, passing the stored,
                // possibly empty, id.
                quitarMaterialInstalado(datosProduccion.PdMaterial07IdMaterialInstalado);
                datosProduccion.PdMaterial07IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial07CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial07TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(7);
        }

        /// <summary>
        /// Amount handler for slot 07, with the same flow as slot 02.
        /// </summary>
        private void txtMaterial07Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial07.SelectedIndex > -1 && txtMaterial07Cantidad.Text.Length > 0 && double.TryParse(txtMaterial07Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial07CantidadPost = txtMaterial07Cantidad.Text.Trim().ToString();
                // Example: if the stored amount is "4" and the box reads "4", nothing below runs
                // and only validateItemMaterialNorte(7) is called. If the box reads "5", the entry
                // is removed and stock is queried.
                if (datosProduccion.PdMaterial07CantidadInstalado != txtMaterial07CantidadPost)
                {
                    quitarMaterialInstalado(datosProduccion.PdMaterial07IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial07IdMaterialInstalado)
                    };
                    // Queried with the technician from PdInspectorId and the slot's material, plus
                    // IdRegistroProduccion.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial07CantidadPostD = double.Parse(txtMaterial07CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial07CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Stored first, because the entry's MaterialCantidad is parsed from this
                        // field.
                        datosProduccion.PdMaterial07CantidadInstalado = txtMaterial07CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial07IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial07CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial07TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial07Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial07Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The label shows the refused amount and stays visible until an accepted
                        // amount hides it.
                        errorMessageMaterial07Cantidad.Text = "*(" + txtMaterial07CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial07Cantidad.Visibility = Visibility.Visible;
                        txtMaterial07Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial07CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // The box and stored amount are emptied even if they were already empty.
                quitarMaterialInstalado(datosProduccion.PdMaterial07IdMaterialInstalado);
                errorMessageMaterial07Cantidad.Visibility = Visibility.Visible;
                txtMaterial07Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial07CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(7);
        }

        /// <summary>
        /// Material handler for slot 08, with the same rules as the other numbered slots.
        /// </summary>
        private void comboMaterial08_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial08.SelectedIndex > -1)
            {
                String comboMaterial08IdMaterialPost = comboMaterial08.SelectedValue.ToString();
                if (datosProduccion.PdMaterial08IdMaterialInstalado != comboMaterial08IdMaterialPost)
                {
                    // The removal must use the id that is about to be replaced, so it precedes the
                    // next line.
                    quitarMaterialInstalado(datosProduccion.PdMaterial08IdMaterialInstalado);
                    datosProduccion.PdMaterial08IdMaterialInstalado = comboMaterial08IdMaterialPost;
                    datosProduccion.PdMaterial08CantidadInstalado = string.Empty;
                    // The type is set to "0" only when the choice changes. Re-selecting the same
                    // material keeps whatever type is stored.
                    datosProduccion.PdMaterial08TipoInstalado = "0";
                }
            }
            else
            {
                quitarMaterialInstalado(datosProduccion.PdMaterial08IdMaterialInstalado);
                datosProduccion.PdMaterial08IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial08CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial08TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(8);
        }

        /// <summary>
        /// Amount handler for slot 08. It relies on comboMaterial08_LostFocus having stored an
        /// integer id, because int.Parse reads PdMaterial08IdMaterialInstalado.
        /// </summary>
        private void txtMaterial08Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial08.SelectedIndex > -1 && txtMaterial08Cantidad.Text.Length > 0 && double.TryParse(txtMaterial08Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial08CantidadPost = txtMaterial08Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial08CantidadInstalado != txtMaterial08CantidadPost)
                {
                    // The previous slot 08 entry is removed before the new amount is checked.
                    quitarMaterialInstalado(datosProduccion.PdMaterial08IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial08IdMaterialInstalado)
                    };
                    // The new amount is accepted only if this figure is at least the amount and
                    // above zero.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial08CantidadPostD = double.Parse(txtMaterial08CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial08CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Stored first, because the entry below parses MaterialCantidad from this
                        // field.
                        datosProduccion.PdMaterial08CantidadInstalado = txtMaterial08CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial08IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial08CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial08TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial08Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial08Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The refusal message repeats the trimmed amount, and the lines below
                        // clear the box and the stored amount.
                        errorMessageMaterial08Cantidad.Text = "*(" + txtMaterial08CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial08Cantidad.Visibility = Visibility.Visible;
                        txtMaterial08Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial08CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // An empty, unparseable or non-positive amount, or no material chosen, ends here.
                quitarMaterialInstalado(datosProduccion.PdMaterial08IdMaterialInstalado);
                errorMessageMaterial08Cantidad.Visibility = Visibility.Visible;
                txtMaterial08Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial08CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(8);
        }

        /// <summary>
        /// Material handler for slot 09. It stores the new id, a blank amount and type "0" on a
        /// change, or clears all three with no selection.
        /// </summary>
        private void comboMaterial09_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial09.SelectedIndex > -1)
            {
                String comboMaterial09IdMaterialPost = comboMaterial09.SelectedValue.ToString();
                if (datosProduccion.PdMaterial09IdMaterialInstalado != comboMaterial09IdMaterialPost)
                {
                    // This runs before the new id is assigned, so the removal refers to the
                    // outgoing material.
                    quitarMaterialInstalado(datosProduccion.PdMaterial09IdMaterialInstalado);
                    datosProduccion.PdMaterial09IdMaterialInstalado = comboMaterial09IdMaterialPost;
                    datosProduccion.PdMaterial09CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial09TipoInstalado = "0";
                }
            }
            else
            {
                // The amount box keeps its text, while the stored amount becomes empty.
                quitarMaterialInstalado(datosProduccion.PdMaterial09IdMaterialInstalado);
                datosProduccion.PdMaterial09IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial09CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial09TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(9);
        }

        /// <summary>
        /// Amount handler for slot 09, with the same flow as slot 02.
        /// </summary>
        private void txtMaterial09Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial09.SelectedIndex > -1 && txtMaterial09Cantidad.Text.Length > 0 && double.TryParse(txtMaterial09Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial09CantidadPost = txtMaterial09Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial09CantidadInstalado != txtMaterial09CantidadPost)
                {
                    // Removal before the stock check, so a refused amount leaves slot 09 without
                    // an entry.
                    quitarMaterialInstalado(datosProduccion.PdMaterial09IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial09IdMaterialInstalado)
                    };
                    // Example: with 12 available and 12.5 requested, 12 >= 12.5 is false, so the
                    // amount is refused.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial09CantidadPostD = double.Parse(txtMaterial09CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial09CantidadPostD && materialNuevoDisponible > 0)
                    {
                        datosProduccion.PdMaterial09CantidadInstalado = txtMaterial09CantidadPost;

                        // MaterialTipo comes from PdMaterial09TipoInstalado, which holds "0" after
                        // a fresh material choice.
                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial09IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial09CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial09TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        errorMessageMaterial09Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial09Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        // The refused amount appears in the message, and the box and stored amount
                        // are cleared below.
                        errorMessageMaterial09Cantidad.Text = "*(" + txtMaterial09CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial09Cantidad.Visibility = Visibility.Visible;
                        txtMaterial09Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial09CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // Clears slot 09's entry, box and stored amount, and shows the label with its
                // current text.
                quitarMaterialInstalado(datosProduccion.PdMaterial09IdMaterialInstalado);
                errorMessageMaterial09Cantidad.Visibility = Visibility.Visible;
                txtMaterial09Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial09CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(9);
        }

        /// <summary>
        /// Material handler for slot 10, with the same change, no-change and reset cases as the
        /// other slots.
        /// </summary>
        private void comboMaterial10_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial10.SelectedIndex > -1)
            {
                String comboMaterial10IdMaterialPost = comboMaterial10.SelectedValue.ToString();
                if (datosProduccion.PdMaterial10IdMaterialInstalado != comboMaterial10IdMaterialPost)
                {
                    // Removal with the old id must come before the assignment that replaces it.
                    quitarMaterialInstalado(datosProduccion.PdMaterial10IdMaterialInstalado);
                    datosProduccion.PdMaterial10IdMaterialInstalado = comboMaterial10IdMaterialPost;
                    datosProduccion.PdMaterial10CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial10TipoInstalado = "0";
                }
            }
            else
            {
                // Full reset of slot 10 when nothing is selected.
                quitarMaterialInstalado(datosProduccion.PdMaterial10IdMaterialInstalado);
                datosProduccion.PdMaterial10IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial10CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial10TipoInstalado = string.Empty;
            }
            validateItemMaterialNorte(10);
        }

        /// <summary>
        /// Amount handler for slot 10, with the same flow as slot 02.
        /// </summary>
        private void txtMaterial10Cantidad_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial10.SelectedIndex > -1 && txtMaterial10Cantidad.Text.Length > 0 && double.TryParse(txtMaterial10Cantidad.Text, out double cantidadIngresada) && cantidadIngresada > 0)
            {
                String txtMaterial10CantidadPost = txtMaterial10Cantidad.Text.Trim().ToString();
                if (datosProduccion.PdMaterial10CantidadInstalado != txtMaterial10CantidadPost)
                {
                    // The old slot 10 entry is removed before stock is queried.
                    quitarMaterialInstalado(datosProduccion.PdMaterial10IdMaterialInstalado);

                    DigitationContrasteModel materialNuevoModel = new DigitationContrasteModel()
                    {
                        TecnicoId = datosProduccion.PdInspectorId,
                        MaterialId = int.Parse(datosProduccion.PdMaterial10IdMaterialInstalado)
                    };
                    // The returned figure must be at least the requested amount and above zero for
                    // the amount to be accepted.
                    double materialNuevoDisponible = myRepository.ValidateMaterialDisponible(materialNuevoModel, IdRegistroProduccion);
                    double txtMaterial10CantidadPostD = double.Parse(txtMaterial10CantidadPost);
                    if (materialNuevoDisponible >= txtMaterial10CantidadPostD && materialNuevoDisponible > 0)
                    {
                        // Stored first, because MaterialCantidad is parsed from this field just
                        // below.
                        datosProduccion.PdMaterial10CantidadInstalado = txtMaterial10CantidadPost;

                        DigitationContrasteModel materialNuevoModelEnvio = new DigitationContrasteModel()
                        {
                            IdProduccion = IdRegistroProduccion,
                            MaterialId = int.Parse(datosProduccion.PdMaterial10IdMaterialInstalado),
                            MaterialCantidad = double.Parse(datosProduccion.PdMaterial10CantidadInstalado),
                            MaterialTipo = datosProduccion.PdMaterial10TipoInstalado
                        };

                        MaterialesInstalados.Add(materialNuevoModelEnvio);
                        // Hiding the label and restoring "*Campo requerido" means a later invalid
                        // entry shows the required-field text, not an old stock message.
                        errorMessageMaterial10Cantidad.Visibility = Visibility.Collapsed;
                        errorMessageMaterial10Cantidad.Text = "*Campo requerido";
                    }
                    else
                    {
                        errorMessageMaterial10Cantidad.Text = "*(" + txtMaterial10CantidadPost + ") NO DiSPONIBLE";
                        errorMessageMaterial10Cantidad.Visibility = Visibility.Visible;
                        txtMaterial10Cantidad.Text = string.Empty;
                        datosProduccion.PdMaterial10CantidadInstalado = string.Empty;
                    }
                }
            }
            else
            {
                // The invalid-input path keeps the label's current text and clears the box and
                // stored amount.
                quitarMaterialInstalado(datosProduccion.PdMaterial10IdMaterialInstalado);
                errorMessageMaterial10Cantidad.Visibility = Visibility.Visible;
                txtMaterial10Cantidad.Text = string.Empty;
                datosProduccion.PdMaterial10CantidadInstalado = string.Empty;
            }
            validateItemMaterialNorte(10);
        }

        /// <summary>
        /// Material handler for slot 11. A changed choice removes the old entry, stores the new id,
        /// blanks the amount and sets the type to "0". Re-selecting the same material does nothing.
        /// No selection clears the id, amount and type.
        /// </summary>
        private void comboMaterial11_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterial11.SelectedIndex > -1)
            {
                String comboMaterial11IdMaterialPost = comboMaterial11.SelectedValue.ToString();
                if (datosProduccion.PdMaterial11IdMaterialInstalado != comboMaterial11IdMaterialPost)
                {
                    // The removal uses the outgoing id, so it has to precede the assignment on the
                    // next line.
                    quitarMaterialInstalado(datosProduccion.PdMaterial11IdMaterialInstalado);
                    datosProduccion.PdMaterial11IdMaterialInstalado = comboMaterial11IdMaterialPost;
                    datosProduccion.PdMaterial11CantidadInstalado = string.Empty;
                    datosProduccion.PdMaterial11TipoInstalado = "0";
                }
            }
            else
            {
                // With nothing selected, slot 11 is fully reset and its amount box is left
                // unchanged.
                quitarMaterialInstalado(datosProduccion.PdMaterial11IdMaterialInstalado);
                datosProduccion.PdMaterial11IdMaterialInstalado = string.Empty;
                datosProduccion.PdMaterial11CantidadInstalado = string.Empty;
                datosProduccion.PdMaterial11TipoInstalado = string.Empty;
            }
            // Called with slot number 11 on every path, including when the choice did not change.
            validateItemMaterialNorte(11);
        }
    }
}
