/*
 * Asks the user to confirm removal of one client record by id, and runs the removal when the save
 * button is pressed. The constructor loads the record through the client repository to show its
 * name, wires a BackgroundWorker and puts the panels in the input state. The button handler checks
 * the id and starts the worker. The worker checks for linked environments, confirms the row
 * exists, deletes it and checks again, leaving the outcome in StateDelete and the message lines.
 * RunWorkerCompleted then reads StateDelete to switch the window to its result view, while Cancel
 * or Escape opens the client list and closes this window.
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
    /// Lógica de interacción para ConfigurationFormDeleteClienteView.xaml
    /// </summary>
    public partial class ConfigurationFormDeleteClienteView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only by the control-bar handler to pass a mouse press on to
        /// the window manager.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// The only handler that starts this worker hides its own button first, so the worker is
        /// not asked to run again from this window.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();

        int   IdRegistro;
        /// <summary>
        /// Outcome of the worker run: true only when the row existed, Delete was called and the row
        /// is no longer reported afterwards. RunWorkerCompleted reads it after DoWork has finished.
        /// </summary>
        bool  StateDelete;

        IConfigurationClientesRepository myRepository;

        public ConfigurationFormDeleteClienteView(int _idRegistro)
        {
            InitializeComponent();

            myRepository        = new ConfigurationClientesRepository();
            IdRegistro          = _idRegistro;

            // If no row comes back for the id, txtDatos keeps its markup text and the delete can
            // still be attempted.
            ConfigurationClientesModel row_registro = myRepository.GetByCliente(IdRegistro);
            if (row_registro != null)
            {
                txtDatos.Text   = row_registro.NombreSede.ToString();
            }

            // RunWorkerCompleted is raised on the thread that called RunWorkerAsync, here the UI
            // thread, so its handler can set controls directly.
            worker.DoWork               += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted   += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Starting state: the input and save button are shown, and the loading panel, result
            // panel and both result icons are hidden.
            panelLoading.Visibility         = Visibility.Collapsed;
            btnGuardar.Visibility           = Visibility.Visible;
            panelMessage.Visibility         = Visibility.Collapsed;
            imageMessageAlto.Visibility     = Visibility.Collapsed;
            imageMessageListo.Visibility    = Visibility.Collapsed;
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so a
            // press on the control bar is treated like a press on a title bar and drags the
            // window.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as Cancel, and that handler does not use its arguments,
            // so passing nulls works.
            if (e.Key == Key.Escape) { btnCancelar_Click(null, null); }
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListClientesView view_main = new ConfigurationFormListClientesView();
            view_main.Topmost = true;
            view_main.Topmost = false;
            view_main.Show();

            this.Close();
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Ids below 1 are rejected here, the worker never starts and the input panel stays as
            // it was.
            if (IdRegistro < 1)
            {
                MessageBox.Show("El id de registro no es válido");
            }
            else{
            // Switch to the loading state before the worker starts; hiding the save button keeps a
            // second RunWorkerAsync from being requested while this one is busy.
            panelInput.Visibility           = Visibility.Collapsed;
            panelLoading.Visibility         = Visibility.Visible;
            btnGuardar.Visibility           = Visibility.Collapsed;

            worker.RunWorkerAsync();
            }
        }
        private void worker_DoWork(object sender,
                                    DoWorkEventArgs e)
        {
            // The whole body is marshalled back to the UI thread through Dispatcher.Invoke so it
            // can read txtDatos and write the message blocks; the repository calls therefore run
            // on that thread as well.
            this.Dispatcher.Invoke(() =>
            {
                try
                {

                    myRepository = new ConfigurationClientesRepository();
                    // Reset so every path that does not reach a confirmed delete ends as a
                    // failure, including an exception thrown further down.
                    StateDelete = false;
                    // A true result takes the else branch, which refuses the delete and reports
                    // environments linked to the client.
                    bool vali_permiso = myRepository.ValidateUsuarioEntorno(IdRegistro);

                    if (!vali_permiso)
                    {
                        // First existence check; false means there is nothing to delete.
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
                            // Second check after Delete: success is recorded only when the row is
                            // no longer reported. If it still is, StateDelete stays false and the
                            // message lines keep whatever text they had.
                            bool row_state = myRepository.ValidateDelete(IdRegistro);

                            if (!row_state)
                            {
                                StateDelete = true;
                                Message1.Text = "Cliente";
                                Message2.Text = txtDatos.Text.ToString();
                                Message3.Text = "Ha sido eliminado con éxito.";
                            }
                        }
                    }
                    else
                    {
                        StateDelete = false;
                        Message1.Text = "Hay Entornos ligados a este Cliente.";
                        Message2.Text = "";
                        Message3.Text = "";
                    }
                }
                catch (Exception err)
                {
                    // The error is shown and swallowed; StateDelete is already false at that
                    // point, so the completion handler shows the failure view.
                    MessageBox.Show(err.Message, "no se pudo eliminar los datos");
                }
            });
    
        }
        private void worker_RunWorkerCompleted(
                            object sender,
                            RunWorkerCompletedEventArgs e)
        {
            // Result state: loading, save and cancel are hidden and only the finish button
            // remains, so the window cannot return to input.
            panelLoading.Visibility             = Visibility.Collapsed;
            btnGuardar.Visibility               = Visibility.Collapsed;
            btnCancelar.Visibility              = Visibility.Collapsed;
            panelMessage.Visibility             = Visibility.Visible;
            btnFinalizar.Visibility             = Visibility.Visible;

            // Only the heading and icon are chosen here; the message lines were filled by the
            // worker.
            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility  = Visibility.Collapsed;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility  = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;

            }
        }
    }
}
