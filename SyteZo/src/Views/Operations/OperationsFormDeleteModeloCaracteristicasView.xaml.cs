/*
 * Shows one model characteristic, identified by IdRegistro, and deletes it on confirmation unless
 * it is linked to equipment. The constructor fills the model header and five lookup combos. It
 * shows the Hilos input for equipment type 1, and the Constante inputs for types 1 and 2. It then
 * loads the record into the controls. btnGuardar_Click validates against the same type rules and
 * starts the BackgroundWorker. worker_DoWork runs on the UI thread, sets StateDelete and _message
 * step by step, and worker_RunWorkerCompleted shows them. Cancel and Escape reopen the
 * characteristics list with the stored ids and permissions.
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
    /// Lógica de interacción para OperationsFormDeleteModeloCaracteristicasView.xaml
    /// </summary>
    public partial class OperationsFormDeleteModeloCaracteristicasView : Window
    {
        /// <summary>
        /// The equipment type decides which optional inputs are shown and required. Together with
        /// IdMarca and IdModelo, it is passed back to the list window on cancel.
        /// </summary>
        private int IdTipoEquipo;
        private int IdMarca;
        private int IdModelo;
        /// <summary>
        /// Id of the characteristic being deleted. The constructor loads it, and the delete and
        /// both checks in worker_DoWork use it.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// True only after the record passed ValidateDelete and the equipment-link check, was
        /// deleted, and then failed ValidateDelete.
        /// </summary>
        private bool StateDelete;
        private PermissionModel myPermission = new PermissionModel();
        private string LlamadoDesdeModuloDigitacion;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Result text shown by worker_RunWorkerCompleted for both success and failure.
        /// worker_DoWork overwrites it before each step, so it holds the reason for the step where
        /// the work stopped.
        /// </summary>
        private string _message;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IOperationsModeloCaracteristicaRepository myRepository;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public OperationsFormDeleteModeloCaracteristicasView(int _idTipoEquipo, int _idMarca, int _idModelo, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsModeloCaracteristicaRepository();

            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            IdModelo = _idModelo;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            // The header fields are looked up by the model id, not by the characteristic id.
            var modelo = myRepository.GetByModelo(IdModelo);
            if (modelo != null)
            {
                txtMarca.Text = modelo.Marca.ToString();
                txtModelo.Text = modelo.Modelo.ToString();
            }

            // Each lookup list is bound only when the repository returns non-null, otherwise that
            // combo keeps no items source.
            var comboTipoCaracteristica = myRepository.GetByTipo();
            if (comboTipoCaracteristica != null)
            {
                this.comboTipo.ItemsSource = comboTipoCaracteristica;
            }

            var comboClaseCaracteristica = myRepository.GetByClase();
            if (comboClaseCaracteristica != null)
            {
                this.comboClase.ItemsSource = comboClaseCaracteristica;
            }

            var comboFaseCaracteristica = myRepository.GetByFase();
            if (comboFaseCaracteristica != null)
            {
                this.comboFase.ItemsSource = comboFaseCaracteristica;
            }

            var comboHilosCaracteristica = myRepository.GetByHilos();
            if (comboHilosCaracteristica != null)
            {
                this.comboHilos.ItemsSource = comboHilosCaracteristica;
            }

            var comboUnidadMedida = myRepository.GetByUnidadMedida();
            if (comboUnidadMedida != null)
            {
                this.comboUnidadMedida.ItemsSource = comboUnidadMedida;
            }

            // Type 1 gets Hilos, Constante and unit. Type 2 gets Constante and unit. Other types
            // get none of them. This code only makes inputs visible and never hides them.
            if (IdTipoEquipo == 1) this.inputHilos.Visibility = Visibility.Visible;            
            if (IdTipoEquipo == 1 || IdTipoEquipo == 2)
            {
                this.inputConstante.Visibility = Visibility.Visible;
                this.inputConstanteUnidadMedida.Visibility = Visibility.Visible;
            }

            // This runs after the visibility block, because the guarded assignments below read
            // those visibilities to skip fields the type does not use.
            var modeloCaract = myRepository.GetByModeloCaracteristica(IdRegistro);
            if (modeloCaract != null)
            {
                txtCaracteristicaId.Text = modeloCaract.Id.ToString();
                comboTipo.SelectedValue = modeloCaract.TipoId;
                comboClase.SelectedValue = modeloCaract.ClaseId;
                txtCorrienteMin.Text = modeloCaract.CorrienteMin.ToString();
                txtCorrienteMax.Text = modeloCaract.CorrienteMax.ToString();
                comboFase.SelectedValue = modeloCaract.FaseId;
                if (inputHilos.Visibility == Visibility.Visible) comboHilos.SelectedValue = modeloCaract.HilosId;
                if (inputConstante.Visibility == Visibility.Visible) txtConstante.Text = modeloCaract.Constante.ToString();
                if (inputConstanteUnidadMedida.Visibility == Visibility.Visible) this.comboUnidadMedida.SelectedValue = modeloCaract.UnidadMedidaId;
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
            // RunWorkerCompleted on this form.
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
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so
            // dragging the custom bar moves the window.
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
            // All three ids and the caller string are needed to rebuild the list for the same
            // model.
            var menu = new OperationsFormListModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, LlamadoDesdeModuloDigitacion, this.myPermission);
            menu.Topmost = true;
            menu.Topmost = false;
            menu.Show();
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order and stop at the first empty field. A combo's Text is empty when
            // nothing is selected.
            if (txtCaracteristicaId.Text.Length == 0)
            {
                MessageBox.Show("Campo Id Característica está vacío");
                return;
            }           
            else if (comboTipo.Text.Length == 0)
            {
                MessageBox.Show("Campo de Tipo está vacío");
                return;
            }
            else if (comboClase.Text.Length == 0)
            {
                MessageBox.Show("Campo de Clase De Precisión está vacío");
                return;
            }
            else if (txtCorrienteMin.Text.Length == 0)
            {
                MessageBox.Show("Campo de Corriente Min está vacío");
                return;
            }
            else if (comboFase.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fase está vacío");
                return;
            }
            else if (comboHilos.Text.Length == 0 && IdTipoEquipo == 1)
            {
                MessageBox.Show("Campo de Hilos está vacío");
                return;
            }
            else if (txtConstante.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo == 2))
            {
                MessageBox.Show("Campo de Constante está vacío");
                return;
            }
            else if (comboUnidadMedida.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo == 2))
            {
                MessageBox.Show("Campo de Unidad De Medida (Constante) está vacío");
                return;
            }
            else
            {
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                // Hiding the button stops a second RunWorkerAsync while the worker is still busy.
                btnGuardar.Visibility = Visibility.Collapsed;
                worker.RunWorkerAsync();
            }
        }       

        /// <summary>
        /// The whole body is marshalled to the UI thread, so the repository calls block the UI
        /// while the worker thread waits.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e) => this.Dispatcher.Invoke(() =>
        {
            try
            {
                myRepository = new OperationsModeloCaracteristicaRepository();
                // Only the Id is filled in, because both checks receive this model and Delete
                // receives the raw id.
                var modeloCaract = new OperationsModeloCaracteristicaModel
                {
                    Id = this.IdRegistro
                };

                StateDelete = false;
                bool state = myRepository.ValidateDelete(modeloCaract);

                if (!state)
                {
                    StateDelete = false;
                    _message = "No se encontraron datos para eliminar.";
                }

                if (state)
                {
                    // A true result is treated as the record being linked to equipment. The linked
                    // message is set first, and it stays if the delete is skipped.
                    var stateModelos = myRepository.ValidateModeloCaracteristicasEquipo(modeloCaract);
                    _message = "El registro se encuentra enlazado a un modelo utilizado en Equipos (Patrón o Carga). Libere el registro para eliminar.";

                    if (!stateModelos)
                    {
                        // The error text is set before the recheck. If ValidateDelete still
                        // returns true after Delete, for example because the row is still there,
                        // that text is shown with "Alto!". A false result replaces it with the
                        // success text.
                        myRepository.Delete(IdRegistro);
                        _message = "Ocurrió un error. Intente nuevamente.";
                        var stateDelete = myRepository.ValidateDelete(modeloCaract);
                        if (!stateDelete)
                        {
                            StateDelete = true;
                            _message = "Datos Eliminados, Características de Modelo borrado.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are reported here and the worker ends normally. _message then keeps
                // whatever was set last before the exception.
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

            // Both branches show _message, and only the heading and icon depend on StateDelete.
            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = _message;

            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = _message;
            }
        }
    }
}
