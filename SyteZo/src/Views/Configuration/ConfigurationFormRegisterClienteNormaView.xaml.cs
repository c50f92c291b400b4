/*
 * Lets the user enable a year for one client: the year is picked from a combo and saved on a
 * BackgroundWorker. The constructor fills the header and the year list and sets the input state.
 * The save click fills datosRegistro and starts the worker. The worker checks for an existing
 * record, adds one and seeds its field and export settings, then sets StateAdd. The completion
 * handler reads StateAdd and shows a success or stop message. The shared state is only
 * datosRegistro, StateAdd and the message texts, so the click must run before the worker.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormRegisterClienteNormaView.xaml
    /// </summary>
    public partial class ConfigurationFormRegisterClienteNormaView : Window
    {
        /// <summary>
        /// Client id; it selects the header data, becomes datosRegistro.Id and reopens the client's
        /// list on cancel.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// Stays false unless the whole add sequence succeeds; the completion handler picks the
        /// message from it.
        /// </summary>
        private bool StateAdd = false;
        private IConfigurationClientesNormasRepository myRepository;
        /// <summary>
        /// One model reused for the save; btnGuardar_Click fills it before the worker reads it.
        /// </summary>
        private SyteZo.Models.ConfigurationClientesNormasModel datosRegistro = new SyteZo.Models.ConfigurationClientesNormasModel();
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        public ConfigurationFormRegisterClienteNormaView(int _idRegitro)
        {
            InitializeComponent();
            myRepository = new ConfigurationClientesNormasRepository();

            IdRegistro = _idRegitro;

            // The header stays at its XAML text when the client lookup returns null.
            SyteZo.Models.ConfigurationClientesNormasModel output = myRepository.GetByCliente(this.IdRegistro);
            if(output != null)
            {
                this.txtTitulo.Text = output.Nombre.ToString();
                this.txtSubtitulo.Text = output.Sede.ToString();
            }

            // A null year list leaves the combo without items, and btnGuardar_Click then refuses
            // to save.
            ObservableCollection<ConfigurationClientesNormasModel> anios = myRepository.GetByAnio();
            if(anios != null)
            {
                this.comboAnio.ItemsSource = anios;
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // The starting state: input and save visible, loading panel and both message images
            // hidden.
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Verifica si se presionó la tecla ESC
            {
                // Escape acts as Cancel, which returns to the client's list.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the list for the same client id before closing this form.
            ConfigurationFormListClientesNormasView oView = new ConfigurationFormListClientesNormasView(IdRegistro);
            oView.Topmost = true;
            oView.Topmost = false;
            oView.Show();
            this.Close();
        }
        /// <summary>
        /// Trims, lower-cases and capitalises each word: "  juAN  pérez " splits into "juAN", ""
        /// and "pérez", the empty piece is skipped, and the result is "Juan Pérez".
        /// </summary>
        private string capitalizeText(string text)
        {
            string result = "";
            text = text.Trim();
            if (text != string.Empty)
            {
                string[] words = text.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    if (words[i].Length == 0) continue;
                    string textCapitalize = char.ToUpper(words[i][0]) + words[i].Substring(1);
                    result += textCapitalize + " ";
                }
            }
            return result.Trim();
        }
        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row or keypad digits and Tab reach the control; any other key is marked
            // handled and dropped.
            if (((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)) || e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // A negative SelectedIndex means no year is chosen, so nothing is saved.
            if (comboAnio.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Año está vacío");
                return;
            }

            // SelectedValue is unboxed as int, so the combo's value path must produce an int or
            // the cast throws.
            datosRegistro.AnioId = (int)this.comboAnio.SelectedValue;
            datosRegistro.Id = this.IdRegistro;

            // Hiding the save button keeps a second click from calling RunWorkerAsync while the
            // worker is busy, which would throw.
            panelInput.Visibility = Visibility.Hidden;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Hidden;
            worker.RunWorkerAsync();
        }
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The body runs on the UI thread through Dispatcher.Invoke, so it can set Message2 and
            // Message3 directly.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // A new repository is built for each save.
                    myRepository = new ConfigurationClientesNormasRepository();
                    bool validate = myRepository.Validate(this.datosRegistro);
                    // When a record for this client and year already exists, nothing is added and
                    // StateAdd stays false.
                    if (validate)
                    {
                        StateAdd = false;
                        Message2.Text = "Ya se encuentra habilitado.";
                        Message3.Text = "Intente con otro Año.";
                    }
                    if (!validate)
                    {
                        // After the add, Validate is called again to confirm the record exists,
                        // and GetByAcna fetches its Id for the settings rows.
                        myRepository.Add(this.datosRegistro);
                        bool result2 = myRepository.Validate(this.datosRegistro);
                        if (result2)
                        {
                            ConfigurationClientesNormasModel identify = myRepository.GetByAcna(this.datosRegistro);
                            if (identify.Id > 0)
                            {
                                // Adds ten field settings, all with Efectivo "1"; NoEfectivo is
                                // "1" for fields 1-5, 8 and 10, and "2" for 6, 7 and 9.
                                for (int i = 1; i <= 10; i++)
                                {
                                    string valorEfectivo = "1";
                                    string valorNoEfectivo = "2";
                                    // The first test is true for i up to 5 and for i = 8, where "i
                                    // > 5 && i != 8" fails; the "i == 10" test adds field 10;
                                    // fields 6, 7 and 9 keep "2".
                                    if(!(i > 5 && i != 8) ||(i == 10)) valorNoEfectivo = "1";
                                    myRepository.AddConfigurationCampos(identify.Id,i, valorEfectivo, valorNoEfectivo);
                                }
                                // Success is declared only after the ten field rows and the export
                                // row are added for the new Id.
                                myRepository.AddConfigurationExportacion(identify.Id);
                                StateAdd = true;
                                Message2.Text = "Habilitado con éxito.";
                                Message3.Text = "";
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves StateAdd false, so after this box the stop message
                    // follows.
                    System.Windows.MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            });
        }
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Save, cancel and loading are hidden for every outcome; only the message panel and
            // the finish button remain.
            this.panelLoading.Visibility = Visibility.Hidden;
            this.btnGuardar.Visibility = Visibility.Hidden;
            this.btnCancelar.Visibility = Visibility.Hidden;
            this.panelMessage.Visibility = Visibility.Visible;
            this.btnFinalizar.Visibility = Visibility.Visible;
            // A false StateAdd covers an existing year, a failed confirmation or lookup, and an
            // exception.
            if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
            }
        }
    }
}
