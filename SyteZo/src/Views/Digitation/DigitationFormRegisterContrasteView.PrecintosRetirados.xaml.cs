/*
 * Handles focus-loss and selection events for the retired-meter fields and the installed-material
 * combos of a data-entry window. Each handler writes normalized input into datosProduccion and
 * keeps the MaterialesInstalados and MaterialesRecuperados lists in step with it. The retired
 * serial is compared against datosProgramacion, and each mismatching field name is kept in
 * datoNoCoincide, which itemMedidor_LostFocus turns into observation text. The three seal serial
 * handlers reject duplicates among themselves and query myRepository for earlier use. Material
 * handlers remove the entries for the previous id before adding the new one, then call
 * validateItemMaterial with a field number that decides which error labels may show.
 */
using SyteZo.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
        // items- Medidor Retirado ----------------------------------------------------

        private void txtSerieRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            //Comprobar si coincide con la programacion
            if (txtSerieRetirado.Text == string.Empty || datosProduccion.PdSerieRetirado == string.Empty)
            {
                // When either the box or the stored serial is empty, the mismatch flag resets and
                // the label shows the required-field text. Execution still falls through to the
                // comparison below, which can overwrite both.
                noCoincideSerieRetirado = 0;
                errorMessageSerieRetirado.Text = "*Campo requerido";
            }
            // Runs only when the box differs from the stored serial, so leaving an unchanged field
            // does nothing, not even the validateItemMedidorRetirado call.
            if (datosProduccion.PdSerieRetirado != txtSerieRetirado.Text)
            {

                if (txtSerieRetirado.Text != string.Empty)
                {
                    // Box and stored value get the same trimmed, upper-cased text, so " abc12 "
                    // becomes "ABC12" in both and the next focus loss on that text compares equal
                    // at the check above.
                    txtSerieRetirado.Text = txtSerieRetirado.Text.Trim().ToUpper();

                    datosProduccion.PdSerieRetirado = txtSerieRetirado.Text.Trim().ToUpper();

                    // A mismatch needs a programmed serial that is not the empty string. If it is
                    // empty, neither this branch nor the equality branch runs, so the flag and
                    // datoNoCoincide keep their earlier state. A null programmed serial passes
                    // this test and the label then shows "No tiene".
                    if (datosProgramacion.ProgramacionSerie != datosProduccion.PdSerieRetirado && datosProgramacion.ProgramacionSerie != string.Empty)
                    {
                        noCoincideSerieRetirado = 1;
                        errorMessageSerieRetirado.Text = !string.IsNullOrEmpty(datosProgramacion.ProgramacionSerie) ? datosProgramacion.ProgramacionSerie : "No tiene";
                        // AddItemArrayWithList returns an array that replaces datoNoCoincide;
                        // itemMedidor_LostFocus later joins that array into the observation text.
                        datoNoCoincide = AddItemArrayWithList(datoNoCoincide, "Serie");

                    }
                    // On a match, "Serie" is taken out of datoNoCoincide, so a corrected serial
                    // stops appearing in the observation.
                    if (datosProgramacion.ProgramacionSerie == datosProduccion.PdSerieRetirado)
                    {
                        noCoincideSerieRetirado = 0;
                        errorMessageSerieRetirado.Text = "*Campo requerido";
                        datoNoCoincide = DeleteItemArrayWithList(datoNoCoincide, "Serie");
                    }
                }
                else
                {
                    // This branch means the box is empty: the stored serial is cleared and "Serie"
                    // is removed, so an emptied field is never reported as a mismatch.
                    txtSerieRetirado.Text = string.Empty;
                    datosProduccion.PdSerieRetirado = string.Empty;
                    datoNoCoincide = DeleteItemArrayWithList(datoNoCoincide, "Serie");
                }
                // Called only after datosProduccion holds the new serial, so field 11 is validated
                // against the updated value.
                validateItemMedidorRetirado(11);
            }
        }
        /// <summary>
        /// Stores the trimmed seal type. The box keeps its untrimmed text, so a value with
        /// surrounding spaces never equals the stored one and is stored again on every focus loss.
        /// </summary>
        private void txtPrecintoTipoRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdPrecintoTipoRetirado != txtPrecintoTipoRetirado.Text)
            {

                if (txtPrecintoTipoRetirado.Text != string.Empty)
                {
                    datosProduccion.PdPrecintoTipoRetirado = txtPrecintoTipoRetirado.Text.Trim().ToString();
                }
                else
                {
                    // This is reached only when the stored type was non-empty and the box is now
                    // empty. A field that was already empty and stays empty shows no warning.
                    if (!loadInit) MessageBox.Show("Error en el tipo de precinto del medidor retirado. Ingrese un valor válido.", "Error");
                    txtPrecintoTipoRetirado.Text = string.Empty;
                    datosProduccion.PdPrecintoTipoRetirado = string.Empty;
                }
            }
        }
        /// <summary>
        /// Same flow as the seal type handler, applied to the seal colour: trimmed text is stored,
        /// and an emptied field is cleared with a warning unless loadInit is set.
        /// </summary>
        private void txtPrecintoColorRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdPrecintoColorRetirado != txtPrecintoColorRetirado.Text)
            {
                if (txtPrecintoColorRetirado.Text != string.Empty)
                {
                    datosProduccion.PdPrecintoColorRetirado = txtPrecintoColorRetirado.Text.Trim().ToString();
                }
                else
                {
                    if (!loadInit) MessageBox.Show("Error en el Color de precinto del medidor retirado. Ingrese un valor válido.", "Error");
                    txtPrecintoColorRetirado.Text = string.Empty;
                    datosProduccion.PdPrecintoColorRetirado = string.Empty;
                }
            }

        }

        /// <summary>
        /// Validates seal serial #1 in three stages: reject a match with #2 or #3, normalize on
        /// change, then look up earlier use in the repository. The value is stored only when the
        /// serial is unused or used by this same record.
        /// </summary>
        private void txtPrecintoRetirado1_LostFocus(object sender, RoutedEventArgs e)
        {
            // The duplicate checks run before the change check, so they fire even when the value
            // is already stored. The comparison trims and upper-cases both values, the same way
            // this field is normalized below. On a match, the field and its stored serial
            // are both cleared and nothing else runs.
            if (txtPrecintoRetirado1.Text.Length > 0 && txtPrecintoRetirado2.Text.Length > 0 && txtPrecintoRetirado1.Text.Trim().ToUpper() == txtPrecintoRetirado2.Text.Trim().ToUpper())
            {
                // Only the dialog depends on loadInit; the box and stored serial are cleared in
                // either case.
                if (!loadInit) MessageBox.Show("Serie de precinto #1 NO DEBE SER IGUAL a la serie de precinto #2.", "Alerta");
                txtPrecintoRetirado1.Text = string.Empty; datosProduccion.PdPrecintoRetirado1 = string.Empty;
                return;
            }
            if (txtPrecintoRetirado1.Text.Length > 0 && txtPrecintoRetirado3.Text.Length > 0 && txtPrecintoRetirado1.Text.Trim().ToUpper() == txtPrecintoRetirado3.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #1 NO DEBE SER IGUAL a la serie de precinto #3.", "Alerta");
                txtPrecintoRetirado1.Text = string.Empty; datosProduccion.PdPrecintoRetirado1 = string.Empty;
                return;
            }
            // The box is compared raw against the stored value, which was upper-cased and trimmed
            // when written. Because the box is also normalized at that time, leaving the field
            // again without edits does not repeat the repository lookup.
            if (datosProduccion.PdPrecintoRetirado1 != txtPrecintoRetirado1.Text)
            {
                //Se limpia el precinto 1
                datosProduccion.PdPrecintoRetirado1 = string.Empty;

                // The stored serial was cleared just above, so if the repository call throws,
                // nothing stale stays stored for seal #1.
                if (txtPrecintoRetirado1.Text != string.Empty)
                {
                    //Se valida el precinto 1 que no se esté usando
                    txtPrecintoRetirado1.Text = txtPrecintoRetirado1.Text.Trim().ToUpper();
                    // The lookup uses the normalized serial and IdCliente. A null result is
                    // treated as unused, and the serial is stored at the end of this branch.
                    DigitationContrasteModel validatePrecintoUse = myRepository.ValidateSerieProduccionPrecintoRetirado(txtPrecintoRetirado1.Text, IdCliente);
                    if (validatePrecintoUse != null)
                    {
                        Console.WriteLine("serie precinto Utilizada");
                        // A hit whose Id equals IdRegistroProduccion is this same record, so it is
                        // accepted and falls through to storing. Only a hit on another record
                        // rejects the serial.
                        if (validatePrecintoUse?.Id != IdRegistroProduccion)
                        {
                            Console.WriteLine("serie otro suministro");
                            // Unlike the duplicate warnings, this dialog is not gated by loadInit.
                            // It names the Suministro of the record that already holds the serial.
                            MessageBox.Show("Serie de precinto #" + txtPrecintoRetirado1.Text + " ya ha sido utilizado en el suministro " + validatePrecintoUse.Suministro, "Alerta");
                            txtPrecintoRetirado1.Text = string.Empty; datosProduccion.PdPrecintoRetirado1 = string.Empty;
                            return;
                        }
                    }
                    // Reaching this line means no other record holds the serial, so the normalized
                    // value becomes the stored seal #1.
                    datosProduccion.PdPrecintoRetirado1 = txtPrecintoRetirado1.Text.Trim().ToUpper();
                }
                else
                {
                    // The box is empty here, so both the box and the stored value are set to empty
                    // without a repository lookup.
                    txtPrecintoRetirado1.Text = string.Empty;
                    datosProduccion.PdPrecintoRetirado1 = string.Empty;
                }
            }
        }
        /// <summary>
        /// Mirrors seal #1 for seal #2: checks against #1, then #3, then does the same change
        /// check, repository lookup and store.
        /// </summary>
        private void txtPrecintoRetirado2_LostFocus(object sender, RoutedEventArgs e)
        {
            // As with seal #1, the duplicate test ignores case and surrounding spaces, and an
            // empty field never counts as a duplicate.
            if (txtPrecintoRetirado2.Text.Length > 0 && txtPrecintoRetirado1.Text.Length > 0 && txtPrecintoRetirado2.Text.Trim().ToUpper() == txtPrecintoRetirado1.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #2 NO DEBE SER IGUAL a la serie de precinto #1.", "Alerta");
                txtPrecintoRetirado2.Text = string.Empty; datosProduccion.PdPrecintoRetirado2 = string.Empty;
                return;
            }
            if (txtPrecintoRetirado2.Text.Length > 0 && txtPrecintoRetirado3.Text.Length > 0 && txtPrecintoRetirado2.Text.Trim().ToUpper() == txtPrecintoRetirado3.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #2 NO DEBE SER IGUAL a la serie de precinto #3.", "Alerta");
                txtPrecintoRetirado2.Text = string.Empty; datosProduccion.PdPrecintoRetirado2 = string.Empty;
                return;
            }
            // The stored seal #2 is cleared before the lookup, so a rejected or failing serial
            // leaves it empty.
            if (datosProduccion.PdPrecintoRetirado2 != txtPrecintoRetirado2.Text)
            {
                //Se limpia el precinto 2
                datosProduccion.PdPrecintoRetirado2 = string.Empty;

                if (txtPrecintoRetirado2.Text != string.Empty)
                {
                    // The box is normalized before the query, so the repository sees the same
                    // upper-cased, trimmed text that will be stored.
                    txtPrecintoRetirado2.Text = txtPrecintoRetirado2.Text.Trim().ToUpper();
                    //Se valida el precinto 2 que no se esté usando
                    DigitationContrasteModel validatePrecintoUse = myRepository.ValidateSerieProduccionPrecintoRetirado(txtPrecintoRetirado2.Text, IdCliente);
                    if (validatePrecintoUse != null)
                    {
                        Console.WriteLine("serie retirado 2 Utilizada");
                        // A hit belonging to this record (same Id as IdRegistroProduccion) is
                        // allowed; any other owner causes rejection.
                        if (validatePrecintoUse?.Id != IdRegistroProduccion)
                        {
                            Console.WriteLine("serie otro suministro");
                            MessageBox.Show("Serie de precinto #" + txtPrecintoRetirado2.Text + " ya ha sido utilizado en el suministro " + validatePrecintoUse.Suministro, "Alerta");
                            txtPrecintoRetirado2.Text = string.Empty; datosProduccion.PdPrecintoRetirado2 = string.Empty;
                            return;
                        }
                    }
                    // Stored only after the lookup either found nothing or found this record.
                    datosProduccion.PdPrecintoRetirado2 = txtPrecintoRetirado2.Text.Trim().ToUpper();
                }
                else
                {
                    txtPrecintoRetirado2.Text = string.Empty;
                    datosProduccion.PdPrecintoRetirado2 = string.Empty;
                }
            }
        }
        /// <summary>
        /// Mirrors seal #1 for seal #3. It checks #2 before #1, and that order only decides which
        /// of the two messages appears when all three match.
        /// </summary>
        private void txtPrecintoRetirado3_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtPrecintoRetirado3.Text.Length > 0 && txtPrecintoRetirado2.Text.Length > 0 && txtPrecintoRetirado3.Text.Trim().ToUpper() == txtPrecintoRetirado2.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #3 NO DEBE SER IGUAL a la serie de precinto #2.", "Alerta");
                txtPrecintoRetirado3.Text = string.Empty; datosProduccion.PdPrecintoRetirado3 = string.Empty;
                return;
            }
            if (txtPrecintoRetirado3.Text.Length > 0 && txtPrecintoRetirado1.Text.Length > 0 && txtPrecintoRetirado3.Text.Trim().ToUpper() == txtPrecintoRetirado1.Text.Trim().ToUpper())
            {
                if (!loadInit) MessageBox.Show("Serie de precinto #3 NO DEBE SER IGUAL a la serie de precinto #1.", "Alerta");
                txtPrecintoRetirado3.Text = string.Empty; datosProduccion.PdPrecintoRetirado3 = string.Empty;
                return;
            }
            // Same change check as the other seals: an unchanged normalized value skips the
            // lookup.
            if (datosProduccion.PdPrecintoRetirado3 != txtPrecintoRetirado3.Text)
            {
                //Se limpia el precinto 3
                datosProduccion.PdPrecintoRetirado3 = string.Empty;

                if (txtPrecintoRetirado3.Text != string.Empty)
                {
                    txtPrecintoRetirado3.Text = txtPrecintoRetirado3.Text.Trim().ToUpper();
                    //Se valida el precinto 3 que no se esté usando
                    DigitationContrasteModel validatePrecintoUse = myRepository.ValidateSerieProduccionPrecintoRetirado(txtPrecintoRetirado3.Text, IdCliente);
                    // A non-null result means the serial exists somewhere for this client. It is
                    // rejected only when the record Id differs from IdRegistroProduccion.
                    if (validatePrecintoUse != null)
                    {
                        Console.WriteLine("serie precinto retirado 3 Utilizada");
                        if (validatePrecintoUse?.Id != IdRegistroProduccion)
                        {
                            Console.WriteLine("serie otro suministro");
                            MessageBox.Show("Serie de precinto #" + txtPrecintoRetirado3.Text + " ya ha sido utilizado en el suministro " + validatePrecintoUse.Suministro, "Alerta");
                            txtPrecintoRetirado3.Text = string.Empty; datosProduccion.PdPrecintoRetirado3 = string.Empty;
                            return;
                        }
                    }

                    // Stored normalized, matching what the box now shows.
                    datosProduccion.PdPrecintoRetirado3 = txtPrecintoRetirado3.Text.Trim().ToUpper();
                }
                else
                {
                    // Empty input clears the seal with no warning and no lookup.
                    txtPrecintoRetirado3.Text = string.Empty;
                    datosProduccion.PdPrecintoRetirado3 = string.Empty;
                }
            }
        }

        /// <summary>
        /// Rebuilds the observation text only when datoNoCoincide's length differs from the cached
        /// datoNoCoincideLength, so repeated focus losses with no new mismatch leave the text
        /// alone.
        /// </summary>
        private void itemMedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            string mensajeDatoNoCoincide = string.Empty;
            string separadorMensajeDatoNoCoincide = string.Empty;
            
            // The cache is updated only inside the non-empty branch. When the array shrinks to
            // zero, the observation is set to empty text and the length stays different, so later
            // focus losses keep rewriting it as empty.
            if (datoNoCoincideLength != datoNoCoincide.Length)
            {
                if (datoNoCoincide.Length > 0)
                {
                    datoNoCoincideLength = datoNoCoincide.Length;
                    mensajeDatoNoCoincide = " DEL MEDIDOR RETIRADO NO COINCIDE CON PROGRAMACION";
                    // Worked example: ["Serie", "Marca"] joins to "Serie,Marca", becomes "Serie,
                    // Marca", and the final text is "SERIE, MARCA DEL MEDIDOR RETIRADO NO COINCIDE
                    // CON PROGRAMACION".
                    separadorMensajeDatoNoCoincide = String.Join(",", datoNoCoincide);
                    separadorMensajeDatoNoCoincide = separadorMensajeDatoNoCoincide.Trim();
                    // Leading or trailing empty entries would leave stray commas after the join;
                    // for example ["", "Serie"] gives ",Serie", which these trims reduce to
                    // "Serie".
                    separadorMensajeDatoNoCoincide = separadorMensajeDatoNoCoincide.TrimStart(',');
                    separadorMensajeDatoNoCoincide = separadorMensajeDatoNoCoincide.TrimEnd(',');
                    separadorMensajeDatoNoCoincide = separadorMensajeDatoNoCoincide.Replace(",", ", ");
                }
                // The box and datosProduccion receive the same string, so the saved observation
                // matches what is shown.
                txtObservacionDatosMedidor.Text = separadorMensajeDatoNoCoincide.Trim().ToUpper() + mensajeDatoNoCoincide;
                datosProduccion.PdObservacionDatosMedidor = separadorMensajeDatoNoCoincide.Trim().ToUpper() + mensajeDatoNoCoincide;

            }
        }



        /// <summary>
        /// Shows a material's error label when its combo has a selection but the stored id is
        /// empty, or a follow-up combo is unselected, and campo has reached that label's number.
        /// Mica, riel, cerradura, tablero and conductor need campo to equal 1, 2, 10, 11 or 12.
        /// Loza labels need 3 to 5 or more, fusible 6 to 9, ITM 13 to 15, and tapa 16 to 18. For
        /// example, campo 14 can show the loza, fusible, ITM and ITM type labels but hides ITM
        /// recovery, tapa and the single-number labels.
        /// </summary>
        private void validateItemMaterial(int campo)
        {
            //Validar mica
            if(!loadInit)
                if (comboMaterialMica.SelectedIndex > -1 && datosProduccion.PdMicaIdMaterialInstalado == string.Empty && campo == 1)
                {
                    // The else branches pair with the inner if, so while loadInit is true no label
                    // is touched at all. When it is false, any campo other than 1 hides this
                    // label.
                    errorMessageMaterialMica.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialMica.Visibility = Visibility.Hidden;
                }
            //Validar riel
            if (!loadInit)
                if (comboMaterialRiel.SelectedIndex > -1 && datosProduccion.PdRielIdMaterialInstalado == string.Empty && campo == 2)
                {
                    // The riel label can show only for campo 2; every other validated field hides
                    // it.
                    errorMessageMaterialRiel.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialRiel.Visibility = Visibility.Hidden;
                }
            //Validar loza
            if (!loadInit)
            {
                // Holds for campo 3 and above, so validating fusible, ITM or tapa can also show
                // the loza label.
                if (comboMaterialLoza.SelectedIndex > -1 && datosProduccion.PdLozaIdMaterialInstalado == string.Empty && (campo > 2 && campo >= 3))
                {
                    errorMessageMaterialLoza.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialLoza.Visibility = Visibility.Hidden;
                }
                // The loza type label needs a loza selection, no type chosen and campo of 4 or
                // more.
                if (comboMaterialLoza.SelectedIndex > -1 && comboMaterialLozaTipo.SelectedIndex < 0 && (campo > 2 && campo >= 4))
                {
                    errorMessageMaterialLozaTipo.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialLozaTipo.Visibility = Visibility.Hidden;
                }
                // Recovery is flagged only once a type is chosen, so the type and recovery labels
                // never show together.
                if (comboMaterialLoza.SelectedIndex > -1 && comboMaterialLozaTipo.SelectedIndex > -1 && comboMaterialLozaRecupero.SelectedIndex < 0 && (campo > 2 && campo >= 5))
                {
                    errorMessageMaterialLozaRecupero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialLozaRecupero.Visibility = Visibility.Hidden;
                }
            }
            //Validar fusible
            if (!loadInit)
            {
                // Holds for campo 6 and above.
                if (comboMaterialFusible.SelectedIndex > -1 && datosProduccion.PdFusibleIdMaterialInstalado == string.Empty && (campo > 5 && campo >= 6))
                {
                    errorMessageMaterialFusible.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialFusible.Visibility = Visibility.Hidden;
                }
                // The type label needs campo 7 or more.
                if (comboMaterialFusible.SelectedIndex > -1 && comboMaterialFusibleTipo.SelectedIndex < 0 && (campo > 5 && campo >= 7))
                {
                    errorMessageMaterialFusibleTipo.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialFusibleTipo.Visibility = Visibility.Hidden;
                }
                // The recovery label needs a chosen type and campo 8 or more.
                if (comboMaterialFusible.SelectedIndex > -1 && comboMaterialFusibleTipo.SelectedIndex > -1 && comboMaterialFusibleRecupero.SelectedIndex < 0 && (campo > 5 && campo >= 8))
                {
                    errorMessageMaterialFusibleRecupero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialFusibleRecupero.Visibility = Visibility.Hidden;
                }
                if (comboMaterialFusible.SelectedIndex > -1 && comboMaterialFusibleTipo.SelectedIndex > -1 && comboMaterialFusibleRecupero.SelectedIndex > -1 &&
                    txtMaterialFusibleCantidadRecupero.Text.Length == 0 && (campo > 5 && campo >= 9))
                {
                    // The quantity label shows only when all three fusible combos are selected,
                    // the quantity box is empty and campo is at least 9.
                    errorMessageMaterialFusibleCantidadRecupero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialFusibleCantidadRecupero.Visibility = Visibility.Hidden;
                }
            }
            //Validar cerradura
            if (!loadInit)
                if (comboMaterialCerradura.SelectedIndex > -1 && datosProduccion.PdCerraduraIdMaterialInstalado == string.Empty && campo == 10)
                {
                    // The cerradura label can show only for campo 10.
                    errorMessageMaterialCerradura.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialCerradura.Visibility = Visibility.Hidden;
                }
            //Validar tablero
            if (!loadInit)
                if (comboMaterialTablero.SelectedIndex > -1 && datosProduccion.PdTableroIdMaterialInstalado == string.Empty && campo == 11)
                {
                    // The tablero label can show only for campo 11.
                    errorMessageMaterialTablero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialTablero.Visibility = Visibility.Hidden;
                }
            //Validar conductor
            if (!loadInit)
                if (comboMaterialConductor.SelectedIndex > -1 && datosProduccion.PdConductorIdMaterialInstalado == string.Empty && campo == 12)
                {
                    // The conductor label can show only for campo 12.
                    errorMessageMaterialConductor.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialConductor.Visibility = Visibility.Hidden;
                }
            //Validar ITM
            if (!loadInit)
            {
                // Holds for campo 13 and above.
                if (comboMaterialITM.SelectedIndex > -1 && datosProduccion.PdITMIdMaterialInstalado == string.Empty && (campo > 12 && campo >= 13))
                {
                    errorMessageMaterialITM.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialITM.Visibility = Visibility.Hidden;
                }
                // The ITM type label needs campo 14 or more.
                if (comboMaterialITM.SelectedIndex > -1 && comboMaterialITMTipo.SelectedIndex < 0 && (campo > 12 && campo >= 14))
                {
                    errorMessageMaterialITMTipo.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialITMTipo.Visibility = Visibility.Hidden;
                }
                // The ITM recovery label needs a chosen type and campo 15 or more.
                if (comboMaterialITM.SelectedIndex > -1 && comboMaterialITMTipo.SelectedIndex > -1 && comboMaterialITMRecupero.SelectedIndex < 0 && (campo > 12 && campo >= 15))
                {
                    errorMessageMaterialITMRecupero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialITMRecupero.Visibility = Visibility.Hidden;
                }
            }
            //Validar tapa
            if (!loadInit)
            {
                // Tapa labels follow the same three-step pattern, starting at campo 16 and
                // reaching recovery at 18.
                if (comboMaterialTapa.SelectedIndex > -1 && datosProduccion.PdTapaIdMaterialInstalado == string.Empty && (campo > 15 && campo >= 16))
                {
                    errorMessageMaterialTapa.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialTapa.Visibility = Visibility.Hidden;
                }
                if (comboMaterialTapa.SelectedIndex > -1 && comboMaterialTapaTipo.SelectedIndex < 0 && (campo > 15 && campo >= 17))
                {
                    errorMessageMaterialTapaTipo.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialTapaTipo.Visibility = Visibility.Hidden;
                }
                if (comboMaterialTapa.SelectedIndex > -1 && comboMaterialTapaTipo.SelectedIndex > -1 && comboMaterialTapaRecupero.SelectedIndex < 0 && (campo > 15 && campo >= 18))
                {
                    errorMessageMaterialTapaRecupero.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMaterialTapaRecupero.Visibility = Visibility.Hidden;
                }
            }
        }



        // El tornillo y el antirrobo son estaticos, siempre se instalan un tornillo y 2 antirrobos
        private void comboMaterialTornillo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When campoRequeridoPorCliente is true, nothing is changed. Otherwise any selection
            // change stores the fixed id and quantity below, whatever item was picked.
            if (!campoRequeridoPorCliente)
            {
                // Entries with the previously stored id are removed first, so repeated selection
                // events leave one tornillo entry instead of accumulating copies.
                quitarMaterialInstalado(datosProduccion.PdTornilloIdMaterialInstalado);
                datosProduccion.PdTornilloIdMaterialInstalado = "3";
                datosProduccion.PdTornilloCantidadInstalado = "1";
                // IdProduccion comes from IdRegistroProduccion, and the fixed strings "3" and "1"
                // are parsed into MaterialId and MaterialCantidad.
                var newTornilloMaterial = new DigitationContrasteModel
                {
                    IdProduccion = IdRegistroProduccion,
                    MaterialId = int.Parse(datosProduccion.PdTornilloIdMaterialInstalado),
                    MaterialCantidad = int.Parse(datosProduccion.PdTornilloCantidadInstalado),
                    MaterialTipo = "0",
                };
                MaterialesInstalados.Add(newTornilloMaterial);
            }
        }
        private void comboMaterialAntirrobo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!campoRequeridoPorCliente)
            {
                // As with tornillo, the old entry is removed before the fixed id "6" with quantity
                // "2" is added, keeping a single antirrobo entry.
                quitarMaterialInstalado(datosProduccion.PdAntirroboIdMaterialInstalado);
                datosProduccion.PdAntirroboIdMaterialInstalado = "6";
                datosProduccion.PdAntirroboCantidadInstalado = "2";
                var newAntirroboMaterial = new DigitationContrasteModel
                {
                    IdProduccion = IdRegistroProduccion,
                    MaterialId = int.Parse(datosProduccion.PdAntirroboIdMaterialInstalado),
                    MaterialCantidad = int.Parse(datosProduccion.PdAntirroboCantidadInstalado),
                    MaterialTipo = "0",
                };
                MaterialesInstalados.Add(newAntirroboMaterial);
            }
        }

        private void comboMaterialMica_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialMica.SelectedIndex > -1)
            {
                // The combo's SelectedValue string is the material id that is stored and later
                // parsed into MaterialId.
                string valueComboMaterialMica = comboMaterialMica.SelectedValue.ToString();
                // Only a changed id rebuilds the entry. For example, stored "4" with "7" selected
                // removes every id-4 entry and adds id 7 with quantity 1.
                if (datosProduccion.PdMicaIdMaterialInstalado != valueComboMaterialMica)
                {
                    quitarMaterialInstalado(datosProduccion.PdMicaIdMaterialInstalado);
                    datosProduccion.PdMicaIdMaterialInstalado = comboMaterialMica.SelectedValue.ToString();
                    datosProduccion.PdMicaCantidadInstalado = "1";
                    var newMicaMaterial = new DigitationContrasteModel
                    {
                        IdProduccion = IdRegistroProduccion,
                        MaterialId = int.Parse(datosProduccion.PdMicaIdMaterialInstalado),
                        MaterialCantidad = int.Parse(datosProduccion.PdMicaCantidadInstalado),
                        MaterialTipo = "0",
                    };
                    MaterialesInstalados.Add(newMicaMaterial);
                }
            }
            else
            {
                // No selection: the previous entry is removed, and the combo, stored id and
                // quantity are reset to empty.
                quitarMaterialInstalado(datosProduccion.PdMicaIdMaterialInstalado);
                comboMaterialMica.SelectedIndex = -1; comboMaterialMica.Text = string.Empty;
                datosProduccion.PdMicaIdMaterialInstalado = string.Empty; datosProduccion.PdMicaCantidadInstalado = string.Empty;
            }
            // Runs after either branch with field 1, so the mica label reflects the updated stored
            // id.
            validateItemMaterial(1);
        }

        /// <summary>
        /// Removes every entry in MaterialesInstalados whose MaterialId equals the given id. Null,
        /// blank, non-numeric, zero or negative input returns without changes; "0", "-2" and "abc"
        /// all leave the list untouched.
        /// </summary>
        private void quitarMaterialInstalado(string materialIdAEliminar)
        {
            // Intenta convertir la cadena a un entero
            if (string.IsNullOrWhiteSpace(materialIdAEliminar) || string.IsNullOrEmpty(materialIdAEliminar))
            {
                return;
            }
            if (!int.TryParse(materialIdAEliminar, out int materialIdEntero) || materialIdEntero <= 0)
            {
                return; // Salir del método si la conversión falla
            }

            // The matches are copied into a list first, so Remove never runs on the collection
            // being enumerated.
            List<DigitationContrasteModel> instalacionesAEliminar = MaterialesInstalados
                .Where(m => m.MaterialId == materialIdEntero)
                .ToList();

            // Elimina cada objeto encontrado de la colección
            foreach (var instalacion in instalacionesAEliminar)
            {
                MaterialesInstalados.Remove(instalacion);
            }
        }

        /// <summary>
        /// Same guard-then-remove pattern as quitarMaterialInstalado, but it matches SubcategoriaId
        /// in MaterialesRecuperados.
        /// </summary>
        private void quitarMaterialRecupero(string materialSubcategoriaAEliminar)
        {

            // Intenta convertir la cadena a un entero
            if (string.IsNullOrWhiteSpace(materialSubcategoriaAEliminar) || string.IsNullOrEmpty(materialSubcategoriaAEliminar))
            {
                return;
            }
            if (!int.TryParse(materialSubcategoriaAEliminar, out int materialSubcategoriaEntero) || materialSubcategoriaEntero <= 0)
            {
                return; // Salir del método si la conversión falla
            }

            // Every recovery entry whose SubcategoriaId matches is collected, so duplicates are
            // all removed.
            List<DigitationContrasteModel> recuperosAEliminar = MaterialesRecuperados
                .Where(m => m.SubcategoriaId == materialSubcategoriaEntero)
                .ToList();

            // Elimina cada objeto encontrado de la colección
            foreach (var recupero in recuperosAEliminar)
            {
                MaterialesRecuperados.Remove(recupero);
            }
        }

        private void comboMaterialRiel_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialRiel.SelectedIndex > -1)
            {
                string valueComboMaterialRiel = comboMaterialRiel.SelectedValue.ToString();
                // Same change-only rebuild as mica: the old riel id is removed and the new one is
                // added with quantity 1.
                if (datosProduccion.PdRielIdMaterialInstalado != valueComboMaterialRiel)
                {
                    quitarMaterialInstalado(datosProduccion.PdRielIdMaterialInstalado);
                    datosProduccion.PdRielIdMaterialInstalado = comboMaterialRiel.SelectedValue.ToString();
                    datosProduccion.PdRielCantidadInstalado = "1";
                    var newRielMaterial = new DigitationContrasteModel
                    {
                        IdProduccion = IdRegistroProduccion,
                        MaterialId = int.Parse(datosProduccion.PdRielIdMaterialInstalado),
                        MaterialCantidad = int.Parse(datosProduccion.PdRielCantidadInstalado),
                        MaterialTipo = "0",
                    };
                    MaterialesInstalados.Add(newRielMaterial);
                }
            }
            else
            {
                // No selection clears the riel entry and stored fields before field 2 is
                // validated.
                quitarMaterialInstalado(datosProduccion.PdRielIdMaterialInstalado);
                comboMaterialRiel.SelectedIndex = -1; comboMaterialRiel.Text = string.Empty;
                datosProduccion.PdRielIdMaterialInstalado = string.Empty; datosProduccion.PdRielCantidadInstalado = string.Empty;
            }
            validateItemMaterial(2);
        }

        /// <summary>
        /// A new loza selection resets everything that depends on it: the type choice, the recovery
        /// entry and the recovery field.
        /// </summary>
        private void comboMaterialLoza_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboMaterialLoza.SelectedIndex > -1)
            {
                string valueComboMaterialLoza = comboMaterialLoza.SelectedValue.ToString();
                if (datosProduccion.PdLozaIdMaterialInstalado != valueComboMaterialLoza)
                {
                    // Entries for the previous loza id are removed before the new id is stored.
                    quitarMaterialInstalado(datosProduccion.PdLozaIdMaterialInstalado);
                    datosProduccion.PdLozaIdMaterialInstalado = valueComboMaterialLoza;
                    datosProduccion.PdLozaCantidadInstalado = "1";
                    datosProduccion.PdLozaTipoInstalado = string.Empty;
                    // A WPF combo's Items cannot be edited while ItemsSource is set, so the source
                    // is detached before Clear and the two fixed type options are added.
                    comboMaterialLozaTipo.ItemsSource = null; // Desvincula el ItemsSource
                    comboMaterialLozaTipo.Items.Clear();       // Limpia visualmente los items
                    comboMaterialLozaTipo.SelectedIndex = -1;  // (Opcional) Resetea la selección
                    comboMaterialLozaTipo.Items.Add("Instalación");
                    comboMaterialLozaTipo.Items.Add("Reemplazo");
                    // This must run before PdLozaSubcategoriaRecupero is cleared below; reversed,
                    // it would receive an empty string and remove nothing.
                    quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);
                    datosProduccion.PdLozaNombreRecupero = string.Empty;
                    datosProduccion.PdLozaCantidadRecupero = string.Empty;
                    datosProduccion.PdLozaSubcategoriaRecupero = string.Empty;
                    datosProduccion.PdLozaIndexRecupero = "-1"; // Al cambiar de tipo de loza se vuelve a -1, para usarlo despues en el reverse
                    comboMaterialLozaRecupero.ItemsSource = null;
                    comboMaterialLozaRecupero.Items.Clear();
                    comboMaterialLozaRecupero.SelectedIndex = -1;
                    // The recovery field is collapsed, so it takes no layout space until it is
                    // shown again.
                    campoMaterialLozaRecupero.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // No selection: both the installed entry and the recovery entry are removed, using
                // the stored values before they are cleared.
                quitarMaterialInstalado(datosProduccion.PdLozaIdMaterialInstalado);
                quitarMaterialRecupero(datosProduccion.PdLozaSubcategoriaRecupero);
                datosProduccion.PdLozaIdMaterialInstalado = string.Empty; datosProduccion.PdLozaCantidadInstalado = string.Empty; datosProduccion.PdLozaTipoInstalado = string.Empty;
                // Unlike the change branch, the type combo is emptied here and not refilled, so no
                // type options remain until a loza is chosen again.
                comboMaterialLozaTipo.ItemsSource = null; // Desvincula el ItemsSource
                comboMaterialLozaTipo.Items.Clear();       // Limpia visualmente los items
                comboMaterialLozaTipo.SelectedIndex = -1;  // (Opcional) Resetea la selección
                datosProduccion.PdLozaNombreRecupero = string.Empty;
                datosProduccion.PdLozaCantidadRecupero = string.Empty;
                datosProduccion.PdLozaSubcategoriaRecupero = string.Empty;
                datosProduccion.PdLozaIndexRecupero = "-1"; // Al cambiar de tipo de loza se vuelve a -1, para usarlo despues en el reverse
                comboMaterialLozaRecupero.ItemsSource = null;
                comboMaterialLozaRecupero.Items.Clear();
                comboMaterialLozaRecupero.SelectedIndex = -1;
                campoMaterialLozaRecupero.Visibility = Visibility.Collapsed;
            }
            // Field 3 makes the loza label eligible, while the loza type and recovery labels (4
            // and 5) stay hidden.
            validateItemMaterial(3);
        }
    }
}
