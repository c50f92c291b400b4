/*
 * Exports field-work records to an .xlsx file through a WPF window in two stages. The user picks a
 * consolidated format, a date range or an SST, and a target path. Continuar validates the input,
 * writes the dates and filters into the shared datosRegistro, and asks the repository for matching
 * rows, which it keeps in _listar. Guardar validates again, shows the loading panel, and has
 * ExportarExcel turn _listar into a DataTable whose columns depend on the client and the selected
 * format. ClosedXML then saves it to datosRegistro.RutaSaveFile, so Continuar must have filled
 * _listar before Guardar can export anything.
 */
#region NAMESPACES

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ClosedXML.Excel;
using SyteZo.Models;
using SyteZo.Repositories;
using Microsoft.Win32;

#endregion

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormExport2View : Window
    {
        #region DECLARACIONES

        /// <summary>
        /// Filter values passed in by the caller of the constructor; only IdAcna is copied into the
        /// query model, and IdCliente decides which formats and column layouts are offered.
        /// </summary>
        private int IdAcna;
        private int IdCliente;
        private int NombreAnio;
        /// <summary>
        /// Row count of the last query, shown in txtExportTotal and used to decide whether the save
        /// button appears.
        /// </summary>
        private int RegistrosTotal;

        //Modelo datos
        private IDigitationExportRepository myRepository;
        /// <summary>
        /// Result of the last GetByAll query; ExportarExcel reads it, so it is only meaningful
        /// after PanelContinuarView has run.
        /// </summary>
        private ObservableCollection<DigitationExportModel> _listar;
        /// <summary>
        /// Query and output model shared by every step: the constructor sets Acna, validRangoFecha
        /// sets the date range, PanelContinuarView sets SST and PdRealizado, and
        /// SaveFileDialog_Click sets the output path.
        /// </summary>
        private DigitationExportModel datosRegistro = new DigitationExportModel();

        private System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        #endregion

        /// <summary>
        /// Win32 SendMessage import, used so the custom title bar can start a native window drag.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Builds the window for one client and one Acna value, fills the format list for that
        /// client, and hides every panel that belongs to the later stages so only the input panel
        /// is visible.
        /// </summary>
        public DigitationFormExport2View(int _idAcna, int _idCliente, int _nombreAnio)
        {
            InitializeComponent();

            myRepository = new DigitationExportRepository();

            IdAcna = _idAcna;
            IdCliente = _idCliente;
            NombreAnio = _nombreAnio;

            // Acna is the only filter set here; dates and SST are added later from the form.
            datosRegistro.Acna = IdAcna;

            // Must run before the user can pick anything, because habilitarExport and
            // ExportarExcel both depend on which combo entries exist.
            listarFormatoConsolidado();

            // The result, loading and message panels stay hidden until Continuar or Guardar moves
            // the window into its next stage.
            panelContinuar.Visibility = Visibility.Hidden;

            panelLoadingImage.Visibility = Visibility.Hidden;
            panelLoadingText.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Set from _MainModalView.GetViewModal() just before closing, so the overlay it refers to
        /// is closed together with this window.
        /// </summary>
        private _MainModalView _viewModal = null;
         
        #region EVENTO BOTONES
        /// <summary>
        /// Lets the borderless window be dragged by its title bar: the click is forwarded to
        /// Windows as a non-client mouse-down on the caption area, which starts the native move
        /// loop.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        /// <summary>
        /// Escape goes through the same confirmation as the cancel button instead of closing
        /// straight away.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }

        /// <summary>
        /// Closes the overlay and this window only after the user answers Yes; with No nothing
        /// changes and the form keeps its state.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            var result = MessageBox.Show("¿Desea cancelar sin exportar datos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                base.Close();
            }
        }

        /// <summary>
        /// Closes the overlay and the window without asking, since it is only shown after a
        /// successful export.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            base.Close();
        }

        /// <summary>
        /// Formats offered per client: client 2 gets R7 at index 0 and R4 at index 1; clients 3, 4
        /// and 6 get a single Consolidado entry at index 0. Any other client gets an empty list, so
        /// the combo can never be selected and the export button is never enabled. ExportarExcel
        /// branches on these same index and client pairs.
        /// </summary>
        private void listarFormatoConsolidado()
        {
            #region COMBOBOX LISTAR-FORMATO-CONSOLIDADO

            if (IdCliente == 2)
            {
                comboFormatoConsolidado.Items.Add("R7");
                comboFormatoConsolidado.Items.Add("R4");
            }
            else if (IdCliente == 3 || IdCliente == 4 || IdCliente == 6)
            {
                // Index 0 here selects the client 3, 4 or 6 layout in ExportarExcel, so reordering
                // these entries changes which columns are written.
                comboFormatoConsolidado.Items.Add("Consolidado");
            }

            #endregion
        }


        /// <summary>
        /// Re-checks the form on every format change so btnSave follows the current input.
        /// </summary>
        private void comboFormatoConsolidado_Change(object sender, SelectionChangedEventArgs e)
        {
            habilitarExport();
        }

        /// <summary>
        /// Runs on each key release in the Desde field, so the button state follows every
        /// keystroke.
        /// </summary>
        private void txtDesde_KeyUp(object sender, KeyEventArgs e)
        {
            habilitarExport();
        }


        /// <summary>
        /// Enables btnSave only when a format is selected and either Desde holds a valid dd/MM/yyyy
        /// date or SST is not empty. Hasta is not checked here; btnContinuar_Click checks it.
        /// </summary>
        public void habilitarExport()
        {
            int errorCombos = 0;

            // Any change to the input hides Guardar, so the user has to run Continuar again before
            // exporting with the new filters.
            btnGuardar.Visibility = Visibility.Hidden;

            #region COMBOBOX

            // SelectedIndex is -1 while nothing is chosen, which also covers clients that were
            // given no formats.
            if (this.comboFormatoConsolidado.SelectedIndex < 0)
            {
                errorCombos++;
            }

            #endregion

            #region MASKEDTEXTBOX

            // Counts an error only when both alternatives fail. For example "31/02/2024" does not
            // parse, so with an empty SST the button stays disabled, while "05/03/2024" enables it
            // even if SST is empty.
            if (
                    DateTime.TryParseExact(txtDesde.Text,
                    "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateSelected) == false && this.txtSST.Text.Length == 0
                    )    //en caso la fecha este vacio
            {
                errorCombos++;
            }



            #endregion

            // Any counted error disables the button, and zero errors enable it, so the state is
            // recomputed from scratch on each call.
            if (errorCombos > 0)
            {
                btnSave.IsEnabled = false;
            }
            else
            {
                btnSave.IsEnabled = true;
            }
        }


        /// <summary>
        /// Asks the user for a new .xlsx path. An existing file is refused with a warning, so an
        /// earlier export is never overwritten from this dialog.
        /// </summary>
        private void SaveFileDialog_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog = new SaveFileDialog();
            // The first filter is .xlsx, and DefaultExt with AddExtension appends ".xlsx" when the
            // user types a bare name.
            saveFileDialog.Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*";
            saveFileDialog.DefaultExt = "xlsx";
            saveFileDialog.AddExtension = true;
            // CheckFileExists is false because the chosen file is meant to be new; the code below
            // rejects names that already exist.
            saveFileDialog.CheckFileExists = false;

            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {

                    // FileName holds the full path, which is what workbook.SaveAs later writes to.
                    string rutaArchivo = saveFileDialog.FileName;

                    // Validar si el archivo ya existe
                    if (System.IO.File.Exists(rutaArchivo))
                    {
                        // Returning here leaves both the textbox and datosRegistro.RutaSaveFile as
                        // they were before this dialog.
                        MessageBox.Show("El archivo ya existe. Por favor, elija otro nombre o ubicación.", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // ExportarExcel saves to this model field, while the validation steps only
                    // check txtRutaArchivo, so both are set together.
                    datosRegistro.RutaSaveFile = rutaArchivo;

                    // Actualizar el TextBox en la interfaz
                    txtRutaArchivo.Text = rutaArchivo;
                }
                else
                {
                    // Cancelling the dialog empties the textbox, which makes the Continuar and
                    // Guardar checks report the path as missing.
                    txtRutaArchivo.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Mostrar un mensaje de error si ocurre un problema
                MessageBox.Show("Se ha producido un error al crear el archivo:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// First stage: validates the form, normalises the dates into datosRegistro, switches to
        /// the loading view, and starts the query. The checks run in order (format, dates or SST,
        /// path) and the first one that fails shows a message and stops the stage.
        /// </summary>
        private void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            // The handler already runs on the UI thread, so this Invoke runs the block
            // synchronously and the controls can be read directly.
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {

                    #region COMBOBOX

                    // Same selection test as habilitarExport, repeated here because the button is
                    // not the only route into this handler.
                    if (this.comboFormatoConsolidado.SelectedIndex < 0)
                    {
                        MessageBox.Show("Selecciona el Formato De Consolidado.");
                        return;
                    }

                    #endregion

                    #region MASKEDTEXTBOX


                    // With a valid Desde, Hasta must also parse; both are then normalised by
                    // validRangoFecha, which writes them back to the textboxes and into
                    // datosRegistro.
                    if (DateTime.TryParseExact(txtDesde.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateSelectedDesde))
                    {
                        if (DateTime.TryParseExact(txtHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateSelectedHasta))
                        {
                            // validRangoFecha can raise a FormatException on odd input; that
                            // exception reaches the catch at the end of this method.
                            validRangoFecha(txtDesde.Text, txtHasta.Text);
                        }
                        else
                        {
                            MessageBox.Show("Seleccione una fecha en formato dd/MM/yyyy en el campo Hasta.");
                            return;
                        }
                    }
                    else
                    {
                        // When Desde does not parse, the query can still run if an SST is given;
                        // in that case validRangoFecha is not called and the date fields in
                        // datosRegistro keep whatever they held before.
                        if (txtSST.Text.Length == 0)        //en caso la fecha este vacio y el campo sst tambien
                        {
                            MessageBox.Show("Seleccione una fecha en formato dd/MM/yyyy en el campo Desde o indique un SST válido");
                            return;
                        }
                    }


                    #endregion


                    // The path is checked through the textbox, which is empty after a cancelled
                    // save dialog.
                    if (txtRutaArchivo.Text.Length == 0)
                    {
                        MessageBox.Show("Campo de Ruta De Archivo está vacío");
                        return;
                    }


                    // Hides the inputs so the filters cannot change while the query is loading.
                    btnContinuar.Visibility = Visibility.Hidden;
                    panelInput.Visibility = Visibility.Hidden;
                    panelLoadingText.Visibility = Visibility.Visible;

                    // Runs the repository query; as an async void method it shows its own errors
                    // and does not report back to this handler.
                    PanelContinuarView();
                }
                catch (Exception ex)
                {
                    // Catches failures from the validation above, such as date parsing inside
                    // validRangoFecha.
                    MessageBox.Show("Ocurrió un error al guardar los datos en el archivo: " + ex.Message);
                }

            }));
        }

        /// <summary>
        /// Second stage: three awaited steps run in order. They repeat the form checks, show the
        /// loading panel, then build and save the workbook. Each Task.Run only marshals its work
        /// back onto the UI thread through Dispatcher.Invoke, because all the code touches WPF
        /// controls.
        /// </summary>
        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Repeats the Continuar validation so the export uses the current input, including
                // validRangoFecha normalising the dates again.
                await Task.Run(() =>
                {

                    Dispatcher.Invoke(new Action(() =>
                    {
                        #region COMBOBOX

                        if (this.comboFormatoConsolidado.SelectedIndex < 0)
                        {
                            MessageBox.Show("Selecciona el Formato De Consolidado.");
                            return;
                        }

                        #endregion

                        #region MASKEDTEXTBOX


                        // Same date rule as Continuar: a valid Desde needs a valid Hasta; without
                        // a valid Desde, an SST is required.
                        if (DateTime.TryParseExact(txtDesde.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateSelectedDesde))
                        {
                            if (DateTime.TryParseExact(txtHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateSelectedHasta))
                            {
                                validRangoFecha(txtDesde.Text, txtHasta.Text);
                            }
                            else
                            {
                                MessageBox.Show("Seleccione una fecha en formato dd/MM/yyyy en el campo Hasta.");
                                return;
                            }
                        }
                        else
                        {
                            if (txtSST.Text.Length == 0)        //en caso la fecha este vacio y el campo sst tambien
                            {
                                MessageBox.Show("Seleccione una fecha en formato dd/MM/yyyy en el campo Desde o indique un SST válido");
                                return;
                            }
                        }


                        #endregion


                        // An empty path textbox is reported here before any workbook is created.
                        if (txtRutaArchivo.Text.Length == 0)
                        {
                            MessageBox.Show("Campo de Ruta De Archivo está vacío");
                            return;
                        }


                        // Blocks the UI thread for 20 ms at the end of the validation block.
                        System.Threading.Thread.Sleep(20);
                    }));
                });

                // Switches the window to the loading image and hides every button while the
                // workbook is built.
                await Task.Run(() =>
                {

                    Dispatcher.Invoke(new Action(() =>
                    {
                        loadingExport();
                    }));
                });


                // Builds and saves the workbook from _listar, the list that the last Continuar
                // query loaded.
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ExportarExcel();
                    }));

                });
            }
            catch (Exception ex)
            {
                // Only exceptions raised directly in these steps land here; ExportarExcel reports
                // its own errors with a separate message box.
                MessageBox.Show("Ocurrió un error al guardar los datos en el archivo: " + ex.Message);
            }
        }


        #endregion



        #region FUNCIONES

        /// <summary>
        /// Returns value1/value2 as a whole percentage, rounding halves away from zero. For example
        /// "1" and "4" give 0.25, so 25; "1" and "8" give 12.5, which becomes 13. Both strings are
        /// parsed with the current culture. A zero denominator throws DivideByZeroException and
        /// unparsable text throws ArgumentException, so callers must handle both.
        /// </summary>
        public double DividirNumeros(string value1, string value2)
        {

            // Both values must parse; if either fails, execution goes to the ArgumentException
            // branch without dividing.
            if (double.TryParse(value1, out double numerador) && double.TryParse(value2, out double denominador))
            {
                // The check is needed because double division by zero would not throw but would
                // give Infinity or NaN.
                if (denominador != 0)
                {
                    // Realizar la división
                    double resultado = numerador / denominador;

                    // Calcular el porcentaje y redondear al entero más cercano con punto de desempate hacia arriba
                    double porcentaje = Math.Round(resultado * 100, 0, MidpointRounding.AwayFromZero);

                    // The result is a double such as 25, not 0.25, so callers get the percentage
                    // directly.
                    return porcentaje;
                }
                else
                {
                    // Evitar la división por cero
                    throw new DivideByZeroException("No se puede dividir por cero.");
                }
            }
            else
            {
                // Manejar el caso en el que los valores no sean números válidos
                throw new ArgumentException("Los valores proporcionados no son números válidos.");
            }
        }


        /// <summary>
        /// Runs the query for the current filters and moves the window to its result view. The
        /// total count decides the next step: any rows show Guardar with a full progress bar, and
        /// zero rows leave only Cancelar visible.
        /// </summary>
        private async void PanelContinuarView()
        {
            try
            {

                // The work is marshalled back to the UI thread, so the repository call runs there
                // while the controls are updated.
                await Task.Run(() =>
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        // A fresh repository is created for every query instead of reusing the one
                        // from the constructor.
                        myRepository = new DigitationExportRepository();

                        // For client 2 the R7 format (index 0) also filters on PdRealizado "1";
                        // the R4 format leaves the field as it was.
                        if (comboFormatoConsolidado.SelectedIndex == 0 && IdCliente == 2)
                        {
                            datosRegistro.PdRealizado = "1";
                        }


                        // SST is only set when text is present; an empty field leaves any earlier
                        // SST value in datosRegistro unchanged.
                        if (this.txtSST.Text.Trim().ToString().Length > 0)
                        {
                            datosRegistro.SST = this.txtSST.Text.Trim().ToString();
                        }

                        // GetByAll receives the whole shared model, so Acna, the dates, SST and
                        // PdRealizado set above all reach the repository together.
                        _listar = myRepository.GetByAll(datosRegistro);
                        int rows = _listar.Count;
                        if (rows >= 0) { RegistrosTotal = rows; }

                        // Replaces the loading text with the result panel, which shows the total
                        // row count.
                        panelLoadingText.Visibility = Visibility.Hidden;
                        panelContinuar.Visibility = Visibility.Visible;
                        btnContinuar.Visibility = Visibility.Hidden;

                        txtExportTotal.Text = RegistrosTotal.ToString();

                        // Guardar appears only when at least one row exists, so ExportarExcel is
                        // normally reached with a non-empty _listar.
                        if (RegistrosTotal > 0)
                        {
                            ProgressBarTotal.Value = 100;
                            btnGuardar.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            // With zero rows only Cancelar is offered, so the user can leave but
                            // cannot save an empty file from here.
                            btnCancelar.Visibility = Visibility.Visible;
                            btnGuardar.Visibility = Visibility.Hidden;
                        }
                    }));

                });

            }
            catch (Exception ex)
            {
                // The error message is shown through the dispatcher because the catch runs after
                // the await and must reach the UI.
                Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(ex.Message, "no se pudo obtener los datos solicitados.");
                }));
            }
        }

        /// <summary>
        /// Switches to the loading image and hides the input, result and button controls, so
        /// nothing can be clicked while the workbook is being built.
        /// </summary>
        private async void loadingExport()
        {
            await Task.Run(() =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    panelLoadingImage.Visibility = Visibility.Visible;
                    btnCancelar.Visibility = Visibility.Hidden;
                    panelContinuar.Visibility = Visibility.Hidden;
                    panelInput.Visibility = Visibility.Hidden;
                    btnGuardar.Visibility = Visibility.Hidden;
                }));
            });

            await Task.Delay(10);
        }

        /// <summary>
        /// Builds the whole sheet in memory and then saves it. The DataTable columns and row values
        /// depend on the client and format pair: client 2 with R7 or R4, or clients 3, 4 or 6 with
        /// index 0. Each branch adds its own header names and fills one row per record in _listar.
        /// The table is written from A1, widths are fitted to the content, and the file is saved to
        /// datosRegistro.RutaSaveFile before the success panel is shown.
        /// </summary>
        private async void ExportarExcel()
        {
            // The work is sent to the UI thread because it reads comboFormatoConsolidado and
            // updates progressBar and the panels.
            await Task.Run(() =>
            {
                try
                {
                    // The workbook is disposed when this block ends, after both dispatcher calls
                    // have finished.
                    using (var workbook = new XLWorkbook())
                    {
                        // The sheet is built and saved inside this one synchronous dispatcher
                        // call, so SaveAs has finished before the success panel below is shown.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            var worksheet = workbook.Worksheets.Add("Datos");
                            var rowCount = _listar.Count;

                            // With no rows, a notice is shown and this build step is left before
                            // anything is written or saved.
                            if (rowCount == 0)
                            {
                                MessageBox.Show("No hay datos para exportar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                return;
                            }

                            //config ProgressBar
                            progressBar.Minimum = 0;
                            // The progress bar range is set from the row count, with 30 as the
                            // starting value.
                            progressBar.Maximum = rowCount - 30;
                            progressBar.Value = 30;

                            // Column names added to this DataTable become the header row of the
                            // sheet, and every value is stored as text because the columns are
                            // added without a type.
                            var dataTable = new DataTable();

                            //PARA CADA CLIENTE ES UN FORMATO DIFERENTE
                            #region [DATATABLE]

                            if (comboFormatoConsolidado.SelectedIndex == 0 && IdCliente == 2)
                            {
                                // R7 layout for client 2: record fields first, then one column per
                                // installed material, PRECINTOS, and a recovered-materials block
                                // whose headers end in "_" so they do not clash with the installed
                                // columns of the same name. Any cell that no branch fills stays
                                // DBNull and is written as an empty cell.
                                dataTable.Columns.Add("Item");
                                dataTable.Columns.Add("SST");
                                dataTable.Columns.Add("Suministro");
                                dataTable.Columns.Add("Fecha Instalacion");
                                dataTable.Columns.Add("Técnico Instalador");
                                dataTable.Columns.Add("Fase (M/T)");
                                dataTable.Columns.Add("Nº Medidor Inst");
                                dataTable.Columns.Add("Marca");
                                dataTable.Columns.Add("Observaciones");
                                dataTable.Columns.Add("MEDIDOR MONO");
                                dataTable.Columns.Add("MEDIDOR TRIFA");
                                dataTable.Columns.Add("TORNILLO 1/2");
                                dataTable.Columns.Add("TORNILLO 3/4");
                                dataTable.Columns.Add("ANTIRROBO 1/8");
                                dataTable.Columns.Add("ANTIRROBO 1/2");
                                dataTable.Columns.Add("ANTIRROBO 3/4");
                                dataTable.Columns.Add("MICA");
                                dataTable.Columns.Add("LOZA MONO");
                                dataTable.Columns.Add("LOZA TRIFA");
                                dataTable.Columns.Add("FUSIBLE 30");
                                dataTable.Columns.Add("FUSIBLE 60");
                                dataTable.Columns.Add("Cerradura");
                                dataTable.Columns.Add("TABLERO L");
                                dataTable.Columns.Add("TABLERO LT");
                                dataTable.Columns.Add("TW 4MM - NEGRO");
                                dataTable.Columns.Add("TW 6MM - NEGRO");
                                dataTable.Columns.Add("ITM 2X16");
                                dataTable.Columns.Add("ITM 2X32");
                                dataTable.Columns.Add("ITM 2X50");
                                dataTable.Columns.Add("ITM 3X32");
                                dataTable.Columns.Add("ITM 3X63");
                                dataTable.Columns.Add("RIEL DIN  P. ITM. BIP. Y TRIP.");
                                dataTable.Columns.Add("TAPA LC");
                                dataTable.Columns.Add("TAPA LL");
                                dataTable.Columns.Add("TAPA LT");
                                dataTable.Columns.Add("TAPA LR FIBRA");
                                dataTable.Columns.Add("TAPA LTR");
                                dataTable.Columns.Add("PRECINTOS");
                                //recupero
                                dataTable.Columns.Add("TAPA FIBRA_");
                                // The trailing underscore keeps each recovered-material column
                                // distinct from its installed counterpart, such as MICA and MICA_,
                                // because DataTable column names must be unique.
                                dataTable.Columns.Add("TAPA METAL_");
                                dataTable.Columns.Add("MICA_");
                                dataTable.Columns.Add("LOZA MONO_");
                                dataTable.Columns.Add("LOZA TRIFA_");
                                dataTable.Columns.Add("LOZA T-30_");
                                dataTable.Columns.Add("FUSIBLE 30_");
                                dataTable.Columns.Add("FUSIBLE 60_");
                                dataTable.Columns.Add("TABLERO MADERA_");
                                dataTable.Columns.Add("Cerradura_");
                                dataTable.Columns.Add("ITM MONOFASICO_");
                                dataTable.Columns.Add("ITM TRIFASICO_");
                                dataTable.Columns.Add("TW 1X16_");
                                dataTable.Columns.Add("TW 1x6_");
                                dataTable.Columns.Add("TW 1x4_");
                                dataTable.Columns.Add("MEDIDOR MONO_");
                                dataTable.Columns.Add("MEDIDOR TRIFA_");


                                for (int i = 0; i < _listar.Count; i++)
                                {
                                    var itemExcel = _listar[i];

                                    DataRow row = dataTable.NewRow();


                                    row["Item"] = i + 1; //autonumérico
                                    // Item is the 1-based position in _listar, not a stored id, so
                                    // it always runs 1, 2, 3 in query order.
                                    row["SST"] = itemExcel.SST;
                                    row["Suministro"] = itemExcel.Suministro;
                                    row["Fecha Instalacion"] = itemExcel.PdFechaContraste;
                                    row["Técnico Instalador"] = itemExcel.PdInspectorNombre;

                                    // Only the first letter of the programmed phase counts:
                                    // "Monofásico" or "m..." gives "M", and any other non-empty
                                    // value gives "T". An empty phase leaves the cell empty.
                                    row["Fase (M/T)"] = itemExcel.ProgramacionFase != string.Empty ? itemExcel.ProgramacionFase[0].ToString().ToUpper() == "M" ? "M" : "T" : string.Empty;
                                    row["Nº Medidor Inst"] = itemExcel.PdSerieInstalado != string.Empty ? itemExcel.PdSerieInstalado : string.Empty;
                                    row["Marca"] = itemExcel.PdMarcaInstaladoAbreviatura != string.Empty ? itemExcel.PdMarcaInstaladoAbreviatura : string.Empty;
                                    row["Observaciones"] = itemExcel.PdObservacion != string.Empty ? itemExcel.PdObservacion : string.Empty;

                                    // The installed phase turns into two flag columns. A first
                                    // letter "M" puts "1" in MEDIDOR MONO, "T" puts "1" in MEDIDOR
                                    // TRIFA, and any other letter leaves both empty.
                                    row["MEDIDOR MONO"] = itemExcel.PdFaseInstalado != string.Empty ? itemExcel.PdFaseInstalado[0].ToString().ToUpper() == "M" ? "1" : string.Empty : string.Empty;
                                    row["MEDIDOR TRIFA"] = itemExcel.PdFaseInstalado != string.Empty ? itemExcel.PdFaseInstalado[0].ToString().ToUpper() == "T" ? "1" : string.Empty : string.Empty;
                                    row["TORNILLO 3/4"] = string.Empty;

                                    //OBTENER MATERIALES Y CANTIDADES
                                    ObservableCollection<DigitationExportModel> detMateriales = myRepository.GetByProduccionMateriales(itemExcel.Id);
                                    // Installed materials come from one repository call per
                                    // exported row, keyed by the record Id; a null or empty result
                                    // leaves every material column blank.
                                    if (detMateriales != null && detMateriales.Any())
                                    {
                                        // Maps material ids to column names. Ids without an entry,
                                        // such as 4, are ignored, and ids 28 and 29 both point to
                                        // TAPA LTR, so whichever comes later in the result sets
                                        // that cell.
                                        var materialMapping = new Dictionary<int, string>
                                        {
                                            { 3, "TORNILLO 1/2" },
                                            { 5, "ANTIRROBO 1/8" },
                                            { 6, "ANTIRROBO 1/2" },
                                            { 7, "ANTIRROBO 3/4" },
                                            { 8, "MICA" },
                                            { 9, "LOZA MONO" },
                                            { 10, "LOZA TRIFA" },
                                            { 11, "FUSIBLE 30" },
                                            { 12, "FUSIBLE 60" },
                                            { 13, "Cerradura" },
                                            { 14, "TABLERO L" },
                                            { 15, "TABLERO LT" },
                                            { 16, "TW 4MM - NEGRO" },
                                            { 17, "TW 6MM - NEGRO" },
                                            { 18, "ITM 2X16" },
                                            { 19, "ITM 2X32" },
                                            { 20, "ITM 2X50" },
                                            { 21, "ITM 3X32" },
                                            { 22, "ITM 3X63" },
                                            { 23, "RIEL DIN  P. ITM. BIP. Y TRIP." },
                                            { 24, "TAPA LC" },
                                            { 25, "TAPA LL" },
                                            { 26, "TAPA LT" },
                                            { 27, "TAPA LR FIBRA" },
                                            { 28, "TAPA LTR" },
                                            { 29, "TAPA LTR" }
                                        };

                                        // Agregar datos del MaterialId en la tabla
                                        foreach (var material in detMateriales)
                                        {
                                            // MaterialCantidad is copied as it is, so the cell
                                            // shows the repository's quantity text without any
                                            // summing; a repeated id overwrites the earlier value.
                                            if (materialMapping.TryGetValue(material.MaterialId, out string columnName))
                                            {
                                                row[columnName] = material.MaterialCantidad;
                                            }
                                        }
                                    }

                                    // OBTENER PRECINTOS
                                    row["PRECINTOS"] = itemExcel.PdPrecintoInstalado1 != string.Empty ? itemExcel.PdPrecintoInstalado1 + (itemExcel.PdPrecintoInstalado2 != string.Empty ? ", " + itemExcel.PdPrecintoInstalado2 : string.Empty) + (itemExcel.PdPrecintoInstalado3 != string.Empty ? ", " + itemExcel.PdPrecintoInstalado3 : string.Empty) : string.Empty;


                                    // OBTENER MATERIALES RECUPERADOS
                                    ObservableCollection<DigitationExportModel> details = myRepository.GetByProduccionMaterialesRecupero(itemExcel.Id);
                                    // Recovered materials are matched by their Material name
                                    // rather than by id, using an exact, case-sensitive lookup.
                                    if (details != null && details.Any())
                                    {
                                        // Agregar datos a la tabla
                                        foreach (var item in details)
                                        {
                                            // Names must match exactly, so "Loza Monofásico" fills
                                            // LOZA MONO_ but "loza monofásico" or a version
                                            // without the accent is skipped.
                                            var materialMapping = new Dictionary<string, string>
                                                {
                                                    { "Tapa Fibra", "TAPA FIBRA_" },
                                                    { "Tapa Metal", "TAPA METAL_" },
                                                    { "Loza Monofásico", "LOZA MONO_" },
                                                    { "Loza Trifásico", "LOZA TRIFA_" },
                                                    { "Fusible 30", "FUSIBLE 30_" },
                                                    { "Fusible 60", "FUSIBLE 60_" },
                                                    { "ITM MONO", "ITM MONOFASICO_" },
                                                    { "ITM TRIFA", "ITM TRIFASICO_" }
                                                };

                                            // Unmatched names are skipped; matched ones overwrite
                                            // the cell, so a repeated name keeps its last
                                            // quantity.
                                            if (materialMapping.TryGetValue(item.Material, out string columnName))
                                            {
                                                row[columnName] = item.MaterialCantidad;
                                            }
                                        }
                                    }

                                    //nuevas columnas recupero
                                    row["MICA_"] = string.Empty;
                                    // These recovered-material columns have no source in the query
                                    // and are written as empty text.
                                    row["LOZA T-30_"] = string.Empty;
                                    row["TABLERO MADERA_"] = string.Empty;
                                    row["Cerradura_"] = string.Empty;
                                    row["TW 1X16_"] = string.Empty;
                                    row["TW 1x6_"] = string.Empty;
                                    row["TW 1x4_"] = string.Empty;

                                    // The removed meter's phase is flagged the same way as the
                                    // installed one: a first letter "M" marks MEDIDOR MONO_, "T"
                                    // marks MEDIDOR TRIFA_.
                                    row["MEDIDOR MONO_"] = itemExcel.PdFaseRetirado != string.Empty ? itemExcel.PdFaseRetirado[0].ToString().ToUpper() == "M" ? "1" : string.Empty : string.Empty;
                                    row["MEDIDOR TRIFA_"] = itemExcel.PdFaseRetirado != string.Empty ? itemExcel.PdFaseRetirado[0].ToString().ToUpper() == "T" ? "1" : string.Empty : string.Empty;




                                    // Agregar la fila al DataTable
                                    dataTable.Rows.Add(row);
                                }
                            }

                            // R4 layout for client 2: one row per record with the removed reading,
                            // the installed meter, the return codes and a status. Contratista,
                            // Conteo and Lectura Inicio are fixed values written on every row.
                            if (comboFormatoConsolidado.SelectedIndex == 1 && IdCliente == 2)
                            {
                                dataTable.Columns.Add("N°");
                                dataTable.Columns.Add("N° OT");
                                dataTable.Columns.Add("N° Manser");
                                dataTable.Columns.Add("N° Suministro");
                                dataTable.Columns.Add("Lectura Retiro");
                                dataTable.Columns.Add("Marca medidor instalado");
                                dataTable.Columns.Add("N° Medidor Instalado");
                                dataTable.Columns.Add("Lectura Inicio");
                                dataTable.Columns.Add("Fecha ejecución");
                                dataTable.Columns.Add("Ruta");
                                dataTable.Columns.Add("Técnico");
                                dataTable.Columns.Add("Código Motivos de Devolución");
                                dataTable.Columns.Add("Sub Código Devolución 1");
                                dataTable.Columns.Add("Sub Código Devolución 2");
                                dataTable.Columns.Add("Observaciones");
                                dataTable.Columns.Add("Tipo Medidor(M / T)");
                                dataTable.Columns.Add("Contratista");
                                dataTable.Columns.Add("Conteo");
                                dataTable.Columns.Add("Status");


                                // The row number restarts at 1 for this layout as well,
                                // independent of any id from the repository.
                                for (int i = 0; i < _listar.Count; i++)
                                {


                                    var itemExcel = _listar[i];

                                    DataRow row = dataTable.NewRow();


                                    row["N°"] = i + 1;
                                    row["N° OT"] = itemExcel.SST;
                                    row["N° Manser"] = itemExcel.Manser;
                                    row["N° Suministro"] = itemExcel.Suministro;
                                    row["Lectura Retiro"] = itemExcel.PdLecturaRetirado;

                                    row["Marca medidor instalado"] = itemExcel.PdMarcaInstaladoAbreviatura != string.Empty ? itemExcel.PdMarcaInstaladoAbreviatura : string.Empty;
                                    row["N° Medidor Instalado"] = itemExcel.PdSerieInstalado != string.Empty ? itemExcel.PdSerieInstalado : string.Empty;
                                    row["Lectura Inicio"] = "0";
                                    row["Fecha ejecución"] = itemExcel.PdFechaContraste;
                                    row["Ruta"] = itemExcel.ProgramacionRuta;
                                    row["Técnico"] = itemExcel.PdInspectorNombre;
                                    row["Código Motivos de Devolución"] = itemExcel.PdImpedimentoCodigo;
                                    row["Sub Código Devolución 1"] = itemExcel.PdSubCodigoImpedimento1;
                                    row["Sub Código Devolución 2"] = itemExcel.PdSubCodigoImpedimento2;
                                    row["Observaciones"] = itemExcel.PdObservacion;
                                    // Unlike R7, the installed phase is copied whole here instead
                                    // of being reduced to one letter.
                                    row["Tipo Medidor(M / T)"] = itemExcel.PdFaseInstalado;
                                    row["Contratista"] = "CT";
                                    row["Conteo"] = "1";

                                    // PdRealizado "1" gives Realizado and "0" gives Impedimento;
                                    // any other value, including empty, gives Reprogramado.
                                    row["Status"] = itemExcel.PdRealizado == "1" ? "Realizado" : itemExcel.PdRealizado == "0" ? "Impedimento" : "Reprogramado";

                                    // Agregar la fila al DataTable
                                    dataTable.Rows.Add(row);
                                }
                            }

                            // Layout for client 3: installed meter details, removed meter details,
                            // installation materials shown as SI/NO flags, and an executed or
                            // pending status.
                            if (comboFormatoConsolidado.SelectedIndex == 0 && IdCliente == 3)
                            {
                                dataTable.Columns.Add("ITEM");
                                dataTable.Columns.Add("SUMINISTRO");
                                dataTable.Columns.Add("FECHA INTERVENIDA");
                                dataTable.Columns.Add("HORA INICIO");
                                dataTable.Columns.Add("HORA FINALIZACIÓN");
                                dataTable.Columns.Add("RUTA");
                                dataTable.Columns.Add("SED");
                                dataTable.Columns.Add("ZONA ADMINIS/ SECTOR.");
                                dataTable.Columns.Add("NOMBRE");
                                dataTable.Columns.Add("DIRECCIÓN");
                                dataTable.Columns.Add("TÉCNICO 1");
                                dataTable.Columns.Add("TÉCNICO 2");
                                dataTable.Columns.Add("N° DE SERIE (MEDIDOR)");
                                dataTable.Columns.Add("MARCA");
                                dataTable.Columns.Add("TIPO / MODELO");
                                dataTable.Columns.Add("CAPACIDAD");
                                dataTable.Columns.Add("AÑO");
                                dataTable.Columns.Add("DIGITOS ENTEROS");
                                dataTable.Columns.Add("DIGITO DECIMALES");
                                dataTable.Columns.Add("COLOR DE PRECINTOS");
                                dataTable.Columns.Add("PRECINTO SERIE 1");
                                dataTable.Columns.Add("PRECINTO SERIE 2");
                                dataTable.Columns.Add("LECTURA");
                                dataTable.Columns.Add("HILOS");
                                dataTable.Columns.Add("MEDIDOR (E (Electrónico /EM (Electromecánico)");
                                dataTable.Columns.Add("MARCA RET"); ;
                                dataTable.Columns.Add("TIPO/MODELO RET");
                                dataTable.Columns.Add("SERIE RET");
                                dataTable.Columns.Add("LECTURA RET");
                                dataTable.Columns.Add("HILOS RET");
                                dataTable.Columns.Add("SERIE PRECINTO RETIRADO DEL MEDIDOR");
                                dataTable.Columns.Add("SERIE PRECINTO RETIRADO CAJA PORTAMEDIDOR");
                                dataTable.Columns.Add("N° FASES");
                                dataTable.Columns.Add("TORNILLO AUTOROSCANTE");
                                dataTable.Columns.Add("PRECINTO FORZA EN CAJA TIPO II INSTALADO");
                                dataTable.Columns.Add("PRECINTO T. ANCLA DE PLASTICO INSTALADO");
                                dataTable.Columns.Add("LLAVE TÉRMICA");
                                dataTable.Columns.Add("NÚMERO DE FICHA");
                                dataTable.Columns.Add("OBSERVACION");
                                dataTable.Columns.Add("COORDENADAS");
                                dataTable.Columns.Add("ESTADO DE CAMBIO (EJECUTADO/PENDIENTE)");

                                // One row per record in _listar, in query order, each with one
                                // repository call for its materials.
                                for (int i = 0; i < _listar.Count; i++)
                                {
                                    var itemExcel = _listar[i];

                                    DataRow row = dataTable.NewRow();

                                    row["ITEM"] = i + 1;
                                    row["SUMINISTRO"] = itemExcel.Suministro;
                                    row["FECHA INTERVENIDA"] = itemExcel.PdFechaContraste;
                                    row["HORA INICIO"] = itemExcel.PdHoraInicio;
                                    row["HORA FINALIZACIÓN"] = itemExcel.PdHoraFin;
                                    row["RUTA"] = itemExcel.ProgramacionRuta;
                                    row["SED"] = itemExcel.ProgramacionSED;
                                    row["ZONA ADMINIS/ SECTOR."] = itemExcel.UsuarioZona;
                                    row["NOMBRE"] = itemExcel.UsuarioNombre;
                                    row["DIRECCIÓN"] = itemExcel.UsuarioDireccion;
                                    row["TÉCNICO 1"] = itemExcel.PdInspectorNombre;
                                    row["TÉCNICO 2"] = itemExcel.PdAsistenteNombre;

                                    row["N° DE SERIE (MEDIDOR)"] = itemExcel.PdSerieInstalado != string.Empty ? itemExcel.PdSerieInstalado : string.Empty;
                                    row["MARCA"] = itemExcel.PdMarcaInstalado != string.Empty ? itemExcel.PdMarcaInstalado : string.Empty;
                                    row["TIPO / MODELO"] = itemExcel.PdModeloInstalado != string.Empty ? itemExcel.PdModeloInstalado : string.Empty;
                                    // Builds a current range from the min and max fields. For
                                    // example min "5" and max "60" give "5-60 Amp"; an empty max
                                    // gives just "5 Amp".
                                    row["CAPACIDAD"] = itemExcel.PdCorrienteMaxInstalado != string.Empty ? (itemExcel.PdCorrienteMinInstalado + "-" + itemExcel.PdCorrienteMaxInstalado + " Amp") : itemExcel.PdCorrienteMinInstalado + " Amp";
                                    row["AÑO"] = itemExcel.PdAnioFabricacionInstalado != string.Empty ? itemExcel.PdAnioFabricacionInstalado : string.Empty;
                                    // Counts the digits before the first dot of the installed
                                    // reading. For example "12345.6" gives "5"; "12345" without a
                                    // dot gives its full length, "5".
                                    row["DIGITOS ENTEROS"] = itemExcel.PdLecturaInstalado.Contains(".") ? itemExcel.PdLecturaInstalado.Split('.')[0].Length.ToString() : itemExcel.PdLecturaInstalado.Length.ToString();
                                    // Counts the characters of the part after the first dot, so
                                    // "12345.6" gives "1"; a reading without a dot gives "0".
                                    row["DIGITO DECIMALES"] = itemExcel.PdLecturaInstalado.Contains(".") ? itemExcel.PdLecturaInstalado.Split('.')[1].Length.ToString() : "0";
                                    row["COLOR DE PRECINTOS"] = itemExcel.PdPrecintoColorInstalado != string.Empty ? itemExcel.PdPrecintoColorInstalado : string.Empty;
                                    row["PRECINTO SERIE 1"] = itemExcel.PdPrecintoInstalado1 != string.Empty ? itemExcel.PdPrecintoInstalado1 : string.Empty;
                                    row["PRECINTO SERIE 2"] = itemExcel.PdPrecintoInstalado2 != string.Empty ? itemExcel.PdPrecintoInstalado2 : string.Empty;
                                    row["LECTURA"] = itemExcel.PdLecturaInstalado != string.Empty ? itemExcel.PdLecturaInstalado + " KwH" : string.Empty;
                                    row["HILOS"] = itemExcel.PdHilosInstalado != string.Empty ? itemExcel.PdHilosInstalado : string.Empty;
                                    // Only the first character of PdClaseInstalado counts: "1"
                                    // means E, and any other non-empty value means EM.
                                    row["MEDIDOR (E (Electrónico /EM (Electromecánico)"] = itemExcel.PdClaseInstalado != string.Empty ? (itemExcel.PdClaseInstalado[0].ToString().ToUpper() == "1" ? "E" : "EM") : string.Empty;

                                    row["MARCA RET"] = itemExcel.PdMarcaRetirado != string.Empty ? itemExcel.PdMarcaRetirado : string.Empty;
                                    row["TIPO/MODELO RET"] = itemExcel.PdModeloRetirado != string.Empty ? itemExcel.PdModeloRetirado : string.Empty;
                                    row["SERIE RET"] = itemExcel.PdSerieRetirado != string.Empty ? itemExcel.PdSerieRetirado : string.Empty;
                                    row["LECTURA RET"] = itemExcel.PdLecturaRetirado != string.Empty ? itemExcel.PdLecturaRetirado : string.Empty;
                                    row["HILOS RET"] = itemExcel.PdHilosRetirado != string.Empty ? itemExcel.PdHilosRetirado : string.Empty;
                                    row["SERIE PRECINTO RETIRADO DEL MEDIDOR"] = itemExcel.PdPrecintoRetirado1 != string.Empty ? itemExcel.PdPrecintoRetirado1 : string.Empty;
                                    row["SERIE PRECINTO RETIRADO CAJA PORTAMEDIDOR"] = itemExcel.PdPrecintoCajaPortamedidor != string.Empty ? itemExcel.PdPrecintoCajaPortamedidor : string.Empty;
                                    row["N° FASES"] = itemExcel.PdFaseRetirado != string.Empty ? itemExcel.PdFaseRetirado : string.Empty;
                                    // Sum of the quantities for material id 3 in this record; only
                                    // whether it is above zero is exported.
                                    var atUnidades = 0.0;

                                    // Reuses the per-record materials query from the R7 layout,
                                    // but only one id is looked at here.
                                    ObservableCollection<DigitationExportModel> detMateriales = myRepository.GetByProduccionMateriales(itemExcel.Id);
                                    if (detMateriales != null && detMateriales.Any())
                                    {
                                        var materialObjetivos = new Dictionary<int, string>
                                        {
                                            { 3, "TORNILLO AUTOROSCANTE" }
                                        };

                                        // Agregar datos del MaterialId en la tabla
                                        foreach (var material in detMateriales)
                                        {
                                            if (materialObjetivos.TryGetValue(material.MaterialId, out var columnName))
                                            {
                                                // double.Parse uses the current culture and throws
                                                // on text that is not a number; the exception ends
                                                // the build and reaches the catch at the end of this
                                                // method.
                                                atUnidades += double.Parse(material.MaterialCantidad);
                                            }
                                        }
                                    }

                                    // For example, quantities "2" and "1" for id 3 add up to 3 and
                                    // give SI; no id 3 rows, or only zeros, give NO.
                                    row["TORNILLO AUTOROSCANTE"] = (atUnidades > 0) ? "SI" : "NO";

                                    // The box type is compared in upper case, so "ii" or "II"
                                    // gives SI for the Forza column and "III" gives SI for the
                                    // anchor column; any other non-empty type gives NO in both.
                                    row["PRECINTO FORZA EN CAJA TIPO II INSTALADO"] = itemExcel.PdTipoCajaPortamedidor != string.Empty ? itemExcel.PdTipoCajaPortamedidor.ToUpper() == "II" ? "SI" : "NO" : string.Empty;
                                    row["PRECINTO T. ANCLA DE PLASTICO INSTALADO"] = itemExcel.PdTipoCajaPortamedidor != string.Empty ? itemExcel.PdTipoCajaPortamedidor.ToUpper() == "III" ? "SI" : "NO" : string.Empty;
                                    // The protection text is upper-cased before the check, so
                                    // "térmico" and "Térmico" both give SI; any other non-empty
                                    // value gives NO, and empty stays empty.
                                    row["LLAVE TÉRMICA"] = itemExcel.PdProteccionCajaPortamedidor != string.Empty ? itemExcel.PdProteccionCajaPortamedidor.ToUpper() == "TÉRMICO" ? "SI" : "NO" : string.Empty;
                                    row["NÚMERO DE FICHA"] = itemExcel.PdNumeroCertificado;
                                    row["OBSERVACION"] = itemExcel.PdObservacion != string.Empty ? itemExcel.PdObservacion : string.Empty;
                                    row["COORDENADAS"] = itemExcel.ProgramacionCoordenadas != string.Empty ? itemExcel.ProgramacionCoordenadas : string.Empty;

                                    // The status depends only on whether an installed-meter serial
                                    // is present. Any non-empty value counts as "EJECUTADO".
                                    row["ESTADO DE CAMBIO (EJECUTADO/PENDIENTE)"] = itemExcel.PdSerieInstalado != string.Empty ? "EJECUTADO" : "PENDIENTE";

                                    // Agregar la fila al DataTable
                                    dataTable.Rows.Add(row);
                                }
                            }

                            // Layout for client 4: the removed meter and the installed meter side
                            // by side, plus a signed-act flag taken from the observation text.
                            if (comboFormatoConsolidado.SelectedIndex == 0 && IdCliente == 4)
                            {
                                dataTable.Columns.Add("ITEM");
                                dataTable.Columns.Add("SED");
                                dataTable.Columns.Add("Nro de Suministro");
                                dataTable.Columns.Add("Nombre de Usuario");
                                dataTable.Columns.Add("Direccion de Usuario");
                                dataTable.Columns.Add("Número de acta de intervención");
                                dataTable.Columns.Add("Hora de Inicio");
                                dataTable.Columns.Add("Medidor retirado");
                                dataTable.Columns.Add("Tipo de Medidor retirado");
                                dataTable.Columns.Add("Marca retirado");
                                dataTable.Columns.Add("Modelo retirado");
                                dataTable.Columns.Add("Serie retirado");
                                dataTable.Columns.Add("Lec. Medidor retirado");
                                dataTable.Columns.Add("Nro Precinto1 retirado");
                                dataTable.Columns.Add("Nro Precinto2 retirado");
                                dataTable.Columns.Add("Fecha de Retiro");
                                dataTable.Columns.Add("Medidor instalado");
                                dataTable.Columns.Add("Tipo de Medidor instalado");
                                dataTable.Columns.Add("Marca instalado");
                                dataTable.Columns.Add("Modelo instalado");
                                dataTable.Columns.Add("Serie instalado");
                                dataTable.Columns.Add("Lec. Medidor instalado");
                                dataTable.Columns.Add("Nro Precinto1 instalado");
                                dataTable.Columns.Add("Nro Precinto2 instalado");
                                dataTable.Columns.Add("Fecha de Instalacion");
                                dataTable.Columns.Add("Hora Final");
                                dataTable.Columns.Add("ACTA FIRMADA");
                                dataTable.Columns.Add("Cuadrilla");
                                dataTable.Columns.Add("Apoyo");
                                dataTable.Columns.Add("Observación");


                                for (int i = 0; i < _listar.Count; i++)
                                {
                                    var itemExcel = _listar[i];

                                    DataRow row = dataTable.NewRow();

                                    // ITEM is text here, such as "ITEM1" or "ITEM2", not a bare
                                    // number as in the other layouts.
                                    row["ITEM"] = "ITEM" + (i + 1).ToString();
                                    row["SED"] = itemExcel.ProgramacionSED;
                                    row["Nro de Suministro"] = itemExcel.Suministro;
                                    row["Nombre de Usuario"] = itemExcel.UsuarioNombre;
                                    row["Direccion de Usuario"] = itemExcel.UsuarioDireccion;
                                    row["Número de acta de intervención"] = itemExcel.PdNumeroCertificado;
                                    row["Hora de Inicio"] = itemExcel.PdHoraInicio;
                                    // A first character "1" in the meter class gives
                                    // "Electrónico", and any other non-empty value gives
                                    // "Mecánico"; the same rule is used for the installed meter
                                    // below.
                                    row["Medidor retirado"] = itemExcel.PdClaseRetirado != string.Empty ? itemExcel.PdClaseRetirado[0].ToString().ToUpper() == "1" ? "Electrónico" : "Mecánico" : string.Empty;
                                    row["Tipo de Medidor retirado"] = itemExcel.PdFaseRetirado != string.Empty ? itemExcel.PdFaseRetirado : string.Empty;
                                    row["Marca retirado"] = itemExcel.PdMarcaRetirado != string.Empty ? itemExcel.PdMarcaRetirado : string.Empty;
                                    row["Modelo retirado"] = itemExcel.PdModeloRetirado != string.Empty ? itemExcel.PdModeloRetirado : string.Empty;
                                    row["Serie retirado"] = itemExcel.PdSerieRetirado != string.Empty ? itemExcel.PdSerieRetirado : string.Empty;
                                    row["Lec. Medidor retirado"] = itemExcel.PdLecturaRetirado != string.Empty ? itemExcel.PdLecturaRetirado + " KwH" : string.Empty;
                                    row["Nro Precinto1 retirado"] = itemExcel.PdPrecintoRetirado1 != string.Empty ? itemExcel.PdPrecintoRetirado1 : string.Empty;
                                    row["Nro Precinto2 retirado"] = itemExcel.PdPrecintoRetirado2 != string.Empty ? itemExcel.PdPrecintoRetirado2 : string.Empty;
                                    // Fecha de Retiro and Fecha de Instalacion are both filled
                                    // from PdFechaContraste, so they always show the same date.
                                    row["Fecha de Retiro"] = itemExcel.PdFechaContraste;
                                    row["Medidor instalado"] = itemExcel.PdClaseInstalado != string.Empty ? itemExcel.PdClaseInstalado[0].ToString().ToUpper() == "1" ? "Electrónico" : "Mecánico" : string.Empty;
                                    row["Tipo de Medidor instalado"] = itemExcel.PdFaseInstalado != string.Empty ? itemExcel.PdFaseInstalado : string.Empty;
                                    row["Marca instalado"] = itemExcel.PdMarcaInstalado != string.Empty ? itemExcel.PdMarcaInstalado : string.Empty;
                                    row["Modelo instalado"] = itemExcel.PdModeloInstalado != string.Empty ? itemExcel.PdModeloInstalado : string.Empty;
                                    row["Serie instalado"] = itemExcel.PdSerieInstalado != string.Empty ? itemExcel.PdSerieInstalado : string.Empty;
                                    row["Lec. Medidor instalado"] = itemExcel.PdLecturaInstalado != string.Empty ? itemExcel.PdLecturaInstalado + " KwH" : string.Empty;
                                    row["Nro Precinto1 instalado"] = itemExcel.PdPrecintoInstalado1 != string.Empty ? itemExcel.PdPrecintoInstalado1 : string.Empty;
                                    row["Nro Precinto2 instalado"] = itemExcel.PdPrecintoInstalado2 != string.Empty ? itemExcel.PdPrecintoInstalado2 : string.Empty;
                                    row["Fecha de Instalacion"] = itemExcel.PdFechaContraste;
                                    row["Hora Final"] = itemExcel.PdHoraFin;


                                    // Upper-casing lets the search below match the text whatever
                                    // its case.
                                    string pdObservacionMayus = itemExcel.PdObservacion.ToUpper(); // "FIRMAD"

                                    // A substring test, so "Acta firmada por el usuario" becomes
                                    // "ACTA FIRMADA POR EL USUARIO", contains "FIRMAD", and gives
                                    // SI.
                                    bool hasFirm = pdObservacionMayus.Contains("FIRMAD");

                                    row["ACTA FIRMADA"] = hasFirm ? "SI" : "NO";
                                    row["Cuadrilla"] = itemExcel.PdInspectorNombre;
                                    row["Apoyo"] = itemExcel.PdAsistenteNombre;
                                    row["Observación"] = itemExcel.PdObservacion != string.Empty ? itemExcel.PdObservacion : string.Empty;

                                    // Agregar la fila al DataTable
                                    dataTable.Rows.Add(row);
                                }
                            }

                            // Layout for client 6: similar to client 3, but with fixed digit
                            // counts and seal quantities, the year of the removed meter, and
                            // coordinates split into latitude and longitude.
                            if (comboFormatoConsolidado.SelectedIndex == 0 && IdCliente == 6)
                            {
                                dataTable.Columns.Add("ITEM");
                                dataTable.Columns.Add("SUMINISTRO");
                                dataTable.Columns.Add("NÚMERO DE ACTA");
                                dataTable.Columns.Add("FECHA INTERVENIDA");
                                dataTable.Columns.Add("HORA INICIO");
                                dataTable.Columns.Add("HORA FINALIZACIÓN");
                                dataTable.Columns.Add("SED");
                                dataTable.Columns.Add("NOMBRE");
                                dataTable.Columns.Add("DIRECCIÓN");
                                dataTable.Columns.Add("TÉCNICO 1");
                                dataTable.Columns.Add("TÉCNICO 2");
                                dataTable.Columns.Add("MARCA");
                                dataTable.Columns.Add("N° DE SERIE (MEDIDOR)");
                                dataTable.Columns.Add("TIPO / MODELO");
                                dataTable.Columns.Add("CAPACIDAD");
                                dataTable.Columns.Add("AÑO");
                                dataTable.Columns.Add("DIGITOS ENTEROS");
                                dataTable.Columns.Add("DIGITO DECIMALES");
                                dataTable.Columns.Add("PRECINTO ROJO");
                                dataTable.Columns.Add("CANTIDAD_PR");
                                dataTable.Columns.Add("PRECINTO SERIE 1 PB");
                                dataTable.Columns.Add("CANTIDAD_PB");
                                dataTable.Columns.Add("LECTURA");
                                dataTable.Columns.Add("HILOS");
                                dataTable.Columns.Add("PRECINTO FORZA EN CAJA TIPO II");
                                dataTable.Columns.Add("PRECINTO DE PLASTICO");
                                dataTable.Columns.Add("MARCA RET");
                                dataTable.Columns.Add("TIPO/MODELO RET");
                                dataTable.Columns.Add("SERIE RET");
                                dataTable.Columns.Add("AÑO RET");
                                dataTable.Columns.Add("LECTURA RET");
                                dataTable.Columns.Add("HILOS RET");
                                dataTable.Columns.Add("SERIE PRECINTO TAPA BORNERA");
                                dataTable.Columns.Add("SERIE PRECINTO RETIRADO DEL MEDIDOR");
                                dataTable.Columns.Add("SERIE PRECINTO RETIRADO CAJA PORTAMEDIDOR");
                                dataTable.Columns.Add("N° FASES");
                                dataTable.Columns.Add("TORNILLO AUTOROSCANTE");
                                dataTable.Columns.Add("LLAVE TÉRMICA");
                                dataTable.Columns.Add("OBSERVACION");
                                dataTable.Columns.Add("LATITUD");
                                dataTable.Columns.Add("LONGITUD");
                                dataTable.Columns.Add("ESTADO DE CAMBIO (EJECUTADO/PENDIENTE)");


                                for (int i = 0; i < _listar.Count; i++)
                                {
                                    var itemExcel = _listar[i];

                                    DataRow row = dataTable.NewRow();

                                    row["ITEM"] = i + 1;
                                    row["SUMINISTRO"] = itemExcel.Suministro;
                                    row["NÚMERO DE ACTA"] = itemExcel.PdNumeroCertificado;
                                    row["FECHA INTERVENIDA"] = itemExcel.PdFechaContraste;
                                    row["HORA INICIO"] = itemExcel.PdHoraInicio;
                                    row["HORA FINALIZACIÓN"] = itemExcel.PdHoraFin;
                                    row["SED"] = itemExcel.ProgramacionSED;
                                    row["NOMBRE"] = itemExcel.UsuarioNombre;
                                    row["DIRECCIÓN"] = itemExcel.UsuarioDireccion;
                                    row["TÉCNICO 1"] = itemExcel.PdInspectorNombre;
                                    row["TÉCNICO 2"] = itemExcel.PdAsistenteNombre;

                                    row["MARCA"] = itemExcel.PdMarcaInstalado != string.Empty ? itemExcel.PdMarcaInstalado : string.Empty;
                                    row["N° DE SERIE (MEDIDOR)"] = itemExcel.PdSerieInstalado != string.Empty ? itemExcel.PdSerieInstalado : string.Empty;
                                    row["TIPO / MODELO"] = itemExcel.PdModeloInstalado != string.Empty ? itemExcel.PdModeloInstalado : string.Empty;
                                    row["CAPACIDAD"] = itemExcel.PdCorrienteMaxInstalado != string.Empty ? (itemExcel.PdCorrienteMinInstalado + "-" + itemExcel.PdCorrienteMaxInstalado + " Amp") : itemExcel.PdCorrienteMinInstalado + " Amp";
                                    row["AÑO"] = itemExcel.PdAnioFabricacionInstalado != string.Empty ? itemExcel.PdAnioFabricacionInstalado : string.Empty;
                                    // In this layout the digit counts are the fixed values "6" and
                                    // "1" and are not derived from the reading, unlike the client
                                    // 3 layout.
                                    row["DIGITOS ENTEROS"] = "6";
                                    row["DIGITO DECIMALES"] = "1";
                                    row["PRECINTO ROJO"] = itemExcel.PdPrecintoInstalado1 != string.Empty ? itemExcel.PdPrecintoInstalado1 : string.Empty;
                                    row["CANTIDAD_PR"] = "1";
                                    row["PRECINTO SERIE 1 PB"] = itemExcel.PdPrecintoInstalado2 != string.Empty ? itemExcel.PdPrecintoInstalado2 : string.Empty;
                                    row["CANTIDAD_PB"] = "1";
                                    row["LECTURA"] = itemExcel.PdLecturaInstalado != string.Empty ? itemExcel.PdLecturaInstalado + " KwH" : string.Empty;
                                    row["HILOS"] = itemExcel.PdHilosInstalado != string.Empty ? itemExcel.PdHilosInstalado : string.Empty;
                                    // Same box-type rule as for client 3: "II" flags the Forza
                                    // column and "III" flags the plastic seal column, compared in
                                    // upper case.
                                    row["PRECINTO FORZA EN CAJA TIPO II"] = itemExcel.PdTipoCajaPortamedidor != string.Empty ? itemExcel.PdTipoCajaPortamedidor.ToUpper() == "II" ? "SI" : "NO" : string.Empty;
                                    row["PRECINTO DE PLASTICO"] = itemExcel.PdTipoCajaPortamedidor != string.Empty ? itemExcel.PdTipoCajaPortamedidor.ToUpper() == "III" ? "SI" : "NO" : string.Empty;


                                    row["MARCA RET"] = itemExcel.PdMarcaRetirado != string.Empty ? itemExcel.PdMarcaRetirado : string.Empty;
                                    row["TIPO/MODELO RET"] = itemExcel.PdModeloRetirado != string.Empty ? itemExcel.PdModeloRetirado : string.Empty;
                                    row["SERIE RET"] = itemExcel.PdSerieRetirado != string.Empty ? itemExcel.PdSerieRetirado : string.Empty;
                                    row["AÑO RET"] = itemExcel.PdAnioFabricacionRetirado != string.Empty ? itemExcel.PdAnioFabricacionRetirado : string.Empty;
                                    row["LECTURA RET"] = itemExcel.PdLecturaRetirado != string.Empty ? itemExcel.PdLecturaRetirado : string.Empty;
                                    row["HILOS RET"] = itemExcel.PdHilosRetirado != string.Empty ? itemExcel.PdHilosRetirado : string.Empty;
                                    // The second removed seal goes to the terminal-cover column,
                                    // and the first goes to the meter column below.
                                    row["SERIE PRECINTO TAPA BORNERA"] = itemExcel.PdPrecintoRetirado2 != string.Empty ? itemExcel.PdPrecintoRetirado2 : string.Empty;

                                    row["SERIE PRECINTO RETIRADO DEL MEDIDOR"] = itemExcel.PdPrecintoRetirado1 != string.Empty ? itemExcel.PdPrecintoRetirado1 : string.Empty;
                                    row["SERIE PRECINTO RETIRADO CAJA PORTAMEDIDOR"] = itemExcel.PdPrecintoCajaPortamedidor != string.Empty ? itemExcel.PdPrecintoCajaPortamedidor : string.Empty;
                                    row["N° FASES"] = itemExcel.PdFaseRetirado != string.Empty ? itemExcel.PdFaseRetirado : string.Empty;

                                    // Same id 3 sum as the client 3 layout; it becomes SI when the
                                    // total is above zero.
                                    var atUnidades = 0.0;
                                    ObservableCollection<DigitationExportModel> detMateriales = myRepository.GetByProduccionMateriales(itemExcel.Id);
                                    if (detMateriales != null && detMateriales.Any())
                                    {

                                        var materialObjetivos = new Dictionary<int, string>
                                        {
                                            { 3, "TORNILLO AUTOROSCANTE" }
                                        };

                                        // Agregar datos del MaterialId en la tabla
                                        foreach (var material in detMateriales)
                                        {
                                            if (materialObjetivos.TryGetValue(material.MaterialId, out string columnName))
                                            {
                                                atUnidades += double.Parse(material.MaterialCantidad);
                                            }
                                        }
                                    }

                                    row["TORNILLO AUTOROSCANTE"] = (atUnidades > 0) ? "SI" : "NO";

                                    row["LLAVE TÉRMICA"] = itemExcel.PdProteccionCajaPortamedidor != string.Empty ? itemExcel.PdProteccionCajaPortamedidor.ToUpper() == "TÉRMICO" ? "SI" : "NO" : string.Empty;
                                    row["OBSERVACION"] = itemExcel.PdObservacion != string.Empty ? itemExcel.PdObservacion : string.Empty;

                                    // Coordinates are expected as two parts separated by ';'; an
                                    // empty or null value leaves both cells empty.
                                    if (!string.IsNullOrEmpty(itemExcel.ProgramacionCoordenadas))
                                    {
                                        // For example "10.5; -20.25" splits into "10.5" and "
                                        // -20.25", and the trims remove the spaces around each
                                        // part.
                                        var arrCoordenadas = itemExcel.ProgramacionCoordenadas.Split(';');
                                        // Only exactly two parts are accepted; text without ';' or
                                        // with more than one ';' leaves both cells empty instead
                                        // of guessing.
                                        if (arrCoordenadas.Length == 2)
                                        {
                                            // Si la cadena es válida, obtener latitud y longitud
                                            row["LATITUD"] = arrCoordenadas[0].Trim();
                                            row["LONGITUD"] = arrCoordenadas[1].Trim();
                                        }
                                        else
                                        {
                                            row["LATITUD"] = string.Empty;
                                            row["LONGITUD"] = string.Empty;
                                        }
                                    }
                                    else
                                    {
                                        row["LATITUD"] = string.Empty;
                                        row["LONGITUD"] = string.Empty;
                                    }

                                    row["ESTADO DE CAMBIO (EJECUTADO/PENDIENTE)"] = itemExcel.PdSerieInstalado != string.Empty ? "EJECUTADO" : "PENDIENTE";

                                    // Agregar la fila al DataTable
                                    dataTable.Rows.Add(row);
                                }
                            }

                            #endregion


                            // Writes the DataTable from A1 as an Excel table, with the column
                            // names as the header row.
                            worksheet.Cell(1, 1).InsertTable(dataTable);
                            // Removes the table object that InsertTable created, by name, only if
                            // one exists, so the sheet keeps the written cells without a table
                            // object on them.
                            var tab = worksheet.Tables.FirstOrDefault(); //Verifica si hay al menos una tabla para eliminar:
                            if (tab != null) { worksheet.Tables.Remove(tab.Name); }

                            // Widths are fitted after the data is in place, so long headers and
                            // values are fully visible.
                            worksheet.Columns().AdjustToContents();
                            // Saves to the path chosen in the save dialog; SaveFileDialog_Click
                            // refuses names that already exist.
                            workbook.SaveAs(datosRegistro.RutaSaveFile);

                        }));

                        // Success view: hides the progress and loading panels and shows the ready
                        // message with Finalizar as the only button, which closes the window.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            panelContinuar.Visibility = Visibility.Hidden;
                            panelLoadingImage.Visibility = Visibility.Hidden;
                            panelMessage.Visibility = Visibility.Visible;

                            btnGuardar.Visibility = Visibility.Hidden;
                            btnCancelar.Visibility = Visibility.Hidden;
                            btnFinalizar.Visibility = Visibility.Visible;

                            State.Text = "Listo!";
                            imageMessageListo.Visibility = Visibility.Visible;
                            imageMessageAlto.Visibility = Visibility.Hidden;
                            Message.Text = "Datos exportados con éxito.";
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Errors from building or saving, such as number parsing or file access, are
                    // shown here and the success panel is not shown.
                    MessageBox.Show(ex.Message, "-- Exception --");
                }
            });
        }

        /// <summary>
        /// Normalises a typed date into dd/MM/yyyy, or returns an empty string when it cannot be
        /// used. Separators are unified, mask underscores removed, and out-of-range parts replaced
        /// with today's values. Only dates from the previous or the current year survive. Non-digit
        /// leftovers make int.Parse throw FormatException, which the callers of validRangoFecha
        /// catch.
        /// </summary>
        private string validateFecha(string _fecha)
        {
            // An empty input is returned unchanged, and the caller treats that as "no date".
            if (_fecha != string.Empty)
            {
                // Backslashes, hyphens and dots become "/", so "05-03-2024" and "05.03.2024" both
                // split into day, month and year.
                Regex rgx = new Regex(@"(\\|-|\.)");
                string _fechaReplace = rgx.Replace(_fecha, "/");
                // The text must contain at least two separators, because indexes 0 to 2 are read
                // below.
                string[] _fechaArreglo = _fechaReplace.Split('/');
                string day = _fechaArreglo[0].Trim().ToString();
                string month = _fechaArreglo[1].Trim().ToString();
                string year = _fechaArreglo[2].Trim().ToString();

                // A part made only of mask placeholders means the field was left blank, so the
                // whole date is treated as empty.
                if (day.ToString() == "__" || month.ToString() == "__" || year.ToString() == "____")
                {
                    _fecha = string.Empty;
                    return _fecha;
                }


                // Removes leftover mask underscores, so a partly typed "5_" becomes "5".
                Regex rgx2 = new Regex(@"(\\|_|\.)");
                day = rgx2.Replace(day.ToString(), "");
                month = rgx2.Replace(month.ToString(), "");
                year = rgx2.Replace(year.ToString(), "");

                // A missing year becomes the current year before the range check below.
                if (year.Length == 0) { year = DateTime.Today.ToString("yyyy"); }
                // Only the current year and the one before it are kept: a future year, or one more
                // than one year back, is replaced with the current year.
                if (int.Parse(year.ToString()) > int.Parse(DateTime.Today.ToString("yyyy")) || int.Parse(year.ToString()) < int.Parse(DateTime.Today.ToString("yyyy")) - 1) { year = DateTime.Today.ToString("yyyy"); }
                if (year.Length == 2) { year = "20" + year; }
                if (year.Length == 3) { year = year + "0"; }

                // An empty month defaults to January, and a month below 1 becomes the current
                // month; a single digit is padded, so "3" becomes "03".
                if (month.Length == 0) { month = "1"; }
                if (int.Parse(month.ToString()) < 1) { month = DateTime.Today.ToString("MM"); }
                if (month.Length == 1) { month = "0" + month; }

                // A month later than the current month in the current year, or any month above 12,
                // is replaced with the current month, which keeps the date from moving into the
                // future.
                if (int.Parse(month.ToString()) > int.Parse(DateTime.Today.ToString("MM")) && int.Parse(year.ToString()) == int.Parse(DateTime.Today.ToString("yyyy")) || int.Parse(month.ToString()) > 12) { month = DateTime.Today.ToString("MM"); }


                // The day follows the same defaults as the month: empty becomes 1, below 1 becomes
                // today's day, and one digit is padded with a leading zero.
                if (day.Length == 0) { day = "1"; }
                if (int.Parse(day.ToString()) < 1) { day = DateTime.Today.ToString("dd"); }
                if (day.Length == 1) { day = "0" + day; }

                // February uses the Gregorian leap rule: divisible by 400, or by 4 but not by 100.
                // So 2024 allows 29 days and 2023 allows 28; a day above the limit becomes today's
                // day.
                if (int.Parse(month.ToString()) == 2) //Febrero
                {
                    if (int.Parse(year.ToString()) % 400 == 0 || (int.Parse(year.ToString()) % 4 == 0 && int.Parse(year.ToString()) % 100 != 0)) //año bisiesto Enero Y Bisiesto Feb
                    {
                        if (int.Parse(day.ToString()) > 29) { day = DateTime.Today.ToString("dd"); }
                    }
                    else
                    {
                        if (int.Parse(day.ToString()) > 28) { day = DateTime.Today.ToString("dd"); }
                    }
                }
                // Months with 31 days only reject a day above 31.
                if (int.Parse(month.ToString()) == 1 || int.Parse(month.ToString()) == 3 || int.Parse(month.ToString()) == 5 || int.Parse(month.ToString()) == 7 || int.Parse(month.ToString()) == 8 || int.Parse(month.ToString()) == 10 || int.Parse(month.ToString()) == 12) //Enero-Marzo-Mayo-Julios-Agosto-Octubre-Diciembre   Tiene 31 dias
                {
                    if (int.Parse(day.ToString()) > 31) { day = DateTime.Today.ToString("dd"); }
                }

                // April, June, September and November reject a day above 30, replacing it with
                // today's day.
                if (int.Parse(month.ToString()) == 4 || int.Parse(month.ToString()) == 6 || int.Parse(month.ToString()) == 9 || int.Parse(month.ToString()) == 11) //Abril-Junio-Setiembre-Noviembre  Tiene 30 dias
                {
                    if (int.Parse(day.ToString()) > 30) { day = DateTime.Today.ToString("dd"); }
                }


                _fecha = string.Empty;

                // The result is built only when every part has its full width and the year starts
                // with "20"; anything else gives an empty string.
                if (month.Length == 2 && day.Length == 2 && year.Length == 4 && year.StartsWith("20"))
                {
                    _fecha = day + "/" + month + "/" + year;
                }
                else
                {
                    _fecha = string.Empty;
                }
            }
            return _fecha;
        }

        /// <summary>
        /// Normalises both range fields through validateFecha, writes the cleaned text back to the
        /// textboxes, and stores both ends in datosRegistro for the repository query. An empty
        /// Hasta takes the Desde date, so a single day can be queried.
        /// </summary>
        private void validRangoFecha(string _fechaDesde, string _fechaHasta)
        {
            // Both bounds start at today and are overwritten when the fields hold usable dates.
            DateTime minDate = DateTime.Today;
            DateTime maxDate = DateTime.Today;


            #region Fecha Barrido Desde

            // The Desde text is cleaned first; an empty result clears the field and the stored
            // start date.
            _fechaDesde = validateFecha(_fechaDesde);
            if (_fechaDesde != string.Empty)
            {
                // ParseExact cannot fail on format here, because validateFecha only returns text
                // in exactly this pattern.
                minDate = DateTime.ParseExact(_fechaDesde, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                this.txtDesde.Text = minDate.ToString("dd/MM/yyyy");
                // The date is stored with DateTime.ToString() in the current culture's default
                // format, not dd/MM/yyyy, and this value is what the repository query receives.
                datosRegistro.ExportFechaDesde = minDate.ToString();
            }
            else
            {
                this.txtDesde.Text = string.Empty;
                datosRegistro.ExportFechaDesde = string.Empty;
                // Without a valid start date the method stops here, leaving Hasta and
                // ExportFechaHasta as they were.
                return;
            }

            #endregion

            #region Fecha Barrido Hasta

            // Hasta is cleaned the same way; it may be earlier than Desde, since the two are not
            // compared here.
            _fechaHasta = validateFecha(_fechaHasta);
            if (_fechaHasta != string.Empty)
            {
                maxDate = DateTime.ParseExact(_fechaHasta, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                this.txtHasta.Text = maxDate.ToString("dd/MM/yyyy");
                datosRegistro.ExportFechaHasta = maxDate.ToString();
            }
            else
            {
                // A missing or unusable Hasta copies the start date, so the query covers only that
                // one day.
                maxDate = minDate;
                this.txtHasta.Text = minDate.ToString("dd/MM/yyyy");
                // The stored end date is copied from the stored start text, so both use the same
                // format.
                datosRegistro.ExportFechaHasta = datosRegistro.ExportFechaDesde;
            }
            #endregion
        }

        /// <summary>
        /// Trims the text, lower-cases each word and upper-cases its first letter, joining the
        /// words with single spaces. For example "  hello   WORLD " gives "Hello World". An empty
        /// or whitespace-only input returns an empty string.
        /// </summary>
        private string CapitalizeText(string text)
        {
            string result = "";
            text = text.Trim();

            if (!string.IsNullOrEmpty(text))
            {
                // Splitting on single spaces leaves empty entries between repeated spaces; the
                // check below skips them, so gaps collapse to one space.
                string[] words = text.Split(' ');

                for (int i = 0; i < words.Length; i++)
                {
                    // Each word is lower-cased first, so only its first character ends up in upper
                    // case.
                    words[i] = words[i].Trim().ToLower();
                    if (!string.IsNullOrEmpty(words[i]))
                    {
                        // Upper-cases only the first character, so "élan" becomes "Élan" and a
                        // one-letter word such as "a" becomes "A".
                        string capitalizedWord = char.ToUpper(words[i][0]) + words[i].Substring(1);
                        result += capitalizedWord + " ";
                    }
                }
            }

            // The final Trim removes the trailing space added after the last word.
            return result.Trim();
        }


        #endregion

    }
}
