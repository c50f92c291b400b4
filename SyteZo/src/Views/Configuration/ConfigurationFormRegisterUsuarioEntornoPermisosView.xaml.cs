/*
 * Gives access to an Entorno for the record whose id is passed to the constructor. The user picks
 * a year, which loads that year's clients. Picking a client resolves, through
 * IConfigurationHomeRepository, the Entorno id stored in datosRegistro. Saving requires that id,
 * copies in the constructor's id, and runs a BackgroundWorker that checks for existing access and
 * adds it if absent. The result panel then shows "Listo!" or "Alto!". Cancel or Escape returns to
 * the list view for the same id.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormRegisterUsuarioEntornoPermisosView.xaml
    /// </summary>
    public partial class ConfigurationFormRegisterUsuarioEntornoPermisosView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 wMsg, Int32 wParam, Int32 lParam);

        //definir si es nuevo 
        private bool StateAdd;

        /// <summary>
        /// Shared by the handlers: comboCliente_Change sets EntornoId, btnGuardar_Click sets Id,
        /// and worker_DoWork passes the whole model to the repository.
        /// </summary>
        private ConfigurationHomeModel datosRegistro = new ConfigurationHomeModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Set once from the constructor. It is reused both as datosRegistro.Id on save and to
        /// reopen the list view for the same record.
        /// </summary>
        private int IdRegistro;

        IConfigurationHomeRepository myRepository;

        public ConfigurationFormRegisterUsuarioEntornoPermisosView(int idRegistro)
        {
            InitializeComponent();
            myRepository = new ConfigurationHomeRepository();
            IdRegistro = idRegistro;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;

            // Filling the year combo here means a client can only be chosen after a year has been
            // loaded.
            listarAnio();
        }

        //interactuar con la barra
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Lets the custom bar move the window by presenting the press to Windows as a caption
            // click.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The Cancel handler never reads its arguments, so nulls are passed.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListUsuarioEntornoPermisosView myForm = new ConfigurationFormListUsuarioEntornoPermisosView(IdRegistro);
            myForm.Topmost = true;
            myForm.Topmost = false;
            myForm.Show();
            this.Close();
        }

        /// <summary>
        /// Lowercases the whole text and uppercases only its first character, so "hOLA MUNDO"
        /// becomes "Hola mundo". The text must hold at least one character, because the first one
        /// is read by index.
        /// </summary>
        private string capitalizeText(string text)
        {
            string myText = text.ToLower();
            string letra = myText[0].ToString().ToUpper();
            myText = myText.Remove(0, 1);
            myText = letra + myText;

            return myText;
        }

        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            // Lets through only top-row digits, numpad digits and Tab; any other key is marked
            // handled and never reaches the box.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Tab)) e.Handled = false;
            else e.Handled = true;
        }


        //leer data

        private void listarAnio()
        {
            // A null result leaves the year combo without items, so no client list can be loaded.
            ObservableCollection<ConfigurationHomeModel> lista = myRepository.GetByAnio();
            if (lista != null)
            {
                comboAnio.ItemsSource = lista;
            }
        }

        private void listarCliente()
        {
            if (comboAnio.SelectedIndex >= 0)
            {
                // SelectedValuePath is EntornoAnio, so this unboxes the id of the chosen year. The
                // SelectedIndex guard keeps a null value from reaching the cast.
                var anioid = (int)comboAnio.SelectedValue;

                // Loads the clients for the chosen year. On null, the ItemsSource cleared by
                // ComboAnio_Change stays empty.
                ObservableCollection<ConfigurationHomeModel> lista = myRepository.GetByCliente(anioid);
                if (lista != null)
                {
                    comboCliente.ItemsSource = lista;
                }
            }
        }

        private void ComboAnio_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing the client list keeps clients from a previously chosen year from being
            // picked. When a client was selected, the selection reset also runs
            // comboCliente_Change, which zeroes EntornoId.
            comboCliente.ItemsSource = null;
            comboCliente.SelectedIndex = -1;

            if (comboAnio.SelectedIndex >= 0)
                listarCliente();
        }

        //validaciones
        private void comboCliente_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Zeroed first, so any path that fails to resolve an Entorno leaves 0 and
            // btnGuardar_Click refuses to save.
            datosRegistro.EntornoId = 0;

            if (comboAnio.SelectedValue == null)
            {
                MessageBox.Show("Debe Seleccionar Año.");
            }
            else if (comboCliente.SelectedValue == null)
            {
                MessageBox.Show("Debe Seleccionar Cliente.");
            }
            else
            {
                if (comboAnio.SelectedIndex >= 0)
                {
                    if (comboCliente.SelectedIndex >= 0)
                    {
                        var anioid = (int)comboAnio.SelectedValue;
                        var cliid = (int)comboCliente.SelectedValue;

                        // Looks up the single Entorno for this year and client pair. For example,
                        // a year id of 3 with a client id of 7 yields one model whose Id becomes
                        // EntornoId. A null result keeps 0.
                        ConfigurationHomeModel lista = myRepository.GetByAcna(anioid, cliid);
                        if (lista != null)
                        {
                            datosRegistro.EntornoId = lista.Id;
                        }
                    }
                }
            }
        }



        //guardar y mostrar carga de acción terminar - reincar vista
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Blocks the save until a year and client pair has resolved to a positive EntornoId.
            if (datosRegistro.EntornoId <= 0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
            }
            else
            {
                // Pairs the id this window was opened with and the chosen EntornoId in the one
                // model sent to the repository.
                datosRegistro.Id = IdRegistro;

                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Everything runs on the UI thread because the message TextBlocks are set here; the
            // worker thread only waits.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new ConfigurationHomeRepository();
                    // True is treated as access already granted, so nothing is added and StateAdd
                    // stays false.
                    bool validate = myRepository.ValidateAddEntornoPermiso(datosRegistro);
                    if (validate)
                    {
                        StateAdd = false;
                        Message1.Text = "A este Entorno ";
                        Message2.Text = "Ya se tiene acceso.";
                        Message3.Text = "";
                    }
                    if (!validate)
                    {
                        myRepository.AddUsuarioEntorno(datosRegistro);
                        // The same check after AddUsuarioEntorno confirms the insert. A false
                        // result, like a caught exception, leaves StateAdd false and the panel
                        // shows "Alto!".
                        bool validarSiGuardo = myRepository.ValidateAddEntornoPermiso(datosRegistro);
                        if (validarSiGuardo)
                        {
                            StateAdd = true;
                            Message1.Text = "Acceso a Entorno ";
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
            // Runs once DoWork returns. Guardar and Cancel are hidden so only btnFinalizar
            // remains, and StateAdd picks which image and status text appear.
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
