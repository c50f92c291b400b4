/*
 * Handles the assigned-user section of the registration window. Each LostFocus handler normalizes
 * what was typed, stores it on datosProduccion, clears the fields that depend on it through
 * LimpiarCamposItemUsuario, and then refreshes the error labels through validateItemUsuario.
 * Fields are ordered by a campo number: 1 date, 2 start hour, 3 end hour, 4 inspector, 5
 * assistant, 6 certificate. A valid date reloads the inspector list, and choosing an inspector
 * loads its materials and assistants. The certificate is looked up only once a date and a crew are
 * stored. While loadInit is true, message boxes, clearing and validation are skipped.
 */
using SyteZo.Models;
using SyteZo.ViewModel;
using MaterialDesignThemes.Wpf;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterContrasteView : Window
    {
        /// <summary>
        /// Fills the material combos for the inspector currently stored in datosProduccion, so it
        /// must run after PdInspectorId is set. The two panels are handled by their own visibility
        /// checks. The north panel gets one list shared by twelve combos. The LDS panel runs one
        /// query per subcategory and binds the result to that subcategory's combo, or, when nothing
        /// is available, clears that material's installed id and quantity.
        /// </summary>
        private void listarMateriales()
        {
            DigitationContrasteModel digitationFilter = null;
            digitationFilter = new DigitationContrasteModel();
            // The same filter object is reused for every query below, and only SubcategoriaId
            // changes between them. The north query runs before any subcategory is set on it.
            digitationFilter.TecnicoId = datosProduccion.PdInspectorId;
            if(ItemMaterialesNorte.Visibility == Visibility.Visible)
            {
                // Stores the twelve north combos, in order 01 to 12, in the comboMateriales field.
                comboMateriales = new List<ComboBox>() { comboMaterial01, comboMaterial02, comboMaterial03, comboMaterial04, comboMaterial05, comboMaterial06, comboMaterial07, comboMaterial08, comboMaterial09, comboMaterial10, comboMaterial11, comboMaterial12 };

                ObservableCollection<DigitationContrasteModel> Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);

                // All twelve combos share one collection instance; when it is empty, their
                // previous ItemsSource is left as it was.
                if (Data.Any())
                {
                    comboMaterial01.ItemsSource = Data;
                    comboMaterial02.ItemsSource = Data;
                    comboMaterial03.ItemsSource = Data;
                    comboMaterial04.ItemsSource = Data;
                    comboMaterial05.ItemsSource = Data;
                    comboMaterial06.ItemsSource = Data;
                    comboMaterial07.ItemsSource = Data;
                    comboMaterial08.ItemsSource = Data;
                    comboMaterial09.ItemsSource = Data;
                    comboMaterial10.ItemsSource = Data;
                    comboMaterial11.ItemsSource = Data;
                    comboMaterial12.ItemsSource = Data;
                }
            }
            // Runs independently of the north block, so both blocks execute when both panels are
            // visible.
            if(ItemMaterialesLDS.Visibility == Visibility.Visible)
            {
                //Tornillo
                digitationFilter.SubcategoriaId = 12;
                ObservableCollection<DigitationContrasteModel> Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                // Screws and anti-theft parts have no combo here: their query only decides whether
                // the stored installed id and quantity are blanked.
                if (!Data.Any())
                {
                    datosProduccion.PdTornilloIdMaterialInstalado = string.Empty;
                    datosProduccion.PdTornilloCantidadInstalado = string.Empty;
                }
                //Antirrobo
                digitationFilter.SubcategoriaId = 17;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (!Data.Any())
                {
                    datosProduccion.PdAntirroboIdMaterialInstalado = string.Empty;
                    datosProduccion.PdAntirroboCantidadInstalado = string.Empty;
                }
                //mica
                digitationFilter.SubcategoriaId = 6;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialMica.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdMicaIdMaterialInstalado = string.Empty;
                    datosProduccion.PdMicaCantidadInstalado = string.Empty;
                }
                //rieles
                digitationFilter.SubcategoriaId = 14;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialRiel.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdRielIdMaterialInstalado = string.Empty;
                    datosProduccion.PdRielCantidadInstalado = string.Empty;
                }
                //loza
                digitationFilter.SubcategoriaId = 3;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialLoza.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdLozaIdMaterialInstalado = string.Empty;
                    datosProduccion.PdLozaCantidadInstalado = string.Empty;
                }
                //fusible
                digitationFilter.SubcategoriaId = 5;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialFusible.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdFusibleIdMaterialInstalado = string.Empty;
                    datosProduccion.PdFusibleCantidadInstalado = string.Empty;
                }
                //cerradura
                digitationFilter.SubcategoriaId = 11;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialCerradura.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdCerraduraIdMaterialInstalado = string.Empty;
                    datosProduccion.PdCerraduraCantidadInstalado = string.Empty;
                }
                //tablero
                digitationFilter.SubcategoriaId = 10;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialTablero.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdTableroIdMaterialInstalado = string.Empty;
                    datosProduccion.PdTableroCantidadInstalado = string.Empty;
                }
                //concductor
                digitationFilter.SubcategoriaId = 7;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialConductor.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdConductorIdMaterialInstalado = string.Empty;
                    datosProduccion.PdConductorCantidadInstalado = string.Empty;
                }
                //itm
                digitationFilter.SubcategoriaId = 4;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialITM.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdITMIdMaterialInstalado = string.Empty;
                    datosProduccion.PdITMCantidadInstalado = string.Empty;
                }
                //tapa
                digitationFilter.SubcategoriaId = 9;
                Data = myRepository.GetByMaterialDisponibleFromResults(digitationFilter, IdRegistroProduccion);
                if (Data != null && Data.Any())
                {
                    comboMaterialTapa.ItemsSource = Data;
                }
                else
                {
                    datosProduccion.PdTapaIdMaterialInstalado = string.Empty;
                    datosProduccion.PdTapaCantidadInstalado = string.Empty;
                }
            }
            // cambiarTamanioVentana("read") is only called after the initial load, each time the
            // materials are relisted.
            if (!loadInit) this.cambiarTamanioVentana("read");
        }

        //Métodos UsuarioAsignado
        private void validateItemUsuario(int campo)
        {
            if (!loadInit)
            {
                //Fecha Contraste
                if (txtFechaContraste.Text == "__/__/____" && campo >= 1)
                {
                    errorMessageFechaContraste.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageFechaContraste.Visibility = Visibility.Hidden;
                }
                //Hora Inicio
                if (campoRequeridoPorCliente)
                {
                    string stringHourI = txtHoraInicio.Text;
                    if (stringHourI.IndexOf(":") < 0 && campo >= 2)
                    {
                        errorMessageHoraInicio.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        errorMessageHoraInicio.Visibility = Visibility.Hidden;
                    }
                    //Hora Fin
                    string stringHourF = txtHoraFin.Text;
                    if (stringHourF.IndexOf(":") < 0 && campo >= 3)
                    {
                        errorMessageHoraFin.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        errorMessageHoraFin.Visibility = Visibility.Hidden;
                    }


                }

                //Validar Id Inspector
                if (comboInspector.SelectedIndex < 0 && campo >= 4)
                {
                    errorMessageInspector.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageInspector.Visibility = Visibility.Hidden;
                }
                //Validar Id Asistente
                if (comboAsistente.SelectedIndex < 0 && campo >= 5)
                {
                    errorMessageAsistente.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageAsistente.Visibility = Visibility.Hidden;
                }
                //numero de certificado
                if (txtCertificado.Text.Length == 0 && campo >= 6)
                {
                    errorMessageCertificado.Visibility = Visibility.Visible;
                }
                else
                {
                    errorMessageCertificado.Visibility = Visibility.Hidden;
                }

            }
        }

        /// <summary>
        /// Clears the values that depend on the field given by campo. Start hour (2) and end hour
        /// (3) clear only themselves, but any campo below 4, the date (1) included, also clears the
        /// inspector, empties the assistant combo and reloads the inspector list. Any campo up to 5
        /// clears the assistant data, and only 6 clears the certificate. Example: campo 4 leaves
        /// the hours and the inspector alone and clears only the assistant fields. Skipped while
        /// loadInit is true.
        /// </summary>
        private void LimpiarCamposItemUsuario(int campo)
        {
            if (!loadInit)
            {
                if (2 == campo)
                {
                    datosProduccion.PdHoraInicio = string.Empty;
                }
                if (3 == campo)
                {
                    datosProduccion.PdHoraFin = string.Empty;
                }

                if (4 > campo)
                {
                    datosProduccion.PdCuadrilla = string.Empty;
                    datosProduccion.PdInspectorId = string.Empty;
                    datosProduccion.PdInspectorNombreCompleto = string.Empty;
                    datosProduccion.PdInspectorNombre = string.Empty;
                    datosProduccion.PdInspectorApellido = string.Empty;
                    txtInspectorDni.Text = string.Empty;
                    datosProduccion.PdInspectorDni = string.Empty;
                    comboAsistente.ItemsSource = null;
                    comboAsistente.SelectedIndex = -1;
                    // Rebuilds the inspector combo from the date currently stored in
                    // datosProduccion. During a date change that is still the previous date, so
                    // the date handler lists the inspectors again after storing the new one.
                    ComboInspector_Listar();
                }
                if (5 >= campo)
                {
                    datosProduccion.PdAsistenteNombreCompleto = string.Empty;
                    datosProduccion.PdAsistenteNombre = string.Empty;
                    datosProduccion.PdAsistenteApellido = string.Empty;
                    datosProduccion.PdAsistenteDni = string.Empty;
                }
                if (6 == campo)
                {
                    txtCertificado.Text = string.Empty;
                    datosProduccion.PdNumeroCertificado = string.Empty;
                    datosProduccion.PdNumeroCertificadoId = string.Empty;
                }
            }
        }

        /// <summary>
        /// Normalizes the contrast date typed into the masked text box. Blank or bare-mask input
        /// resets the field. Otherwise, if the text differs from the stored date, each part is
        /// cleaned, given a default and range-checked against today, then compared with the
        /// scheduled date before being stored as dd/MM/yyyy.
        /// </summary>
        private void txtFechaContraste_LostFocus(object sender, RoutedEventArgs e)
        {
            if (txtFechaContraste.Text == "__/__/____" || txtFechaContraste.Text == string.Empty)
            {
                txtFechaContraste.Text = "__/__/____";
                datosProduccion.PdFechaContraste = string.Empty;
                validateItemUsuario(1);
            }
            else
            {
                // Unchanged text is ignored, so leaving the box without editing keeps the
                // inspector and assistant already chosen.
                if (datosProduccion.PdFechaContraste != txtFechaContraste.Text)
                {
                    // Runs before the stored date is replaced, clearing the inspector and
                    // assistant choices made for the old date.
                    LimpiarCamposItemUsuario(1);
                    // Backslash, hyphen and dot separators become slashes, so the parts can be
                    // read as day, month and year at indexes 0, 1 and 2.
                    System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\\|-|\.)");
                    var textResultRegexFechaIngreso = regex.Replace(txtFechaContraste.Text, @"/");
                    string[] valoresDatePickerOriginalArray = textResultRegexFechaIngreso.Split(char.Parse("/"));
                    var valoresDayFechaIngreso = valoresDatePickerOriginalArray[0].Trim().ToString();
                    var valoresMonthFechaIngreso = valoresDatePickerOriginalArray[1].Trim().ToString();
                    var valoresYearFechaIngreso = valoresDatePickerOriginalArray[2].Trim().ToString();

                    // A part that is still fully masked, such as "__" for the month, means the
                    // date is incomplete, so the field is reset instead of guessed.
                    if (valoresDayFechaIngreso.ToString() == "__" || valoresMonthFechaIngreso.ToString() == "__" || valoresYearFechaIngreso.ToString() == "____")
                    {
                        txtFechaContraste.Text = "__/__/____";
                        datosProduccion.PdFechaContraste = string.Empty;
                        validateItemUsuario(1);
                    }
                    else
                    {
                        // Removes leftover mask underscores, backslashes and dots, so a partly
                        // filled part like "7_" becomes "7".
                        System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(@"(\\|_|\.)");
                        valoresDayFechaIngreso = regex1.Replace(valoresDayFechaIngreso.ToString(), "");
                        valoresMonthFechaIngreso = regex1.Replace(valoresMonthFechaIngreso.ToString(), "");
                        valoresYearFechaIngreso = regex1.Replace(valoresYearFechaIngreso.ToString(), "");

                        if (valoresYearFechaIngreso.Length == 0)
                        {
                            valoresYearFechaIngreso = DateTime.Today.ToString("yyyy");
                        }
                        // The year is forced into the range from last year to the current year.
                        // For example, a partly typed "2___" strips to "2", which is below last
                        // year, so it becomes the current year.
                        if (int.Parse(valoresYearFechaIngreso.ToString()) > int.Parse(DateTime.Today.ToString("yyyy")) || int.Parse(valoresYearFechaIngreso.ToString()) < int.Parse(DateTime.Today.ToString("yyyy")) - 1)
                        {
                            valoresYearFechaIngreso = DateTime.Today.ToString("yyyy");
                        }
                        if (valoresYearFechaIngreso.Length == 2)
                        {
                            valoresYearFechaIngreso = "20" + valoresYearFechaIngreso;
                        }
                        if (valoresYearFechaIngreso.Length == 3)
                        {
                            valoresYearFechaIngreso = valoresYearFechaIngreso + "0";
                        }

                        // Month rules, in order: empty becomes 1, zero becomes the current month,
                        // a single digit gets a leading zero, and a month above 12, or later than
                        // the current month within the current year, becomes the current month.
                        // Example: "1_" gives "1" and then "01".
                        if (valoresMonthFechaIngreso.Length == 0)
                        {
                            valoresMonthFechaIngreso = "1";
                        }
                        if (int.Parse(valoresMonthFechaIngreso.ToString()) < 1)
                        {
                            valoresMonthFechaIngreso = DateTime.Today.ToString("MM");
                        }
                        if (valoresMonthFechaIngreso.Length == 1)
                        {
                            valoresMonthFechaIngreso = "0" + valoresMonthFechaIngreso;
                        }
                        if ((int.Parse(valoresMonthFechaIngreso.ToString()) > int.Parse(DateTime.Today.ToString("MM")) && int.Parse(valoresYearFechaIngreso.ToString()) == int.Parse(DateTime.Today.ToString("yyyy"))) || int.Parse(valoresMonthFechaIngreso.ToString()) > 12)
                        {
                            valoresMonthFechaIngreso = DateTime.Today.ToString("MM");
                        }

                        // Day rules: empty becomes 1, zero becomes today's day, and a single digit
                        // gets a leading zero. The month checks below then replace a day beyond
                        // that month's length with today's day, as with 30 in February of a
                        // non-leap year.
                        if (valoresDayFechaIngreso.Length == 0)
                        {
                            valoresDayFechaIngreso = "1";
                        }
                        if (int.Parse(valoresDayFechaIngreso.ToString()) < 1)
                        {
                            valoresDayFechaIngreso = DateTime.Today.ToString("dd");
                        }
                        if (valoresDayFechaIngreso.Length == 1)
                        {
                            valoresDayFechaIngreso = "0" + valoresDayFechaIngreso;
                        }
                        if (int.Parse(valoresMonthFechaIngreso.ToString()) == 2)
                        {
                            // Gregorian leap rule: a year divisible by 400, or by 4 but not by
                            // 100, allows day 29.
                            if (int.Parse(valoresYearFechaIngreso.ToString()) % 400 == 0 || (int.Parse(valoresYearFechaIngreso.ToString()) % 4 == 0 && int.Parse(valoresYearFechaIngreso.ToString()) % 100 != 0))
                            {
                                if (int.Parse(valoresDayFechaIngreso.ToString()) > 29)
                                {
                                    valoresDayFechaIngreso = DateTime.Today.ToString("dd");
                                }
                            }
                            else
                            {
                                if (int.Parse(valoresDayFechaIngreso.ToString()) > 28)
                                {
                                    valoresDayFechaIngreso = DateTime.Today.ToString("dd");
                                }
                            }
                        }
                        if (int.Parse(valoresMonthFechaIngreso.ToString()) == 1 || int.Parse(valoresMonthFechaIngreso.ToString()) == 3 || int.Parse(valoresMonthFechaIngreso.ToString()) == 5 || int.Parse(valoresMonthFechaIngreso.ToString()) == 7 || int.Parse(valoresMonthFechaIngreso.ToString()) == 8 || int.Parse(valoresMonthFechaIngreso.ToString()) == 10 || int.Parse(valoresMonthFechaIngreso.ToString()) == 12)
                        {
                            if (int.Parse(valoresDayFechaIngreso.ToString()) > 31)
                            {
                                valoresDayFechaIngreso = DateTime.Today.ToString("dd");
                            }
                        }
                        if (int.Parse(valoresMonthFechaIngreso.ToString()) == 4 || int.Parse(valoresMonthFechaIngreso.ToString()) == 6 || int.Parse(valoresMonthFechaIngreso.ToString()) == 9 || int.Parse(valoresMonthFechaIngreso.ToString()) == 11)
                        {
                            if (int.Parse(valoresDayFechaIngreso.ToString()) > 30)
                            {
                                valoresDayFechaIngreso = DateTime.Today.ToString("dd");
                            }
                        }

                        // Cleared first, so a date that fails the checks below leaves nothing
                        // stored.
                        datosProduccion.PdFechaContraste = string.Empty;
                        // Accepted only as a two-digit day and month with a four-digit year
                        // starting with 20, and only when the programming has a scheduled date to
                        // compare with.
                        if (valoresMonthFechaIngreso.Length == 2 && valoresDayFechaIngreso.Length == 2 && valoresYearFechaIngreso.Length == 4 && valoresYearFechaIngreso.StartsWith("20") && datosProgramacion.ProgramacionFechaProgramada != string.Empty)
                        {
                            // The scheduled date must be dd/MM/yyyy text, because ParseExact with
                            // the invariant culture throws on any other shape.
                            DateTime fechaProgramada = DateTime.ParseExact(datosProgramacion.ProgramacionFechaProgramada.ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime fechaSelect = DateTime.ParseExact(valoresDayFechaIngreso + "/" + valoresMonthFechaIngreso + "/" + valoresYearFechaIngreso, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            // Both values are midnight dates, so TotalDays is a whole number of
                            // days. A visit two days before the schedule gives -2 and an error
                            // box; two days after gives 2 and an alert. Either way the date is
                            // still stored below.
                            TimeSpan restaFechas = fechaSelect - fechaProgramada;
                            if (restaFechas.TotalDays < 0)
                            {
                                if (!loadInit) MessageBox.Show("La Fecha De visita es " + restaFechas.TotalDays.ToString() + " dia de lo programado", "Error");
                            }
                            if (restaFechas.TotalDays > 0)
                            {
                                if (!loadInit) MessageBox.Show("La Fecha De visita es mayor en " + restaFechas.TotalDays.ToString() + " dia de lo programado", "Alerta");
                            }
                            txtFechaContraste.Text = valoresDayFechaIngreso + "/" + valoresMonthFechaIngreso + "/" + valoresYearFechaIngreso;
                            datosProduccion.PdFechaContraste = txtFechaContraste.Text;

                            // The inspector list depends on the stored date, so it is rebuilt only
                            // after PdFechaContraste holds the new value.
                            ComboInspector_Listar();
                        }
                        else
                        {
                            if (!loadInit) MessageBox.Show("La Fecha De visita presenta error. Ingrese una fecha válida", "Error");
                            txtFechaContraste.Text = "__/__/____";
                            datosProduccion.PdFechaContraste = string.Empty;
                        }
                        // Runs for both outcomes, so the date error label matches what was stored.
                        validateItemUsuario(1);

                    }
                }
            }
        }

        /// <summary>
        /// Normalizes the start hour to HH:mm when the client requires hours. Text without a colon,
        /// or with a fully masked part, resets the field. A change also clears the inspector and
        /// assistant through LimpiarCamposItemUsuario(2), since campo 2 is below 4.
        /// </summary>
        private void txtHoraInicio_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (datosProduccion.PdHoraInicio != txtHoraInicio.Text)
                {
                    LimpiarCamposItemUsuario(2);
                    string stringHourI = txtHoraInicio.Text;
                    if (stringHourI.IndexOf(":") < 0)
                    {
                        txtHoraInicio.Text = "";
                        datosProduccion.PdHoraInicio = string.Empty;
                        validateItemUsuario(2);

                    }
                    else
                    {
                        // The text already contains a colon at this point. Other separators are
                        // turned into colons too, then the text is split into hours at index 0 and
                        // minutes at index 1.
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\\|-|\.)");
                        var textResultRegex = regex.Replace(txtHoraInicio.Text, @":");
                        string[] valoresOriginalArray = textResultRegex.Split(char.Parse(":"));
                        var valoresInsertarHoras = valoresOriginalArray[0].Trim().ToString();
                        var valoresInsertarMinutos = valoresOriginalArray[1].Trim().ToString();
                        if (valoresInsertarHoras.ToString() == "__" || valoresInsertarMinutos.ToString() == "__")
                        {
                            txtHoraInicio.Text = "";
                            datosProduccion.PdHoraInicio = string.Empty;
                            validateItemUsuario(2);
                            return;
                        }
                        // Strips mask underscores, then pads and clamps each part. For "7_:3_" the
                        // hours become "07" and the minutes "03". An empty or zero hour, and any
                        // hour above 23, becomes "01". Empty minutes become "01", while zero or
                        // anything above 59 becomes "00".
                        System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(@"(\\|_|\.)");
                        valoresInsertarHoras = regex1.Replace(valoresInsertarHoras.ToString(), "");
                        valoresInsertarMinutos = regex1.Replace(valoresInsertarMinutos.ToString(), "");

                        if (valoresInsertarHoras.Length == 0)
                        {
                            valoresInsertarHoras = "1";
                        }
                        if (valoresInsertarHoras.Length == 1)
                        {
                            valoresInsertarHoras = "0" + valoresInsertarHoras;
                        }
                        if (int.Parse(valoresInsertarHoras.ToString()) < 1)
                        {
                            valoresInsertarHoras = "01";
                        }
                        if (int.Parse(valoresInsertarHoras.ToString()) > 23)
                        {
                            valoresInsertarHoras = "01";
                        }

                        if (valoresInsertarMinutos.Length == 0)
                        {
                            valoresInsertarMinutos = "1";
                        }
                        if (valoresInsertarMinutos.Length == 1)
                        {
                            valoresInsertarMinutos = "0" + valoresInsertarMinutos;
                        }
                        if (int.Parse(valoresInsertarMinutos.ToString()) < 1)
                        {
                            valoresInsertarMinutos = "00";
                        }
                        if (int.Parse(valoresInsertarMinutos.ToString()) > 59)
                        {
                            valoresInsertarMinutos = "00";
                        }

                        // Cleared before the length check, so only a fully formed value is kept.
                        datosProduccion.PdHoraInicio = string.Empty;

                        if (valoresInsertarHoras.Length == 2 && valoresInsertarMinutos.Length == 2)
                        {
                            txtHoraInicio.Text = valoresInsertarHoras + ":" + valoresInsertarMinutos;
                            datosProduccion.PdHoraInicio = txtHoraInicio.Text;
                            // validAvanceHoras is called only after a complete start hour has been
                            // stored.
                            validAvanceHoras();
                        }
                        validateItemUsuario(2);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same normalization as the start hour to the end hour, using campo 3. For
        /// example, "24:75" becomes "01:00", because hours above 23 turn into 01 and minutes above
        /// 59 into 00. As with the start hour, a change clears the inspector and assistant choices.
        /// </summary>
        private void txtHoraFin_LostFocus(object sender, RoutedEventArgs e)
        {
            if (campoRequeridoPorCliente)
            {
                if (datosProduccion.PdHoraFin != txtHoraFin.Text)
                {
                    LimpiarCamposItemUsuario(3);
                    string stringHourF = txtHoraFin.Text;
                    if (stringHourF.IndexOf(":") < 0)
                    {
                        txtHoraFin.Text = "";
                        datosProduccion.PdHoraFin = string.Empty;
                        validateItemUsuario(3);
                    }
                    else
                    {
                        System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(\\|-|\.)");
                        var textResultRegex = regex.Replace(txtHoraFin.Text, @":");
                        string[] valoresOriginalArray = textResultRegex.Split(char.Parse(":"));
                        var valoresInsertarHoras = valoresOriginalArray[0].Trim().ToString();
                        var valoresInsertarMinutos = valoresOriginalArray[1].Trim().ToString();

                        // A fully masked part means an incomplete entry, so the field is emptied
                        // and the handler stops before any defaults are applied.
                        if (valoresInsertarHoras.ToString() == "__" || valoresInsertarMinutos.ToString() == "__")
                        {
                            txtHoraFin.Text = "";
                            datosProduccion.PdHoraFin = string.Empty;
                            validateItemUsuario(3);
                            return;
                        }

                        System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(@"(\\|_|\.)");
                        valoresInsertarHoras = regex1.Replace(valoresInsertarHoras.ToString(), "");
                        valoresInsertarMinutos = regex1.Replace(valoresInsertarMinutos.ToString(), "");

                        if (valoresInsertarHoras.Length == 0)
                        {
                            valoresInsertarHoras = "1";
                        }
                        if (valoresInsertarHoras.Length == 1)
                        {
                            valoresInsertarHoras = "0" + valoresInsertarHoras;
                        }
                        if (int.Parse(valoresInsertarHoras.ToString()) < 1)
                        {
                            valoresInsertarHoras = "01";
                        }
                        if (int.Parse(valoresInsertarHoras.ToString()) > 23)
                        {
                            valoresInsertarHoras = "01";
                        }

                        if (valoresInsertarMinutos.Length == 0)
                        {
                            valoresInsertarMinutos = "1";
                        }
                        if (valoresInsertarMinutos.Length == 1)
                        {
                            valoresInsertarMinutos = "0" + valoresInsertarMinutos;
                        }
                        if (int.Parse(valoresInsertarMinutos.ToString()) < 1)
                        {
                            valoresInsertarMinutos = "00";
                        }
                        if (int.Parse(valoresInsertarMinutos.ToString()) > 59)
                        {
                            valoresInsertarMinutos = "00";
                        }

                        datosProduccion.PdHoraFin = string.Empty;

                        if (valoresInsertarHoras.Length == 2 && valoresInsertarMinutos.Length == 2)
                        {
                            txtHoraFin.Text = valoresInsertarHoras + ":" + valoresInsertarMinutos;
                            datosProduccion.PdHoraFin = txtHoraFin.Text;
                            // Only a complete end hour is stored and passed on to
                            // validAvanceHoras.
                            validAvanceHoras();
                        }
                        validateItemUsuario(3);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the inspector and assistant combos and their stored name data. Then, if a real
        /// date is stored and IdAcna is positive, it fills the inspector combo from
        /// GetByInspectorAllNorma for the client and that date. An empty result leaves the combo
        /// without items, so no inspector can be chosen.
        /// </summary>
        private void ComboInspector_Listar()
        {
            comboInspector.ItemsSource = null;
            comboInspector.SelectedIndex = -1;
            datosProduccion.PdCuadrilla = string.Empty;
            datosProduccion.PdInspectorId = string.Empty;
            datosProduccion.PdInspectorNombreCompleto = string.Empty;
            datosProduccion.PdInspectorNombre = string.Empty;
            datosProduccion.PdInspectorApellido = string.Empty;
            comboAsistente.SelectedIndex = -1;
            comboAsistente.ItemsSource = null;
            comboAsistente.IsEditable = false;
            datosProduccion.PdAsistenteNombreCompleto = string.Empty;
            datosProduccion.PdAsistenteNombre = string.Empty;
            datosProduccion.PdAsistenteApellido = string.Empty;
            datosProduccion.PdAsistenteDni = string.Empty;

            // No date is represented three ways here: null, empty, or the bare mask.
            if (datosProduccion.PdFechaContraste != "__/__/____" && datosProduccion.PdFechaContraste != string.Empty && datosProduccion.PdFechaContraste != null && IdAcna > 0)
            {
                ObservableCollection<DigitationContrasteModel> DatosInspector = myRepository.GetByInspectorAllNorma(IdCliente, datosProduccion.PdFechaContraste);
                if (DatosInspector.Count > 0)
                {
                    comboInspector.ItemsSource = DatosInspector;
                }
            }
        }

        /// <summary>
        /// Loads the chosen inspector's crew data only when the selected value differs from the
        /// stored PdCuadrilla, so refocusing an unchanged choice does nothing. A positive value
        /// fetches the person by that id, copies their fields, and lists materials and assistants.
        /// A zero or negative value clears the inspector fields, and no selection clears the
        /// assistant data. The inspector error label is refreshed in every case.
        /// </summary>
        private void comboInspector_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboInspector.SelectedIndex > -1)
            {
                if (datosProduccion.PdCuadrilla != comboInspector.SelectedValue.ToString())
                {
                    if (int.Parse(comboInspector.SelectedValue.ToString()) > 0)
                    {
                        if (!loadInit)
                        {
                            // Campo 4 clears only the assistant data before the new inspector is
                            // loaded.
                            LimpiarCamposItemUsuario(4);
                        }
                        int P_id = int.Parse(comboInspector.SelectedValue.ToString());
                        DigitationContrasteModel datosPersonal = myRepository.GetByCuadrillaPersonal(P_id);
                        if (datosPersonal != null)
                        {
                            datosProduccion.PdCuadrilla = datosPersonal.PdCuadrilla;
                            datosProduccion.PdInspectorId = datosPersonal.PdInspectorId;
                            datosProduccion.PdInspectorNombreCompleto = datosPersonal.PdInspectorNombreCompleto;
                            datosProduccion.PdInspectorNombre = datosPersonal.PdInspectorNombre;
                            datosProduccion.PdInspectorApellido = datosPersonal.PdInspectorApellido;
                            datosProduccion.PdInspectorDni = datosPersonal.PdInspectorDni;
                            txtInspectorDni.Text = datosProduccion.PdInspectorDni;

                            // Must follow the copy above, because listarMateriales filters by the
                            // newly stored PdInspectorId.
                            listarMateriales();

                            // Assistants are looked up by the same id and the stored date. The
                            // first one is preselected, but its details are filled in by
                            // comboAsistente_LostFocus.
                            ObservableCollection<DigitationContrasteModel> DatosAsistentes = myRepository.GetByAsistente(P_id, datosProduccion.PdFechaContraste);
                            if (DatosAsistentes != null)
                            {
                                comboAsistente.ItemsSource = DatosAsistentes;
                                comboAsistente.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        datosProduccion.PdCuadrilla = string.Empty;
                        datosProduccion.PdInspectorId = string.Empty;
                        datosProduccion.PdInspectorNombreCompleto = string.Empty;
                        datosProduccion.PdInspectorNombre = string.Empty;
                        datosProduccion.PdInspectorApellido = string.Empty;
                        datosProduccion.PdInspectorDni = string.Empty;
                    }
                }
            }
            else
            {
                LimpiarCamposItemUsuario(4);
            }
            validateItemUsuario(4);
        }

        /// <summary>
        /// Copies the selected assistant's name parts and DNI into datosProduccion, but only when
        /// the client requires it and a selection exists; otherwise LimpiarCamposItemUsuario(5)
        /// clears the assistant data. The combo's displayed text is compared with the stored full
        /// name, so only a changed choice triggers a lookup.
        /// </summary>
        private void comboAsistente_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboAsistente.SelectedIndex > -1 && campoRequeridoPorCliente)
            {
                if (datosProduccion.PdAsistenteNombreCompleto != comboAsistente.Text)
                {
                    if (int.Parse(comboAsistente.SelectedValue.ToString()) > 0)
                    {
                        DigitationContrasteModel datosAsistente = myRepository.GetByDatosAsistente(int.Parse(comboAsistente.SelectedValue.ToString()));
                        // A record with Id 0 or below is treated like a missing one and blanks the
                        // assistant fields.
                        if (datosAsistente != null && datosAsistente.Id > 0)
                        {
                            txtAsistenteDni.Text = datosAsistente.PdAsistenteDni;
                            datosProduccion.PdAsistenteNombreCompleto = datosAsistente.PdAsistenteNombreCompleto;
                            datosProduccion.PdAsistenteNombre = datosAsistente.PdAsistenteNombre;
                            datosProduccion.PdAsistenteApellido = datosAsistente.PdAsistenteApellido;
                            datosProduccion.PdAsistenteDni = datosAsistente.PdAsistenteDni;
                        }
                        else
                        {

                            txtAsistenteDni.Text = string.Empty;
                            datosProduccion.PdAsistenteNombreCompleto = string.Empty;
                            datosProduccion.PdAsistenteNombre = string.Empty;
                            datosProduccion.PdAsistenteApellido = string.Empty;
                            datosProduccion.PdAsistenteDni = string.Empty;
                        }
                    }
                    else
                    {
                        txtAsistenteDni.Text = string.Empty;
                        datosProduccion.PdAsistenteNombreCompleto = string.Empty;
                        datosProduccion.PdAsistenteNombre = string.Empty;
                        datosProduccion.PdAsistenteApellido = string.Empty;
                        datosProduccion.PdAsistenteDni = string.Empty;
                    }
                }
            }
            else
            {
                LimpiarCamposItemUsuario(5);
            }
            validateItemUsuario(5);
        }

        /// <summary>
        /// Validates and stores the certificate number when its text has changed. Date and crew
        /// must already be set. The number must then exist for the client, and unless it equals
        /// temp_numeroCertificado it must not already be in use. Any failure empties the text box
        /// and the stored number and id; success stores the number and the id of the record found.
        /// </summary>
        private void txtCertificado_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdNumeroCertificado != txtCertificado.Text)
            {
                // Any missing prerequisite, an empty box included, clears the certificate instead
                // of looking it up.
                if (txtCertificado.Text != string.Empty && datosProduccion.PdFechaContraste != string.Empty && datosProduccion.PdCuadrilla != string.Empty)
                {
                    int P_id = int.Parse(datosProduccion.PdInspectorId);
                    string P_certificado = txtCertificado.Text;
                    // A null result means the number is not known for this client.
                    DigitationContrasteModel validateCertificadoNoUtilizado = myRepository.validateCertificado(IdCliente, P_certificado);
                    if (validateCertificadoNoUtilizado == null)
                    {
                        if (!loadInit) MessageBox.Show("Número de certificado no está registrado o es incorrecto.", "Error");
                        txtCertificado.Text = string.Empty;
                        datosProduccion.PdNumeroCertificado = string.Empty;
                        datosProduccion.PdNumeroCertificadoId = string.Empty;
                        validateItemUsuario(6);
                        Console.WriteLine(" aquii");
                        return;
                    }
                    // The in-use check is skipped when the number equals temp_numeroCertificado,
                    // so that number passes even if it is counted as used.
                    if (temp_numeroCertificado != P_certificado)
                    {
                        DigitationContrasteModel validateCertificadoUtilizadoModel = myRepository.validateCertificadoUtilizado(IdCliente, P_certificado);
                        // A positive CertificadoValidacion means the number is already taken, so
                        // it is rejected.
                        if (validateCertificadoUtilizadoModel.CertificadoValidacion > 0)
                        {
                            Console.WriteLine(" aquiffffi");
                            if (!loadInit) MessageBox.Show("El Número de certificado ya ha sido utilizado.", "Alerta");
                            txtCertificado.Text = string.Empty;
                            datosProduccion.PdNumeroCertificado = string.Empty;
                            datosProduccion.PdNumeroCertificadoId = string.Empty;
                            validateItemUsuario(6);
                            return;
                        }
                    }

                    if (validateCertificadoNoUtilizado != null)
                    {
                        // The record's Id is stored as text alongside the number.
                        datosProduccion.PdNumeroCertificado = P_certificado;
                        datosProduccion.PdNumeroCertificadoId = validateCertificadoNoUtilizado.Id.ToString();
                    }
                }
                else
                {
                    Console.WriteLine("aaaaa aquii");
                    txtCertificado.Text = string.Empty;
                    datosProduccion.PdNumeroCertificado = string.Empty;
                    datosProduccion.PdNumeroCertificadoId = string.Empty;
                }
                // Refreshes the certificate error label after any change to the text.
                validateItemUsuario(6);
            }
        }


    }
}
