/*
 * Shows a window that lists documents not synchronized with AltaraView for one Acna id, within a
 * date range typed by the user and filtered by search text. The constructor only stores the id,
 * copies permissions and attaches the worker handlers, so nothing loads until the refresh button
 * is pressed or a key is released in the search box. Listar requires both date boxes to be
 * non-empty, shows the loading panel, and either starts the BackgroundWorker or marks a pending
 * request if it is busy. DoWork builds the filter from the id and dates and runs the query.
 * RunWorkerCompleted either starts the pending load or shows the result as a grid, an empty
 * message or an error.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using SyteZo.Models;
using SyteZo.Repositories;


namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormListFiltrarNoSyncDocView : Window
    {

        #region CONFIGURACION VENTANA
		/// <summary>
		/// Native call used by the title-bar handler to pass a mouse press on to Windows, so the
		/// window can be dragged.
		/// </summary>
		[DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);


        private _MainModalView _viewModal = null;

        #endregion

        #region DECLARACION DE VARIABLES GLOBALES
                

        /// <summary>
        /// Set once in the constructor and copied into the filter model on every load.
        /// </summary>
        private int IdAcna = 0;
        private bool StateList = false;
        /// <summary>
        /// Set when Listar is called during a running load; any number of such calls collapse into
        /// one extra load, so three key presses during one load give one more load.
        /// </summary>
        private bool ListarPendiente = false;

        /// <summary>
        /// Filled from myPermission after the constructor copies it; null when no permissions were
        /// passed.
        /// </summary>
        private string PermissionRegistrar = null;
        private string PermissionEditar = null;
        private string PermissionEliminar = null;


        private PermissionModel myPermission = new PermissionModel();
        private IDigitationFiltrarRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        private System.Collections.ObjectModel.ObservableCollection<DigitationFiltrarModel> _listar;

        #endregion


        /// <summary>
        /// Unlike the assistant list, this constructor starts no load, so the grid keeps its XAML
        /// state until the first Listar call.
        /// </summary>
        public DigitationFormListFiltrarNoSyncDocView(int _idAcna, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationFiltrarRepository();

            //PARAMETROS
            IdAcna = _idAcna;
            titleVentana.Text = "Documentos no sincronizados con AltaraView";

            //PERMISOS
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

            // Handlers are attached once here; later loads and pending reruns reuse this worker.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }


        #region MOVER VENTANA Y BOTONES (MAXIMIZAR,MINIMIZAR Y CERRAR)
        //MOVER VENTANA
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as one on a title bar
            // and start moving the window.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        #endregion


        #region ACCIONES DE BOTONES
        /// <summary>
        /// Escape goes through the same path as the exit button, passing null for sender and args.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //cerrar ventana con touch Escape
            if (e.Key == Key.Escape) btnSalir_Click(null,null);
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // Closes the shared modal view before this window closes.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);

            this.Close();
        }

        //BUSQUEDA CONUN FILTRO DE TEXTO
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release triggers a reload. While a date is empty, each key shows the
            // empty-date message again, and while a load runs the key queues one more load.
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        //INICIANDO PROCESO DE CARGA
        private void Listar()
        {

            // Only emptiness is checked; the date text goes to the repository as typed. When a
            // date is empty, nothing is shown as loading and no load is queued.
            if(this.txtFechaDesde.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fecha Desde está vacío");
                return;
            }
            if(this.txtFechaHasta.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fecha Hasta está vacío");
                return;
            }

            //INICIALIZANDO MENSAJES
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageEmpty.Visibility   = Visibility.Hidden;
            imageError.Visibility   = Visibility.Hidden;
            registrosDataGrid.Visibility  = Visibility.Hidden;
            txtRegistros.Visibility  = Visibility.Hidden;

            if (worker == null)
            {
                var _worker = new BackgroundWorker();
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                // A request made while a load is running is queued and runs when that load ends.
                worker.RunWorkerAsync();
            }
            else
            {
                ListarPendiente = true;
            }
        }

        //LISTADO DE DATOS
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread, so it can read the search and date
            // boxes; the repository query also runs there.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    var txtBuscar = this.txtBuscar.Text;
                    // Reset before the query so that if it throws, the flag stays false and the
                    // error message is shown.
                    StateList = false;

                    // A new filter model is built for each load; the search text is passed to the
                    // repository separately.
                    var _modelExternal = new DigitationFiltrarModel();
                    _modelExternal.Acna = IdAcna;
                    _modelExternal.FechaDesde = this.txtFechaDesde.Text;
                    _modelExternal.FechaHasta = this.txtFechaHasta.Text;
                    _listar = myRepository.GetByNoSincronizadosAll(txtBuscar, _modelExternal);
                    if (_listar.Count >= 0) 
                        StateList = true;
                    else
                        StateList = false;

                }
                catch (Exception ex)
                {
                    // The exception is shown and swallowed; _listar keeps its previous value and
                    // StateList stays false.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }
        //CALLBACK QUE INDICA DE LA OPERACION FINALIZO  
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // With a request pending, the result just loaded is not shown; the loading panel stays
            // visible while the worker runs again, and the next completion overwrites _listar and
            // StateList.
            if (ListarPendiente && sender == worker)
            {
                ListarPendiente = false;
                // BackgroundWorker counts as idle while its completion handler runs, so it can be
                // started again from here.
                worker.RunWorkerAsync();
                return;
            }
            //DETENIENDO LOADING OOPERACION FINALIZO
            panelLoading.Visibility = Visibility.Hidden;
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;

                    txtRegistros.Visibility = Visibility.Visible;
                    // For example, 5 items gives "5 Registros no sincronizados".
                    txtRegistros.Text       = _listar.Count.ToString()+" Registros no sincronizados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    registrosDataGrid.Visibility = Visibility.Hidden;
                    txtRegistros.Visibility  = Visibility.Hidden;
                }
            }
            else
            {
                // In the error branch the grid and count stay hidden from when Listar hid them.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }

        #endregion

    }
}
