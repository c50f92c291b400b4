/*
 * Confirms and deletes one permission record by id. The constructor shows the record's name from
 * GetByPermiso and wires a BackgroundWorker; btnGuardar_Click rejects ids below 1, hides the input
 * and starts the worker. worker_DoWork runs its whole body back on the UI thread through
 * Dispatcher.Invoke. It refuses the delete when users are linked to the permission and records the
 * outcome in StateDelete, which worker_RunWorkerCompleted reads to show either the success or the
 * stop message. Cancel or Escape opens a new permissions list window and closes this one.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormDeletePermisoView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only by the control-bar handler below.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Record id given by the caller; it must be at least 1 before the delete starts.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// Outcome flag written by worker_DoWork and read by worker_RunWorkerCompleted. It is true
        /// only when the record existed before Delete and no longer existed after it.
        /// </summary>
        private Boolean StateDelete;
        private IConfigurationPermisosRepository myRepository;

        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ConfigurationFormDeletePermisoView(int _idRegistro)
        {
            InitializeComponent();

            myRepository = new ConfigurationPermisosRepository();
            IdRegistro = _idRegistro;

            ConfigurationPermisosModel data = myRepository.GetByPermiso(IdRegistro);
            if (data != null)
            {
                // txtDatos keeps this text so the success message can repeat it later.
                txtDatos.Text = "Permiso: " + data.Nombre.ToString();
            }            

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Sends the Util WM_NCLBUTTONDOWN and HT_CAPTION values to this window's handle.
            // Windows then handles a press on the control bar as a press on the caption, so the
            // window can be dragged.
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
            // A new list window is built, and its constructor loads the list again, so it shows
            // the data as it is after any deletion.
            ConfigurationFormListPermisosView Window = new ConfigurationFormListPermisosView();
            // Setting Topmost and clearing it at once brings the new window to the front without
            // keeping it above other windows.
            Window.Topmost = true;
            Window.Topmost = false;
            Window.Show();

            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            if (IdRegistro < 1)
            {
                MessageBox.Show("El id de registro no es válido");
                return;
            }
            panelInput.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;

            // The save button stays hidden from here on, so the worker starts once per window.
            worker.RunWorkerAsync();
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The repository calls and the writes to Message1 to Message3 all happen inside this
            // UI-thread call, so the worker thread only waits on it.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new ConfigurationPermisosRepository();
                    StateDelete = false;

                    //Validar Permiso con Usuario
                    Boolean tieneUsuarios = myRepository.ValidatePermisoUsuario(IdRegistro);
                    if (!tieneUsuarios)
                    {
                        // ValidateDelete is read as "record still exists": false before deleting
                        // means there is nothing to delete.
                        Boolean valDelete = myRepository.ValidateDelete(IdRegistro);
                        if (!valDelete)
                        {
                            StateDelete = false;
                            Message1.Text = "No se encontraron datos para eliminar.";
                            Message2.Text = "";
                            Message3.Text = "";
                        }
                        if (valDelete)
                        {
                            myRepository.Delete(IdRegistro);
                            // Checked again after Delete; only a false result now counts as
                            // success.
                            Boolean valDeleteM = myRepository.ValidateDelete(IdRegistro);
                            if (!valDeleteM)
                            {
                                StateDelete = true;
                            }
                        }
                    }
                    else
                    {
                        StateDelete = false;
                        Message1.Text = "Hay usuarios ligados a este Permiso.";
                        Message2.Text = "";
                        Message3.Text = "";
                    }
                }
                catch (Exception ex)
                {
                    // StateDelete was set false at the start of the body, so after this box the
                    // completion handler shows the stop state.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");
                }
            });
        }


        /// <summary>
        /// Hides every action button except btnFinalizar and shows the message panel. On success it
        /// replaces the three message lines; on failure it keeps the lines worker_DoWork wrote.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;

                Message1.Text = "Registro";
                Message2.Text = txtDatos.Text.ToString();
                Message3.Text = "Ha sido eliminado con éxito.";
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
