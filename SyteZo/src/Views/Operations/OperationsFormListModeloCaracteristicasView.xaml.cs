/*
 * Lists the characteristic records of one equipment model in a WPF window, filtered by the search
 * box, and routes to the register, edit and delete windows for them. The constructor reads the
 * model once through GetByModelo to build the title. It then loads the list through the same
 * Listar, worker_DoWork and worker_RunWorkerCompleted path as the brand list: Listar shows the
 * loading panel and starts or queues the BackgroundWorker, worker_DoWork fills _listar and
 * StateList on the UI thread, and the completion handler shows the grid, an empty message or an
 * error. Leaving the window returns to the model list of the same brand.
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
    /// Lógica de interacción para OperationsFormListModeloCaracteristicasView.xaml
    /// </summary>
    public partial class OperationsFormListModeloCaracteristicasView : Window
    {
        /// <summary>
        /// Type, brand and model ids from the caller; IdModelo scopes the query and the title, and
        /// all three are passed to the windows opened from here.
        /// </summary>
        private int IdTipoEquipo;
        private int IdMarca;
        private int IdModelo;
        /// <summary>
        /// Handed unchanged to each window this one opens.
        /// </summary>
        private string LlamadoDesdeModuloDigitacion;

        /// <summary>
        /// Win32 SendMessage, used to let the custom bar drag the window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Copies of the permission strings; the handlers forward myPermission instead.
        /// </summary>
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        /// <summary>
        /// Own permission copy forwarded to each opened window; it keeps its initial values when
        /// null is passed in.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        /// <summary>
        /// False until the repository call in worker_DoWork returns without throwing; while it is
        /// false the completion handler shows the error panel.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Marks a reload requested while a load was running.
        /// </summary>
        private bool ListarPendiente;

        private IOperationsModeloCaracteristicaRepository myRepository;
        ObservableCollection<OperationsModeloCaracteristicaModel> _listar;

        /// <summary>
        /// One worker, wired once in the constructor, serves every load.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public OperationsFormListModeloCaracteristicasView(int _idTipoEquipo, int _idMarca, int _idModelo, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            IdModelo = _idModelo;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;
            myRepository = new OperationsModeloCaracteristicaRepository();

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

            // Only the exact string "Visible" shows the register button.
            btnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;

            // This lookup runs synchronously before the first load; if it returns null the title
            // text is left unchanged.
            OperationsModeloCaracteristicaModel modeloEquipo = myRepository.GetByModelo(IdModelo);

            if(modeloEquipo != null)
            {
                // For example, Abreviatura "AB" and Modelo "X1" give "Características: AB / X1".
                titleMarca.Text = "Características: " + modeloEquipo.Abreviatura.ToString() + " / " + modeloEquipo.Modelo.ToString();
            }

            // Handlers must be attached before Listar, which starts the worker immediately.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // The caption hit-test message makes a press on this bar drag the window as a title
            // bar would.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape behaves like the exit button, which returns to the model list.
                btnSalir_Click(null, null);
            }
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // Exit reopens the model list for the same type and brand, which is why IdMarca is
            // kept from the constructor, then closes this window.
            OperationsFormListModelosView operationsFormListModelosView = new OperationsFormListModelosView(IdTipoEquipo, IdMarca, LlamadoDesdeModuloDigitacion, myPermission);
            operationsFormListModelosView.Topmost = true;
            operationsFormListModelosView.Topmost = false;
            operationsFormListModelosView.Show();
            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The register window gets the full type, brand and model context plus permissions,
            // and this list closes once it is shown.
            OperationsFormRegisterModeloCaracteristicasView viewFormRegisterModeloCaracteristicas = new OperationsFormRegisterModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, LlamadoDesdeModuloDigitacion, myPermission);
            viewFormRegisterModeloCaracteristicas.Topmost = true;
            viewFormRegisterModeloCaracteristicas.Topmost = false;
            viewFormRegisterModeloCaracteristicas.Show();
            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With no selection nothing happens; a row whose Id is 0 or less is also ignored.
            if (registrosDataGrid.SelectedItem == null) return;

            OperationsModeloCaracteristicaModel selectedRow = registrosDataGrid.SelectedItem as OperationsModeloCaracteristicaModel;

            if (selectedRow.Id > 0)
            {
                int Id = selectedRow.Id;
                OperationsFormEditModeloCaracteristicasView viewFormEditModeloCaracteristicas = new OperationsFormEditModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, Id, LlamadoDesdeModuloDigitacion, myPermission);
                viewFormEditModeloCaracteristicas.Topmost = true;
                viewFormEditModeloCaracteristicas.Topmost = false;
                viewFormEditModeloCaracteristicas.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            OperationsModeloCaracteristicaModel selectedRow = registrosDataGrid.SelectedItem as OperationsModeloCaracteristicaModel;

            if (selectedRow.Id > 0)
            {
                int Id = selectedRow.Id;
                // Delete follows the same route as edit, with the selected Id passed after the
                // model id.
                OperationsFormDeleteModeloCaracteristicasView viewFormDeleteModeloCaracteristicas = new OperationsFormDeleteModeloCaracteristicasView(IdTipoEquipo, IdMarca, IdModelo, Id, LlamadoDesdeModuloDigitacion, myPermission);
                viewFormDeleteModeloCaracteristicas.Topmost = true;
                viewFormDeleteModeloCaracteristicas.Topmost = false;
                viewFormDeleteModeloCaracteristicas.Show();
                this.Close();
            }
        }

        /// <summary>
        /// Each key release reloads with the current search text, or queues one reload if a load is
        /// running.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // All result widgets are hidden behind the loading panel until the completion handler
            // chooses what to show.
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
            // The body runs on the UI thread via Dispatcher.Invoke, which is what allows
            // txtSearch.Text to be read here; the worker thread waits for it to finish.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string txtBuscar = txtSearch.Text;

                    // Reset first so an exception keeps it false; a null collection also ends in
                    // the catch, since reading Count throws.
                    StateList = false;
                    // The query is limited to IdModelo and also receives the search text and
                    // permissions.
                    _listar = myRepository.GetByAll(IdModelo, txtBuscar, myPermission);
                    if (_listar.Count < 0) return;

                    StateList = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is already false when this runs, so Listar restarts the worker and the result
            // just loaded is not drawn.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            if (StateList)
            {
                // For example, 5 rows bind the grid and show "5 Registros Cargados", while 0 rows
                // show "Sin Datos!".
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
                // In the error branch the grid and count stay hidden from Listar, and any
                // exception text was already shown in a message box.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
