/*
 * Lists series import records for a project, filtered by a search box, and opens either the import
 * form or the series list from its buttons. The constructor takes the ids from a MainModel, copies
 * the permissions, shows the register button only when allowed and starts the first load. Listar
 * puts the view in a loading state and runs the background worker, or queues one rerun when it is
 * busy. The worker handler fills _listar and StateList, and the completion handler either starts
 * the queued rerun or shows the grid, an empty message or an error message.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using static SyteZo.Models.StoreImportModel;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormListSerieImportView.xaml
    /// </summary>
    public partial class StoreFormListSerieImportView : Window
    {
        /// <summary>
        /// Ids copied from the MainModel argument; IdModal decides what the exit button does.
        /// </summary>
        private int IdCliente; private int IdProyecto; private int IdUser; private int IdAcna; private int IdModal;
        private _MainModalView _viewModal = null;
        private bool StateList;
        /// <summary>
        /// Set when a load is requested while the worker is busy; being a single flag, any number
        /// of requests during one load collapse into one rerun.
        /// </summary>
        private bool ListarPendiente;
        private string PermissionRegistrar, PermissionEditar, PermissionEliminar;
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Starts as a new PermissionModel, so a null argument leaves its default values; it is
        /// passed to the repository and to every window opened from here.
        /// </summary>
        private PermissionModel myPermission= new PermissionModel();
        private IStoreImportRepository myRepository; private StoreImportModel mySearch= new StoreImportModel();
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        private ObservableCollection<StoreImportModel> _listar;
        public StoreFormListSerieImportView(MainModel parametro, PermissionModel _myPermission)
        {
            InitializeComponent(); myRepository= new StoreImportRepository();
            IdUser = parametro.UserId; IdAcna = parametro.AcnaId; IdCliente = parametro.ClienteId;IdProyecto = parametro.ProyectoId; IdModal = parametro.Modal;
            titleVentana.Text = "Lista De Importación De Serie";
            // The four permission fields are copied one by one instead of keeping the caller's
            // object.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar; PermissionEditar = myPermission.PermissionEditar; PermissionEliminar = myPermission.PermissionEliminar;
            // Only the exact string "Visible" shows the register button; any other value, null
            // included, collapses it.
            btnRegister.Visibility = (myPermission.PermissionRegistrar == "Visible") ? Visibility.Visible : Visibility.Collapsed;
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // The first load starts only after both worker handlers are attached, so its DoWork
            // and RunWorkerCompleted are handled.
            Listar();
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { WindowInteropHelper helper = new WindowInteropHelper(this); SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0); }
        private void Window_KeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Escape) { btnSalir_Click(null, null); } }

        #region Buttons

        /// <summary>
        /// metodo click para el boton cerrar modal
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("modal "+IdModal);
            // With IdModal 0 the shared modal view is closed; any other value opens the series
            // list with Modal 1, and setting Topmost true then false brings it to the front
            // without pinning it.
            if (IdModal == 0) { _viewModal = _MainModalView.GetViewModal(); _viewModal.close(null, null); }
            else { MainModel myParameters = new MainModel { UserId = this.IdUser, AcnaId = this.IdAcna, ClienteId = this.IdCliente,ProyectoId = IdProyecto, Modal = 1 }; StoreFormListSeriesView myView = new StoreFormListSeriesView(myParameters, myPermission) { Topmost = true }; myView.Show(); myView.Topmost = false; }
            Close();
        }
        /// <summary>
        /// metodo click para el boton registrar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The import form gets the same ids with Modal set to 1, and this window closes once
            // it is shown.
            MainModel myParameters = new MainModel { UserId = this.IdUser, AcnaId = this.IdAcna, ClienteId = this.IdCliente, ProyectoId = this.IdProyecto, Modal = 1};
            StoreFormImportView myView = new StoreFormImportView(myParameters, myPermission);
            myView.Topmost = true ; myView.Topmost = false;
            myView.Show();
            Close();

        }
        /// <summary>
        /// metodo click para el boton eliminar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
        }
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release reloads the list. While a load is running the request is queued,
            // so one more load runs after it with the current search text.
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box first means the worker reads an empty search string for this
            // reload.
            txtSearch.Text = "";
            Listar();
        }
        private void Listar()
        {
            // Every load first hides the grid, counter, message and images, so the previous
            // results are not shown while the new load runs.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageEmpty.Visibility = Visibility.Hidden;
            imageError.Visibility = Visibility.Hidden;
            registrosDataGrid.Visibility = Visibility.Hidden;
            txtRegistros.Visibility = Visibility.Hidden;

            // An idle worker starts at once; a busy one cannot be restarted, so the request is
            // recorded in ListarPendiente and handled when the current run completes.
            if (worker == null) { System.ComponentModel.BackgroundWorker newWorker = new System.ComponentModel.BackgroundWorker(); newWorker.DoWork += worker_DoWork;newWorker.RunWorkerAsync(); }
            else if (!worker.IsBusy) { worker.RunWorkerAsync(); }
            else { ListarPendiente = true; }
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The body runs on the UI thread through Dispatcher.Invoke because it reads
            // txtSearch.Text and sets fields the completion handler reads.
            Dispatcher.Invoke(() =>
            {
                // Reset first so an exception leaves StateList false and the completion handler
                // shows the error panel.
                StateList = false;
                try
                {
                    myRepository = new StoreImportRepository();
                      string Search = this.txtSearch.Text.Trim();
                    // The search text is trimmed, so "  abc " queries "abc" and a spaces-only
                    // entry queries an empty string.
                    _listar = myRepository.GetByAll(IdProyecto,Search, myPermission);
                      StateList = true;
                }
                catch (Exception EX)
                {
                    Console.WriteLine("Error al listar los datos: " + EX.Message);
                    MessageBox.Show("Hubo un problema al listar los datos. Por favor, intente nuevamente.","Error");
                }
            });
        }
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A queued request wins over showing results: the flag is cleared and Listar restarts,
            // which works because the worker is no longer busy here; two key releases during one
            // load give exactly one more load using the latest text.
            if (ListarPendiente) { ListarPendiente = false; Listar(); return; }
            panelLoading.Visibility = Visibility.Hidden;
            if (StateList)
            {
                // A non-empty result is bound through DataContext and counted, so three rows show
                // "3 Registros Cargados"; an empty result shows the no-data message instead.
                if (_listar.Count > 0) { registrosDataGrid.Visibility = Visibility.Visible; registrosDataGrid.DataContext = _listar; txtRegistros.Visibility = Visibility.Visible;txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados"; }
                else { State.Text = "Sin Datos!";  panelMessage.Visibility = Visibility.Visible; imageEmpty.Visibility = Visibility.Visible;Message.Text = "No se encontraron datos para mostrar.";registrosDataGrid.Visibility = Visibility.Hidden; txtRegistros.Visibility = Visibility.Hidden; }
            }
            else
            {
                // Reached when the worker's call threw; the grid stays hidden from Listar and the
                // error image and message are shown.
                State.Text = "Lo sentimos!";  panelMessage.Visibility = Visibility.Visible; imageError.Visibility = Visibility.Visible; Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
        #endregion
    }
}
