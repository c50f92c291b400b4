/*
 * Shows one brand record, loaded by its id in the constructor, and deletes it when the user
 * confirms. btnGuardar_Click checks that the fields are filled, swaps the input panel for the
 * loading panel and starts the BackgroundWorker. worker_DoWork marshals its whole body onto the UI
 * thread, where it calls the repository and sets StateDelete. worker_RunWorkerCompleted reads
 * StateDelete to pick the success or stop message. Cancelling, by button or Escape, reopens the
 * brand list with the same type, caller string and permissions, then closes this window.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Dynamic;
using System.Runtime.InteropServices;
using System;
using System.CodeDom.Compiler;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para OperationsFormDeleteMarcaView.xaml
    /// </summary>
    public partial class OperationsFormDeleteMarcaView : Window
    {
        private int TipoEquipo;
        private int IdRegistro;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted. It is true only when the
        /// record passed ValidateDelete, was deleted, and then no longer passed ValidateDelete.
        /// </summary>
        private bool StateDelete;
        /// <summary>
        /// Private copy of the caller's permissions, handed back to the list window on cancel. It
        /// stays a default PermissionModel when the caller passes null.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private string LlamadoDesdeModuloDigitacion;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IOperationsMarcaRepository myRepository;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public OperationsFormDeleteMarcaView(int _tipoEquipo, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsMarcaRepository();

            TipoEquipo = _tipoEquipo;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            // If no brand comes back, the text boxes are not filled, and btnGuardar_Click stops at
            // its first empty-field check.
            var marca = myRepository.GetByMarca(IdRegistro);
            if (marca != null)
            {
                txtMarca.Text = marca.Marca.ToString();
                txtAbreviatura.Text = marca.Abreviatura.ToString();
                txtTipo.Text = marca.TipoEquipo.ToString();
                txtTipoId.Text = marca.TipoEquipoId.ToString();
            }

            if (_myPermission != null)
            {
                this.myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                this.myPermission.PermissionEditar = _myPermission.PermissionEditar;
                this.myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                this.myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            this.PermissionRegistrar = myPermission.PermissionRegistrar;
            this.PermissionEditar = myPermission.PermissionEditar;
            this.PermissionEliminar = myPermission.PermissionEliminar;

            // The handlers are wired once, so each RunWorkerAsync runs DoWork and then
            // RunWorkerCompleted on this same form.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Starting state: the input and the delete button are shown, and the loading and
            // result panels are hidden.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so
            // Windows starts moving the window while the custom bar is dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds the list window from the stored type, caller string and permissions,
            // because this form keeps no reference to the window that opened it.
            var menu = new OperationsFormListMarcasView(TipoEquipo, LlamadoDesdeModuloDigitacion, this.myPermission);
            menu.Topmost = true;
            menu.Topmost = false;
            menu.Show();
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order, and only the first empty field is reported.
            if (txtMarca.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre de Marca está vacío");
                return;

            }
            else if (txtAbreviatura.Text.Length == 0)
            {
                MessageBox.Show("Campo de Abreviatura está vacío");
                return;
            }
            else if (txtTipo.Text.Length == 0 || txtTipoId.Text.Length == 0)
            {
                MessageBox.Show("Campo Tipo está vacío");
                return;
            }
            else
            {
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                // Hiding the button stops a second RunWorkerAsync while the worker is busy, which
                // BackgroundWorker would reject with an exception.
                btnGuardar.Visibility = Visibility.Collapsed;
                worker.RunWorkerAsync();
            }
        }       

        /// <summary>
        /// The body reads text boxes and may show a MessageBox, so it runs on the UI thread through
        /// Dispatcher.Invoke. The worker thread only waits, and the UI thread is busy during the
        /// repository calls.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e) => this.Dispatcher.Invoke(() =>
        {
            try
            {
                myRepository = new OperationsMarcaRepository();
                var marca = new OperationsMarcaModel
                {
                    Id = this.IdRegistro,
                    Marca = txtMarca.Text.ToString(),
                    Abreviatura = txtAbreviatura.Text.ToString(),
                    TipoEquipoId = int.Parse(txtTipoId.Text)
                };

                StateDelete = false;
                // A true result is taken as "record present". Only then is Delete called, and
                // success means the same check is false afterwards. For example: true, then
                // Delete, then false sets StateDelete to true. A first result of false skips
                // Delete and leaves StateDelete false.
                bool state = myRepository.ValidateDelete(IdRegistro);

                if (!state)
                {
                    StateDelete = false;
                }

                if (state)
                {                   
                    myRepository.Delete(IdRegistro);
                    var stateDelete = myRepository.ValidateDelete(IdRegistro);
                    if (!stateDelete)
                    {
                        StateDelete = true;
                    }                   
                }
            }
            catch (Exception ex)
            {
                // Exceptions stop here and never reach RunWorkerCompleted, so the result panel
                // still opens afterwards, showing "Alto!" unless StateDelete was already set.
                MessageBox.Show(ex.Message, "no se pudo eliminar los datos");
            }
        });

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;

            btnFinalizar.Visibility = Visibility.Visible;

            // The success text repeats the brand name and abbreviation still in the text boxes.
            // Every other outcome shows the same not-found text.
            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Datos Eliminados, Marca " + txtMarca.Text.ToString() + " con Abreviatura " + txtAbreviatura.Text.ToString() + ".";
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
