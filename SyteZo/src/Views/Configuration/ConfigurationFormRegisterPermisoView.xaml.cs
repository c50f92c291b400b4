using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormRegisterPermisoView.xaml
    /// </summary>
    public partial class ConfigurationFormRegisterPermisoView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 wMsg, Int32 wParam, Int32 lParam);

        //definir si es nuevo 
        private bool StateAdd;

        private ConfigurationPermisosModel datosRegistro = new ConfigurationPermisosModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        IConfigurationPermisosRepository myRepository;

        public ConfigurationFormRegisterPermisoView()
        {
            InitializeComponent();

            myRepository = new ConfigurationPermisosRepository();

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        //interactuar con la barra
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Passes a press on the custom bar to Windows as a caption click, so the native window
            // drag takes over.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListPermisosView myForm = new ConfigurationFormListPermisosView();
            // Turning Topmost on and then off raises the list window to the front without keeping
            // it on top.
            myForm.Topmost = true;
            myForm.Topmost = false;
            myForm.Show();
            this.Close();
        }

        /// <summary>
        /// Unlike the client form, this version does not trim first, but the per-word Trim and the
        /// final Trim give the same result. For example, "  ADMIN   total " becomes "Admin Total",
        /// and input of only spaces gives "".
        /// </summary>
        private string capitalizeText(string text)
        {
            var stringTest = "";
            if (text != string.Empty)
            {
                string[] words = text.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    if (words[i].Length == 0) continue;
                    string letter = char.ToUpper(words[i][0]).ToString() + words[i].Substring(1);

                    stringTest += letter + " ";
                }
            }

            return stringTest.Trim();
        }

        //guardar y mostrar carga de acción terminar - retornar vista
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Spaces alone pass this length check; capitalizeText then reduces them to "" before
            // the save.
            if (txtNombre.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
            }
            else
            {
                txtNombre.Text = capitalizeText(txtNombre.Text);
                datosRegistro.Nombre = txtNombre.Text;

                // Hiding btnGuardar while loading keeps RunWorkerAsync from being called again on
                // a busy worker, which would throw.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread because it writes Message1 to Message3, so the worker thread
            // only waits for this delegate.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new ConfigurationPermisosRepository();
                    // A true result is treated as the permission already existing, so Add is
                    // skipped and the "try another name" text is shown.
                    bool validate = myRepository.Validate(datosRegistro);
                    if (validate)
                    {
                        StateAdd = false;
                        Message1.Text = "Permiso " + datosRegistro.Nombre.ToString();
                        Message2.Text = "Ya se encuentra registrado.";
                        Message3.Text = "Intente con otro nombre.";
                    }
                    if (!validate)
                    {
                        myRepository.Add(datosRegistro);
                        // Re-checks after Add; only a true result sets StateAdd and the success
                        // text.
                        bool validarSiGuardo = myRepository.Validate(datosRegistro);
                        if (validarSiGuardo)
                        {
                            StateAdd = true;
                            Message1.Text = "Permiso " + datosRegistro.Nombre.ToString();
                            Message2.Text = "Registrado con éxito.";
                            Message3.Text = "";
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // By the time this runs, DoWork has returned. Cancel is hidden too, leaving
            // btnFinalizar as the only way forward.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            //mostrar mensaje
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateAdd)
            {
                State.Text = "Listo!";

                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
            }
        }
    }
}
