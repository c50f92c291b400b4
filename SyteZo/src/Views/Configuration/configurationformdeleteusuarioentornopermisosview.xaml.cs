/*
 * Removes one user's access to an environment after confirmation. The constructor shows the
 * record's name from GetByUsuarioEntorno. Guardar rejects ids below 1 and starts a
 * BackgroundWorker whose DoWork checks that the record exists, deletes it with
 * DeleteUsuarioEntorno and checks again to confirm. The outcome travels in StateDelete to
 * RunWorkerCompleted, which builds the success text from txtDatos or leaves the text DoWork set.
 * No linked records are checked or removed before the delete.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormDeleteUsuarioEntornoPermisosView : Window
    {
        /// <summary>
        /// Confirms and removes one user's access to an environment. IdRegistro is that access
        /// record; IdUsuario is used only to reopen that user's list.
        /// </summary>
        private int IdRegistro;
        private int IdUsuario;
        /// <summary>
        /// Shared between worker_DoWork, which sets it, and worker_RunWorkerCompleted, which
        /// chooses the Listo or Alto panel from it.
        /// </summary>
        private Boolean StateDelete;

        private IConfigurationHomeRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        #region "CONSTRUCTOR"
        public ConfigurationFormDeleteUsuarioEntornoPermisosView(int _idRegistro, int _idUsuario)
        {
            InitializeComponent();
            myRepository = new ConfigurationHomeRepository();
            IdRegistro = _idRegistro;
            IdUsuario = _idUsuario;

            // A null result leaves txtDatos with its XAML text, which is also what the success
            // message repeats.
            ConfigurationHomeModel name = myRepository.GetByUsuarioEntorno(IdRegistro);
            if (name != null)
            {
                this.txtDatos.Text = name.Nombre.ToString();
            }
            
            // Attached once. Guardar is hidden after the first start, so the worker runs at most
            // once per window.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            //Estado INicial
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
            
        }
        #endregion

        #region "MOVER VENTANA"
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Sends Util.Util's WM_NCLBUTTONDOWN with HT_CAPTION to this window's handle, so pressing
        /// the control bar drags the window as if its caption were pressed.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper move = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(move.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion

        #region "FUNCTIONS"
        /// <summary>
        /// Escape routes through the cancel handler, which ignores its arguments, so nulls are
        /// passed.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }
        #endregion

        #region "CLOSE FORM"

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel, Escape and Finalizar all reopen the access list of IdUsuario. Toggling
            // Topmost brings it to the front without pinning it there.
            ConfigurationFormListUsuarioEntornoPermisosView configurationUsuarioEntornoPermisosView = new ConfigurationFormListUsuarioEntornoPermisosView(IdUsuario);
            configurationUsuarioEntornoPermisosView.Topmost = true;
            configurationUsuarioEntornoPermisosView.Topmost = false;
            configurationUsuarioEntornoPermisosView.Show();
            Close();
        }
        #endregion

        #region "SAVE DATA"


        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // For example, IdRegistro 0 or -1 shows the message and the worker is not started.
            if (IdRegistro<1)
            {
                MessageBox.Show("El id de registro no es válido");
                return;
            }
            else
            {
                // Guardar is hidden before RunWorkerAsync, since starting a busy worker again
                // throws.
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body is marshalled to the UI thread so it can set Message1 to Message3. The
            // worker thread waits until it finishes, and only then does RunWorkerCompleted fire.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    myRepository = new ConfigurationHomeRepository();
                    StateDelete = false;

                    // False means the access record is not found. The message is set here, and the
                    // delete block below is skipped because it tests the same value.
                    Boolean is_valid = myRepository.ValidateDeleteUsuarioEntorno(IdRegistro);
                    if (!is_valid)
                    {
                        StateDelete = false;

                        Message1.Text = "No se encontraron datos para eliminar.";
                        Message2.Text = string.Empty;
                        Message3.Text = string.Empty;
                    }

                    if (is_valid)
                    {
                        myRepository.DeleteUsuarioEntorno(IdRegistro);
                        // Rechecks after deleting. False means the record is gone and StateDelete
                        // becomes true; if it is still found, StateDelete stays false.
                        Boolean isValid = myRepository.ValidateDeleteUsuarioEntorno(IdRegistro);
                        if (!isValid)
                        {
                            StateDelete = true;

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is only shown, so the worker completes normally and the result
                    // panel still appears, reading StateDelete as it was left.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");

                }
            }));
        }

        /// <summary>
        /// Unlike the failure path, whose text DoWork writes, the success message is built here
        /// from txtDatos.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;


            if (StateDelete == true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                Message1.Text = "Acceso A Entorno";
                Message2.Text = txtDatos.Text.ToString();
                Message3.Text = "Ha sido eliminado con éxito.";

            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;

            }

        }

        #endregion
    }
}
