/*
 * Runs the confirm-and-delete flow for one user record by id through the home repository. The
 * constructor shows the user's name, wires a BackgroundWorker and sets the input state, and the
 * save button checks the id and starts the worker. The worker refuses the delete when
 * ValidateEntornoPermiso reports linked environments; otherwise it confirms the row exists,
 * deletes it and checks again, leaving the outcome in StateDelete. RunWorkerCompleted switches to
 * the result view and writes the success lines itself, while failure lines come from the worker.
 * Cancel or Escape calls close on the modal view returned by _MainModalView.GetViewModal and
 * closes this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormDeleteUsuarioView.xaml
    /// </summary>
    public partial class ConfigurationFormDeleteUsuarioView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only by the control-bar handler to pass a mouse press on to
        /// the window manager.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        readonly BackgroundWorker worker = new BackgroundWorker();

        int   IdRegistro;
        /// <summary>
        /// Outcome of the worker run, set true only after Delete and a second ValidateDelete that
        /// no longer reports the row; read by RunWorkerCompleted once DoWork is done.
        /// </summary>
        bool  StateDelete;

        IConfigurationHomeRepository myRepository;

        public ConfigurationFormDeleteUsuarioView(int _idRegistro)
        {
            InitializeComponent();

            myRepository        = new ConfigurationHomeRepository();
            IdRegistro          = _idRegistro;

            // If no row comes back for the id, txtDatos keeps its markup text and the delete can
            // still be attempted.
            ConfigurationHomeModel row_registro = myRepository.GetByUsuario(IdRegistro);
            if (row_registro != null)
            {
                txtDatos.Text   = row_registro.Nombre.ToString();
            }

            // RunWorkerCompleted is raised on the UI thread that started the worker, so its
            // handler can write controls directly.
            worker.DoWork               += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted   += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            panelLoading.Visibility         = Visibility.Collapsed;
            btnGuardar.Visibility           = Visibility.Visible;
            panelMessage.Visibility         = Visibility.Collapsed;
            imageMessageAlto.Visibility     = Visibility.Collapsed;
            imageMessageListo.Visibility    = Visibility.Collapsed;
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so
            // dragging the control bar moves the window like a title bar would.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as Cancel, and that handler does not use its arguments,
            // so passing nulls works.
            if (e.Key == Key.Escape) { btnCancelar_Click(null, null); }
        }

        /// <summary>
        /// Holds the instance returned by _MainModalView.GetViewModal, assigned just before its
        /// close is called.
        /// </summary>
        _MainModalView _viewModal = null;
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);

            this.Close();
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Ids below 1 are rejected before anything changes and the worker never starts.
            if (IdRegistro < 1)
            {
                MessageBox.Show("El id de registro no es válido");
            }
            else{
            // Loading state; the save button is hidden so the worker is not started a second time
            // while it runs.
            panelInput.Visibility           = Visibility.Collapsed;
            panelLoading.Visibility         = Visibility.Visible;
            btnGuardar.Visibility           = Visibility.Collapsed;

            worker.RunWorkerAsync();
            }
        }
        private void worker_DoWork(object sender,
                                    DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the whole body on the UI thread, so it can write the message
            // blocks directly, and the repository calls run there too.
            this.Dispatcher.Invoke(() =>
            {
                try
                {

                    myRepository = new ConfigurationHomeRepository();
                    // Reset so any path short of a confirmed delete, including an exception below,
                    // ends as a failure.
                    StateDelete = false;
                    // A true result takes the else branch, which refuses the delete and reports
                    // environments linked to the user.
                    bool vali_permiso = myRepository.ValidateEntornoPermiso(IdRegistro);

                    if (!vali_permiso)
                    {
                        bool row_vali = myRepository.ValidateDelete(IdRegistro);

                        if (!row_vali)
                        {
                            StateDelete = false;
                            Message1.Text = "No se encontraron datos para eliminar.";
                            Message2.Text = "";
                            Message3.Text = "";
                        }

                        if (row_vali)
                        {
                            myRepository.Delete(IdRegistro);
                            // Second check after Delete; if the row is still reported, StateDelete
                            // stays false and the message lines are left as they were.
                            bool row_state = myRepository.ValidateDelete(IdRegistro);

                            if (!row_state)
                            {
                                // Only the flag is set on success; the success text is written by
                                // RunWorkerCompleted.
                                StateDelete = true;
                                
                            }
                        }
                    }
                    else
                    {
                        StateDelete = false;
                        Message1.Text = "Hay entornos ligados a este Usuario.";
                        Message2.Text = "";
                        Message3.Text = "";
                    }
                }
                catch (Exception err)
                {
                    // The error is shown and swallowed, and StateDelete is still false, so the
                    // failure view follows.
                    MessageBox.Show(err.Message, "no se pudo eliminar los datos");
                }
            });
    
        }
        private void worker_RunWorkerCompleted(
                            object sender,
                            RunWorkerCompletedEventArgs e)
        {
            // Result state: only the finish button remains, so the window cannot return to input.
            panelLoading.Visibility             = Visibility.Collapsed;
            btnGuardar.Visibility               = Visibility.Collapsed;
            btnCancelar.Visibility              = Visibility.Collapsed;
            panelMessage.Visibility             = Visibility.Visible;
            btnFinalizar.Visibility             = Visibility.Visible;

            if (StateDelete)
            {
                // The success lines are written here from txtDatos, which still holds the name
                // loaded by the constructor.
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility  = Visibility.Collapsed;
                Message1.Text = "Usuario";
                Message2.Text = txtDatos.Text.ToString();
                Message3.Text = "Ha sido eliminado con éxito.";
            }
            else
            {
                // On failure the message lines keep what the worker wrote, or their earlier text
                // when no branch set them.
                State.Text = "Alto!";
                imageMessageAlto.Visibility  = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;

            }
        }
    }
}
