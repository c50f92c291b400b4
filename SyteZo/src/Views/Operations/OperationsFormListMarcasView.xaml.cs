/*
 * Shows, in a WPF window, the brand records the repository returns for one equipment type,
 * filtered by the search box, and routes to the register, edit, delete or model-list windows.
 * Loading goes through Listar, which shows the loading panel and starts the BackgroundWorker.
 * worker_DoWork then fills _listar and StateList, and worker_RunWorkerCompleted reads both to show
 * the grid, an empty message or an error message. A call to Listar while a load runs only sets
 * ListarPendiente, so the completion handler reloads once instead of drawing. Each navigation
 * handler opens the next window with the same type, caller flag and permission object, then closes
 * this one.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para OperationsFormLisMarcasView.xaml
    /// </summary>
    public partial class OperationsFormListMarcasView : Window
    {
        /// <summary>
        /// Holds the single instance handed out by GetviewListaMarcas. It is cleared when that
        /// window closes.
        /// </summary>
        private static OperationsFormListMarcasView viewListaMarcas;
        /// <summary>
        /// Equipment type id chosen by the caller; it picks the title text and is passed to each
        /// window opened from the button and row handlers.
        /// </summary>
        private int IdTipoEquipo;
        private MainView _mainViewModal = null;
        /// <summary>
        /// Passed unchanged to the register, edit, delete and model-list windows; this class does
        /// not read it otherwise.
        /// </summary>
        private string LlamadoDesdeModuloDigitacion;

        /// <summary>
        /// Win32 SendMessage, used by pnlControlerBar_MouseLeftButtonDown to hand a mouse press on
        /// the custom bar to the system's window-move handling.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Copies of the permission strings taken in the constructor; the navigation handlers
        /// forward myPermission itself rather than these.
        /// </summary>
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        /// <summary>
        /// This window's own permission instance; it keeps whatever PermissionModel starts with
        /// when the constructor receives null, and it is the object forwarded to the next window.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        /// <summary>
        /// Set by worker_DoWork: false until the repository call returns without throwing, then
        /// true; the completion handler shows the error panel while it is false.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// True when Listar was called while the worker was busy; worker_RunWorkerCompleted clears
        /// it and starts one more load.
        /// </summary>
        private bool ListarPendiente;

        private IOperationsMarcaRepository myRepository;
        /// <summary>
        /// Last query result, written in worker_DoWork and bound to the grid in
        /// worker_RunWorkerCompleted.
        /// </summary>
        ObservableCollection<OperationsMarcaModel> _listar;

        /// <summary>
        /// Single worker reused for every load; its handlers are attached once in the constructor,
        /// and RunWorkerAsync is only called on it while IsBusy is false.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public OperationsFormListMarcasView(int _idTipoEquipo, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsMarcaRepository();
            IdTipoEquipo = _idTipoEquipo;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            // With null permissions nothing is copied, so myPermission keeps its initial values.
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

            // Only the exact string "Visible" shows the register button; any other value, null
            // included, collapses it.
            btnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;

            string tipoEquipo = "";

            // Ids 1 to 4 each get a label, so IdTipoEquipo 3 gives "Marcas De Cargas/Fuente"; any
            // other id leaves tipoEquipo empty and the title reads "Marcas De ".
            switch (IdTipoEquipo)
            {
                case 1:
                    tipoEquipo = "Medidor De Luz";
                    break;
                case 2:
                    tipoEquipo = "Equipos Patrón";
                    break;
                case 3:
                    tipoEquipo = "Cargas/Fuente";
                    break;
                case 4:
                    tipoEquipo = "Equipos Auxiliares";
                    break;
            }

            titleVentana.Text = "Marcas De " + tipoEquipo;

            // Handlers are wired before the first Listar call because Listar starts the worker
            // right away.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sending the non-client left-button-down message with the caption hit-test code makes
            // Windows treat the press as one on a title bar, so the window can be dragged by this
            // bar.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        public static OperationsFormListMarcasView GetviewListaMarcas(
            int _idTipoEquipo, 
            string llamadoDesdeModuloDigitacion, 
            PermissionModel _myPermission)
        {
            // Only a call with no open window builds the window. Later calls while it is open get the
            // same instance and their type, caller and permission arguments are ignored.
            if (viewListaMarcas == null)
            {
                OperationsFormListMarcasView nuevaVista = new OperationsFormListMarcasView(_idTipoEquipo, llamadoDesdeModuloDigitacion, _myPermission);
                // The Closed handler clears the static field only while it still points at this
                // instance, so the next call builds a fresh window.
                nuevaVista.Closed += (s, e) => { if (ReferenceEquals(viewListaMarcas, nuevaVista)) viewListaMarcas = null; };
                viewListaMarcas = nuevaVista;
            }
            return viewListaMarcas;
        }

        /// <summary>
        /// Shows the window MainView.GetViewModal returns and then closes this list, whereas
        /// btnSalir_Click only closes it.
        /// </summary>
        public void close(object sender, RoutedEventArgs e)
        {
            _mainViewModal = MainView.GetViewModal();
            _mainViewModal.Show();
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape runs the exit handler with null arguments; btnSalir_Click ignores both,
                // so this acts like pressing the exit button.
                btnSalir_Click(null, null);
            }
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The register window gets the same type, caller flag and permission object, and this
            // list closes as soon as it is shown.
            OperationsFormRegisterMarcaView viewFormRegisterMarca = new OperationsFormRegisterMarcaView(IdTipoEquipo, LlamadoDesdeModuloDigitacion, myPermission);
            viewFormRegisterMarca.Topmost = true;
            viewFormRegisterMarca.Topmost = false;
            viewFormRegisterMarca.Show();
            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row nothing happens; a row whose Id is 0 or less is also ignored
            // below.
            if (registrosDataGrid.SelectedItem == null) return;

            OperationsMarcaModel selectedRow = registrosDataGrid.SelectedItem as OperationsMarcaModel;

            if (selectedRow.Id > 0)
            {
                int Id = selectedRow.Id;
                OperationsFormEditMarcaView viewFormEditMarca = new OperationsFormEditMarcaView(IdTipoEquipo, Id, LlamadoDesdeModuloDigitacion, myPermission);
                viewFormEditMarca.Topmost = true;
                viewFormEditMarca.Topmost = false;
                viewFormEditMarca.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            OperationsMarcaModel selectedRow = registrosDataGrid.SelectedItem as OperationsMarcaModel;

            if (selectedRow.Id > 0)
            {
                int Id = selectedRow.Id;
                // Same checks as edit; the delete window receives the selected Id after the type
                // id.
                OperationsFormDeleteMarcaView viewFormDeleteMarca = new OperationsFormDeleteMarcaView(IdTipoEquipo, Id, LlamadoDesdeModuloDigitacion, myPermission);
                viewFormDeleteMarca.Topmost = true;
                viewFormDeleteMarca.Topmost = false;
                viewFormDeleteMarca.Show();
                this.Close();
            }
        }

        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            OperationsMarcaModel selectedRow = registrosDataGrid.SelectedItem as OperationsMarcaModel;

            if (selectedRow.Id > 0)
            {
                int Id = selectedRow.Id;
                // Clicking a row opens the model list with the selected brand Id as its parent id,
                // then closes this window.
                OperationsFormListModelosView viewModelos = new OperationsFormListModelosView(IdTipoEquipo, Id, LlamadoDesdeModuloDigitacion, myPermission);
                viewModelos.Topmost = true;
                viewModelos.Topmost = false;
                viewModelos.Show();
                this.Close();
            }
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Each key release in the search box starts a reload with the current text, or queues
            // one if a load is running.
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // The loading panel replaces the grid, the count and both message images until
            // worker_RunWorkerCompleted decides what to show.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            if (worker == null)
            {
                BackgroundWorker nuevoWorker = new BackgroundWorker();
                nuevoWorker.DoWork += worker_DoWork;
                nuevoWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
                nuevoWorker.RunWorkerAsync();
            }
            else
            {
                // While a load is running, a further call resets the panels and marks a reload.
                // The running load's completion then starts it with the current search text.
                if (!worker.IsBusy)
                {
                    this.worker.RunWorkerAsync();
                }
                else
                {
                    ListarPendiente = true;
                }
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread and blocks the worker until it
            // ends, so reading txtSearch.Text and the repository call both happen on the UI
            // thread.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string txtBuscar = txtSearch.Text;

                    // StateList is reset first so that a thrown exception leaves it false; a null
                    // result also ends in the catch, because reading Count on it throws.
                    StateList = false;
                    _listar = myRepository.GetByAll(txtBuscar, myPermission);
                    if (_listar.Count < 0) return;

                    StateList = true;
                }
                catch (Exception ex)
                {
                    // The exception text appears in a message box, and the completion handler
                    // still shows the error panel afterwards.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // BackgroundWorker has already cleared IsBusy when this handler runs, so this Listar
            // call starts a new load and the result just produced is never drawn.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            if (StateList)
            {
                // A positive count binds the collection and shows it, so 12 rows give "12
                // Registros Cargados"; zero rows show the empty message instead.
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
                // In the failure branch the grid and count stay hidden, as Listar left them.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
