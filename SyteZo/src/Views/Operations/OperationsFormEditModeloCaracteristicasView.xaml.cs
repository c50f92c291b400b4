/*
 * Edits one characteristic record of an equipment model in a borderless window. The constructor
 * fills the brand and model labels, loads five lookup lists into the combo boxes, shows the Hilos
 * input only for equipment type 1 and the Constante inputs for types 1 and 2, and preloads the
 * record identified by IdRegistro. Saving first checks the visible fields on the UI thread and
 * then starts the BackgroundWorker. Its DoWork copies the form into the shared datos model and
 * calls ValidateEdit, Edit and Validate, and StateEdit carries the outcome to RunWorkerCompleted,
 * which swaps the form for a result panel. Cancelling or pressing Escape reopens the
 * characteristics list with the same ids and permissions.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using SyteZo.Repositories;
using SyteZo.Models;
using System.Runtime.InteropServices;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para OperationsFormEditModeloCaracteristicasView.xaml
    /// </summary>
    public partial class OperationsFormEditModeloCaracteristicasView : Window
    {
        /// <summary>
        /// Context received from the caller; IdTipoEquipo decides which optional inputs are shown
        /// and validated, and the type, brand and model ids are handed back to the list window on
        /// cancel.
        /// </summary>
        int IdTipoEquipo;
        int IdMarca;
        int IdModelo;
        /// <summary>
        /// Primary key of the characteristic being edited; it is used both to preload the form and
        /// as datos.Id on save.
        /// </summary>
        int IdRegistro;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted; true only when
        /// ValidateEdit returned false and the Validate check after Edit returned true.
        /// </summary>
        bool StateEdit;
        string LlamadoDesdeModuloDigitacion;
        string PermissionRegistrar;
        string PermissionEditar;
        string PermissionEliminar;

        /// <summary>
        /// Win32 SendMessage, used here to start a native window drag from the custom title bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private IOperationsModeloCaracteristicaRepository myRepository;
        private PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// Reused across saves: capturarDatos overwrites only the fields whose inputs are visible,
        /// so the hidden ones keep whatever value the object already held.
        /// </summary>
        private OperationsModeloCaracteristicaModel datos = new OperationsModeloCaracteristicaModel();
        /// <summary>
        /// Its handlers are attached once in the constructor; btnGuardar_Click starts it only when
        /// it is not busy, so a click during a running save starts nothing.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public OperationsFormEditModeloCaracteristicasView(int _idTipoEquipo, int _idMarca, int _idModelo, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsModeloCaracteristicaRepository();

            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            IdModelo = _idModelo;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            //Carga Datos
            OperationsModeloCaracteristicaModel datosGetByModelo = myRepository.GetByModelo(IdModelo);
            // Brand and model labels come from the model lookup; if it returns null they keep
            // their XAML content.
            if (datosGetByModelo != null)
            {
                txtMarca.Text = datosGetByModelo.Marca.ToString();
                txtModelo.Text = datosGetByModelo.Modelo.ToString();
            }

            // Each lookup list is bound only when the repository returns a collection; a null
            // leaves that combo without items.
            ObservableCollection<OperationsModeloCaracteristicaModel> datosByTipo = myRepository.GetByTipo();
            if (datosByTipo != null)
            {
                comboTipo.ItemsSource = datosByTipo;
            }


            ObservableCollection<OperationsModeloCaracteristicaModel> datosByClase = myRepository.GetByClase();
            if (datosByClase != null)
            {
                comboClase.ItemsSource = datosByClase;
            }


            ObservableCollection<OperationsModeloCaracteristicaModel> datosByFase = myRepository.GetByFase();
            if (datosByFase != null)
            {
                comboFase.ItemsSource = datosByFase;
            }


            ObservableCollection<OperationsModeloCaracteristicaModel> datosByHilos = myRepository.GetByHilos();
            if (datosByHilos != null)
            {
                comboHilos.ItemsSource = datosByHilos;
            }


            ObservableCollection<OperationsModeloCaracteristicaModel> datosByUnidadMedida = myRepository.GetByUnidadMedida();
            if (datosByUnidadMedida != null)
            {
                comboUnidadMedida.ItemsSource = datosByUnidadMedida;
            }

            /**
             * Si el tipo de equipo es Mutante (id = 1) , muestra campo Hilos 
             */
            if (IdTipoEquipo == 1) inputHilos.Visibility = Visibility.Visible;


            /**
             * Si el tipo de equipo es Mutante (id = 1) o electronico (id = 2) muestra los campos de Constante y Unidad de Medida
             */
            if(IdTipoEquipo == 1 || IdTipoEquipo == 2)
            {
                inputConstante.Visibility    = Visibility.Visible;
                inputConstanteUnidadMedida.Visibility = Visibility.Visible;
            }

            // Preloading runs after the visibility switches above because the optional fields are
            // filled only when their inputs are visible; with a type of 3, for example, HilosId,
            // Constante and UnidadMedidaId are ignored.
            OperationsModeloCaracteristicaModel dataGetByModeloCaracteristica = myRepository.GetByModeloCaracteristica(IdRegistro);
            if(dataGetByModeloCaracteristica != null)
            {
                txtCaracteristicaId.Text = dataGetByModeloCaracteristica.Id.ToString();
                // SelectedValue matches the stored id against the items' selected-value path; an
                // id not present in the loaded list leaves the combo with no selection.
                comboTipo.SelectedValue = dataGetByModeloCaracteristica.TipoId;
                comboClase.SelectedValue = dataGetByModeloCaracteristica.ClaseId;
                txtCorrienteMin.Text = dataGetByModeloCaracteristica.CorrienteMin.ToString();
                txtCorrienteMax.Text = dataGetByModeloCaracteristica.CorrienteMax.ToString();
                comboFase.SelectedValue = dataGetByModeloCaracteristica.FaseId;

                if (inputHilos.Visibility == Visibility.Visible) comboHilos.SelectedValue = dataGetByModeloCaracteristica.HilosId;
                if (inputConstante.Visibility == Visibility.Visible) txtConstante.Text = dataGetByModeloCaracteristica.Constante.ToString();
                if (inputConstanteUnidadMedida.Visibility == Visibility.Visible) comboUnidadMedida.SelectedValue = dataGetByModeloCaracteristica.UnidadMedidaId;

            }

            // Permissions are copied field by field into this window's own PermissionModel; with a
            // null argument the values of a new PermissionModel are kept and passed on when the
            // list window is reopened.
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

            //Control de ventana y eventos
            panelLoading.Visibility = Visibility.Collapsed;
            // Initial state: form and Guardar button visible, loading spinner, result panel and
            // both result images hidden.
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;

            //Cargar Background Worker
            worker.DoWork += worker_DoWork;
            // Completion runs after DoWork returns; since the worker is started from a click
            // handler, BackgroundWorker raises it on the UI thread.
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

        }


        #region Controls Window

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hands the mouse press to Windows as a press on the caption (the Util constants), so
            // dragging the custom bar moves the window.
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SendMessage(handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion



        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape behaves exactly like Cancelar; that handler does not read the null sender and
            // args.
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Reopens the list for the same type, brand and model before closing, returning the
            // user to where the edit was launched.
            OperationsFormListModeloCaracteristicasView WinListModeloCaracteristica = new OperationsFormListModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, LlamadoDesdeModuloDigitacion, myPermission);
            WinListModeloCaracteristica.Topmost = true;
            // Toggling Topmost on and then off brings the new window to the front without leaving
            // it pinned above other windows.
            WinListModeloCaracteristica.Topmost = false; // important
            WinListModeloCaracteristica.Show();

            this.Close();
        }


        /// <summary>
        /// Checks the fields in order and reports only the first empty one. Hilos is required only
        /// for type 1, and Constante and its unit only for types 1 and 2, matching the visibility
        /// set in the constructor. Combo checks use the displayed text, so a combo with nothing
        /// selected counts as empty.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            //Validaciones
            if (txtCaracteristicaId.Text.Length == 0)
            {
                MessageBox.Show("Campo Id Característica está vacío");
            }else if (comboTipo.Text.Length == 0)
            {
                MessageBox.Show("Campo de Tipo está vacío");
            }else if (comboClase.Text.Length == 0)
            {
                MessageBox.Show("Campo de Clase De Precisión está vacío");
            }else if (txtCorrienteMin.Text.Length == 0)
            {
                MessageBox.Show("Campo de Corriente Min está vacío");
            }else if (comboFase.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fase está vacío");
            }else if (comboHilos.Text.Length == 0 && IdTipoEquipo == 1)
            {
                MessageBox.Show("Campo de Hilos está vacío");
            }else if (txtConstante.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo ==2))
            {
                MessageBox.Show("Campo de Constante está vacío");
            }
            else if (comboUnidadMedida.Text.Length == 0 && (IdTipoEquipo == 1 || IdTipoEquipo ==2))
            {
                MessageBox.Show("Campo de Unidad De Medida (Constante) está vacío");
            }
            else
            {
                // Once valid, the input panel and Guardar are hidden and the spinner is shown
                // until RunWorkerCompleted replaces it with the result panel.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                if(worker == null)
                {
                    BackgroundWorker workerNew = new BackgroundWorker();
                    workerNew.DoWork += worker_DoWork;
                    workerNew.RunWorkerAsync(); //Script editar Equipo
                }
                else if(worker.IsBusy != true)
                {
                    worker.RunWorkerAsync(); //Script editar
                }
            }


           
            
        }


        /// <summary>
        /// Copies the form into datos. The int casts rely on each required combo having a
        /// selection, which btnGuardar_Click checks only by text; a null SelectedValue makes the
        /// cast throw, and worker_DoWork's catch reports it.
        /// </summary>
        private void capturarDatos()
        {
            datos.Id = IdRegistro;
            datos.ModeloId = IdModelo;
            datos.TipoId = (int)comboTipo.SelectedValue;
            datos.ClaseId = (int)comboClase.SelectedValue;
            datos.FaseId = (int)comboFase.SelectedValue;
            datos.CorrienteMin = txtCorrienteMin.Text;
            datos.CorrienteMax = txtCorrienteMax.Text;

            // Optional fields are copied only when visible, so for type 2 HilosId is left
            // untouched and for type 3 none of the three are written.
            if (inputHilos.Visibility == Visibility.Visible) datos.HilosId = (int)comboHilos.SelectedValue;
            if (inputConstante.Visibility == Visibility.Visible) datos.Constante = txtConstante.Text;
            if (inputConstanteUnidadMedida.Visibility == Visibility.Visible) datos.UnidadMedidaId = (int)comboUnidadMedida.SelectedValue;
        }

        #region Event Worker
        /// <summary>
        /// The whole body is marshalled back to the UI thread with Dispatcher.Invoke because
        /// capturarDatos reads controls; the background thread only waits for it to finish.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new OperationsModeloCaracteristicaRepository();
                    capturarDatos();

                    // Reset before each attempt so an earlier success cannot carry into this
                    // result; any exception below also leaves it false.
                    StateEdit = false;
                    // A true result is treated as a duplicate or unchanged record: Edit is skipped
                    // and the save is reported as failed.
                    bool ValidateEdit = myRepository.ValidateEdit(datos);

                    if (ValidateEdit == true)
                    {
                        StateEdit = false; //No hizo ningun cambio, registro ya existe.
                    }

                    if (ValidateEdit == false)
                    {
                        // After writing, Validate is asked again; success is reported only when it
                        // returns true, so an Edit that completes without passing Validate still
                        // shows the Alto panel.
                        myRepository.Edit(datos);
                        bool Validate = myRepository.Validate(datos);

                        if (Validate == true)
                        {
                            StateEdit = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown from inside the UI-thread call; afterwards the result
                    // panel still appears with the failure message.
                    MessageBox.Show(ex.Message, "no se pudo actualizar los datos");
                }
            });




        }

        /// <summary>
        /// Hides the spinner and both action buttons, leaving btnFinalizar as the only action, and
        /// picks the success or failure text and image from StateEdit.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            // Datos del panel Mensaje de alerta
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateEdit)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Datos de características del modelo han sido actualizados.";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = "Los datos no se actualizaron correctamente. Verifique que los datos no sean igual a otro registro.";
            }
        }

        #endregion
    }
}
