/*
 * Confirms and deletes the draft data of one production record from a small dialog. The
 * constructor stores the ids, wires the background worker and sets the panels to their input
 * state. Guardar starts the worker, whose DoWork checks the record through the repository, deletes
 * the draft and checks again, leaving the result in StateDelete. The completion handler then hides
 * the input and buttons and shows either the success or the stop message, based on that flag.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormLiberarBorradorView.xaml
    /// </summary>
    public partial class DigitationFormLiberarBorradorView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Both ids go into the model passed to Validate, but only IdProduccion is passed to
        /// DeleteBorrador.
        /// </summary>
        private int IdRegistro { get; set; }
        private int IdProduccion { get; set; }
        private string Suministro { get; set; }
        /// <summary>
        /// Set by DoWork and read by the completion handler. It is true only when the record was
        /// found before the delete and not found after it.
        /// </summary>
        private bool StateDelete { get; set; }
        private _MainModalView _viewModal = null;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private IDigitationHomeRepository myRepository { get; set; }

        public DigitationFormLiberarBorradorView(int _idRegistro, int _idRegistroProduccion, string _suministro)
        {
            //interaccion
            InitializeComponent();

            //Inicializando Repository
            myRepository = new DigitationHomeRepository();
            //recibiendo parametros

            IdRegistro = _idRegistro;
            IdProduccion = _idRegistroProduccion;
            Suministro = _suministro;

            // An empty supply leaves txtDatos with its XAML text, and the success message later
            // copies that text into Message2.
            if (Suministro != "")
            {
                txtDatos.Text = "Suministro - " + Suministro;
            }
            //Preparing for use background
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            //estado inicial de los paneles
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Sends the non-client button-down message with the caption hit code, so pressing on this
        /// bar drags the window as if it were its title bar.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the cancel path. The handler does not read its arguments, so nulls
                // are passed.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal background is closed before this window, so it does not stay over
            // the caller.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Ids below 1 are rejected before any panel changes, so the dialog stays editable.
            if (IdRegistro < 1)
            {
                MessageBox.Show("El id de registro no es válido");
            }
            else 
            {
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                // The panels are switched before the worker starts, so the loading state shows and
                // Guardar is already hidden while the work runs.
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body goes through the dispatcher because it writes to the Message texts and runs
            // against window state on the UI thread. The worker thread only waits for it.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new DigitationHomeRepository();

                    var paramater = new DigitationHomeModel();
                    paramater.Id = IdRegistro;
                    paramater.IdProduccion = IdProduccion;
                    StateDelete = false;
                    // Validate reports whether the record still exists. A false result here means
                    // there is nothing to delete, and the dialog ends on the stop message.
                    bool state = myRepository.Validate(paramater);
                    if(!state)
                    {
                        StateDelete = false;
                        Message1.Text = "No se encontraron datos para eliminar.";
                        Message2.Text = "";
                        Message3.Text = "";
                    }

                    if (state)
                    {
                        myRepository.DeleteBorrador(IdProduccion);
                        // The same check after deleting decides success: the draft counts as
                        // deleted only when Validate now finds nothing.
                        bool success = myRepository.Validate(paramater);
                        if (!success)
                        {
                            StateDelete = true;
                        }
                    }
                }
                
                catch (Exception err)
                {
                    // On failure StateDelete stays false, so after this box the completion handler
                    // shows the stop message.
                    MessageBox.Show(err.Message, "no se pudo eliminar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            // Example: if the record is found before the delete and gone after it, the dialog
            // shows Listo! with txtDatos in Message2. If it is found both before and after, it
            // shows Alto! with whatever Message texts were already there.
            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message1.Text = "Datos en borrador del";
                Message2.Text = txtDatos.Text.ToString();
                Message3.Text = "Han sido eliminados con éxito.";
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
