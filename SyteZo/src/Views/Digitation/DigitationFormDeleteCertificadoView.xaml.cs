/*
 * Shows one certificate record, looked up by its registry id, and lets the user delete it. The
 * constructor fills the year, inspector and number fields from the repository, and disables
 * Guardar when ValidateCheckCertificado reports the certificate. Guardar checks that the three
 * text fields are filled, swaps the input panel for a loading panel and starts a BackgroundWorker.
 * worker_DoWork sets StateDelete, and worker_RunWorkerCompleted reads it to show the Listo or Alto
 * result. Cancel and Escape reopen the certificate list with the same user, ACNA and client ids
 * and the same permission copy, then close this window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using SyteZo.Models;
using SyteZo.Repositories;
using System.ComponentModel;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormDeleteCertificadoView : System.Windows.Window
    {
        /// <summary>
        /// Called with the window's own handle and Util's WM_NCLBUTTONDOWN and HT_CAPTION values,
        /// so a press on the control bar is handled like a press on a title bar and starts a window
        /// drag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        int IdUser;
        int IdAcna;
        int IdCliente;
        int IdRegistro;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted. It is true only when the
        /// record validated before Delete and no longer validates after it.
        /// </summary>
        bool StateDelete;
        /// <summary>
        /// Window-owned copy of the caller's permissions, handed on to the list window when this
        /// one closes.
        /// </summary>
        PermissionModel myPermission = new PermissionModel();
        string PermissionRegistrar;
        string PermissionEditar;
        string PermissionEliminar;
        private IDigitationCertificadoRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public DigitationFormDeleteCertificadoView(int _idUser, int _idAcna, int _idCliente, int _idRegistro, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationCertificadoRepository();

            IdUser = _idUser;
            IdAcna = _idAcna;
            IdCliente = _idCliente;
            IdRegistro = _idRegistro;

            // If no record comes back, the fields keep whatever text they had, and the empty-field
            // checks in btnGuardar_Click decide whether deletion can start.
            var model = myRepository.GetByCertificado(IdRegistro);
            if (model != null)
            {
                txtAnio.Text = model.AnioAsignado.ToString();
                txtInspector.Text = model.NombreInspector.ToString();
                txtNumeroCertificado.Text = model.NumeroCertificado.ToString();

                //check Utilizado
                checkUtilizado.IsChecked = false;
                btnGuardar.IsEnabled = true;
                inputCheck.Visibility = Visibility.Collapsed;
                //validamos el check
                bool StateValidate= myRepository.ValidateCheckCertificado(IdRegistro);
                // When the repository reports the certificate, the check is shown and ticked and
                // Guardar is disabled, so deletion can't be started from this window.
                if (StateValidate)
                {
                    inputCheck.Visibility = Visibility.Visible;
                    checkUtilizado.IsChecked = true;
                    btnGuardar.IsEnabled = false;
                }
            }

            //PERMISOS
            if (_myPermission != null)
            {
                // Copied field by field. With a null argument, the defaults of a freshly created
                // PermissionModel stay in place.
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;
            //subproceso
            worker.DoWork += worker_DoWork;
            // The single worker is wired once. Guardar hides itself before starting it, so it
            // can't be started a second time.
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }
        #region WindowMove
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            DigitationFormListCertificadosView listCertificado = new DigitationFormListCertificadosView(IdUser,IdAcna,IdCliente, myPermission);
            // Setting Topmost to true and then back to false brings the new list window to the
            // front without keeping it above other windows.
            listCertificado.Topmost = true;
            listCertificado.Topmost = false;
            listCertificado.Show();
            this.Close();
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks stop at the first empty field. Only when all three have text is the input
            // panel replaced by the loading panel.
            if (txtAnio.Text.Length == 0)
                MessageBox.Show("Campo de Año está vacío");
            
            else if (txtInspector.Text.Length == 0)
                MessageBox.Show("Campo de Técnico está vacío");

            else if (txtNumeroCertificado.Text.Length == 0)
                MessageBox.Show("Campo Número De Acta está vacío");

            else
            {

                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body runs on the UI thread through Dispatcher.Invoke because it reads
            // txtNumeroCertificado. The worker thread only waits for it.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new DigitationCertificadoRepository();
                    var model = new DigitationCertificadoModel();
                    model.Id = IdRegistro;
                    model.NumeroCertificado = txtNumeroCertificado.Text;


                    // Reset before any repository call, so a failure reports Alto.
                    StateDelete = false;

                    // Validate, then Delete, then Validate again. A record that is found first and
                    // gone afterwards gives StateDelete true. If the record is not found first, or
                    // is still found after Delete, StateDelete stays false.
                    bool StateValidate = myRepository.Validate(model);
                    if (!StateValidate)
                    {
                        StateDelete = false;
                    }

                    if (StateValidate)
                    {
                        myRepository.Delete(IdRegistro);

                        StateValidate = myRepository.Validate(model);
                        if (!StateValidate) { StateDelete = true; }

                    }
                }
                catch (Exception ex)
                {
                    // The message box shows the exception, and StateDelete keeps the false set
                    // above, so the completed handler shows the Alto message.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");
                }
            });
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after DoWork. It hides Guardar and Cancelar, shows the result panel with
            // Finalizar, and chooses the text and icon from StateDelete.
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
                Message.Text = "Datos Eliminados, Número De Acta " + txtNumeroCertificado.Text.ToString() + ".";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = "No se encontraron datos para eliminar.";
            }
        }
    }

}
