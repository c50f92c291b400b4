/*
 * Matches PDF files in a chosen folder against certificates that the repository returns for one
 * acna id and a date range, then uploads each matched file to a web endpoint and records the new
 * document code through the repository. The constructor loads the client, standard and year for
 * that acna id, and the date boxes and folder picker call habilitarSincronizador, which decides
 * whether Continuar is offered. btnContinuar runs the matching pass through the BackgroundWorker,
 * which fills _syncArchivosCertificados and the totals, and its completion handler reveals Guardar
 * only when StateList reports at least one match. btnGuardar then awaits the upload pass and shows
 * the outcome through Worker_RunWorkerCompleted_Guardar. All these steps share the file list, the
 * match list, the counters and the status message held in fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using SyteZo.Models;
using SyteZo.Repositories;
using MaterialDesignThemes.Wpf;
using ExcelDataReader;
using System.Text.RegularExpressions;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Interaction logic for DigitationFormSyncDocView.xaml
    /// </summary>
    public partial class DigitationFormSyncDocView : Window
    {
        /// <summary>
        /// Key passed in by the caller; it drives the GetByAcna lookup and is sent to GetByAll as
        /// the filter for the certificate query.
        /// </summary>
        private int IdAcna;

        /// <summary>
        /// Client, standard and year found for IdAcna; every sync record copies these values rather
        /// than the ones on the certificate rows.
        /// </summary>
        private int IdCliente;
        private int IdNorma;
        private int IdAnio;
        /// <summary>
        /// Set by the matching pass: it is reset to false at the start and becomes true when at
        /// least one file matched. The completion handler reads it to choose between showing
        /// Guardar and showing the no-match message.
        /// </summary>
        private bool StateList = false;

        /// <summary>
        /// Copies of the permission strings, taken from myPermission at the end of the
        /// constructor's permission step.
        /// </summary>
        private string PermissionRegistrar;
        private string PermissionEditar;

        private string PermissionEliminar;

        /// <summary>
        /// Win32 SendMessage import, used by the title-bar drag handler.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Shared modal overlay, fetched through GetViewModal just before it is closed together
        /// with this window.
        /// </summary>
        private _MainModalView _viewModal = null;

        private PermissionModel myPermission = new PermissionModel();

        /// <summary>
        /// One entry per file/certificate name match, built by the matching pass and walked by the
        /// upload pass.
        /// </summary>
        private List<DigitationSyncDocModel> _syncArchivosCertificados = new List<DigitationSyncDocModel>();

        /// <summary>
        /// One record per upload that reached the "sincronizar" post, carrying the new code and the
        /// response's success flag.
        /// </summary>
        private List<DigitationSyncDocModel> _syncArchivosFinal = new List<DigitationSyncDocModel>();

        /// <summary>
        /// totalRegistros is the number of certificates in the date range, and totalArchivos is the
        /// number of files in the folder.
        /// </summary>
        private int totalRegistros = 0;
        private int totalArchivos = 0;
        /// <summary>
        /// Counts matches during the matching pass, then is reset to 0 and counts successful
        /// uploads during the upload pass.
        /// </summary>
        private int totalArchivosSincronizados = 0;


        /// <summary>
        /// True when both dates validate and a folder path is set; btnContinuar refuses to start
        /// without it.
        /// </summary>
        private bool sync_continuar = false;

        /// <summary>
        /// Last folder chosen in the dialog. The matching pass's error message shows it, and the
        /// loop variables in both passes reuse the same name for individual file paths.
        /// </summary>
        private string filePath = string.Empty;

        /// <summary>
        /// Status text shown in the message panel when the matching pass yields no matches.
        /// </summary>
        private string message = string.Empty;

        /// <summary>
        /// Runs the matching pass; its DoWork and completion handlers are attached in
        /// btnContinuar_Click.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        private IDigitationSyncDocRepository myRepository;

        /// <summary>
        /// Full paths of the top-level files in the chosen folder, in the same order as the names
        /// shown in ListBoxArchivos.
        /// </summary>
        private List<string> filesToUpload;

        /// <summary>
        /// Certificates returned by GetByAll for the acna id and the typed date range.
        /// </summary>
        private ObservableCollection<DigitationSyncDocModel> _listarCertificados;

        public DigitationFormSyncDocView(int _idAcna, PermissionModel _myPermission)
        {
            InitializeComponent();
            // The repository must exist before the GetByAcna call below.
            this.myRepository = new DigitationSyncDocRepository();
            this.IdAcna = _idAcna;

            // If no ADM_ClienteNormaAnio row has this acna id, client, standard and year stay 0.
            DigitationSyncDocModel _acna = myRepository.GetByAcna(this.IdAcna);
            if (_acna != null)
            {
                this.IdCliente = _acna.ClienteId;
                this.IdNorma = _acna.NormaId;
                this.IdAnio = _acna.AnioId;
            }
            this.filesToUpload = new List<string>();

            #region Permisos
            // With null permissions, myPermission keeps the values of a freshly constructed
            // PermissionModel.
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
            #endregion
            // Hides the loading, result and action panels so that only the input area is visible
            // on open.
            this.ConfigureUI();
        }
        ///
        /// Eventos de Ventana
        ///
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through the same Yes/No confirmation as the Cancel button; the handler
            // ignores its arguments, so passing nulls is enough.
            if (e.Key == Key.Escape)
            {
                this.btnCancelar_Click(null, null);
            }
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper objWindows = new WindowInteropHelper(this);
            // Posting a non-client left-button-down with the caption hit-test makes Windows treat
            // the press as a title-bar grab, so dragging this panel moves the borderless window.
            SendMessage(objWindows.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void ConfigureUI()
        {
            this.panelContinuar.Visibility = Visibility.Hidden;
            this.panelLoadingImage.Visibility = Visibility.Hidden;
            this.panelLoadingText.Visibility = Visibility.Hidden;
            this.btnGuardar.Visibility = Visibility.Hidden;
            this.btnContinuar.Visibility = Visibility.Hidden;
            this.panelMessage.Visibility = Visibility.Hidden;
            this.imageMessageAlto.Visibility = Visibility.Hidden;
            this.imageMessageListo.Visibility = Visibility.Hidden;
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Answering No leaves the window and its state untouched.
            MessageBoxResult _button = System.Windows.MessageBox.Show($"¿Desea cancelar sin sincronizar los archivos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (_button == MessageBoxResult.Yes)

            {
                // The modal overlay is closed before the window itself.
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
        }
        /// <summary>
        /// Closes without confirmation, unlike Cancel.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        ///
        /// Eventos Controles de Busqueda y Pagina
        ///
        private void txtDesde_KeyUp(object sender, KeyEventArgs e)
        {
            this.habilitarSincronizador();
        }
        private void txtHasta_KeyUp(object sender, KeyEventArgs e)
        {
            this.habilitarSincronizador();
        }
        /// <summary>
        /// Called on every key release in either date box and after a folder is chosen. It counts
        /// the date boxes that fail validarFecha; any failure disables the upload button and hides
        /// Continuar. Otherwise it enables upload, and shows Continuar only when the path box is
        /// non-empty. Guardar is hidden on each call, so editing a date after a matching pass means
        /// Continuar must be run again. validarFecha can show an error box while it runs.
        /// </summary>
        public void habilitarSincronizador()
        {
            int isValidate = 0;
            this.btnGuardar.Visibility = Visibility.Hidden;

            // validarFecha returns the blank mask both for empty input and for any date it
            // rejects.
            if (this.validarFecha(txtDesde.Text) == "__/__/____" || txtDesde.Text == string.Empty)
            {
                isValidate += 1;
            }
            if (this.validarFecha(txtHasta.Text) == "__/__/____" || txtHasta.Text == string.Empty)
            {
                isValidate += 1;
            }
            if (isValidate > 0)
            {
                this.btnUpload.IsEnabled = false;
                this.btnContinuar.Visibility = Visibility.Hidden;
                this.btnGuardar.Visibility = Visibility.Hidden;
                this.sync_continuar = false;
            }
            else
            {
                this.btnUpload.IsEnabled = true;
                if (this.txtRutaArchivo.Text == "")
                {
                    isValidate += 1;
                }
                if (isValidate > 0)
                {
                    this.btnContinuar.Visibility = Visibility.Hidden;
                    this.sync_continuar = false;
                }
                else
                {
                    this.sync_continuar = true;
                    this.btnContinuar.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Normalizes a date typed as three separator-delimited parts into dd/MM/yyyy, or returns
        /// the blank mask "__/__/____". Blank or out-of-range parts are replaced by defaults or by
        /// today's values. For example, "7/__/2_" gives day "07" and month "01", and the year "2",
        /// which falls before last year, becomes the current year. Only a result with a 4-digit
        /// year starting "20" is returned; otherwise an error box is shown.
        /// </summary>
        private string validarFecha(string Fecha)
        {
            if (Fecha == "__/__/____" || Fecha == string.Empty)
            {
                return "__/__/____";
            }

            // Backslash, hyphen and period are turned into slashes, so "7-3-2024" and "7.3.2024"
            // split the same way as "7/3/2024".
            Regex slash = new Regex("(\\\\|-|\\.)");
            string _fecha = slash.Replace(Fecha, "/");
            string[] split = _fecha.Split(new char[] { '/' });
            string day = split[0].Trim().ToString();
            string month = split[1].Trim().ToString();
            string year = split[2].Trim().ToString();
            // A blank day and month together, or a fully blank year, count as no date, and no
            // message is shown.
            if ((day.ToString() == "__" && month.ToString() == "__") || year.ToString() == "____")
            {
                return "__/__/____";
            }
            // Strips backslashes, mask underscores and periods from each part, so "7_" becomes
            // "7".
            Regex barraBaja = new Regex("(\\\\|_|\\.)");
            day = barraBaja.Replace(day.ToString(), "");
            month = barraBaja.Replace(month.ToString(), "");
            year = barraBaja.Replace(year.ToString(), "");
            if (year.Length == 0)
            {
                year = System.DateTime.Today.ToString("yyyy");
            }
            // Only the current year and the year before are accepted; any other year is replaced
            // by the current year.
            if (int.Parse(year.ToString()) > int.Parse(System.DateTime.Today.ToString("yyyy")) || int.Parse(year.ToString()) < int.Parse(System.DateTime.Today.ToString("yyyy")) - 1)
            {
                year = System.DateTime.Today.ToString("yyyy");
            }
            if (year.Length == 2)
            {
                year = "20" + year;
            }
            if (year.Length == 3)
            {
                year += "0";
            }
            if (month.Length == 0)
            {
                month = "1";
            }
            // A month of 0 is replaced by the current month, and a blank month was already set to
            // 1.
            if (int.Parse(month.ToString()) < 1)
            {
                month = System.DateTime.Today.ToString("MM");
            }
            if (month.Length == 1)
            {
                month = "0" + month;
            }
            // A month later than the current month in the current year, or any month above 12,
            // falls back to the current month.
            if (int.Parse(month.ToString()) > int.Parse(System.DateTime.Today.ToString("MM")) && int.Parse(year.ToString()) == int.Parse(System.DateTime.Today.ToString("yyyy")) || int.Parse(month.ToString()) > 12)
            {
                month = System.DateTime.Today.ToString("MM");
            }
            if (day.Length == 0)
            {
                day = "1";
            }
            // A day of 0 becomes today's day of the month, and a blank day was already set to 1.
            if (int.Parse(day.ToString()) < 1)
            {
                day = System.DateTime.Today.ToString("dd");
            }
            if (day.Length == 1)
            {
                day = "0" + day;
            }
            // February allows 29 days when the year is divisible by 400, or by 4 but not by 100,
            // and 28 days otherwise. A larger day becomes today's day of the month.
            if (int.Parse(month.ToString()) == 2)
            {
                if (int.Parse(year.ToString()) % 400 == 0 || (int.Parse(year.ToString()) % 4 == 0 && int.Parse(year.ToString()) % 100 != 0))
                {
                    if (int.Parse(day.ToString()) > 29)
                    {
                        day = System.DateTime.Today.ToString("dd");
                    }
                }
                else
                {
                    if (int.Parse(day.ToString()) > 28)
                    {
                        day = System.DateTime.Today.ToString("dd");
                    }
                }
            }
            // Months with 31 days: a larger day becomes today's day.
            if ((int.Parse(month.ToString()) == 1 || int.Parse(month.ToString()) == 3 || int.Parse(month.ToString()) == 5 || int.Parse(month.ToString()) == 7 || int.Parse(month.ToString()) == 8 || int.Parse(month.ToString()) == 10) || int.Parse(month.ToString()) == 12)
            {
                if (int.Parse(day.ToString()) > 31)
                {
                    day = System.DateTime.Today.ToString("dd");
                }
            }
            // Months with 30 days: a larger day becomes today's day.
            if ((int.Parse(month.ToString()) == 4 || int.Parse(month.ToString()) == 6 || int.Parse(month.ToString()) == 9) || int.Parse(month.ToString()) == 11)
            {
                if (int.Parse(day.ToString()) > 30)
                {
                    day = System.DateTime.Today.ToString("dd");
                }
            }
            // The final check requires two-digit day and month parts, so a three-digit day such as
            // "123" ends in the error box.
            if (month.Length == 2 && day.Length == 2 && year.Length == 4 && year.StartsWith("20"))
            {
                return day + "/" + month + "/" + year;
            }
            System.Windows.MessageBox.Show("La fecha presenta error. Ingrese una fecha válida", "Error");
            return "__/__/____";
        }

        /// <summary>
        /// Opens a folder picker. Only an OK result with a non-blank path resets the file list and
        /// list box, sets the path text and re-evaluates the buttons. That re-evaluation runs
        /// before the files are listed, so it depends on the path text alone.
        /// </summary>
        private void OpenFileDialog_Click(object sender, RoutedEventArgs e)
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                {
                    filePath = dialog.SelectedPath;
                    this.filesToUpload.Clear();
                    this.ListBoxArchivos.Items.Clear();

                    txtRutaArchivo.Text = filePath;
                    this.habilitarSincronizador();

                    // The listing is non-recursive and takes every extension; the matching pass
                    // later keeps only names of the form Suministro + ".pdf".
                    if (Directory.Exists(dialog.SelectedPath))
                    {
                        string[] archivosCarpetaSeleccionada = Directory.GetFiles(dialog.SelectedPath);

                        foreach (var archivo in archivosCarpetaSeleccionada)
                        {
                            string fileName = System.IO.Path.GetFileName(archivo);
                            this.filesToUpload.Add(archivo);
                            this.ListBoxArchivos.Items.Add(fileName);
                        }
                    }
                    else
                    {
                        System.Windows.MessageBox.Show("Directorio no existe o no es válido.", "Alerta");
                    }
                }
            }
        }
        /// <summary>
        /// Starts the matching pass only when the inputs passed habilitarSincronizador and the
        /// folder held at least one file. It swaps the input panel for the loading text, attaches
        /// the worker handlers and starts the worker.
        /// </summary>
        private void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            #region Certificados_Fechas_Rango
            if (!this.sync_continuar || !(this.filesToUpload.Count > 0))
            {
                System.Windows.MessageBox.Show("Primero debe seleccionar el rango de fechas y la ruta de archivos a sincronizar.");
                return;
            }
            this.btnContinuar.Visibility = Visibility.Hidden;
            this.panelInput.Visibility = Visibility.Hidden;
            this.panelLoadingText.Visibility = Visibility.Visible;

            worker.DoWork += Worker_DoWork_Continuar;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted_Continuar;

            worker.RunWorkerAsync();
            #endregion
        }
       
        /// <summary>
        /// Checks only that the three text boxes are non-empty; the dates were already validated
        /// before Continuar. Awaiting the upload pass here keeps its continuations on the UI
        /// thread, so the progress text can be updated directly. The result screen is chosen once
        /// every upload attempt has finished.
        /// </summary>
        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtDesde.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Campo de fecha Desde está vacío");
                return;
            }
            if (this.txtHasta.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Campo de fecha Hasta está vacío");
                return;
            }
            if (txtRutaArchivo.Text.Length == 0)
            {
                System.Windows.MessageBox.Show("Campo de Ruta De Archivos está vacío");
                return;
            }

            this.btnCancelar.Visibility = Visibility.Hidden;
            this.panelContinuar.Visibility = Visibility.Hidden;
            this.panelInput.Visibility = Visibility.Hidden;
            this.panelLoadingImage.Visibility = Visibility.Visible;
            this.btnGuardar.Visibility = Visibility.Hidden;
            await this.Worker_DoWork_Guardar();
            this.Worker_RunWorkerCompleted_Guardar();
        }

        /// <summary>
        /// The whole pass is marshalled to the UI thread with Dispatcher.Invoke, so it can read the
        /// text boxes; the worker thread just waits for it. Exceptions are caught and shown inside
        /// the lambda, so they do not reach the completion handler's Error branch.
        /// </summary>
        private void Worker_DoWork_Continuar(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Counts every file in the folder, not only the PDFs.
                    this.totalArchivos = this.filesToUpload.Count;

                    string _desde = this.txtDesde.Text.Trim();
                    string _hasta = this.txtHasta.Text.Trim();
                    // StateList is cleared first so that a run without matches reports false.
                    this.StateList = false;

                    // When cancellation has been requested, the worker is flagged as cancelled and
                    // the repository is not queried.
                    if (this.worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // The trimmed date texts are passed to the repository as typed, in the
                    // dd/MM/yyyy form that validarFecha produces.
                    this._listarCertificados = myRepository.GetByAll(this.IdAcna, _desde, _hasta);
                    if (this._listarCertificados.Count > 0 && this.filesToUpload.Count > 0)
                    {
                        this.totalRegistros = this._listarCertificados.Count;

                        // Each file is compared with each certificate by plain string equality
                        // against Suministro + ".pdf". With Suministro "123", the file "123.pdf"
                        // matches but "123.PDF" does not.
                        foreach (string filePath in this.filesToUpload)
                        {
                            string fileName = System.IO.Path.GetFileName(filePath);

                            for (int row = 0; row < this._listarCertificados.Count; row++)
                            {
                                DigitationSyncDocModel certificado = this._listarCertificados[row];
                                if (fileName == certificado.Suministro + ".pdf")
                                {
                                    this.totalArchivosSincronizados += 1;
                                    DigitationSyncDocModel syncCertificado = new DigitationSyncDocModel();
                                    {

                                        syncCertificado.NumeroCertificado = certificado.NumeroCertificado;
                                        syncCertificado.Suministro = certificado.Suministro;
                                        syncCertificado.FechaContraste = certificado.FechaContraste;
                                        // Client, standard and year come from the constructor's
                                        // acna lookup, not from the certificate row.
                                        syncCertificado.ClienteId = this.IdCliente; ;
                                        syncCertificado.NormaId = this.IdNorma;
                                        syncCertificado.AnioId = this.IdAnio;
                                        syncCertificado.Id = certificado.Id;
                                        syncCertificado.SincronizarDoc = certificado.SincronizarDoc;
                                        syncCertificado.CodigoDoc = certificado.CodigoDoc;
                                        // Marks the entry as a match, ready for the upload pass.
                                        syncCertificado.SincronizarRegistro = true;
                                        syncCertificado.Fila = row++;
                                    };
                                    this._syncArchivosCertificados.Add(syncCertificado);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Shown when the range returned no certificates or the folder had no
                        // files.
                        this.message = "No existen certificados digitados en el rango de fechas indicado o archivos en la carpeta seleccionada.";
                    }
                    // Any match enables Guardar through StateList.
                    if (this._syncArchivosCertificados.Count > 0)
                    {
                        this.StateList = true;
                    }
                    else
                    {
                        // When certificates existed but no file name matched, the zero-match text
                        // replaces the message; otherwise the earlier message is kept.
                        this.message = this._listarCertificados.Count > 0 ? "Existen 0 coincidencias entre certificados digitados y archivos seleccionados." : this.message;
                    }
                }
                catch (Exception ex)
                {
                    // The message names the chosen folder, because the failure is not tied to a
                    // single file.
                    System.Windows.MessageBox.Show("Error uploading " + this.filePath + ": " + ex.Message);
                }
            }));
        }

        /// <summary>
        /// Maps worker failures to messages by exception type, reports cancellation, or shows the
        /// totals. The first two bars are fixed at 100, and the third shows matches as a share of
        /// records: 8 matches out of 10 certificates gives 80, and no certificates gives 0 rather
        /// than a division by zero.
        /// </summary>
        private void Worker_RunWorkerCompleted_Continuar(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (e.Error is FileNotFoundException)
                {
                    System.Windows.MessageBox.Show("La carpeta especificada no se encontró.", "Error");
                }
                else if (e.Error is IOException)
                {
                    System.Windows.MessageBox.Show("No se pudo acceder a los archivo porque está siendo utilizado por otro proceso.", "Error");
                }
                else if (e.Error is FormatException)
                {
                    System.Windows.MessageBox.Show("El archivo no tiene un formato válido.", "Error");
                }
                else if (e.Error != null)
                {
                    System.Windows.MessageBox.Show(e.Error.Message, "Error");
                }
            }
            else if (e.Cancelled)
            {
                System.Windows.MessageBox.Show("Operación Cancelada.", "Cancelado.");
            }
            else
            {
                this.panelLoadingText.Visibility = Visibility.Hidden;
                this.panelContinuar.Visibility = Visibility.Visible;

                this.txtTotalRegistros.Text = this.totalRegistros.ToString();
                this.ProgressBarTotalRegistros.Value = 100;

                this.txtTotalArchivos.Text = this.totalArchivos.ToString();
                this.ProgressBarTotalArchivos.Value = 100;

                this.txtTotalArchivosPorSincronizar.Text = this.totalArchivosSincronizados.ToString();
                this.ProgressBarTotalArchivosPorSincronizar.Value = this.totalRegistros > 0 ? (this.totalArchivosSincronizados * 100.0 / this.totalRegistros) : 0;

                this.btnContinuar.Visibility = Visibility.Hidden;
                // With matches, the user moves on to Guardar. Without them, the message panel
                // shows the stored text with Cancel and Finalizar, and the state label is hidden.
                if (this.StateList)
                {
                    this.btnGuardar.Visibility = Visibility.Visible;
                }
                else
                {
                    this.panelLoadingImage.Visibility = Visibility.Hidden;

                    this.panelMessage.Visibility = Visibility.Visible;
                    this.btnGuardar.Visibility = Visibility.Hidden;
                    this.btnCancelar.Visibility = Visibility.Visible;
                    this.btnFinalizar.Visibility = Visibility.Visible;
                    this.State.Visibility = Visibility.Hidden;
                    this.imageMessageAlto.Visibility = Visibility.Hidden;
                    this.imageMessageListo.Visibility = Visibility.Hidden;

                    this.Message.Text = this.message;
                }
            }
        }
        // Método para sincronizar archivos de certificados.
        private async Task Worker_DoWork_Guardar()
        {
            // Reset so that the counter now counts successful uploads instead of matches.
            totalArchivosSincronizados = 0;

            try
            {
                // A fresh repository instance is used for the SyncDoc calls of this pass.
                this.myRepository = new DigitationSyncDocRepository();

                #region CodigoDocumento
                Random random = new Random();
                // Next(10, 1000001) yields a value from 10 to 1000000, so the positive test below
                // passes whenever it is reached and the branch depends on the match list alone.
                int numeroAleatorio = random.Next(10, 1000001);
                #endregion

                if (numeroAleatorio > 0 && this._syncArchivosCertificados.Count > 0)
                {
                    // Row index for the final records; it advances once per record built.
                    int fila = 0;
                    // For each match, the folder list is scanned again for the file named
                    // Suministro + ".pdf", and each such file is uploaded.
                    foreach (DigitationSyncDocModel certificado in this._syncArchivosCertificados)
                    {
                        foreach (string filePath in this.filesToUpload)
                        {
                            string fileName = System.IO.Path.GetFileName(filePath);
                            if (fileName == certificado.Suministro + ".pdf")
                            {
                                try
                                {
                                    // Becomes true only after a successful "desincronizar" post;
                                    // it decides whether the new upload may follow.
                                    bool StateDeleteDoc = false;

                                    #region CodigoDocumento
                                    //Concatenar el número de certificado con el Suministro.
                                    string cadena = certificado.NumeroCertificado + certificado.Suministro;
                                    //Generar códigoDoc del documento usando el hash SHA256.
                                    string codigoDocumento = GenerateSHA256Hash(cadena);
                                    #endregion

                                    // A new HttpClient is created and disposed for each file.
                                    using (HttpClient client = new HttpClient())
                                    {
                                        #region De_Sincronizado_a_Desincronizado
                                        // The "desincronizar" post is sent only when the
                                        // certificate already has a CodigoDoc. It carries the old
                                        // code as "codigo", together with the file and the
                                        // certificate fields.
                                        using (MultipartFormDataContent form = new MultipartFormDataContent())
                                        {
                                            byte[] fileBytes = File.ReadAllBytes(filePath);
                                            form.Add(new ByteArrayContent(fileBytes, 0, fileBytes.Length), "fileToUpload", fileName);

                                            form.Add(new StringContent(certificado.NumeroCertificado), "numeroCertificado");
                                            form.Add(new StringContent(certificado.Suministro), "numeroSuministro");

                                            form.Add(new StringContent(certificado.ClienteId.ToString()), "cliente");
                                            form.Add(new StringContent(certificado.NormaId.ToString()), "norma");
                                            form.Add(new StringContent(certificado.CodigoDoc), "codigo");

                                            // In a custom .NET format string "/" is replaced by
                                            // the current culture's date separator, so the sent
                                            // text follows that separator.
                                            form.Add(new StringContent(Convert.ToDateTime(certificado.FechaContraste).ToString("yyyy/MM/dd")), "fechaContraste");

                                            if (!string.IsNullOrEmpty(certificado.CodigoDoc))
                                            {
                                                form.Add(new StringContent("desincronizar"), "grupo");

                                                // EnsureSuccessStatusCode throws on a non-success
                                                // status, which sends control to the per-file catch.
                                                // When it returns, StateDeleteDoc is set.
                                                HttpResponseMessage responseDelete = await client.PostAsync("https://certificados.example/ajax/upload.ajax.php", form);
                                                responseDelete.EnsureSuccessStatusCode();
                                                if (responseDelete.IsSuccessStatusCode)
                                                {
                                                    StateDeleteDoc = true;
                                                }
                                            }
                                            // Si viene con código y no pudo ser desincronizado, no sincronizar cual siguiente documento
                                            if (!string.IsNullOrEmpty(certificado.CodigoDoc) && !StateDeleteDoc)
                                                continue;
                                        }
                                        #endregion
                                        // The file is read again for the "sincronizar" form,
                                        // because the first form and its content were disposed
                                        // with their using block.
                                        using (MultipartFormDataContent form = new MultipartFormDataContent())
                                        {
                                            byte[] fileBytes = File.ReadAllBytes(filePath);
                                            form.Add(new ByteArrayContent(fileBytes, 0, fileBytes.Length), "fileToUpload", fileName);

                                            form.Add(new StringContent(certificado.NumeroCertificado), "numeroCertificado");
                                            form.Add(new StringContent(certificado.Suministro), "numeroSuministro");

                                            form.Add(new StringContent(certificado.ClienteId.ToString()), "cliente");
                                            form.Add(new StringContent(certificado.NormaId.ToString()), "norma");
                                            // The new code is the SHA-256 hex of NumeroCertificado
                                            // followed by Suministro, so the same pair always
                                            // yields the same code.
                                            form.Add(new StringContent(codigoDocumento), "codigo");

                                            form.Add(new StringContent(Convert.ToDateTime(certificado.FechaContraste).ToString("yyyy/MM/dd")), "fechaContraste");
                                            form.Add(new StringContent("sincronizar"), "grupo");

                                            HttpResponseMessage response = await client.PostAsync("https://certificados.example/ajax/upload.ajax.php", form);
                                            // A non-success status throws here and is reported by
                                            // the per-file catch, so no record is added for that
                                            // file.
                                            response.EnsureSuccessStatusCode();

                                            // The record copies the acna-level client, standard
                                            // and year and stores the newly generated code.
                                            DigitationSyncDocModel datos = new DigitationSyncDocModel()
                                            {
                                                NumeroCertificado = certificado.NumeroCertificado,
                                                Suministro = certificado.Suministro,
                                                FechaContraste = certificado.FechaContraste,
                                                ClienteId = this.IdCliente,
                                                NormaId = this.IdNorma,
                                                AnioId = this.IdAnio,
                                                Id = certificado.Id,
                                                CodigoDoc = codigoDocumento,
                                                Fila = fila++,
                                                SincronizarRegistro = response.IsSuccessStatusCode
                                            };

                                            if (response.IsSuccessStatusCode)
                                            {
                                                // Stores the new code against the certificate id,
                                                // then advances the counter and the progress text,
                                                // for example "3 de 10".
                                                this.myRepository.SyncDoc(certificado.Id, codigoDocumento);
                                                this.totalArchivosSincronizados += 1;
                                                this.uploadProgress.Text = this.totalArchivosSincronizados.ToString() + " de " + this._syncArchivosCertificados.Count.ToString();
                                            }
                                            else
                                            {
                                                Console.WriteLine("Error al intentar cargar el archivo " + fileName);
                                                System.Windows.MessageBox.Show("Error al intentar cargar el archivo " + fileName);
                                            }

                                            // The record is kept whether or not the upload
                                            // succeeded.
                                            this._syncArchivosFinal.Add(datos);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one file is reported and the loop moves on to
                                    // the next file and certificate.
                                    Console.WriteLine("Error de carga de archivo. Try #02. Archivo " + fileName + ": " + ex.Message);
                                    System.Windows.MessageBox.Show("Error de carga de archivo. Try #02. Archivo " + fileName + ": " + ex.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file block, for example from creating the
                // repository, and ends the pass.
                Console.WriteLine("Error de sincronización de archivos. Try #01: " + ex.Message);
                System.Windows.MessageBox.Show("Error de sincronización de archivos. Try #01: " + ex.Message);
            }
        }
        // Fin del método sincronizar Archivos

        // Método cuando termina el proceso guardar
        private void Worker_RunWorkerCompleted_Guardar()
        {
            // At least one successful upload shows "Listo!" with the count and the Finalizar
            // button. Otherwise "Alto!" is shown with only Cancel offered.
            if (this.totalArchivosSincronizados > 0)
            {
                this.panelContinuar.Visibility = Visibility.Hidden;
                this.panelLoadingImage.Visibility = Visibility.Hidden;

                this.panelMessage.Visibility = Visibility.Visible;
                this.btnGuardar.Visibility = Visibility.Hidden;
                this.btnCancelar.Visibility = Visibility.Hidden;
                this.btnFinalizar.Visibility = Visibility.Visible;
                this.State.Text = "Listo!";
                this.imageMessageListo.Visibility = Visibility.Visible;
                this.imageMessageAlto.Visibility = Visibility.Hidden;
                this.Message.Text = "Sincronización realizada con éxito. " + this.totalArchivosSincronizados.ToString() + " documentos sincronizados";
            }
            else
            {
                this.panelContinuar.Visibility = Visibility.Hidden;
                this.panelLoadingImage.Visibility = Visibility.Hidden;

                this.panelMessage.Visibility = Visibility.Visible;
                this.btnGuardar.Visibility = Visibility.Hidden;
                this.btnCancelar.Visibility = Visibility.Visible;
                this.btnFinalizar.Visibility = Visibility.Hidden;
                this.State.Text = "Alto!";
                this.imageMessageAlto.Visibility = Visibility.Visible;
                this.imageMessageListo.Visibility = Visibility.Hidden;

                this.Message.Text = "No se han sincronizado los documentos.";
            }
        }

        //método hash sha-256
        public static string GenerateSHA256Hash(string input)
        {
            // Hashes the UTF-8 bytes of the input with SHA-256 and returns the 32-byte digest as
            // 64 lowercase hex characters.
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Calcular hash
                byte[] hashBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

                // Convertir el código hash en string
                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    // "x2" pads each byte to two digits, so a byte of 10 becomes "0a" and every
                    // output has the same length.
                    builder.Append(hashBytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
