/*
 * Shows the import records for the AcnaId in a grid, filtered by search text, with buttons to
 * register a new import or delete the selected one. Every reload goes through Listar, which shows
 * the loading panel and runs a BackgroundWorker. Its DoWork marshals the whole repository query
 * onto the UI thread and stores the list and a success flag in fields. The completion handler
 * reads those fields to show the grid, an empty notice or an error notice, and if another reload
 * was requested during the load it calls Listar once more instead.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using ClosedXML.Excel;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using SyteZo.Models;
using System.Windows.Interop;
using SyteZo.Repositories;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormListImportView : Window
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Filled by btnSalir_Click from _MainModalView.GetViewModal just before its close is
        /// called.
        /// </summary>
        private _MainModalView _viewModal = null;
        /// <summary>
        /// True only when the last query finished without an exception; the completion reads it to
        /// choose between the grid and the error notice.
        /// </summary>
        private bool StateList;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        //parametros generales para las busquedas
        private MainModel myParametros = new MainModel();
        //parametros de permisos de visualizacion para la ventana
        private PermissionModel myPermission = new PermissionModel();
        //repositorio de la interface
        private IDigitationHomeRepository myRepositoryHome;
        private IDigitationImportRepository myRepository;
        private DigitationImportModel mySearch = new DigitationImportModel();
        //validacion para el loadimg
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Set when Listar is called while the worker is busy; several such calls collapse into one
        /// extra load.
        /// </summary>
        private bool reloadPending;
        /// <summary>
        /// Result of the last query, written in DoWork and shown by the completion.
        /// </summary>
        private ObservableCollection<DigitationImportModel> _listar;
        /// <summary>
        /// Copies the search parameters and permissions, asks the home repository for the year of
        /// the AcnaId, and starts the first load.
        /// </summary>
        public DigitationFormListImportView(MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            //inicializamos la interface
            myRepository = new DigitationImportRepository();
            myRepositoryHome = new DigitationHomeRepository();
            //parametros de busqueda
            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
                // Without search parameters, myParametros keeps its defaults and no year is
                // fetched.
                myParametros.Anio = myRepositoryHome.GetAnio(_myParametros.AcnaId);

            }
            //titulo de la ventana
            titleVentana.Text = "Lista de importación";
            //datos de seguridad para mostrar los botones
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

            //validamos si puede registrar o no nuevas importaciones
            btnRegister.Visibility = (myPermission.PermissionRegistrar == "Visible") ? Visibility.Visible : Visibility.Collapsed;

            // The handlers are wired before Listar, because Listar starts the worker at once.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            Listar();
        }
        //evento para la ventana modal
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Lets Windows move the window as if its title bar were being dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        //evento para cerrar la ventana
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnSalir_Click(null, null);
            }
        }
        //btn para salir de la ventana
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            // Closes the shared modal view first, then this window.
            _viewModal.close(null, null);
            this.Close();
        }
        //btn para ver el formulario de importacion
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // Opens the import form modelessly with the same parameters and permissions, then
            // closes this list.
            DigitationFormImportView formPerformed = new DigitationFormImportView(myParametros, myPermission);
            formPerformed.Topmost = true;
            formPerformed.Topmost = false;
            formPerformed.Show();
            this.Close();
        }
        //btn para eliminar la importacion seleccionada
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection nothing happens, and only a row with a positive Id opens the
            // delete dialog.
            if ((DigitationImportModel)registrosDataGrid.SelectedItem == null) return;
            DigitationImportModel model = (DigitationImportModel)registrosDataGrid.SelectedItem;
            if (model.Id > 0)
            {
                int semanaId = model.SemanaId;
                int importId = model.Id;
                string codigo = model.Codigo;
                DigitationFormDeleteImportView formPerformed = new DigitationFormDeleteImportView(semanaId, importId, codigo);
                formPerformed.Topmost = true;
                formPerformed.Topmost = false;
                // ShowDialog blocks until the delete dialog closes, so Listar reloads the grid
                // after any deletion.
                formPerformed.ShowDialog();
                Listar();
            }
        }
        //evento para buscar al escribir
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release triggers a reload. While a load is running, Listar resets the
            // panels and queues one more query to run after it.
            Listar();
        }
        //btn para refrescar los datos de la tabla
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text from code raises no KeyUp, so Listar is called here to reload with
            // an empty search.
            txtSearch.Text = "";
            Listar();
        }
        private void btnRdioButton_Click(object sender, RoutedEventArgs e)
        {
            // The query uses only the search text, the AcnaId and the permissions, so this only
            // reruns it.
            Listar();
        }
        private void comboInspector_Change(object sender, SelectionChangedEventArgs e)
        {
            // The combo selection is not passed to the query either; the reload repeats the same
            // search.
            Listar();
        }
        /// <summary>
        /// Shows the loading panel and hides everything else, then starts the worker only if it is
        /// idle. Calls made during a load are remembered, and the running load's completion starts
        /// one more load.
        /// </summary>
        private void Listar()
        {
            //ocultamos los listados
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;
            //iniciamos el procesamiento del backgroundworked
            if (!worker.IsBusy)
                worker.RunWorkerAsync();
            else
                reloadPending = true;

        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through the dispatcher, so the worker thread
            // only waits and the query holds the UI while it runs.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    //instanciamos el repositorio
                    myRepository = new DigitationImportRepository();
                    string buscar = txtSearch.Text.Trim();
                    // StateList starts false, so any exception below leaves the completion on the
                    // error notice.
                    StateList = false;
                    _listar = myRepository.GetByAll(myParametros.AcnaId, buscar, myPermission);
                    // A count is never negative, so any returned list sets StateList; a null list
                    // throws here and is caught as an error.
                    if (!(_listar.Count < 0)) {
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker is no longer busy by now, so this Listar starts a fresh load with the
            // current search text, and the older result is not shown.
            if (reloadPending)
            {
                reloadPending = false;
                Listar();
                return;
            }
            //ocultamos los datos
            panelLoading.Visibility = Visibility.Collapsed;
            if (StateList)
            {
                // For example, 12 rows show the grid with "12 Registros Cargados", and zero rows
                // show the empty notice.
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    registrosDataGrid.Visibility = Visibility.Collapsed;
                    txtRegistros.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // The grid stays collapsed from Listar, so only the error notice is visible.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
        
    }
}
