/*
 * Registers one set of characteristics for a model. The constructor loads the model's id, brand
 * and name and the option lists for each combo box, then shows the Hilos and Constante inputs only
 * for some IdTipoEquipo values. btnGuardar_Click checks the required fields in a fixed order and
 * starts the BackgroundWorker. worker_DoWork switches back to the UI thread, copies the form into
 * the shared datos model through capturarDatos, and adds the record only when Validate reports no
 * match. worker_RunWorkerCompleted reads the StateAdd flag set there and shows either the success
 * or the already-registered message.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para operationsformregistermodelocaracteristicasview.xaml
    /// </summary>
    public partial class OperationsFormRegisterModeloCaracteristicasView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only from the title-bar handler to start a native window drag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// A single instance that capturarDatos fills and worker_DoWork then passes to Validate and
        /// Add.
        /// </summary>
        OperationsModeloCaracteristicaModel datos = new OperationsModeloCaracteristicaModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// StateAdd is written in worker_DoWork and read in worker_RunWorkerCompleted; it starts
        /// false, so a duplicate, a failed re-check or a caught exception all end on the "Alto!"
        /// message.
        /// </summary>
        int IdTipoEquipo, IdMarca, IdModelo; Boolean StateAdd;

        string LlamadoDesdeModuloDigitacion;
        string PermissionRegistrar, PermissionEditar, PermissionEliminar;

        IOperationsModeloCaracteristicaRepository myRepository;
        public OperationsFormRegisterModeloCaracteristicasView(int _idTipoEquipo, int _idMarca, int _idModelo, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsModeloCaracteristicaRepository();
            IdTipoEquipo = _idTipoEquipo; IdMarca = _idMarca; IdModelo = _idModelo;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            // txtModeloId is the first field btnGuardar_Click checks and the value capturarDatos
            // parses, so a null result leaves it empty and blocks saving.
            var getByModelo = myRepository.GetByModelo(IdModelo);
            if (getByModelo != null)
            { txtModeloId.Text = getByModelo.Id.ToString(); txtMarca.Text = getByModelo.Marca.ToString(); txtModelo.Text = getByModelo.Modelo.ToString(); }

            // Each ItemsSource is set only when the repository returns a list; capturarDatos later
            // casts the SelectedValue of these combos to int.
            var comboBoxTipo = myRepository.GetByTipo();
            if (comboBoxTipo != null)
            { comboTipo.ItemsSource = comboBoxTipo; }

            var comboBoxClase = myRepository.GetByClase();
            if (comboBoxClase != null)
            { comboClase.ItemsSource = comboBoxClase; }

            var comboBoxFase = myRepository.GetByFase();
            if (comboBoxFase != null)
            { comboFase.ItemsSource = comboBoxFase; }

            var comboBoxHilos = myRepository.GetByHilos();
            if (comboBoxHilos != null)
            { comboHilos.ItemsSource = comboBoxHilos; }

            var comboBoxUnidadMedida = myRepository.GetByUnidadMedida();
            if (comboBoxUnidadMedida != null)
            { comboUnidadMedida.ItemsSource = comboBoxUnidadMedida; }

            // Copies the four permission values into a local PermissionModel, which is handed back
            // to the list window on cancel; a null argument keeps the defaults of a new
            // PermissionModel.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;


            // Type 1 shows Hilos, and types 1 and 2 show the constant and its unit;
            // btnGuardar_Click requires these fields under the same IdTipoEquipo tests, and
            // capturarDatos reads them only while they are visible.
            if (IdTipoEquipo == 1) inputHilos.Visibility = Visibility.Visible;
            if (IdTipoEquipo == 1 || IdTipoEquipo == 2) { inputConstante.Visibility = Visibility.Visible; inputConstanteUnidadMedida.Visibility = Visibility.Visible; }

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;

            // Handlers are attached once here; btnGuardar_Click only calls RunWorkerAsync.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the cancel path with null arguments, which btnCancelar_Click never
                // reads.
                btnCancelar_Click(null, null);
            }
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as a click on
            // a title bar, so the borderless window can be dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Reopens the characteristics list with the same type, brand, model, caller flag and
            // permissions before closing this window.
            var irALista = new OperationsFormListModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, LlamadoDesdeModuloDigitacion, myPermission);
            // Setting Topmost to true and then back to false brings the new window to the front
            // without keeping it always on top.
            irALista.Topmost = true; irALista.Topmost = false;
            irALista.Show();
            this.Close();
        }

        /// <summary>
        /// Stops at the first empty field and shows its message box. For example, with IdTipoEquipo
        /// 3 and Hilos, Constante and unit all empty, every check still passes, because those three
        /// apply only to types 1 and 2 (Hilos only to type 1).
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            if (txtModeloId.Text.Length == 0)
            { MessageBox.Show("Campo Marca/Modelo está vacío"); return; }
            else
            {
                if (comboTipo.Text.Length == 0)
                { MessageBox.Show("Campo de Tipo está vacío"); return; }
                else
                {
                    if (comboClase.Text.Length == 0)
                    { MessageBox.Show("Campo de Clase De Precisión está vacío"); return; }
                    else
                    {
                        if (txtCorrienteMin.Text.Length == 0)
                        { MessageBox.Show("Campo de Corriente Min está vacío"); return; }
                        else
                        {
                            if (comboFase.Text.Length == 0)
                            { MessageBox.Show("Campo de Fase está vacío"); return; }
                            else
                            {
                                if (comboHilos.Text.Length == 0 && IdTipoEquipo == 1)
                                { MessageBox.Show("Campo de Hilos está vacío"); return; }
                                else
                                {
                                    if (txtConstante.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo == 2))
                                    { MessageBox.Show("Campo de Constante está vacío"); return; }
                                    else
                                    {
                                        if (comboUnidadMedida.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo == 2))
                                        { MessageBox.Show("Campo de Unidad De Medida (Constante) está vacío"); return; }
                                        else
                                        {
                                            // Hides the inputs and the save button while the save
                                            // runs; the IsBusy check keeps a second RunWorkerAsync
                                            // from being called on a running worker, which would
                                            // throw.
                                            panelInput.Visibility = Visibility.Collapsed; panelLoading.Visibility = Visibility.Visible; btnGuardar.Visibility = Visibility.Collapsed;

                                            if (worker == null) { BackgroundWorker worker2 = new BackgroundWorker(); worker2.DoWork += worker_DoWork; worker2.RunWorkerAsync(); }
                                            else if (worker.IsBusy != true) { worker.RunWorkerAsync(); }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads controls, so it must run on the UI thread; worker_DoWork calls it inside
        /// Dispatcher.Invoke. Int32.Parse throws on an empty or non-numeric model id.
        /// </summary>
        void capturarDatos()
        {
            // SelectedValue da el TipoId, ClaseId, FaseId, HilosId o UnidadMedidaId del ítem elegido.
            // Un valor nulo lanza aquí y lo informa el catch de worker_DoWork.
            datos.ModeloId = Int32.Parse(txtModeloId.Text); datos.TipoId = (int)comboTipo.SelectedValue;
            datos.ClaseId = (int)comboClase.SelectedValue; datos.FaseId = (int)comboFase.SelectedValue;
            datos.CorrienteMin = txtCorrienteMin.Text; datos.CorrienteMax = txtCorrienteMax.Text;

            // Optional values are taken only from visible inputs, which match the IdTipoEquipo
            // rules from the constructor; otherwise those datos fields keep the values they held
            // before.
            if (inputHilos.Visibility == Visibility.Visible) datos.HilosId = (int)comboHilos.SelectedValue;
            if (inputConstante.Visibility == Visibility.Visible) datos.Constante = txtConstante.Text;
            if (inputConstanteUnidadMedida.Visibility == Visibility.Visible) datos.UnidadMedidaId = (int)comboUnidadMedida.SelectedValue;
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke, because it reads
            // controls and may show a message box; the worker thread waits until it finishes.
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    // A fresh repository is created for each save.
                    myRepository = new OperationsModeloCaracteristicaRepository();
                    capturarDatos();
                    // A true result means the record already exists, so nothing is added and
                    // StateAdd becomes false. On false the record is added and validated again,
                    // and only a true re-check marks the save as done.
                    var validate = myRepository.Validate(datos);
                    if (validate == true) { StateAdd = false; }
                    if (validate == false)
                    {
                        myRepository.Add(datos);
                        var validate_eq = myRepository.Validate(datos);
                        if (validate_eq == true) { StateAdd = true; }
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown and not rethrown, so worker_RunWorkerCompleted still runs
                    // and shows the result for the current StateAdd.
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            }));
        }

        /// <summary>
        /// Runs after worker_DoWork returns and leaves only the message panel and btnFinalizar
        /// visible, so the user cannot save again from this window.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed; btnGuardar.Visibility = Visibility.Collapsed; btnCancelar.Visibility = Visibility.Collapsed; panelMessage.Visibility = Visibility.Visible; btnFinalizar.Visibility = Visibility.Visible;
            if (StateAdd == true) { State.Text = "Listo!"; imageMessageListo.Visibility = Visibility.Visible; imageMessageAlto.Visibility = Visibility.Collapsed; Message.Text = "Se registró características del modelo."; }
            else { State.Text = "Alto!"; imageMessageAlto.Visibility = Visibility.Visible; imageMessageListo.Visibility = Visibility.Collapsed; Message.Text = "Los datos han sido registrados anteriormente."; }
        }
    }
}
