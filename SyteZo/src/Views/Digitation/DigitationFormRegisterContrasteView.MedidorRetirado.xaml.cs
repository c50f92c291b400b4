/*
 * Validates the removed meter fields of the contraste window when each one loses focus, as a
 * cascade: a combo's choice is confirmed through myRepository, the confirmed value is copied into
 * datosProduccion, and the next combo's list is loaded from the repository. Fields have positions,
 * marca 1 through serie 11, and a changed or cleared field calls LimpiarCamposItemMedidorRetirado
 * with its own position, so later combos, the serie box and their stored values are emptied.
 * Handlers report the same position to validateItemMedidorRetirado. When campoRequeridoPorCliente
 * is false, the modelo, corriente, hilos, clase and año handlers skip their work, and marca fills
 * fase with a fixed list. loadInit suppresses clearing and most message boxes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyteZo.Models;
using SyteZo.Views.Configuration;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        #region "Declaraciones"
        /// <summary>
        /// Empties every removed meter field whose position is above campo: 2 modelo, 4 corriente
        /// min, 5 corriente max, 7 hilos, 9 fase, 10 clase, 11 serie. Each block tests position
        /// &gt; campo, so the field passed in is kept. For campo = 4, from the corriente min
        /// handler, positions 5, 7, 9, 10 and 11 are emptied, while modelo (2 &gt; 4 is false) and
        /// corriente min itself stay. campo = 1 empties all seven. Positions 3, 6 and 8 have no
        /// block, so tension, lectura and año are never reset here.
        /// </summary>
        private void LimpiarCamposItemMedidorRetirado(int campo)
        {
            // While loadInit is set the method does nothing at all, leaving every combo list and
            // stored value in place.
            if (!this.loadInit)
            {
                if((2) > campo)
                {
                    // ItemsSource goes to null first so the list loaded for the earlier choice
                    // disappears; then the selection and typed text are reset and the matching
                    // datosProduccion value is emptied, the same four steps used for each combo
                    // below.
                    this.comboModeloRetirado.ItemsSource = null;
                    this.comboModeloRetirado.SelectedIndex = -1;
                    this.comboModeloRetirado.Text = string.Empty;
                    this.datosProduccion.PdModeloRetirado = string.Empty;
                }
                if((4) > campo)
                {
                    this.comboCorrienteMinRetirado.ItemsSource = null;
                    this.comboCorrienteMinRetirado.SelectedIndex = -1;
                    this.comboCorrienteMinRetirado.Text = string.Empty;
                    this.datosProduccion.PdCorrienteMinRetirado = string.Empty;
                }
                if ((5) > campo)
                {
                    this.comboCorrienteMaxRetirado.ItemsSource = null;
                    this.comboCorrienteMaxRetirado.SelectedIndex = -1;
                    this.comboCorrienteMaxRetirado.Text = string.Empty;
                    this.datosProduccion.PdCorrienteMaxRetirado = string.Empty;
                }
                if ((7) > campo)
                {
                    this.comboHilosRetirado.ItemsSource = null;
                    this.comboHilosRetirado.SelectedIndex = -1;
                    this.comboHilosRetirado.Text = string.Empty;
                    this.datosProduccion.PdHilosRetirado = string.Empty;
                }
                if ((9) > campo)
                {
                    this.comboFaseRetirado.ItemsSource = null;
                    this.comboFaseRetirado.SelectedIndex = -1;
                    this.comboFaseRetirado.Text = string.Empty;
                    this.datosProduccion.PdFaseRetirado = string.Empty;
                }
                if ((10) > campo)
                {
                    this.comboClaseRetirado.ItemsSource = null;
                    this.comboClaseRetirado.SelectedIndex = -1;
                    this.comboClaseRetirado.Text = string.Empty;
                    this.datosProduccion.PdClaseRetirado = string.Empty;
                }
                if ((11) > campo)
                {
                    // Serie is a text box, so only its text and stored value are reset; as the
                    // last position it is emptied by any campo up to 10.
                    this.txtSerieRetirado.Text = string.Empty;
                    this.datosProduccion.PdSerieRetirado = string.Empty;
                }
            }
        }
        #endregion
        #region "METODOS | FUNCIONES | ACCIONES"

        // valida errores en el combo marca del medidor retirado cuando el combo pierde el foco.
        private void comboMarcaRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Shows the required-field message when either the typed text or the stored
            // abbreviation is empty and resets the mismatch flag; later branches may replace that
            // message with the programmed brand.
            if (this.comboMarcaRetirado.Text == string.Empty || this.datosProduccion.PdMarcaRetiradoAbreviatura == string.Empty)
            {
                noCoincideMarcaRetirado = 0;
                this.errorMessageMarcaRetirado.Text = "*Campo requerido";
            }
            if (this.comboMarcaRetirado.SelectedIndex > -1)
            {
                // The stored abbreviation, not the full brand name, is compared with the combo
                // text; when they already match, the clearing and lookup are skipped and the
                // dependent lists stay as loaded.
                if (this.datosProduccion.PdMarcaRetiradoAbreviatura != this.comboMarcaRetirado.Text)
                {
                    if (!string.IsNullOrEmpty(this.comboMarcaRetirado.Text))
                    {
                        // Dependent fields are cleared before the lookup, so lists and values from
                        // a previous brand do not survive a change of brand.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(1);

                        // MarcaId comes from SelectedValue through a direct cast, so the combo's
                        // selected value must be a boxed int; Marca carries the visible text.
                        var datos = new DigitationContrasteModel
                        {
                            MarcaId = (int)this.comboMarcaRetirado.SelectedValue,
                            Marca = this.comboMarcaRetirado.Text.ToString()
                        };

                        // validateMarca counts as a match only when it returns an object whose Id
                        // is above 0; a null result or Id 0 goes to the error branch.
                        var DatosResponse = myRepository.validateMarca(datos);
                        //si se obtiene datos de marca de base de datos.
                        if (DatosResponse != null && DatosResponse.Id > (0))
                        {
                            // Both the full name and the abbreviation are stored; the abbreviation
                            // is what later focus losses and the programmed-brand check compare
                            // against.
                            this.datosProduccion.PdMarcaRetirado = DatosResponse.Marca.ToString();
                            this.datosProduccion.PdMarcaRetiradoAbreviatura = DatosResponse.MarcaAbreviatura.ToString();
                            // With campoRequeridoPorCliente the chain continues at modelo; without
                            // it, the modelo, corriente, hilos and clase handlers do nothing and
                            // fase is offered directly.
                            if (this.campoRequeridoPorCliente)
                            {
                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // GetByModelo receives the same object used for validation,
                                // holding only MarcaId and Marca; a null result leaves the modelo
                                // combo without a new list.
                                DatosResponse2 = myRepository.GetByModelo(datos);
                                //si hay información del combo modelo del medidor retirado.
                                if (DatosResponse2 != null)
                                {
                                    //se muestra la información en el combo.
                                    this.comboModeloRetirado.ItemsSource = DatosResponse2;
                                }
                            }
                            else
                            {
                                // Fase gets a fixed two-entry list whose items expose Id and Fase;
                                // in this mode the fase handler stores the combo text without a
                                // repository check.
                                this.comboFaseRetirado.ItemsSource = null;
                                this.comboFaseRetirado.SelectedIndex = -1;
                                //se crean los objetos y se ingrean al combo fase.
                                List<object> iEnum = new List<object>
                                {
                                    new { Id = 1, Fase="Monofásico" },
                                    new { Id = 2, Fase="Trifásico" },
                                };
                                comboFaseRetirado.ItemsSource = iEnum;
                            }
                            //si el valor de marca del medidor retirado ingresado es diferente al valor del medidor del cliente.
                            if (this.datosProduccion.PdMarcaRetiradoAbreviatura != this.datosProgramacion.ProgramacionMarca && this.datosProgramacion.ProgramacionMarca != string.Empty)
                            {
                                // A mismatch is recorded only when the programmed brand is not the
                                // empty string; a null ProgramacionMarca still counts as different
                                // and is shown as "No tiene" on the next line.
                                noCoincideMarcaRetirado = 1;
                                // The error label now shows the expected brand from
                                // datosProgramacion instead of the required-field text, so the
                                // user sees what the programmed meter was.
                                this.errorMessageMarcaRetirado.Text = !string.IsNullOrEmpty(this.datosProgramacion.ProgramacionMarca) ? this.datosProgramacion.ProgramacionMarca : "No tiene";
                                // The result of AddItemArrayWithList replaces datoNoCoincide; each
                                // delete call in this handler is assigned back the same way.
                                this.datoNoCoincide = this.AddItemArrayWithList(this.datoNoCoincide,"Marca");

                            }
                            //si el valor de marca del medidor retirado ingresado es igual al valor del medidor del cliente.
                            if (this.datosProduccion.PdMarcaRetiradoAbreviatura == this.datosProgramacion.ProgramacionMarca)
                            {
                                // A match clears the flag, restores the required-field text and
                                // removes "Marca" from datoNoCoincide; when the programmed brand
                                // is the empty string and the abbreviation is not, neither branch
                                // runs and the flag keeps its earlier value.
                                noCoincideMarcaRetirado = 0;
                                this.errorMessageMarcaRetirado.Text = "*Campo requerido";
                                this.datoNoCoincide = this.DeleteItemArrayWithList(this.datoNoCoincide,"Marca");                                
                            }
                        }
                        else
                        {
                            // A brand the repository rejects is wiped from the combo and from both
                            // stored fields; outside loadInit the dependents were already cleared
                            // before the lookup, so the whole chain is empty.
                            if (!this.loadInit) MessageBox.Show("Marca del medidor retirado no existe o es incorrecta.", "Error");
                            this.comboMarcaRetirado.SelectedIndex = -1;
                            this.comboMarcaRetirado.Text = string.Empty;
                            this.datosProduccion.PdMarcaRetirado = string.Empty;
                            this.datosProduccion.PdMarcaRetiradoAbreviatura = string.Empty;
                        }
                    }
                    else
                    {
                        // Selected but with empty text: the brand and its "Marca" mismatch entry
                        // are dropped, but the dependent fields are left as they are.
                        this.comboMarcaRetirado.SelectedIndex = -1;
                        this.comboMarcaRetirado.Text = string.Empty;
                        this.datosProduccion.PdMarcaRetirado = string.Empty;
                        this.datosProduccion.PdMarcaRetiradoAbreviatura = string.Empty;
                        this.datoNoCoincide = this.DeleteItemArrayWithList(this.datoNoCoincide,"Marca");
                    }
                }
            }
            else
            {
                // No item selected: the typed text is discarded, the brand and mismatch entry are
                // dropped and, outside loadInit, every later combo and the serie box are cleared
                // too.
                this.comboMarcaRetirado.SelectedIndex = -1;
                this.comboMarcaRetirado.Text = string.Empty;
               
                this.datosProduccion.PdMarcaRetirado = string.Empty;
                this.datosProduccion.PdMarcaRetiradoAbreviatura = string.Empty;
                this.datoNoCoincide = this.DeleteItemArrayWithList(this.datoNoCoincide,"Marca");

                if (!this.loadInit) LimpiarCamposItemMedidorRetirado(1);
            }
            // Runs on every path, including when the brand was unchanged, always with position 1.
            this.validateItemMedidorRetirado(1);
        }
        /// <summary>
        /// Valida errores en el combo modelo del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboModeloRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only when the client requires these fields; otherwise the combo is hidden and
            // nothing is validated or stored.
            if (campoRequeridoPorCliente)
            {
                // The required-field message is set whenever text or stored value is empty; unlike
                // the brand handler, no mismatch flag is kept for modelo.
                if (this.comboModeloRetirado.Text == string.Empty || this.datosProduccion.PdModeloRetirado == string.Empty)
                {
                    this.errorMessageModeloRetirado.Text = "*Campo requerido";
                }
                if (this.comboModeloRetirado.SelectedIndex > -1)
                {
                    // Text equal to the stored model skips the clearing and lookup, though
                    // position 2 is still validated at the end.
                    if (this.datosProduccion.PdModeloRetirado != this.comboModeloRetirado.Text)
                    {
                        // Limpiar with 2 empties corriente min and max, hilos, fase, clase and
                        // serie, but keeps modelo itself and never touches marca.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(2);
                        // The modelo list depends on a brand, so a missing brand selection rejects
                        // the model even though modelo itself is selected.
                        if (this.comboMarcaRetirado.SelectedIndex > -1 && this.comboModeloRetirado.SelectedIndex > -1)
                        {
                            // Both ids come from SelectedValue casts and must be ints; the model
                            // text travels with them.
                            var datos = new DigitationContrasteModel
                            {
                                MarcaId = (int)this.comboMarcaRetirado.SelectedValue,
                                Modelo = this.comboModeloRetirado.Text.ToString(),
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue
                            };
                            // Success again means a non-null result with Id above 0.
                            var DatosResponse = myRepository.validateModelo(datos);
                            //si se obtiene datos de modelo de base de datos.
                            if (DatosResponse != null && DatosResponse.Id > (0))
                            {
                                this.datosProduccion.PdModeloRetirado = DatosResponse.Modelo.ToString();

                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // The corriente min list is requested with the same object,
                                // carrying MarcaId, Modelo and ModeloId.
                                DatosResponse2 = myRepository.GetByCorrienteMin(datos);
                                //si hay información del combo.
                                if (DatosResponse2 != null)
                                {
                                    //se muestra la información en el combo.
                                    this.comboCorrienteMinRetirado.ItemsSource = DatosResponse2;
                                }
                            }
                            else
                            {
                                // A rejected model is removed from combo and stored value; the
                                // later fields were already emptied above unless loadInit was set.
                                if (!this.loadInit) MessageBox.Show("Modelo del medidor retirado no existe o es incorrecto.", "Error");
                                this.comboModeloRetirado.SelectedIndex = -1;
                                this.comboModeloRetirado.Text = string.Empty;
                                this.datosProduccion.PdModeloRetirado = string.Empty;
                            }
                        }
                        else
                        {
                            // Reached when a model is selected while the brand combo has no
                            // selection, for example after the brand was cleared.
                            if (!this.loadInit) MessageBox.Show("No se ha seleccionado la marca del medidor retirado. Seleccione una de las opciones", "Alerta");
                            this.comboModeloRetirado.SelectedIndex = -1;
                            this.comboModeloRetirado.Text = string.Empty;
                            this.datosProduccion.PdModeloRetirado = string.Empty;
                        }
                    }
                }
                else
                {
                    // No model selected: the typed text is dropped and, outside loadInit,
                    // everything from corriente min onward is emptied.
                    this.comboModeloRetirado.SelectedIndex = -1;
                    this.comboModeloRetirado.Text = string.Empty;
                    
                    this.datosProduccion.PdModeloRetirado = string.Empty;

                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(2);
                }
                // Position 2 is validated on every path inside the required branch.
                this.validateItemMedidorRetirado(2);
            }
            else
            {
                // Visibility.Hidden keeps the combo's layout space, so the controls around it do
                // not shift.
                this.comboModeloRetirado.Visibility = System.Windows.Visibility.Hidden;
            }
        }
        // TEXT BOX VALIDATIONS
        /// <summary>
        /// Comprueba que la información del campo de texto sea correcta.
        /// </summary>
        private void txtTensionRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // This box is not gated by campoRequeridoPorCliente; the required message appears
            // whenever the text or stored tension is empty.
            if (this.txtTensionRetirado.Text == string.Empty || this.datosProduccion.PdTensionRetirado == string.Empty)
            {
                this.errorMessageTensionRetirado.Text = "*Campo requerido";
            }
            // Everything below runs only when the text differs from the stored value, so an
            // unchanged or still-empty box is not checked again and validateItemMedidorRetirado(3)
            // is not called.
            if (this.datosProduccion.PdTensionRetirado != this.txtTensionRetirado.Text)
            {
                // A value must be non-empty, not a lone minus sign and accepted by IsNumeric;
                // anything else goes to the generic error branch.
                if (this.txtTensionRetirado.Text != string.Empty && this.txtTensionRetirado.Text != "-" && this.IsNumeric(this.txtTensionRetirado.Text))
                {
                    // double.Parse throws on text it cannot read, so this line relies on IsNumeric
                    // having passed only parseable text. A value such as -5 is parsed and rejected
                    // here, while 0 is accepted.
                    if (double.Parse(this.txtTensionRetirado.Text) < (0))
                    {
                        if (!this.loadInit) MessageBox.Show("La Tensión del medidor retirado es menor que 0. Ingrese un valor válido.", "Error");
                        this.txtTensionRetirado.Text = string.Empty;
                        this.datosProduccion.PdTensionRetirado = string.Empty;
                    }
                    else
                    {
                        // Stored trimmed, so "220 " becomes "220"; the box itself keeps the
                        // untrimmed text.
                        this.datosProduccion.PdTensionRetirado = this.txtTensionRetirado.Text.Trim().ToString();
                    }
                }
                else
                {
                    // Empty text, "-" and non-numeric text all clear both the box and the stored
                    // tension.
                    if(!this.loadInit) MessageBox.Show("Error en La Tensión del medidor retirado. Ingrese un valor válido.", "Error");
                    this.txtTensionRetirado.Text = string.Empty;
                    this.datosProduccion.PdTensionRetirado = string.Empty;
                }
                // Position 3 is validated only after a change, on both the accepted and the
                // rejected path.
                this.validateItemMedidorRetirado(3);
            }
        }
        /// <summary>
        /// Valida errores en el combo corriente MIN del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboCorrienteMinRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped entirely when the client does not require the field.
            if (campoRequeridoPorCliente)
            {
                if (this.comboCorrienteMinRetirado.Text == string.Empty || this.datosProduccion.PdCorrienteMinRetirado == string.Empty)
                {
                    this.errorMessageCorrienteMinRetirado.Text = "*Campo requerido";
                }
                if (this.comboCorrienteMinRetirado.SelectedIndex > -1)
                {
                    if (this.datosProduccion.PdCorrienteMinRetirado != this.comboCorrienteMinRetirado.Text)
                    {
                        // Limpiar with 4 empties corriente max, hilos, fase, clase and serie,
                        // leaving modelo and corriente min in place.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(4);
                        // Marca, modelo and the minimum itself must be selected; only the modelo
                        // id and the minimum text are sent, as the request object carries no
                        // MarcaId.
                        if (this.comboMarcaRetirado.SelectedIndex > -1
                            && this.comboModeloRetirado.SelectedIndex > -1
                                && this.comboCorrienteMinRetirado.SelectedIndex > -1)
                        {
                            var datos = new DigitationContrasteModel
                            {
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue,
                                CorrienteMin = this.comboCorrienteMinRetirado.Text.ToString()
                            };
                            // Success is judged by a non-empty CorrienteMin in the result, not by
                            // an Id as in the brand and model handlers.
                            var DatosResponse = myRepository.validateCorrienteMin(datos);
                            //si se obtiene datos de corriente min de base de datos.
                            if (DatosResponse != null && !string.IsNullOrEmpty(DatosResponse.CorrienteMin))
                            {
                                // The repository's CorrienteMin, not the combo text, is what gets
                                // stored.
                                this.datosProduccion.PdCorrienteMinRetirado = DatosResponse.CorrienteMin.ToString();

                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // The maximum list is requested next; when the result has any
                                // element it feeds the corriente max combo.
                                DatosResponse2 = myRepository.GetByCorrienteMax(datos);
                                //si hay información del combo.
                                if (DatosResponse2.Any())
                                {
                                    //se muestra la información en el combo.
                                    this.comboCorrienteMaxRetirado.ItemsSource = DatosResponse2;
                                }
                                else
                                {
                                    // No maximum exists for this minimum, so corriente max is
                                    // skipped and hilos is loaded straight from the minimum.
                                    // ItemsSource must be null before Items.Clear, because WPF
                                    // throws when Items is changed while ItemsSource is in use.
                                    this.comboCorrienteMaxRetirado.ItemsSource = null;
                                    this.comboCorrienteMaxRetirado.Items.Clear();
                                    this.comboHilosRetirado.ItemsSource = null;
                                    this.comboHilosRetirado.Items.Clear();
                                    ObservableCollection<DigitationContrasteModel> DatosResponse3;
                                    // GetByHilos gets the same object, with ModeloId and
                                    // CorrienteMin set and no CorrienteMax assigned by the
                                    // initializer.
                                    DatosResponse3 = myRepository.GetByHilos(datos);
                                    //si hay información del combo.
                                    if (DatosResponse3.Any())
                                    {
                                        //se muestra la información en el combo.
                                        this.comboHilosRetirado.ItemsSource = DatosResponse3;
                                    }
                                }
                            }
                            else
                            {
                                // A rejected minimum is removed; the maximum and later fields were
                                // emptied above unless loadInit was set.
                                if (!this.loadInit) MessageBox.Show("Corriente Base del medidor retirado no existe o es incorrecta.", "Error");
                                this.comboCorrienteMinRetirado.SelectedIndex = -1;
                                this.comboCorrienteMinRetirado.Text = string.Empty;
                                this.datosProduccion.PdCorrienteMinRetirado = string.Empty;
                            }
                        }
                        else
                        {
                            // Reached when marca or modelo has no selection while a minimum is
                            // chosen.
                            if (!this.loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor retirado, previos a este campo, no ha sido ingresado.", "Alerta");
                            this.comboCorrienteMinRetirado.SelectedIndex = -1;
                            this.comboCorrienteMinRetirado.Text = string.Empty;
                            this.datosProduccion.PdCorrienteMinRetirado = string.Empty;
                        }
                    }

                }
                else
                {
                    // Nothing selected: the minimum is dropped and, outside loadInit, maximum
                    // through serie are emptied.
                    this.comboCorrienteMinRetirado.SelectedIndex = -1;
                    this.comboCorrienteMinRetirado.Text = string.Empty;
                    this.datosProduccion.PdCorrienteMinRetirado = string.Empty;

                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(4);
                }
                // Position 4 is validated on every path of the required branch.
                this.validateItemMedidorRetirado(4);
            }
        }
        /// <summary>
        /// Valida errores en el combo corriente MAX del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboCorrienteMaxRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped when the client does not require the field.
            if (campoRequeridoPorCliente)
            {
                if (this.comboCorrienteMaxRetirado.Text == string.Empty || this.datosProduccion.PdCorrienteMaxRetirado == string.Empty)
                {
                    this.errorMessageCorrienteMaxRetirado.Text = "*Campo requerido";
                }
                // && binds tighter than ||, so this reads: a maximum is selected, or a minimum is
                // selected and the maximum combo holds no items, such as the state left when the
                // minimum handler found no maximum list.
                if (this.comboCorrienteMaxRetirado.SelectedIndex > -1 ||
                    this.comboCorrienteMinRetirado.SelectedIndex > -1 && this.comboCorrienteMaxRetirado.Items.Count == 0)
                {
                    // Entered on a changed maximum or on empty text, so an empty maximum is
                    // processed again on each focus loss.
                    if (this.datosProduccion.PdCorrienteMaxRetirado != this.comboCorrienteMaxRetirado.Text || this.comboCorrienteMaxRetirado.Text == string.Empty)
                    {
                        // Limpiar with 5 empties hilos, fase, clase and serie; modelo and both
                        // corriente fields stay.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(5);
                        // All four earlier combos, the maximum included, must be selected before
                        // the lookup runs.
                        if (this.comboMarcaRetirado.SelectedIndex > -1
                            && this.comboModeloRetirado.SelectedIndex > -1
                                && this.comboCorrienteMinRetirado.SelectedIndex > -1
                                    && this.comboCorrienteMaxRetirado.SelectedIndex > -1)
                        {
                            // The modelo id plus both current texts are sent; MarcaId is not part
                            // of the request.
                            var datos = new DigitationContrasteModel
                            {
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue,
                                CorrienteMin = this.comboCorrienteMinRetirado.Text.ToString(),
                                CorrienteMax = this.comboCorrienteMaxRetirado.Text.ToString()
                            };
                            // As with the minimum, success means a non-empty CorrienteMax in the
                            // result.
                            var DatosResponse = myRepository.validateCorrienteMax(datos);
                            //si se obtiene datos de corriente max de base de datos.
                            if (DatosResponse != null && !string.IsNullOrEmpty(DatosResponse.CorrienteMax))
                            {
                                this.datosProduccion.PdCorrienteMaxRetirado = DatosResponse.CorrienteMax.ToString();

                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // The hilos list is requested with modelo, minimum and maximum and
                                // fills the hilos combo only when it has elements.
                                DatosResponse2 = myRepository.GetByHilos(datos);
                                //si hay información del combo.
                                if (DatosResponse2.Any())
                                {
                                    //se muestra la información en el combo.
                                    this.comboHilosRetirado.ItemsSource = DatosResponse2;
                                }
                            }
                            else
                            {
                                // A rejected maximum is wiped from combo and stored value.
                                MessageBox.Show("Corriente Máxima no existe o es incorrecta.", "Error");
                                this.comboCorrienteMaxRetirado.SelectedIndex = -1;
                                this.comboCorrienteMaxRetirado.Text = string.Empty;
                                this.datosProduccion.PdCorrienteMaxRetirado = string.Empty;
                            }
                        }
                        else
                        {
                            // Reached when any of marca, modelo, minimum or maximum lacks a
                            // selection at this point.
                            if (!this.loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor, previos a este campo, no ha sido ingresado.", "Alerta");
                            this.comboCorrienteMaxRetirado.SelectedIndex = -1;
                            this.comboCorrienteMaxRetirado.Text = string.Empty;
                            this.datosProduccion.PdCorrienteMaxRetirado = string.Empty;
                        }
                    }
                }
                else
                {
                    // No maximum selected and the combo has items: the maximum is dropped and,
                    // outside loadInit, hilos through serie are emptied.
                    this.comboCorrienteMaxRetirado.SelectedIndex = -1;
                    this.comboCorrienteMaxRetirado.Text = string.Empty;
                    this.datosProduccion.PdCorrienteMaxRetirado = string.Empty;

                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(5);
                }
                // Position 5 is validated on every path of the required branch.
                this.validateItemMedidorRetirado(5);
            }
        }
        // Valida errores en el campo TextBox de la lectura del medidor retirado cuando el campo pierde el foco.
        private void txtLecturaRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Not gated by campoRequeridoPorCliente; an empty box or stored reading resets
            // errorLecturaRetirado to 0 and shows the required message.
            if (this.txtLecturaRetirado.Text == string.Empty || this.datosProduccion.PdLecturaRetirado == string.Empty)
            {
                errorLecturaRetirado = 0;
                this.errorMessageLecturaRetirado.Text = "*Campo requerido";
            }
            // Only a changed reading is checked and reported; an unchanged one keeps its flag and
            // message as they were.
            if (this.datosProduccion.PdLecturaRetirado != this.txtLecturaRetirado.Text)
            {
                // Accepted shapes are numeric text or any text containing "/"; a lone "-" and
                // empty text go to the error branch.
                if (this.txtLecturaRetirado.Text != string.Empty && this.txtLecturaRetirado.Text != "-" && ( this.IsNumeric(this.txtLecturaRetirado.Text) || this.txtLecturaRetirado.Text.IndexOf("/") > (-1)))
                {
                    // Text with a slash skips the negative and programmed-reading checks entirely
                    // and is stored below as typed, trimmed.
                    if (this.txtLecturaRetirado.Text.IndexOf("/") < 0)
                    {
                        // Negative readings are rejected and cleared; since the box is then empty,
                        // the store step below is skipped.
                        if (double.Parse(this.txtLecturaRetirado.Text) < (0))
                        {
                            if (!this.loadInit) MessageBox.Show("La Lectura De Retiro ingresada es menor que 0. Ingrese un valor válido.", "Error");
                            this.txtLecturaRetirado.Text = string.Empty;
                            this.datosProduccion.PdLecturaRetirado = string.Empty;
                        }
                        else if (this.txtLectura.Text != string.Empty && this.IsNumeric(this.txtLectura.Text))
                        {
                            // The new reading is compared with txtLectura when that box holds a
                            // number. For example 1200 against 1500 shows the message and sets the
                            // flag, while 1500 against 1500 passes.
                            if (double.Parse(this.txtLecturaRetirado.Text) < double.Parse(this.txtLectura.Text))
                            {
                                if (!this.loadInit) MessageBox.Show("La Lectura De Retiro ingresada es menor que La Lectura de programación. Ingrese un valor válido.", "Error");
                                // The flag is set but the reading is still stored below; only the
                                // message and the error label mark it.
                                errorLecturaRetirado = 1;
                                // The error label shows the programmed reading from
                                // datosProgramacion, trimmed, or the required text when that
                                // reading is empty.
                                this.errorMessageLecturaRetirado.Text = !string.IsNullOrEmpty(this.datosProgramacion.ProgramacionLectura.Trim().ToString()) ? this.datosProgramacion.ProgramacionLectura.Trim().ToString() : "*Campo requerido";
                            }
                        }
                    }
                    // Stores any reading still in the box, including one lower than txtLectura and
                    // any text containing a slash.
                    if (this.txtLecturaRetirado.Text != string.Empty)
                    {
                        this.datosProduccion.PdLecturaRetirado = this.txtLecturaRetirado.Text.Trim().ToString();
                    }
                }
                else
                {
                    // Empty text, a lone "-" or text that is neither numeric nor contains a slash
                    // is cleared from box and stored value.
                    if (!this.loadInit) MessageBox.Show("Error en La Lectura De Retiro. Ingrese un valor válido.", "Error");
                    this.txtLecturaRetirado.Text = string.Empty;
                    this.datosProduccion.PdLecturaRetirado = string.Empty;
                }
                // Position 6 is validated only after a change.
                this.validateItemMedidorRetirado(6);
            }

        }
        /// <summary>
        /// Evento que fuerza a pasar a todos los campos de la pantalla(texbox).
        /// </summary>
        private void txtLecturaRetirado_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs before keyboard focus leaves the box. Non-empty text without a slash must pass
            // both ValidDecimal and CountIntsOrPoint with 4 and 9; text with a slash and an empty
            // box always let focus go.
            if (txtLecturaRetirado.Text != string.Empty && txtLecturaRetirado.Text.IndexOf("/") < 0 && (!this.ValidDecimal(txtLecturaRetirado.Text) || !this.CountIntsOrPoint(txtLecturaRetirado.Text, 4, 9)))
            {
                if (!this.loadInit) MessageBox.Show("Solo se permite el ingreso hasta 9 enteros, un punto y 4 decimales.");
                // Marking the event handled cancels the focus change, so the user stays in the box
                // until the reading fits; the message is suppressed during loadInit, but focus is
                // still held.
                e.Handled = true;
            }
        }
        /// <summary>
        /// Valida errores en el combo Hilos/Amperios/Vatios/Medida del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboHilosRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped when the client does not require the field.
            if (campoRequeridoPorCliente)
            {
                if (this.comboHilosRetirado.Text == string.Empty || this.datosProduccion.PdHilosRetirado == string.Empty)
                {
                    this.errorMessageHilosRetirado.Text = "*Campo requerido";
                }
                if (this.comboHilosRetirado.SelectedIndex > -1)
                {
                    if (this.datosProduccion.PdHilosRetirado != this.comboHilosRetirado.Text)
                    {
                        // Limpiar with 7 empties fase, clase and serie.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(7);
                        // The maximum is not required here, since a minimum without a maximum list
                        // loads hilos directly.
                        if (this.comboMarcaRetirado.SelectedIndex > -1
                            && this.comboModeloRetirado.SelectedIndex > -1
                                && this.comboCorrienteMinRetirado.SelectedIndex > -1
                                    && this.comboHilosRetirado.SelectedIndex > -1)
                        {
                            // CorrienteMax is read from the combo text and can be empty when no
                            // maximum exists; HilosId must be an int.
                            var datos = new DigitationContrasteModel
                            {
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue,
                                CorrienteMin = this.comboCorrienteMinRetirado.Text.ToString(),
                                CorrienteMax = this.comboCorrienteMaxRetirado.Text.ToString(),
                                Hilos = this.comboHilosRetirado.Text.ToString(),
                                HilosId = (int)this.comboHilosRetirado.SelectedValue
                            };
                            // Success means a non-null result with Id above 0.
                            var DatosResponse = myRepository.validateHilos(datos);
                            //si se obtiene datos de hilos de base de datos.
                            if (DatosResponse != null && DatosResponse.Id > (0))
                            {
                                this.datosProduccion.PdHilosRetirado = DatosResponse.Hilos.ToString();

                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // In this mode the fase list comes from the repository, requested
                                // with the selected hilos and the earlier values.
                                DatosResponse2 = myRepository.GetByFase(datos);
                                //si hay información del combo.
                                if (DatosResponse2 != null)
                                {
                                    //se muestra la información en el combo.
                                    this.comboFaseRetirado.ItemsSource = DatosResponse2;
                                }
                            }
                            else
                            {
                                // A rejected hilos value is wiped from combo and stored value.
                                MessageBox.Show("Número De Hilos no existe o es incorrecto.", "Error");
                                this.comboHilosRetirado.SelectedIndex = -1;
                                this.comboHilosRetirado.Text = string.Empty;
                                this.datosProduccion.PdHilosRetirado = string.Empty;
                            }
                        }
                        else
                        {
                            // Reached when marca, modelo, minimum or hilos lacks a selection.
                            if (!this.loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor, previos a este campo, no ha sido ingresado.", "Alerta");
                            this.comboHilosRetirado.SelectedIndex = -1;
                            this.comboHilosRetirado.Text = string.Empty;
                            this.datosProduccion.PdHilosRetirado = string.Empty;
                        }
                    }
                }
                else
                {
                    // No hilos selected: the value is dropped and, outside loadInit, fase, clase
                    // and serie are emptied.
                    this.comboHilosRetirado.SelectedIndex = -1;
                    this.comboHilosRetirado.Text = string.Empty;
                    this.datosProduccion.PdHilosRetirado = string.Empty;

                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(7);
                }
                // Position 7 is validated on every path of the required branch.
                this.validateItemMedidorRetirado(7);
            }
        }
        // Valida errores en el campo TextBox del Año de Fabricación del medidor retirado cuando el campo pierde el foco. 
        private void txtAnioFabricacionRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Only validated when the client requires it; otherwise the box is left unchecked.
            if (campoRequeridoPorCliente)
            {
                // The flag starts at 0 on each focus loss and becomes 1 for an empty box or stored
                // year and for each rejection below.
                noCoincideAñoRetirado = 0;
                if (this.txtAnioFabricacionRetirado.Text == string.Empty || this.datosProduccion.PdAnioFabricacionRetirado == string.Empty)
                {
                    noCoincideAñoRetirado = 1;
                    this.errorMessageAñoRetirado.Text = "*Campo requerido";
                }
                // Entered when box and stored year are both empty, or when they differ; a typed
                // year equal to the stored one only reaches the validation call at the end.
                if (this.txtAnioFabricacionRetirado.Text == string.Empty && this.datosProduccion.PdAnioFabricacionRetirado == string.Empty ||
                   this.datosProduccion.PdAnioFabricacionRetirado != this.txtAnioFabricacionRetirado.Text)
                {
                    // "NT" and "-" pass without range checks and without being stored here, so the
                    // stored year keeps its previous value for them.
                    if (this.txtAnioFabricacionRetirado.Text != string.Empty && this.txtAnioFabricacionRetirado.Text != "NT" && this.txtAnioFabricacionRetirado.Text != "-")
                    {
                        // The accepted range is 1950 to the current year, both inclusive. Text that
                        // is not a whole number gets the first message. Each rejection calls
                        // validateItemMedidorRetirado(8) itself, because the return skips the call
                        // at the end.
                        if (!int.TryParse(this.txtAnioFabricacionRetirado.Text, out int anioFabricacion) || anioFabricacion < 1950)
                        {
                            MessageBox.Show("El Año De Fabricación del medidor retirado es menor que 1950. Ingrese un valor válido.", "Error");
                            this.txtAnioFabricacionRetirado.Text = string.Empty;
                            this.datosProduccion.PdAnioFabricacionRetirado = string.Empty;
                            noCoincideAñoRetirado = 1;
                            this.validateItemMedidorRetirado(8);
                            return;
                        }
                        // The current year comes from today's date as a four-digit number; a year
                        // one above it is rejected with the second message.
                        if (anioFabricacion > int.Parse(DateTime.Today.ToString("yyyy")))
                        {
                            MessageBox.Show("El Año De Fabricación del medidor retirado es mayor que el año actual. Ingrese un valor válido.", "Error");
                            this.txtAnioFabricacionRetirado.Text = string.Empty;
                            this.datosProduccion.PdAnioFabricacionRetirado = string.Empty;
                            noCoincideAñoRetirado = 1;
                            this.validateItemMedidorRetirado(8);
                            return;
                        }
                        // Years from 1950 up to the current year are stored trimmed, for example
                        // "1998".
                        this.datosProduccion.PdAnioFabricacionRetirado = this.txtAnioFabricacionRetirado.Text.Trim().ToString();
                    }
                    // An empty box always empties the stored year; outside loadInit it also sets
                    // the flag.
                    if (this.txtAnioFabricacionRetirado.Text == string.Empty)
                    {
                        if (!this.loadInit)
                        {
                            this.txtAnioFabricacionRetirado.Text = string.Empty;
                            this.datosProduccion.PdAnioFabricacionRetirado = string.Empty;
                            noCoincideAñoRetirado = 1;
                        }
                        this.datosProduccion.PdAnioFabricacionRetirado = string.Empty;
                    }
                }
                // Position 8 is validated for accepted, empty, "NT" and "-" values; rejections
                // have called it already.
                this.validateItemMedidorRetirado(8);
            }
        }
        /// <summary>
        /// Evento que toma las teclas y funciones del campo AñoFabricaicon.
        /// </summary>
        private void txtAnioFabricacionRetirado_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs before typed text enters the box. When the box holds exactly "NT", box and
            // stored year are emptied and position 8 is validated; the event is left unhandled, so
            // the typed character is then inserted into the empty box, replacing "NT".
            if (this.txtAnioFabricacionRetirado.Text == "NT")
            {
                this.txtAnioFabricacionRetirado.Text = string.Empty;
                this.datosProduccion.PdAnioFabricacionRetirado = string.Empty;
                this.validateItemMedidorRetirado(8);
                return;
            }
        }
        /// <summary>
        /// Valida errores en el combo Fase del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboFaseRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Not gated by campoRequeridoPorCliente: the non-required branch below stores the text
            // of the fixed list filled by the brand handler.
            if (this.comboFaseRetirado.SelectedIndex > -1)
            {
                if (this.datosProduccion.PdFaseRetirado != this.comboFaseRetirado.Text)
                {
                    // Limpiar with 9 empties clase and serie only.
                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(9);
                    // The stored fase is emptied before the lookup, so any path that does not
                    // reach a successful validation leaves it empty.
                    this.datosProduccion.PdFaseRetirado = string.Empty;
                    
                    // Serie is reset here even during loadInit, which Limpiar alone would skip.
                    this.txtSerieRetirado.Text = string.Empty;
                    this.datosProduccion.PdSerieRetirado = string.Empty;

                    if (campoRequeridoPorCliente)
                    {
                        // When marca, modelo, minimum or hilos lacks a selection, no message is
                        // shown and the stored fase stays empty.
                        if (this.comboMarcaRetirado.SelectedIndex > -1
                        && this.comboModeloRetirado.SelectedIndex > -1
                            && this.comboCorrienteMinRetirado.SelectedIndex > -1
                                && this.comboHilosRetirado.SelectedIndex > -1)
                        {
                            // FaseId is cast to int from SelectedValue; in this mode the fase
                            // items come from GetByFase.
                            var datos = new DigitationContrasteModel
                            {
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue,
                                CorrienteMin = this.comboCorrienteMinRetirado.Text.ToString(),
                                CorrienteMax = this.comboCorrienteMaxRetirado.Text.ToString(),
                                HilosId = (int)this.comboHilosRetirado.SelectedValue,
                                Fase = this.comboFaseRetirado.Text.ToString(),
                                FaseId = (int)this.comboFaseRetirado.SelectedValue
                            };

                            // Success means a non-null result with Id above 0.
                            var DatosResponse = myRepository.validateFase(datos);
                            //si se obtiene datos de fase de base de datos.
                            if (DatosResponse != null && DatosResponse.Id > (0))
                            {
                                this.datosProduccion.PdFaseRetirado = DatosResponse.Fase.ToString();

                                ObservableCollection<DigitationContrasteModel> DatosResponse2;
                                // The clase list is loaded from the same request object.
                                DatosResponse2 = myRepository.GetByClase(datos);
                                //si hay información del combo.
                                if (DatosResponse2 != null)
                                {
                                    //se muestra la información en el combo.
                                    this.comboClaseRetirado.ItemsSource = DatosResponse2;
                                }
                            }
                            else
                            {
                                // A rejected fase is wiped from combo and stored value.
                                MessageBox.Show("Fase no existe o es incorrecto.", "Error");
                                this.comboFaseRetirado.SelectedIndex = -1;
                                this.comboFaseRetirado.Text = string.Empty;
                                this.datosProduccion.PdFaseRetirado = string.Empty;
                            }
                        }
                    }
                    else
                    {
                        // Non-required mode: a visible fase combo has its text, as shown, stored
                        // without a repository check.
                        if(comboFaseRetirado.Visibility == Visibility.Visible)
                        {
                            this.datosProduccion.PdFaseRetirado = this.comboFaseRetirado.Text.ToString();
                        }
                        else
                        {
                            // A hidden fase combo in this mode is treated as missing earlier data
                            // and cleared.
                            if (!this.loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor retirado, previos a este campo, no ha sido ingresado.", "Error");
                            this.comboFaseRetirado.SelectedIndex = -1;
                            this.comboFaseRetirado.Text = string.Empty;
                            this.datosProduccion.PdFaseRetirado = string.Empty;
                        }
                    }
                }
            }
            else
            {
                // No fase selected: the value is dropped and, outside loadInit, clase and serie
                // are emptied.
                this.comboFaseRetirado.SelectedIndex = -1;
                this.comboFaseRetirado.Text = string.Empty;
                this.datosProduccion.PdFaseRetirado = string.Empty;
                if (!this.loadInit) LimpiarCamposItemMedidorRetirado(9);
            }
            // Position 9 is validated on every path, in both modes.
            this.validateItemMedidorRetirado(9);
        }
        /// <summary>
        /// Valida errores en el combo clase del medidor retirado cuando el combo pierde el foco.
        /// En caso que sea opcional, se evita que el passlost haga cualquier cosa.
        /// </summary>
        private void comboClaseRetirado_LostFocus(object sender, RoutedEventArgs e)
        {
            // Skipped when the client does not require the field.
            if (campoRequeridoPorCliente)
            {
                if (this.comboClaseRetirado.Text == string.Empty || this.datosProduccion.PdClaseRetirado == string.Empty)
                {
                    this.errorMessageClaseRetirado.Text = "*Campo requerido";
                }
                if (this.comboClaseRetirado.SelectedIndex > -1)
                {
                    if (this.datosProduccion.PdClaseRetirado != this.comboClaseRetirado.Text)
                    {
                        // Limpiar with 10 empties only serie.
                        if (!this.loadInit) LimpiarCamposItemMedidorRetirado(10);
                        // Every earlier combo except corriente max must be selected.
                        if (this.comboMarcaRetirado.SelectedIndex > -1
                            && this.comboModeloRetirado.SelectedIndex > -1
                                && this.comboCorrienteMinRetirado.SelectedIndex > -1
                                    && this.comboHilosRetirado.SelectedIndex > -1
                                         && this.comboFaseRetirado.SelectedIndex > -1
                                             && this.comboClaseRetirado.SelectedIndex > -1)
                        {
                            // FaseId and HilosId are cast from SelectedValue and must be ints; the
                            // maximum travels as text and may be empty.
                            var datos = new DigitationContrasteModel
                            {
                                ModeloId = (int)this.comboModeloRetirado.SelectedValue,
                                CorrienteMin = this.comboCorrienteMinRetirado.Text.ToString(),
                                CorrienteMax = this.comboCorrienteMaxRetirado.Text.ToString(),
                                HilosId = (int)this.comboHilosRetirado.SelectedValue,
                                FaseId = (int)this.comboFaseRetirado.SelectedValue,
                                Clase = this.comboClaseRetirado.Text.ToString()
                            };

                            // Success means a non-null result with Id above 0.
                            var DatosResponse = myRepository.validateClase(datos);
                            //si se obtiene datos de clase de base de datos.
                            if (DatosResponse != null && DatosResponse.Id > (0))
                            {
                                // Clase is the last combo of the chain, so no further list is
                                // loaded.
                                this.datosProduccion.PdClaseRetirado = DatosResponse.Clase.ToString();
                            }
                            else
                            {
                                // A rejected clase is wiped from combo and stored value.
                                MessageBox.Show("Clase del medidor retirado no existe o es incorrecto.", "Error");
                                this.comboClaseRetirado.SelectedIndex = -1;
                                this.comboClaseRetirado.Text = string.Empty;
                                this.datosProduccion.PdClaseRetirado = string.Empty;
                            }
                        }
                        else
                        {
                            // Reached when any earlier combo other than the maximum has no
                            // selection.
                            if (!this.loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor retirado, previos a este campo, no ha sido ingresado.", "Alerta");
                            this.comboClaseRetirado.SelectedIndex = -1;
                            this.comboClaseRetirado.Text = string.Empty;
                            this.datosProduccion.PdClaseRetirado = string.Empty;
                        }
                    }
                }
                else
                {
                    // No clase selected: the value is dropped and, outside loadInit, serie is
                    // emptied.
                    this.comboClaseRetirado.SelectedIndex = -1;
                    this.comboClaseRetirado.Text = string.Empty;
                    this.datosProduccion.PdClaseRetirado = string.Empty;
                    if (!this.loadInit) LimpiarCamposItemMedidorRetirado(10);
                }
                // Position 10 is validated on every path of the required branch.
                this.validateItemMedidorRetirado(10);
            }
        }
        #endregion
    }
}
