/*
 * Keeps part of a contrast-registration window's form in step with its datosProduccion model: a
 * start/end time check, the meter-box fields and a chain of installed-meter fields. Each LostFocus
 * handler copies a control's value into datosProduccion when it changed. When the value is missing
 * or rejected, the handler empties that field or the fields that depend on it, then calls a
 * validate method that shows or hides error messages by field number. The installed-meter fields
 * form a chain (Marca, Modelo, corriente mínima, then corriente máxima or hilos): each accepted
 * value is checked through myRepository and fills the next combo's items, while clearing by number
 * empties the later links. Two shared flags steer this: loadInit turns off clearing, validation
 * and most message boxes while it is set, and campoRequeridoPorCliente, set from IdCliente by
 * validarCamposRequeridos, decides which handlers act at all, so it only affects events raised
 * after that method runs.
 */
using SyteZo.Core;
using SyteZo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Interaction logic for DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Checks the start and end times held in datosProduccion: each must contain a colon and a
        /// filled hour and minute, and the span between them must be from 14 to 120 minutes. A time
        /// that fails is emptied both in its text box and in datosProduccion and
        /// validateItemUsuario is called; the span checks also show a message box and return early.
        /// </summary>
        public void validAvanceHoras()
        {
            // Both times must be present before any check runs, so a start time alone is left
            // untouched until an end time exists.
            if (!string.IsNullOrWhiteSpace(datosProduccion.PdHoraInicio) && !string.IsNullOrWhiteSpace(datosProduccion.PdHoraFin) && datosProduccion.PdHoraInicio != Constants.EmptyString && datosProduccion.PdHoraFin != Constants.EmptyString)
            {
                // Hora inicio
                string horaInicio = datosProduccion.PdHoraInicio;

                // The colon test guards the Split further down: the later replacement only adds
                // colons, so with one already present the split always yields an hour part and a
                // minute part and horas1[1] can be read.
                var indexH = horaInicio.IndexOf(":");
                if (indexH < 0)
                {
                    // Without a colon the start time cannot be split, so it is emptied in both
                    // places and the end time is not examined.
                    txtHoraInicio.Text = Constants.EmptyString;
                    datosProduccion.PdHoraInicio = Constants.EmptyString;
                    validateItemUsuario(7);
                }
                else
                {
                    // Hora fin
                    string horaFin = datosProduccion.PdHoraFin;

                    var indexHF = horaFin.IndexOf(":");
                    if (indexHF < 0)
                    {
                        // Same rule for the end time, reached only when the start time has a
                        // colon.
                        txtHoraFin.Text = Constants.EmptyString;
                        datosProduccion.PdHoraFin = Constants.EmptyString;
                        validateItemUsuario(8);
                    }
                    else
                    {
                        // Backslashes, hyphens and dots are turned into colons, so "08.30",
                        // "08-30" and "08\30" all split like "08:30".
                        Regex regex1 = new Regex(@"(\\|-|\.)");
                        var replacementH1 = regex1.Replace(datosProduccion.PdHoraInicio, ":");

                        // Only the first two parts are used; "08:30:15" is read as hour 08 and
                        // minute 30, and the rest is dropped.
                        string[] horas1 = replacementH1.Split(':');
                        var inicioHora = horas1[0].Trim().ToString();
                        var inicioMinuto = horas1[1].Trim().ToString();

                        // A part that is exactly two underscores after trimming is taken as an
                        // unfilled hour or minute, and the start time is emptied without a message
                        // box.
                        if (inicioHora.ToString() == "__" || inicioMinuto.ToString() == "__")
                        {
                            txtHoraInicio.Text = Constants.EmptyString;
                            datosProduccion.PdHoraInicio = Constants.EmptyString;
                            validateItemUsuario(8);

                        }
                        else
                        {

                            // Underscores, dots and backslashes left inside a part are stripped,
                            // so a partly typed "8_" becomes "8". A part that is still not digits
                            // after this, such as an empty one, skips the checks below.
                            Regex regex12 = new Regex(@"(\\|_|\.)");
                            inicioHora = regex12.Replace(inicioHora.ToString(), Constants.EmptyString);
                            inicioMinuto = regex12.Replace(inicioMinuto.ToString(), Constants.EmptyString);

                            // The end time goes through the same colon normalisation and split;
                            // its colon was already checked above.
                            var replacementH2 = regex1.Replace(datosProduccion.PdHoraFin, ":");

                            string[] horas2 = replacementH2.Split(':');
                            var horaFiN = horas2[0].Trim().ToString();
                            var horaFiM = horas2[1].Trim().ToString();


                            // Same unfilled-part test as for the start time, emptying only the end
                            // time.
                            if (horaFiN.ToString() == "__" || horaFiM.ToString() == "__")
                            {
                                txtHoraFin.Text = Constants.EmptyString;
                                datosProduccion.PdHoraFin = Constants.EmptyString;
                                validateItemUsuario(8);

                            }
                            else
                            {
                                horaFiN = regex12.Replace(horaFiN.ToString(), Constants.EmptyString);
                                horaFiM = regex12.Replace(horaFiM.ToString(), Constants.EmptyString);

                                // All four parts must parse as non-negative integers; if any does
                                // not, for example a part left empty after stripping, the method
                                // ends silently and both times keep their text.
                                if (int.TryParse(horaFiN, out int finH) && finH >= 0 && int.TryParse(inicioHora, out int iniH) && iniH >= 0 && int.TryParse(horaFiM, out int finM) && finM >= 0 && int.TryParse(inicioMinuto, out int iniM) && iniM >= 0)
                                {
                                    //Controlar que la diferencia de horas no sea mayor a 120 min o menos que 14 min

                                    string horaInic = datosProduccion.PdFechaContraste + Constants.SpaceString + inicioHora + ":" + inicioMinuto + ":00";
                                    // The date and the cleaned hour and minute parts are joined
                                    // and parsed with the current culture, so
                                    // PdFechaContraste and the times must be in a format that
                                    // culture accepts. Both sides share the date and get ":00"
                                    // seconds, so the difference is a whole number of minutes.
                                    DateTime horaI = DateTime.Parse(horaInic);

                                    // The end is built on the same PdFechaContraste, so a span
                                    // that crosses midnight comes out negative: 23:50 to 00:10
                                    // gives -1420 minutes.
                                    string horaFi = datosProduccion.PdFechaContraste + Constants.SpaceString + horaFiN + ":" + horaFiM + ":00";
                                    DateTime horaF = DateTime.Parse(horaFi);

                                    // Subtracting gives a TimeSpan whose TotalMinutes is whole
                                    // here because both sides have zero seconds, so its text holds
                                    // no decimal part for the int.Parse calls below. Example:
                                    // 08:15 to 09:00 gives 45, which passes.
                                    var horaResta = (horaF - horaI);
                                    var HoraResta = horaResta.TotalMinutes;
                                    // Any span under 14 minutes fails here, including a negative
                                    // one when the end is earlier than the start: 10:00 to 09:30
                                    // gives -30 and shows the minimum message. Only the end time
                                    // is cleared.
                                    if (int.Parse(HoraResta.ToString()) < 14)
                                    {
                                        MessageBox.Show("El tiempo transcurrido de Inicio a Fin de la verificación es menor al mínimo de 14 minutos.", "Error");
                                        txtHoraFin.Text = Constants.EmptyString;
                                        datosProduccion.PdHoraFin = Constants.EmptyString;
                                        validateItemUsuario(8);
                                        // Returning stops before the later checks, so a single
                                        // failure shows a single message.
                                        return;
                                    }

                                    // Spans over 120 minutes fail here, for example 08:00 to 10:30
                                    // gives 150; a span of exactly 14 or exactly 120 passes both
                                    // checks.
                                    if (int.Parse(HoraResta.ToString()) > 120)
                                    {
                                        MessageBox.Show("El tiempo transcurrido de Inicio a Fin de la verificación es mayor al máximo de 120 minutos.", "Error");
                                        txtHoraFin.Text = Constants.EmptyString;
                                        datosProduccion.PdHoraFin = Constants.EmptyString;
                                        validateItemUsuario(8);
                                        return;
                                    }


                                    //Controlar que la hora final no sea menor que la inicial
                                    if (int.Parse(horaFiN.ToString()) < int.Parse(inicioHora.ToString()))
                                    {
                                        MessageBox.Show("La hora final no puede ser menor a la inicial.", "Error");
                                        txtHoraFin.Text = Constants.EmptyString;
                                        datosProduccion.PdHoraFin = Constants.EmptyString;
                                        validateItemUsuario(8);
                                        return;
                                    }

                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the error message of the combo named by campo when that combo has no selection,
        /// and hides the message of every other combo in this group, whatever their state. Numbers
        /// 1, 2, 3 and 5 map to the four combos checked below; there is no check for 4, so a call
        /// with 4 hides all four messages. Does nothing while loadInit is set.
        /// </summary>
        private void validateItemCajaPortamedidor(int campo)
        {
            if (!loadInit)
            {
                // Example: campo 1 with comboUbicacionCajaPortamedidor unselected shows this
                // message, and the later branches hide the other three messages even if those
                // combos are also empty.
                if (this.comboUbicacionCajaPortamedidor.SelectedIndex < 0 && campo == 1)
                {
                    errorMessageUbicacionCajaPortamedidor.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageUbicacionCajaPortamedidor.Visibility = Visibility.Hidden;
                }

                if (this.comboEstadoCajaPortamedidor.SelectedIndex < 0 && campo == 2)
                {
                    errorMessageEstadoCajaPortamedidor.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageEstadoCajaPortamedidor.Visibility = Visibility.Hidden;
                }

                if (this.comboTipoCajaPortamedidor.SelectedIndex < 0 && campo == 3)
                {
                    errorMessageTipoCajaPortamedidor.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageTipoCajaPortamedidor.Visibility = Visibility.Hidden;
                }

                if (this.comboProteccionCajaPortamedidor.SelectedIndex < 0 && campo == 5)
                {
                    errorMessageProteccionCajaPortamedidor.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageProteccionCajaPortamedidor.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Empties one meter-box field, chosen by campo with the same numbering as
        /// validateItemCajaPortamedidor, in both the control and datosProduccion. For the combos
        /// ItemsSource is released too; the fixed items PanelInicial adds stay in the list.
        /// Skipped while loadInit is set.
        /// </summary>
        private void LimpiarCamposItemCajaPortamedidor(int campo)
        {
            if (!loadInit)
            {
                if (campo == 1)
                {
                    // ItemsSource is released before SelectedIndex and Text are reset, which
                    // leaves an editable combo with no selection and no typed text.
                    this.comboUbicacionCajaPortamedidor.ItemsSource = null;

                    this.comboUbicacionCajaPortamedidor.SelectedIndex = -1;
                    this.comboUbicacionCajaPortamedidor.Text = Constants.EmptyString;

                    datosProduccion.PdUbicacionCajaPortamedidor = Constants.EmptyString;

                }

                if (campo == 2)
                {

                    this.comboEstadoCajaPortamedidor.ItemsSource = null;

                    this.comboEstadoCajaPortamedidor.SelectedIndex = -1;
                    this.comboEstadoCajaPortamedidor.Text = Constants.EmptyString;

                    datosProduccion.PdEstadoCajaPortamedidor = Constants.EmptyString;

                }

                if (campo == 3)
                {
                    this.comboTipoCajaPortamedidor.ItemsSource = null;

                    this.comboTipoCajaPortamedidor.SelectedIndex = -1;
                    this.comboTipoCajaPortamedidor.Text = Constants.EmptyString;

                    datosProduccion.PdTipoCajaPortamedidor = Constants.EmptyString;

                }

                // Campo 4 is the only text box in this group, so only its Text and
                // PdPrecintoCajaPortamedidor are reset and there is no ItemsSource to release.
                if (campo == 4)
                {
                    this.txtPrecintoCajaPortamedidor.Text = Constants.EmptyString;

                    datosProduccion.PdPrecintoCajaPortamedidor = Constants.EmptyString;

                }

                if (campo == 5)
                {

                    this.comboProteccionCajaPortamedidor.ItemsSource = null;

                    this.comboProteccionCajaPortamedidor.SelectedIndex = -1;
                    this.comboProteccionCajaPortamedidor.Text = Constants.EmptyString;

                    datosProduccion.PdProteccionCajaPortamedidor = Constants.EmptyString;

                }
            }
        }


        /// <summary>
        /// Acts only when campoRequeridoPorCliente is set. A selected item is copied as the combo's
        /// Text into PdUbicacionCajaPortamedidor; with no selection the field is emptied through
        /// LimpiarCamposItemCajaPortamedidor(1). Validation of field 1 runs in both cases.
        /// </summary>
        private void comboUbicacionCajaPortamedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboUbicacionCajaPortamedidor.SelectedIndex > -1)
                {
                    // Writing only on change leaves datosProduccion untouched when focus leaves
                    // without an edit.
                    if (datosProduccion.PdUbicacionCajaPortamedidor != comboUbicacionCajaPortamedidor.Text)
                    {
                        datosProduccion.PdUbicacionCajaPortamedidor = comboUbicacionCajaPortamedidor.Text;
                    }


                }
                else
                {
                    // Clearing goes through the shared method so the combo and the model field are
                    // emptied together, except while loadInit is set.
                    LimpiarCamposItemCajaPortamedidor(1);

                }

                // Runs after the model update, so an empty combo shows its message and the other
                // three in the group are hidden.
                this.validateItemCajaPortamedidor(1);
            }

        }
        /// <summary>
        /// Same flow as the ubicación handler, for comboEstadoCajaPortamedidor,
        /// PdEstadoCajaPortamedidor and field 2.
        /// </summary>
        private void comboEstadoCajaPortamedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboEstadoCajaPortamedidor.SelectedIndex > -1)
                {
                    if (datosProduccion.PdEstadoCajaPortamedidor != comboEstadoCajaPortamedidor.Text)
                    {
                        datosProduccion.PdEstadoCajaPortamedidor = comboEstadoCajaPortamedidor.Text;
                    }


                }
                else
                {
                    LimpiarCamposItemCajaPortamedidor(2);

                }

                this.validateItemCajaPortamedidor(2);
            }

        }
        /// <summary>
        /// Same flow for comboTipoCajaPortamedidor, PdTipoCajaPortamedidor and field 3.
        /// </summary>
        private void comboTipoCajaPortamedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboTipoCajaPortamedidor.SelectedIndex > -1)
                {
                    if (datosProduccion.PdTipoCajaPortamedidor != comboTipoCajaPortamedidor.Text)
                    {
                        datosProduccion.PdTipoCajaPortamedidor = comboTipoCajaPortamedidor.Text;
                    }


                }
                else
                {
                    LimpiarCamposItemCajaPortamedidor(3);

                }

                this.validateItemCajaPortamedidor(3);
            }

        }
        /// <summary>
        /// The seal text box counts as filled when it has any characters, spaces included, and is
        /// stored untrimmed; an empty box empties PdPrecintoCajaPortamedidor through field 4.
        /// </summary>
        private void txtPrecintoCajaPortamedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (txtPrecintoCajaPortamedidor.Text.Length > 0)
                {
                    if (datosProduccion.PdPrecintoCajaPortamedidor != txtPrecintoCajaPortamedidor.Text)
                    {
                        datosProduccion.PdPrecintoCajaPortamedidor = txtPrecintoCajaPortamedidor.Text;
                    }


                }
                else
                {
                    LimpiarCamposItemCajaPortamedidor(4);

                }

                // With campo 4 the validate call hides all four combo messages of this group and
                // shows none.
                this.validateItemCajaPortamedidor(4);
            }

        }
        /// <summary>
        /// Same flow for comboProteccionCajaPortamedidor, PdProteccionCajaPortamedidor and field 5.
        /// </summary>
        private void comboProteccionCajaPortamedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboProteccionCajaPortamedidor.SelectedIndex > -1)
                {
                    if (datosProduccion.PdProteccionCajaPortamedidor != comboProteccionCajaPortamedidor.Text)
                    {
                        datosProduccion.PdProteccionCajaPortamedidor = comboProteccionCajaPortamedidor.Text;
                    }


                }
                else
                {
                    LimpiarCamposItemCajaPortamedidor(5);

                }

                this.validateItemCajaPortamedidor(5);
            }

        }

        /// <summary>
        /// Shows or hides each installed-meter error message by field number, cumulatively: message
        /// n can show only when campo is at least n. Validating a field therefore also flags every
        /// earlier field that is still empty or marked as mismatched, and hides the messages of all
        /// later fields. Order: 1 Marca, 2 Modelo, 3 Tension, 4 CorrienteMin, 5 CorrienteMax, 6
        /// Lectura, 7 Hilos, 8 Año, 9 Fase, 10 Clase, 11 Serie. Example: campo 4 with a brand but
        /// no model shows the Modelo message, checks Tension and CorrienteMin, and hides messages 5
        /// to 11.
        /// </summary>
        private void validateItemMedidorInstalado(int campo)
        {
            if (!loadInit)
            {
                // Marca also counts as failing when noCoincideMarcaInstalado is 1, even with an
                // item selected.
                if ((this.comboMarcaInstalado.SelectedIndex < 0 || noCoincideMarcaInstalado == 1) && campo >= 1)
                {
                    errorMessageMarcaInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageMarcaInstalado.Visibility = Visibility.Hidden;
                }

                if (this.comboModeloInstalado.SelectedIndex < 0 && campo >= 2)
                {
                    errorMessageModeloInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageModeloInstalado.Visibility = Visibility.Hidden;
                }

                if (this.txtTensionInstalado.Text.Length == 0 && campo >= 3)
                {
                    errorMessageTensionInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageTensionInstalado.Visibility = Visibility.Hidden;
                }

                if (this.comboCorrienteMinInstalado.SelectedIndex < 0 && campo >= 4)
                {
                    errorMessageCorrienteMinInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageCorrienteMinInstalado.Visibility = Visibility.Hidden;
                }

                // CorrienteMax is only required when its combo holds items; the corriente mínima
                // handler empties that combo when the repository returns no maximum values, which
                // keeps this message hidden.
                if (this.comboCorrienteMaxInstalado.Items.Count > 0 && this.comboCorrienteMaxInstalado.SelectedIndex < 0 && campo >= 5)
                {
                    errorMessageCorrienteMaxInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageCorrienteMaxInstalado.Visibility = Visibility.Hidden;
                }

                // Lectura is checked only while campoLecturaInstalado is visible, which
                // validarCamposRequeridos collapses for client 2; a filled reading still fails
                // while errorLecturaInstalado is 1.
                if (this.campoLecturaInstalado.Visibility == Visibility.Visible && (this.txtLecturaInstalado.Text.Length == 0 || (this.txtLecturaInstalado.Text.Length > 0 && errorLecturaInstalado == 1)) && campo >= 6)
                {
                    errorMessageLecturaInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageLecturaInstalado.Visibility = Visibility.Hidden;
                }

                if (this.comboHilosInstalado.SelectedIndex < 0 && campo >= 7)
                {
                    errorMessageHilosInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageHilosInstalado.Visibility = Visibility.Hidden;
                }

                // Año fails when empty or when noCoincideAñoInstalado is 1.
                if ((this.txtAnioFabricacionInstalado.Text.Length == 0 || noCoincideAñoInstalado == 1) && campo >= 8)
                {
                    errorMessageAñoInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageAñoInstalado.Visibility = Visibility.Hidden;
                }

                if (this.comboFaseInstalado.SelectedIndex < 0 && (campo >= 9))
                {
                    errorMessageFaseInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageFaseInstalado.Visibility = Visibility.Hidden;
                }

                if (this.comboClaseInstalado.SelectedIndex < 0 && (campo >= 10))
                {
                    errorMessageClaseInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageClaseInstalado.Visibility = Visibility.Hidden;
                }

                // Serie follows the same rule with noCoincideSerieInstalado.
                if ((this.txtSerieInstalado.Text.Length == 0 || noCoincideSerieInstalado == 1) && campo >= 11)
                {
                    errorMessageSerieInstalado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageSerieInstalado.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Empties every installed-meter field whose number is greater than campo, so a change to
        /// one link of the chain drops the values derived from it. Only fields 2, 4, 5, 7, 9, 10
        /// and 11 are handled; Marca, Tension, Lectura and Año are not emptied here. Combos lose
        /// their ItemsSource as well as their selection and text, and the matching datosProduccion
        /// field is emptied. Does nothing while loadInit is set.
        /// </summary>
        private void LimpiarCamposItemMedidorInstalado(int campo)
        {
            if (!loadInit)
            {
                // Example: campo 1 clears Modelo and every later handled field; campo 4 leaves
                // Modelo and clears 5, 7, 9, 10 and 11; campo 11 clears nothing.
                if (2 > campo)
                {
                    this.comboModeloInstalado.ItemsSource = null;

                    this.comboModeloInstalado.SelectedIndex = -1;

                    this.comboModeloInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdModeloInstalado = Constants.EmptyString;
                }

                if (4 > campo)
                {

                    this.comboCorrienteMinInstalado.ItemsSource = null;
                    this.comboCorrienteMinInstalado.SelectedIndex = -1;

                    this.comboCorrienteMinInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdCorrienteMinInstalado = Constants.EmptyString;
                }

                if (5 > campo)
                {
                    this.comboCorrienteMaxInstalado.ItemsSource = null;
                    this.comboCorrienteMaxInstalado.SelectedIndex = -1;
                    this.comboCorrienteMaxInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdCorrienteMaxInstalado = Constants.EmptyString;
                }

                if (7 > campo)
                {
                    this.comboHilosInstalado.ItemsSource = null;
                    this.comboHilosInstalado.SelectedIndex = -1;
                    this.comboHilosInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdHilosInstalado = Constants.EmptyString;
                }

                if (9 > campo)
                {
                    this.comboFaseInstalado.ItemsSource = null;
                    this.comboFaseInstalado.SelectedIndex = -1;
                    this.comboFaseInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdFaseInstalado = Constants.EmptyString;
                }

                if (10 > campo)
                {
                    this.comboClaseInstalado.ItemsSource = null;
                    this.comboClaseInstalado.SelectedIndex = -1;
                    this.comboClaseInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdClaseInstalado = Constants.EmptyString;
                }

                if (11 > campo)
                {
                    this.txtSerieInstalado.Text = Constants.EmptyString;

                    // Serie also empties PdSerieIdInstalado, so the stored id is dropped along
                    // with the serial text.
                    datosProduccion.PdSerieInstalado = Constants.EmptyString;
                    datosProduccion.PdSerieIdInstalado = Constants.EmptyString;
                }
            }
        }


        /// <summary>
        /// Sets campoRequeridoPorCliente from IdCliente and adjusts the form to match. Every client
        /// other than 2 turns the flag on and collapses ItemMaterialesLDS, while client 2 turns it
        /// off and collapses the campo containers listed below and ItemMaterialesNorte. The
        /// LostFocus handlers read the flag on each call.
        /// </summary>
        private void validarCamposRequeridos()
        {
            if (this.IdCliente != 2)
            {
                campoRequeridoPorCliente = true;


                this.ItemMaterialesLDS.Visibility = Visibility.Collapsed;

            }
            else
            {
                // With the flag off, the caja handlers and the corriente mínima handler do
                // nothing, comboModeloInstalado collapses itself on focus loss, and choosing a
                // Marca fills comboFaseInstalado instead of loading models.
                campoRequeridoPorCliente = false;


                this.campoComboAsistente.Visibility = Visibility.Collapsed;
                this.campoTxtAsistenteDni.Visibility = Visibility.Collapsed;

                this.campoHoraInicio.Visibility = Visibility.Collapsed;
                this.campoHoraFin.Visibility = Visibility.Collapsed;

                this.campoModeloMedidorRetirado.Visibility = Visibility.Collapsed;
                this.campoTensionRetirado.Visibility = Visibility.Collapsed;
                this.campoClaseMedidorRetirado.Visibility = Visibility.Collapsed;
                this.campoCorrienteMedidorRetirado.Visibility = Visibility.Collapsed;
                this.campoHilosMedidorRetirado.Visibility = Visibility.Collapsed;
                this.campoAnioFabricacionRetirado.Visibility = Visibility.Collapsed;
                this.campoClaseMedidorRetirado.Visibility = Visibility.Collapsed;
                this.campoPrecintoTipoRetirado.Visibility = Visibility.Collapsed;
                this.campoPrecintoColorRetirado.Visibility = Visibility.Collapsed;

                this.campoModeloMedidorInstalado.Visibility = Visibility.Collapsed;
                this.campoTensionInstalado.Visibility = Visibility.Collapsed;
                this.campoClaseMedidorInstalado.Visibility = Visibility.Collapsed;
                this.campoCorrienteMedidorInstalado.Visibility = Visibility.Collapsed;
                this.campoHilosMedidorInstalado.Visibility = Visibility.Collapsed;
                this.campoAnioFabricacionInstalado.Visibility = Visibility.Collapsed;
                this.campoClaseMedidorInstalado.Visibility = Visibility.Collapsed;
                // Collapsing campoLecturaInstalado also switches off the Lectura check in
                // validateItemMedidorInstalado, which tests this visibility.
                this.campoLecturaInstalado.Visibility = Visibility.Collapsed;
                this.campoPrecintoTipoInstalado.Visibility = Visibility.Collapsed;
                this.campoPrecintoColorInstalado.Visibility = Visibility.Collapsed;

                this.ItemMaterialesNorte.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// First link of the chain; it runs whatever campoRequeridoPorCliente says. A newly chosen
        /// brand is checked with myRepository.validateMarca: on success the name and abbreviation
        /// are stored and the next combo is filled, while on failure or no selection the combo and
        /// both model fields are emptied. Field 1 is validated in every case.
        /// </summary>
        private void comboMarcaInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            // The message text is reset to the required-field text whenever the combo text or the
            // stored abbreviation is empty; whether it shows is decided by the validate call at
            // the end.
            if (comboMarcaInstalado.Text == string.Empty || datosProduccion.PdMarcaInstaladoAbreviatura == string.Empty)
            {
                errorMessageMarcaInstalado.Text = "*Campo requerido";
            }
            if (comboMarcaInstalado.SelectedIndex > -1)
            {
                // The stored abbreviation, not the name, is compared with the combo text; when
                // they are equal nothing is rechecked and the dependent fields are kept.
                if (datosProduccion.PdMarcaInstaladoAbreviatura != comboMarcaInstalado.Text)
                {
                    if (!string.IsNullOrEmpty(comboMarcaInstalado.Text))
                    {
                        // Dependent fields 2 and later are emptied before the new brand is looked
                        // up, so a rejected brand also leaves them empty.
                        LimpiarCamposItemMedidorInstalado(1);


                        // SelectedValue must hold the text of an integer id; int.Parse throws
                        // otherwise.
                        DigitationContrasteModel datos = new DigitationContrasteModel
                        {
                            MarcaId = int.Parse(comboMarcaInstalado.SelectedValue.ToString()),
                            Marca = comboMarcaInstalado.Text.ToString()
                        };

                        DigitationContrasteModel resultado = myRepository.validateMarca(datos);

                        // A result counts as valid only when it is non-null with an Id above zero.
                        if (resultado != null && resultado.Id > 0)
                        {
                            datosProduccion.PdMarcaInstalado = resultado.Marca.ToString();
                            datosProduccion.PdMarcaInstaladoAbreviatura = resultado.MarcaAbreviatura.ToString();

                            // With client-required fields, the brand's models are loaded into
                            // comboModeloInstalado; a null list leaves that combo without a
                            // source, since outside loading its ItemsSource was already released
                            // above.
                            if (campoRequeridoPorCliente)
                            {
                                ObservableCollection<DigitationContrasteModel> resultadoGetModelo = myRepository.GetByModelo(datos);
                                if (resultadoGetModelo != null)
                                {
                                    this.comboModeloInstalado.ItemsSource = resultadoGetModelo;
                                }
                            }
                            else
                            {
                                //cargar monofasico-trifasico
                                this.comboFaseInstalado.ItemsSource = null;

                                this.comboFaseInstalado.SelectedIndex = -1;

                                // Otherwise the Fase combo is reset and given two fixed items with
                                // Id 1 and 2; for this client the Modelo combo is collapsed by
                                // validarCamposRequeridos.
                                var itemsFase = new List<object>
                                        {

                                            new { Id = 1,Fase = "Monofásico" },
                                            new { Id = 2,Fase = "Trifásico" }
                                        };

                                this.comboFaseInstalado.ItemsSource = itemsFase;
                            }
                        }
                        else
                        {
                            // loadInit only hides the message; the combo and the stored brand are
                            // still emptied.
                            if (!loadInit) MessageBox.Show("Marca del medidor instalado no existe o es incorrecta.", "Error");
                            this.comboMarcaInstalado.SelectedIndex = -1;

                            comboMarcaInstalado.Text = Constants.EmptyString;
                            datosProduccion.PdMarcaInstalado = Constants.EmptyString;
                            datosProduccion.PdMarcaInstaladoAbreviatura = Constants.EmptyString;
                        }
                    }
                    else
                    {
                        // A selected item with empty text is emptied like no selection, but the
                        // dependent fields are left alone here.
                        this.comboMarcaInstalado.SelectedIndex = -1;

                        comboMarcaInstalado.Text = Constants.EmptyString;
                        datosProduccion.PdMarcaInstalado = Constants.EmptyString;
                        datosProduccion.PdMarcaInstaladoAbreviatura = Constants.EmptyString;
                    }
                }
            }
            else
            {
                // No selection empties the brand and, outside loading, every dependent field.
                this.comboMarcaInstalado.SelectedIndex = -1;

                comboMarcaInstalado.Text = Constants.EmptyString;
                datosProduccion.PdMarcaInstalado = Constants.EmptyString;
                datosProduccion.PdMarcaInstaladoAbreviatura = Constants.EmptyString;

                if (!loadInit) LimpiarCamposItemMedidorInstalado(1);
            }

            // Because messages are cumulative by number, validating field 1 shows at most the
            // Marca message and hides all the others.
            this.validateItemMedidorInstalado(1);
        }
        /// <summary>
        /// Second link: with client-required fields, a new model is checked with validateModelo
        /// against the selected brand and, if accepted, its corriente mínima values fill the next
        /// combo. For client 2 the combo collapses when it loses focus.
        /// </summary>
        private void comboModeloInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboModeloInstalado.Text == string.Empty || datosProduccion.PdModeloInstalado == string.Empty)
                {
                    errorMessageModeloInstalado.Text = "*Campo requerido";
                }
                if (comboModeloInstalado.SelectedIndex > -1)
                {
                    if (datosProduccion.PdModeloInstalado != comboModeloInstalado.Text)
                    {
                        // Fields 4 and later are emptied before the lookup, outside loading, so
                        // currents and later values from the old model are dropped.
                        if (!loadInit) LimpiarCamposItemMedidorInstalado(2);

                        // A model is only accepted with a brand selected; both SelectedValue
                        // entries must hold integer text for the int.Parse calls below.
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1)
                        {

                            DigitationContrasteModel datos = new DigitationContrasteModel
                            {
                                MarcaId = int.Parse(comboMarcaInstalado.SelectedValue.ToString()),
                                Modelo = comboModeloInstalado.Text.ToString(),
                                ModeloId = int.Parse(comboModeloInstalado.SelectedValue.ToString())
                            };

                            DigitationContrasteModel resultado = myRepository.validateModelo(datos);

                            if (resultado != null && resultado.Id > 0)
                            {
                                datosProduccion.PdModeloInstalado = resultado.Modelo.ToString();

                                // The corriente mínima list is fetched with the same datos,
                                // carrying the brand id, model text and model id.
                                ObservableCollection<DigitationContrasteModel> resultadoGetCorrienteMin = myRepository.GetByCorrienteMin(datos);
                                if (resultadoGetCorrienteMin != null)
                                {
                                    this.comboCorrienteMinInstalado.ItemsSource = resultadoGetCorrienteMin;
                                }

                            }
                            else
                            {
                                if (!loadInit) MessageBox.Show("Modelo del medidor instalado no existe o es incorrecto.", "Error");
                                this.comboModeloInstalado.SelectedIndex = -1;

                                this.comboModeloInstalado.Text = Constants.EmptyString;

                                datosProduccion.PdModeloInstalado = Constants.EmptyString;
                            }
                        }
                        else
                        {
                            // Without a brand the model is rejected and emptied rather than kept
                            // for later.
                            if (!loadInit) MessageBox.Show("No se ha seleccionado la marca del medidor instalado. Seleccione una de las opciones", "Alerta");
                            this.comboModeloInstalado.SelectedIndex = -1;

                            this.comboModeloInstalado.Text = Constants.EmptyString;

                            datosProduccion.PdModeloInstalado = Constants.EmptyString;
                        }
                    }
                }
                else
                {
                    this.comboModeloInstalado.SelectedIndex = -1;

                    this.comboModeloInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdModeloInstalado = Constants.EmptyString;

                    if (!loadInit) LimpiarCamposItemMedidorInstalado(2);
                }

                // Validating field 2 flags an empty Marca as well as an empty Modelo.
                this.validateItemMedidorInstalado(2);
            }
            else
            {
                this.comboModeloInstalado.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Accepts the installed tensión only when it changed, is not empty or a lone minus sign,
        /// passes IsNumeric and is not negative. Any other value shows a message outside loading
        /// and empties both the box and PdTensionInstalado. Unlike the combo handlers, it runs
        /// whatever campoRequeridoPorCliente says.
        /// </summary>
        private void txtTensionInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtTensionInstalado.Text == string.Empty || datosProduccion.PdTensionInstalado == string.Empty)
            {
                errorMessageTensionInstalado.Text = "*Campo requerido";
            }
            // Leaving the box without a change skips both the checks and the validation call;
            // stored "220" with "220" typed does nothing.
            if (datosProduccion.PdTensionInstalado != txtTensionInstalado.Text)
            {
                if (txtTensionInstalado.Text != Constants.EmptyString && txtTensionInstalado.Text != "-" && IsNumeric(txtTensionInstalado.Text))
                {
                    // double.Parse reads the text with the current culture; a value below zero
                    // such as -5, if IsNumeric lets it through, is rejected here, while 0 is
                    // accepted.
                    if (double.Parse(txtTensionInstalado.Text) < 0)
                    {
                        if (!loadInit) MessageBox.Show("La Tensión del medidor instalado es menor que 0. Ingrese un valor válido.", "Error");
                        this.txtTensionInstalado.Text = Constants.EmptyString;
                        datosProduccion.PdTensionInstalado = Constants.EmptyString;
                    }
                    else
                    {
                        // The stored value is trimmed, so text with surrounding spaces differs
                        // from it on the next focus loss and is checked again.
                        datosProduccion.PdTensionInstalado = txtTensionInstalado.Text.Trim().ToString();
                    }
                }
                else
                {
                    if (!loadInit) MessageBox.Show("Error en La Tensión del medidor instalado. Ingrese un valor válido.", "Error");
                    this.txtTensionInstalado.Text = Constants.EmptyString;
                    datosProduccion.PdTensionInstalado = Constants.EmptyString;
                }

                this.validateItemMedidorInstalado(3);
            }
        }
        /// <summary>
        /// Third link, active only with client-required fields: a new corriente mínima is checked
        /// with validateCorrienteMin for the selected model, stored, and then decides the next
        /// step. If the repository has corriente máxima values they fill that combo; if not, the
        /// máxima combo is left empty and the Hilos combo is filled directly.
        /// </summary>
        private void comboCorrienteMinInstalado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (comboCorrienteMinInstalado.Text == string.Empty || datosProduccion.PdCorrienteMinInstalado == string.Empty)
                {
                    errorMessageCorrienteMinInstalado.Text = "*Campo requerido";
                }
                if (comboCorrienteMinInstalado.SelectedIndex > -1)
                {
                    if (datosProduccion.PdCorrienteMinInstalado != comboCorrienteMinInstalado.Text)
                    {
                        // Fields 5 and later are emptied first, outside loading.
                        if (!loadInit) LimpiarCamposItemMedidorInstalado(4);

                        // Brand, model and current must all be selected; a missing earlier link
                        // rejects the value with an alert.
                        if (comboMarcaInstalado.SelectedIndex > -1 && comboModeloInstalado.SelectedIndex > -1 && comboCorrienteMinInstalado.SelectedIndex > -1)
                        {

                            // Only the model id and the current text are sent; the brand takes no
                            // part in this lookup.
                            DigitationContrasteModel datos = new DigitationContrasteModel
                            {
                                ModeloId = int.Parse(comboModeloInstalado.SelectedValue.ToString()),
                                CorrienteMin = comboCorrienteMinInstalado.Text.ToString()
                            };

                            DigitationContrasteModel resultado = myRepository.validateCorrienteMin(datos);

                            // Acceptance here rests on a non-empty CorrienteMin in the result
                            // rather than on an Id.
                            if (resultado != null && !String.IsNullOrEmpty(resultado.CorrienteMin))
                            {
                                datosProduccion.PdCorrienteMinInstalado = resultado.CorrienteMin.ToString();

                                // Poner la máxima basandome en la seleccion de la minima
                                ObservableCollection<DigitationContrasteModel> resultadoGetListCorrienteMax = myRepository.GetByCorrienteMax(datos);
                                // With no máxima values, field 5 becomes optional, because
                                // validateItemMedidorInstalado flags it only when the combo has
                                // items.
                                if (resultadoGetListCorrienteMax.Any())
                                {
                                    this.comboCorrienteMaxInstalado.ItemsSource = resultadoGetListCorrienteMax;
                                }
                                else
                                {
                                    //limpio combo de corrientes max 
                                    this.comboCorrienteMaxInstalado.ItemsSource = null;
                                    // In WPF, Items.Clear is allowed only once ItemsSource is
                                    // null, which is why the source is released first.
                                    this.comboCorrienteMaxInstalado.Items.Clear();

                                    //limpiar hilos
                                    this.comboHilosInstalado.ItemsSource = null;
                                    this.comboHilosInstalado.Items.Clear();

                                    // Hilos are looked up with the same datos when no maximum
                                    // exists; an empty list leaves the combo without items.
                                    ObservableCollection<DigitationContrasteModel> resultadoGetListHilos = myRepository.GetByHilos(datos);
                                    if (resultadoGetListHilos.Any())
                                    {
                                        this.comboHilosInstalado.ItemsSource = resultadoGetListHilos;
                                    }
                                }

                            }
                            else
                            {
                                // loadInit hides the message only; the value is still emptied.
                                if (!loadInit) MessageBox.Show("Corriente Base del medidor instalado no existe o es incorrecta.", "Error");
                                this.comboCorrienteMinInstalado.SelectedIndex = -1;

                                this.comboCorrienteMinInstalado.Text = Constants.EmptyString;

                                datosProduccion.PdCorrienteMinInstalado = Constants.EmptyString;
                            }
                        }
                        else
                        {
                            if (!loadInit) MessageBox.Show("Alguno de los datos requeridos del medidor instalado, previos a este campo, no ha sido ingresado.", "Alerta");
                            this.comboCorrienteMinInstalado.SelectedIndex = -1;

                            this.comboCorrienteMinInstalado.Text = Constants.EmptyString;

                            datosProduccion.PdCorrienteMinInstalado = Constants.EmptyString;
                        }
                    }
                }
                else
                {
                    this.comboCorrienteMinInstalado.SelectedIndex = -1;

                    this.comboCorrienteMinInstalado.Text = Constants.EmptyString;

                    datosProduccion.PdCorrienteMinInstalado = Constants.EmptyString;

                    if (!loadInit) LimpiarCamposItemMedidorInstalado(4);
                }

                // Validating field 4 also flags an empty Marca, Modelo or Tension.
                this.validateItemMedidorInstalado(4);
            }
        }
    }
}
