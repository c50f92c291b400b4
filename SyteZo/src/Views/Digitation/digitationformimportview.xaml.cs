/*
 * Imports a weekly schedule from an Excel workbook in three steps, each driven by a button in the
 * window. The user types a week name, which habilitarImport normalizes into datosSemana and checks
 * against the repository. OpenFileDialog_Click reads every sheet of the chosen workbook into
 * result and lists the sheets in comboHoja. btnContinuar_Click takes the selected sheet into table
 * and runs a BackgroundWorker pass that checks its header columns by ClienteId and counts the
 * rows; btnGuardar appears only when no required column is missing. btnGuardar_Click runs a second
 * pass on the same worker that registers the week, a header record tagged with a random code, and
 * one record per sheet row; its completion handler reports the outcome through StateAdd.
 */
using ExcelDataReader;
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormImportView.xaml
    /// </summary>
    public partial class DigitationFormImportView : Window
    {
        /// <summary>
        /// Set by Worker_DoWork_Guardar and read by its completion handler: true only after every
        /// sheet row has been passed to the repository, and set false when Validate reports the
        /// week as already present.
        /// </summary>
        private bool StateAdd = false;
        /// <summary>
        /// Row count of the last Continuar pass, formatted with group separators and shown in
        /// txtTotalImport; it stays "0" until a pass reads rows.
        /// </summary>
        private String totalRegistros = "0";
        /// <summary>
        /// Message listing the optional header names missing from the selected sheet; it is only
        /// displayed and does not block saving.
        /// </summary>
        private string columnasVaciasOpcionales;
        /// <summary>
        /// Message listing the required header names missing from the selected sheet; while it is
        /// non-empty, the Continuar completion handler keeps btnGuardar hidden.
        /// </summary>
        private string columnasVaciasRequeridas;
        /// <summary>
        /// Holds copies of the caller's user, acna and client ids, plus the year fetched for that
        /// acna; ClienteId decides which columns are required.
        /// </summary>
        private MainModel myParametros = new MainModel();
        private PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// Visibility names copied from the permission model; comboHoja_Change compares
        /// PermissionRegistrar with "Visible" to decide whether to show btnContinuar.
        /// </summary>
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;
        private IDigitationHomeRepository myRepositoryHome;
        private IDigitationImportRepository myRepository;

        /// <summary>
        /// One worker serves both the Continuar and the Guardar passes; each button attaches its
        /// own DoWork and completion handlers just before starting it.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Receives one model per sheet row from the Continuar pass, with Fila numbered from zero.
        /// </summary>
        private ObservableCollection<DigitationImportModel> _listar = new ObservableCollection<DigitationImportModel>();
        /// <summary>
        /// Week record passed to every repository call: Semana and Acna come from habilitarImport,
        /// Adicional from valideAdicional, and Codigo and SemanaId from the save pass.
        /// </summary>
        DigitationImportModel datosSemana = new DigitationImportModel();
        /// <summary>
        /// Whole workbook, read with the first row of each sheet as column names; it is null until
        /// a file has been loaded.
        /// </summary>
        DataSet result;
        /// <summary>
        /// Sheet that is selected in comboHoja when Continuar is pressed; both worker passes read
        /// its rows.
        /// </summary>
        DataTable table;

        /// <summary>
        /// Win32 SendMessage, used here only to start a window drag from the custom title bar.
        /// </summary>
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Copies the needed fields from both argument models into its own instances, so a null
        /// argument leaves the defaults of a new model. Anio is looked up from the repository by
        /// AcnaId. All result, loading and save controls start hidden until the import steps reveal
        /// them.
        /// </summary>
        public DigitationFormImportView(MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationImportRepository();
            myRepositoryHome = new DigitationHomeRepository();

            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
                myParametros.Anio = myRepositoryHome.GetAnio(_myParametros.AcnaId);
            }
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;

            panelContinuar.Visibility = Visibility.Hidden;
            panelLoadingImage.Visibility = Visibility.Hidden;
            panelLoadingText.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;

            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
        }


        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Escape goes through the same confirmation as the Cancel button; that handler does
            // not read the null sender or args.
            if (e.Key == Key.Escape) { btnCancelar_Click(null, null); }
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sending WM_NCLBUTTONDOWN with the HT_CAPTION hit-test makes Windows treat the press
            // as a click on the title bar, so dragging the bar moves the window.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }


        /// <summary>
        /// Trims, lower-cases and capitalizes each space-separated word and joins the words with
        /// single spaces, skipping the empty words that repeated spaces produce. Example: "  semana
        /// UNO " trims to "semana   UNO", splits into "semana", "", "", "UNO", and returns "Semana
        /// Uno". Blank input returns an empty string.
        /// </summary>
        private String capitalizeText(String text)
        {
            String response = "";

            text = text.Trim();
            if (text != String.Empty)
            {
                String[] words = text.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    if (words[i].Length == 0) { continue; }
                    String c = char.ToUpper(words[i][0]).ToString() + words[i].Substring(1);
                    // Each word is followed by a space, so the final Trim removes only the
                    // trailing one.
                    response = response + c + " ";
                }
            }

            return response.Trim();
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.MessageBoxResult result = MessageBox.Show("¿Desea cancelar sin importar datos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                this.Close();
                var child = new DigitationFormListImportView(myParametros, myPermission);
                // Setting Topmost on and then off brings the list window to the front once without
                // keeping it above other windows.
                child.Topmost = true;
                child.Show();
                child.Topmost = false;
            }
        }

        /// <summary>
        /// Visible only after a save pass finishes, so it returns to the list without asking for
        /// confirmation.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            var child = new DigitationFormListImportView(myParametros, myPermission);
            child.Topmost = true;
            child.Show();
            child.Topmost = false;
        }

        private void txtSemana_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Every keystroke in the week box re-runs the week checks, and these also hide
            // btnGuardar until another Continuar pass completes.
            habilitarImport();
        }

        private void comboHoja_Change(object sender, SelectionChangedEventArgs e)
        {
            // Any sheet change hides Continuar first. It reappears only when there is both a file
            // path and a selected sheet, and only for users whose registration permission is
            // "Visible"; for other users it collapses.
            btnContinuar.Visibility = Visibility.Hidden;
            if (!String.IsNullOrEmpty(txtRutaArchivo.Text) && comboHoja.SelectedIndex >= 0)
            {
                btnContinuar.Visibility = (myPermission.PermissionRegistrar == "Visible") ? Visibility.Visible : Visibility.Collapsed;
                valideAdicional();
            }
        }

        /// <summary>
        /// Gates the file step on the week box. Empty text disables upload, sheet selection and the
        /// extra-week check box. Otherwise the normalized week name and acna id go into
        /// datosSemana, and valideAdicional queries the repository with them.
        /// </summary>
        public void habilitarImport()
        {
            int count = 0;

            btnGuardar.Visibility = Visibility.Hidden;

            if (txtSemana.Text.Length == 0)
            {
                count++;
            }

            if (count > 0)
            {
                btnUpload.IsEnabled = false;
                comboHoja.IsEnabled = false;
                checkAdicional.IsEnabled = false;
                inputCheck.Visibility = Visibility.Hidden;
            }
            else
            {
                btnUpload.IsEnabled = true;
                datosSemana.Semana = capitalizeText(txtSemana.Text);
                datosSemana.Acna = myParametros.AcnaId;
                valideAdicional();
            }
        }

        /// <summary>
        /// Clears Adicional and asks the repository to Validate the current datosSemana. A true
        /// result shows and ticks checkAdicional and sets Adicional to "1"; a false result hides
        /// and clears it and sets "0". The value set here travels with datosSemana into the save
        /// pass.
        /// </summary>
        public void valideAdicional()
        {
            datosSemana.Adicional = "";
            myRepository = new DigitationImportRepository();
            Boolean validateSemana = myRepository.Validate(datosSemana);

            if (validateSemana)
            {
                inputCheck.Visibility = Visibility.Visible;
                checkAdicional.IsChecked = true;
                datosSemana.Adicional = "1";
            }
            else
            {
                inputCheck.Visibility = Visibility.Hidden;
                checkAdicional.IsChecked = false;
                datosSemana.Adicional = "0";
            }

        }

        /// <summary>
        /// Loads the chosen workbook into result and fills comboHoja with its sheet names in table
        /// order, so a combo index serves directly as a table index in btnContinuar_Click.
        /// Cancelling the dialog clears the path and the sheet list, and read errors are shown in a
        /// message box.
        /// </summary>
        private void OpenFileDialog_Click(object sender, RoutedEventArgs e)
        {

            Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
            ofd.Filter = "Excel Files|*.xls;*.xlsx;*.xlsm";

            try
            {
                if (ofd.ShowDialog() == true)
                {
                    string filePath = ofd.FileName;
                    string fileExtension = System.IO.Path.GetExtension(filePath).ToLowerInvariant();

                    // A file with any other extension is ignored without a message.
                    if (fileExtension == ".xls" || fileExtension == ".xlsx" || fileExtension == ".xlsm")
                    {
                        if (System.IO.File.Exists(filePath))
                        {
                            txtRutaArchivo.Text = filePath;

                            // The file is opened read-only, and the stream and the reader are both
                            // disposed when the using blocks end.
                            using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read))
                            {
                                using (var reader = ExcelReaderFactory.CreateReader(stream))
                                {
                                    // UseHeaderRow turns the first row of each sheet into column
                                    // names, and these names are what the Columns.Contains checks
                                    // in both worker passes look up.
                                    result = reader.AsDataSet(new ExcelDataSetConfiguration()
                                    {
                                        ConfigureDataTable = (_) => new ExcelDataTableConfiguration()
                                        {
                                            UseHeaderRow = true
                                        }
                                    });

                                    // Clearing before adding means the list holds only the sheets
                                    // of the latest workbook.
                                    comboHoja.Items.Clear();
                                    comboHoja.SelectedIndex = -1;

                                    if (result.Tables.Count > 0)
                                    {
                                        foreach (DataTable dt in result.Tables)
                                        {
                                            comboHoja.Items.Add(dt.TableName);
                                        }
                                        comboHoja.IsEnabled = true;
                                    }
                                    else
                                    {
                                        System.Windows.MessageBox.Show("No se encontró ninguna hoja en el archivo Excel seleccionado.");
                                    }
                                    reader.Close();
                                }
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Archivo no existe o está dañado.");
                        }
                    }
                }
                else
                {
                    txtRutaArchivo.Text = String.Empty;
                    comboHoja.Items.Clear();
                    comboHoja.IsEnabled = false;
                    comboHoja.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Se ha producido un error al procesar el archivo:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }


        }

        /// <summary>
        /// Takes the selected sheet into table and starts the Continuar pass; a missing workbook or
        /// an unselected sheet only shows a message.
        /// </summary>
        private void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            //primero validamos que se haya seleccionado un archivo
            if (result == null)
            {
                System.Windows.MessageBox.Show("Primero debe cargar un archivo Excel.");
            }
            else
            {
                //validamos que se haya seleccionado una opcion en Combobox
                if (comboHoja.SelectedIndex >= 0)
                {
                    btnContinuar.Visibility = Visibility.Hidden;
                    panelInput.Visibility = Visibility.Hidden;
                    panelLoadingText.Visibility = Visibility.Visible;

                    table = result.Tables[comboHoja.SelectedIndex];

                    // The Continuar handlers are attached to the shared worker immediately before
                    // it starts.
                    worker.DoWork += Worker_DoWork_Continuar;
                    worker.RunWorkerCompleted += Worker_RunWorkerCompleted_Continuar;

                    worker.RunWorkerAsync();

                }
                else
                {
                    System.Windows.MessageBox.Show("Debe seleccionar una hoja del archivo Excel.");
                }
            }
        }

        /// <summary>
        /// Rechecks the week, path and sheet, then hides the input and starts the save pass on the
        /// shared worker. Cancel stays hidden from this point on, and after the pass only Finalizar
        /// is shown.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            if (txtSemana.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Campo de Semana está vacío");
            }
            else if (txtRutaArchivo.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Campo de Ruta De Archivo está vacío");
            }
            else if (comboHoja.SelectedIndex < 0)
            {
                System.Windows.MessageBox.Show("Debe seleccionar una hoja del archivo Excel.");
            }
            else
            {
                btnCancelar.Visibility = Visibility.Hidden;
                panelContinuar.Visibility = Visibility.Hidden;
                panelInput.Visibility = Visibility.Hidden;
                panelLoadingImage.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Hidden;


                worker.DoWork += Worker_DoWork_Guardar;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted_Guardar;

                worker.RunWorkerAsync();
            }
        }

        #region backgroundWorker
        private void Worker_DoWork_Continuar(object sender, DoWorkEventArgs e)
        {

            // All the work is marshalled back onto the UI thread through Dispatcher.Invoke, so
            // table, the message fields and _listar are read and written on that thread.
            // Exceptions from the column checks and the row copying are caught inside and shown
            // there.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    List<string> columnasVaciasReq = new List<string>();
                    List<string> columnasVaciasOpc = new List<string>();

                    // Required columns depend on ClienteId: 2 needs SST and N° Manser, values
                    // above 2 need COORDENADAS, and every client needs Suministro, Nombre del
                    // Cliente, Medidor and Fecha de Reemplazo. Example: for ClienteId 1, none of
                    // SST, N° Manser or COORDENADAS is checked at all.
                    if (myParametros.ClienteId==2) { if (!table.Columns.Contains("SST")) { columnasVaciasReq.Add("SST"); } }
                
                    if (!table.Columns.Contains("Suministro")) { columnasVaciasReq.Add("Suministro"); }
                    if (myParametros.ClienteId==2) { if (!table.Columns.Contains("N° Manser")) { columnasVaciasReq.Add("N° Manser"); } };
                    if (!table.Columns.Contains("Nombre del Cliente")) { columnasVaciasReq.Add("Nombre del Cliente"); }
                    if (!table.Columns.Contains("Medidor")) { columnasVaciasReq.Add("Medidor"); }
                    if (!table.Columns.Contains("Fecha de Reemplazo")) { columnasVaciasReq.Add("Fecha de Reemplazo"); }
                    if (myParametros.ClienteId > 2) { if (!table.Columns.Contains("COORDENADAS")) { columnasVaciasReq.Add("COORDENADAS"); } }

                    // The optional list mirrors that split: SST and N° Manser are optional above
                    // 2, COORDENADAS is optional for 2, and the remaining columns are optional for
                    // every client. Example: for ClienteId 3 with no SST column, SST appears only
                    // in the optional message.
                    if (myParametros.ClienteId > 2) { if (!table.Columns.Contains("SST")) { columnasVaciasOpc.Add("SST"); } }
                    if (myParametros.ClienteId > 2) { if (!table.Columns.Contains("N° Manser")) { columnasVaciasOpc.Add("N° Manser"); } }
                    if (!table.Columns.Contains("FASE")) { columnasVaciasOpc.Add("FASE"); }
                    if (!table.Columns.Contains("Marca")) { columnasVaciasOpc.Add("Marca"); }
                    if (!table.Columns.Contains("Distrito")) { columnasVaciasOpc.Add("Distrito"); }
                    if (!table.Columns.Contains("Dirección")) { columnasVaciasOpc.Add("Dirección"); }
                    if (!table.Columns.Contains("SE")) { columnasVaciasOpc.Add("SE"); }
                    if (!table.Columns.Contains("OBSERVACION")) { columnasVaciasOpc.Add("OBSERVACION"); }
                    if (!table.Columns.Contains("LECTURA")) { columnasVaciasOpc.Add("LECTURA"); }
                    if (!table.Columns.Contains("Ruta Lectura")) { columnasVaciasOpc.Add("Ruta Lectura"); }
                    if (!table.Columns.Contains("CONSUMO PROMEDIO")) { columnasVaciasOpc.Add("CONSUMO PROMEDIO"); }
                    if (!table.Columns.Contains("DNI TECNICO")) { columnasVaciasOpc.Add("DNI TECNICO"); }
                    if (myParametros.ClienteId == 2) { if (!table.Columns.Contains("COORDENADAS")) { columnasVaciasOpc.Add("COORDENADAS"); } }
                    //verificamos que todas las columnas existan.
                   if (columnasVaciasReq.Count > 0)
                    {
                        columnasVaciasRequeridas = "[*] No se encontró la(s) columna(s) requerida(s): " + String.Join(", ", columnasVaciasReq.ToArray());
                        return;
                    }
                    else
                    {
                        if (columnasVaciasOpc.Count > 0)
                        {
                            columnasVaciasOpcionales = "[*] No se encontró la(s) columna(s) opcionales(s): " + String.Join(", ", columnasVaciasOpc.ToArray());
                        }

                        int fila = 0;
                        // A missing optional column becomes an empty string, so every row yields a
                        // model with all of its fields set.
                        foreach (DataRow r in table.Rows)
                        {
                            DigitationImportModel oBE = new DigitationImportModel();

                            oBE.SST = table.Columns.Contains("SST") ? r["SST"].ToString() : "";
                            oBE.Suministro = table.Columns.Contains("Suministro") ? r["Suministro"].ToString() : "";
                            oBE.Manser = table.Columns.Contains("N° Manser") ? r["N° Manser"].ToString() : "";
                            oBE.UsuarioNombre = table.Columns.Contains("Nombre del Cliente") ? r["Nombre del Cliente"].ToString() : "";
                            oBE.UsuarioDireccion = table.Columns.Contains("Dirección") ? r["Dirección"].ToString() : "";
                            oBE.UsuarioDistrito = table.Columns.Contains("Distrito") ? r["Distrito"].ToString() : "";
                            oBE.Se = table.Columns.Contains("SE") ? r["SE"].ToString() : ""; ;
                            oBE.Coordenadas = table.Columns.Contains("COORDENADAS") ? r["COORDENADAS"].ToString() : ""; ;
                            oBE.Marca = table.Columns.Contains("Marca") ? r["Marca"].ToString() : ""; ;
                            oBE.Serie = table.Columns.Contains("Medidor") ? r["Medidor"].ToString() : ""; ;
                            oBE.Fase = table.Columns.Contains("FASE") ? r["FASE"].ToString() : ""; ;
                            oBE.Lectura = table.Columns.Contains("LECTURA") ? r["LECTURA"].ToString() : ""; ;
                            oBE.RutaLectura = table.Columns.Contains("Ruta Lectura") ? r["Ruta Lectura"].ToString() : ""; ;
                            oBE.Consumo = table.Columns.Contains("CONSUMO PROMEDIO") ? r["CONSUMO PROMEDIO"].ToString() : ""; ;
                            oBE.FechaProgramada = table.Columns.Contains("Fecha de Reemplazo") ? r["Fecha de Reemplazo"].ToString() : ""; ;
                            oBE.Observacion = table.Columns.Contains("OBSERVACION") ? r["OBSERVACION"].ToString() : ""; ;
                            oBE.Tecnico = table.Columns.Contains("DNI TECNICO") ? r["DNI TECNICO"].ToString() : ""; ;

                            oBE.Fila = fila++;

                            _listar.Add(oBE);
                        }

                        // Fila counts from 0, so after the loop fila equals the row count; under a
                        // culture with comma group separators, 1234 rows give "1,234".
                        totalRegistros = fila.ToString("#,0");
                    }
                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message, "no se pudo leer el archivo seleccionado.");
                }
            });
        }

        /// <summary>
        /// FileNotFoundException is tested before IOException because it derives from it; in the
        /// reverse order a missing file would get the in-use message. On success the handler shows
        /// the count, fills the progress bar and lists any missing columns; btnGuardar appears only
        /// when no required column is missing.
        /// </summary>
        private void Worker_RunWorkerCompleted_Continuar(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error is FileNotFoundException)
                {
                    MessageBox.Show("El archivo especificado no se encontró.", "Error");
                }
                else if (e.Error is IOException)
                {
                    MessageBox.Show("No se pudo acceder al archivo porque está siendo utilizado por otro proceso.", "Error");
                }
                else if (e.Error is FormatException)
                {
                    MessageBox.Show("El archivo no tiene un formato válido.", "Error");
                }
                else if (e.Error != null)
                {
                    MessageBox.Show(e.Error.Message, "Error");
                }

            }
            else if (e.Cancelled == true)
            {
                MessageBox.Show("Operación Cancelada.", "Cancelado.");
            }
            else
            {
                panelLoadingText.Visibility = Visibility.Hidden;
                panelContinuar.Visibility = Visibility.Visible;
                txtTotalImport.Text = totalRegistros;
                ProgressBarTotal.Value = 100;

                if (columnasVaciasRequeridas != null && columnasVaciasRequeridas.Length > 0)
                {
                    columnasRequeridasFaltantes.Visibility = Visibility.Visible;
                    columnasRequeridasFaltantes.Text = columnasVaciasRequeridas;
                }

                if (columnasVaciasRequeridas == null || columnasVaciasRequeridas.Length == 0)
                {
                    btnContinuar.Visibility = Visibility.Hidden;
                    btnGuardar.Visibility = Visibility.Visible;
                }

                if (columnasVaciasOpcionales != null && columnasVaciasOpcionales.Length > 0)
                {
                    columnasOpcionalesFaltantes.Visibility = Visibility.Visible;
                    columnasOpcionalesFaltantes.Text = columnasVaciasOpcionales;
                }
               
            }
        }
        /// <summary>
        /// Runs on the worker thread, reads datosSemana and table as the UI left them, and touches
        /// no controls. A random Codigo from 10 to 1,000,000 (Next excludes its upper bound) tags
        /// the header record so that GetBySemanaDetalle can read it back.
        /// </summary>
        private void Worker_DoWork_Guardar(object sender, DoWorkEventArgs e)
        {
            myRepository = new DigitationImportRepository();
            Random rnd = new Random();
            int num = rnd.Next(10, 1000001);
            myRepository = new DigitationImportRepository();
            datosSemana.Codigo = num.ToString();

            // A true Validate result skips saving entirely and leaves StateAdd false, which the
            // completion handler reports as an earlier import.
            Boolean validateSemana = myRepository.Validate(datosSemana);
            if (validateSemana)
            {
                StateAdd = false;
            }

            if (!validateSemana)
            {
                //verificamos si la semana no existe antes de registrar.
                Boolean validateExisteSemana = myRepository.ValidateSemana(datosSemana);

                if (!validateExisteSemana)
                {
                    // Either way, the week is then read back by GetBySemana to obtain its id.
                    myRepository.AddSemana(datosSemana);
                }

                DigitationImportModel semanaGuardada = myRepository.GetBySemana(datosSemana);

                // Saving continues only when the week read back has the same normalized name and a
                // positive id; otherwise nothing more is written and StateAdd keeps its earlier
                // value.
                if (semanaGuardada.Semana == datosSemana.Semana && semanaGuardada.SemanaId > 0)
                {
                    datosSemana.SemanaId = semanaGuardada.SemanaId;
                    //agregando cabecera
                    myRepository.AddSemanaDetalle(datosSemana);

                    DigitationImportModel semanaDetalleGuardada = myRepository.GetBySemanaDetalle(datosSemana);
                    // The header is accepted only when the record read back carries the same
                    // random Codigo. Rows are then written with that record's SemanaId and that
                    // Codigo, which links them to the header just created.
                    if (semanaDetalleGuardada.Codigo == datosSemana.Codigo && semanaDetalleGuardada.SemanaId > 0)
                    {
                        // Rows are rebuilt directly from table with the same column mapping as the
                        // Continuar pass; Fila is not set here.
                        foreach (DataRow r in table.Rows)
                        {
                            DigitationImportModel oBE = new DigitationImportModel();

                            oBE.SST = table.Columns.Contains("SST") ? r["SST"].ToString() : "";
                            oBE.Suministro = table.Columns.Contains("Suministro") ? r["Suministro"].ToString() : "";
                            oBE.Manser = table.Columns.Contains("N° Manser") ? r["N° Manser"].ToString() : "";
                            oBE.UsuarioNombre = table.Columns.Contains("Nombre del Cliente") ? r["Nombre del Cliente"].ToString() : "";
                            oBE.UsuarioDireccion = table.Columns.Contains("Dirección") ? r["Dirección"].ToString() : "";
                            oBE.UsuarioDistrito = table.Columns.Contains("Distrito") ? r["Distrito"].ToString() : "";
                            oBE.Se = table.Columns.Contains("SE") ? r["SE"].ToString() : ""; ;
                            oBE.Coordenadas = table.Columns.Contains("COORDENADAS") ? r["COORDENADAS"].ToString() : ""; ;
                            oBE.Marca = table.Columns.Contains("Marca") ? r["Marca"].ToString() : ""; ;
                            oBE.Serie = table.Columns.Contains("Medidor") ? r["Medidor"].ToString() : ""; ;
                            oBE.Fase = table.Columns.Contains("FASE") ? r["FASE"].ToString() : ""; ;
                            oBE.Lectura = table.Columns.Contains("LECTURA") ? r["LECTURA"].ToString() : ""; ;
                            oBE.RutaLectura = table.Columns.Contains("Ruta Lectura") ? r["Ruta Lectura"].ToString() : ""; ;
                            oBE.Consumo = table.Columns.Contains("CONSUMO PROMEDIO") ? r["CONSUMO PROMEDIO"].ToString() : ""; ;
                            oBE.FechaProgramada = table.Columns.Contains("Fecha de Reemplazo") ? r["Fecha de Reemplazo"].ToString() : ""; ;
                            oBE.Observacion = table.Columns.Contains("OBSERVACION") ? r["OBSERVACION"].ToString() : ""; ;
                            oBE.Tecnico = table.Columns.Contains("DNI TECNICO") ? r["DNI TECNICO"].ToString() : ""; ;

                            myRepository.Add(semanaDetalleGuardada.SemanaId, datosSemana.Codigo, oBE);                     
                        }

                        // Reached only after every row's Add has returned; an exception in Add
                        // skips this line and arrives in e.Error.
                        StateAdd = true;
                    }

                }

            }

        }

        private void Worker_RunWorkerCompleted_Guardar(object sender, RunWorkerCompletedEventArgs e)
        {
            // Every outcome, including an error raised while saving, shows either the "Listo!" or
            // the "Alto!" message.
            panelContinuar.Visibility = Visibility.Hidden;
            panelLoadingImage.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            btnFinalizar.Visibility = Visibility.Visible;
            // e.Error is checked first, so an exception overrides StateAdd. StateAdd false without
            // an error means either that Validate reported the week or that a read-back check did
            // not match; both show the "registered previously" text.
            if (e.Error != null)
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
                Message.Text = "Se ha producido un error al registrar los datos:\n" + e.Error.Message;
            }
            else if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                Message.Text = "Programación importada con éxito.";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
                Message.Text = "Los datos de importación han sido registrados anteriormente.";
            }
        }

        #endregion
    }
}
