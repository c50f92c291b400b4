/*
 * Lists the modelos of one marca, filtered by the search box, and acts as a hub that swaps itself
 * for the marcas list, the register, edit or delete form, or a característica list. Every listing
 * goes through Listar, which shows the loading panel and starts the shared BackgroundWorker. The
 * worker fetches into _listar and sets StateList, and the completion handler uses both to pick the
 * grid, empty or error panel. ListarPendiente folds requests made during a running fetch into one
 * rerun. Each navigation handler hands the ids it needs, the calling-module string and the
 * permission copy to the new window, shows it and closes this one.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Media;
using System.Collections.ObjectModel;

namespace SyteZo.Views.Operations
{
    public partial class OperationsFormListModelosView : Window
    {
        private int IdTipoEquipo = 0;
        private int IdMarca = 0;
        /// <summary>
        /// Only stored here and forwarded to each window this one opens.
        /// </summary>
        private string LlamadoDesdeModuloDigitacion = "";
        /// <summary>
        /// A private copy of the caller's permissions; the constructor copies four fields into it,
        /// and this object, not the caller's, is what gets forwarded.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private string PermissionRegistrar, PermissionEditar, PermissionEliminar;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// False until a fetch finishes without an exception; the completion handler uses it to
        /// choose between the data panels and the error panel.
        /// </summary>
        private Boolean StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy; the completion handler clears it and
        /// relists, so several keystrokes during one fetch cause only a single extra fetch.
        /// </summary>
        private Boolean ListarPendiente;
        private IOperationsModeloRepository myRepository;
        private ObservableCollection<OperationsModeloModel> _listar;
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        public OperationsFormListModelosView(int _idTipoEquipo,int _idMarca, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        { 
            InitializeComponent();                        
            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;
            myRepository = new OperationsModeloRepository();

            // With a null argument the defaults of a fresh PermissionModel stay in place.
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
            // The register button shows only when the permission string is exactly "Visible"; any
            // other value, including null, collapses it.
            btnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;


            // If no marca is found, the title keeps its XAML text.
            var _marca = myRepository.GetByMarca(IdMarca);
            if (_marca != null)            
                titleMarca.Text = "Lista De Modelos: " + _marca.Marca.ToString();            
            // The handlers are wired before the first Listar so that the initial fetch has both a
            // DoWork and a completion handler.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            Listar();
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Sends a non-client mouse-down with the caption hit code, so the system drags the
            // window as if its title bar had been grabbed.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape behaves like the exit button and returns to the marcas list for the same
                // tipo.
                btnSalir_Click(null, null);
            }
        }
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            OperationsFormListMarcasView frm = new OperationsFormListMarcasView(IdTipoEquipo, LlamadoDesdeModuloDigitacion, myPermission);
            // Setting Topmost true and then false brings the new window to the front without
            // leaving it pinned above other windows.
            frm.Topmost = true;
            frm.Topmost = false;
            frm.Show();
            this.Close();
        }
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            OperationsFormRegisterModeloView frm = new OperationsFormRegisterModeloView(IdTipoEquipo,IdMarca, LlamadoDesdeModuloDigitacion, myPermission);
            frm.Topmost = true;
            frm.Topmost = false;
            frm.Show();
            this.Close();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Requires a selected row with a positive Id; otherwise the click does nothing.
            if (registrosDataGrid.SelectedItem == null) return;
            var _myModelo = registrosDataGrid.SelectedItem as OperationsModeloModel;
            if (_myModelo.Id > 0)
            {
                int _modeloId = _myModelo.Id;
                OperationsFormEditModeloView frm = new OperationsFormEditModeloView(IdTipoEquipo, IdMarca, _modeloId, LlamadoDesdeModuloDigitacion, myPermission);
                frm.Topmost = true;
                frm.Topmost = false;
                frm.Show();
                this.Close();
            }            
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            var _myModelo = registrosDataGrid.SelectedItem as OperationsModeloModel;
            if (_myModelo.Id > 0)
            {
                int _modeloId = _myModelo.Id;
                OperationsFormDeleteModeloView frm = new OperationsFormDeleteModeloView(IdTipoEquipo, IdMarca, _modeloId, LlamadoDesdeModuloDigitacion, myPermission);
                frm.Topmost = true;
                frm.Topmost = false;
                frm.Show();
                this.Close();
            }
        }
        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            // When IdTipoEquipo is 4, the detail window never opens from a row.
            if (IdTipoEquipo == 4) return; 
            if (registrosDataGrid.SelectedItem == null) return;
            var _myModelo = registrosDataGrid.SelectedItem as OperationsModeloModel;
            if (_myModelo.Id > 0)
            {
                int _modeloId = _myModelo.Id;
                OperationsFormListModeloCaracteristicasView frm = new OperationsFormListModeloCaracteristicasView(IdTipoEquipo, IdMarca, _modeloId, LlamadoDesdeModuloDigitacion, myPermission);
                frm.Topmost = true;
                frm.Topmost = false;
                frm.Show();
                this.Close();
            }
        }
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Relists on every key release. A request made while a listing is still running is
            // kept and run once that listing completes.
            Listar();
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }
        /// <summary>
        /// Resets the view to the loading state by hiding the grid, the count, the message panel
        /// and both images, then starts the worker or, if it is still busy, flags a pending rerun.
        /// For example, three keystrokes during one fetch set ListarPendiente three times, yet only
        /// one more fetch runs, and it reads the search text as it is at that point.
        /// </summary>
        private void Listar()
        {
            //carga inicial de elementos
            panelLoading.Visibility = System.Windows.Visibility.Visible;
            panelMessage.Visibility = System.Windows.Visibility.Collapsed;
            imageEmpty.Visibility = System.Windows.Visibility.Collapsed;
            imageError.Visibility = System.Windows.Visibility.Collapsed;            
            registrosDataGrid.Visibility = System.Windows.Visibility.Collapsed;
            txtRegistros.Visibility = System.Windows.Visibility.Collapsed;
            
            if (worker == null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                worker.RunWorkerAsync();
            }
            else
            {
                if (!worker.IsBusy)
                    worker.RunWorkerAsync();
                else
                    ListarPendiente = true;
            }
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke while the worker
            // thread only waits, so the text box can be read and the fields written from here.
            this.Dispatcher.Invoke(new Action(() => { 
                try
                {
                    string _parametro = txtSearch.Text;
                    // StateList is reset first, so an exception from the query, including a null
                    // result reaching Count, leaves it false and ends in the error panel after the
                    // message box.
                    StateList = false;   //esperando respuesta
                    

                    _listar = myRepository.GetByAll(IdMarca, _parametro, myPermission);
                    if (_listar.Count < 0) return;
                    StateList = true;   //retorno con datos
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            }));
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A pending request restarts the listing before any panel changes, so the loading
            // panel stays up and the older result is never shown.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            panelLoading.Visibility = System.Windows.Visibility.Collapsed;
            // Example: 12 rows give a visible grid bound through DataContext and the text "12
            // Registros Cargados"; zero rows give the empty panel.
            if (StateList == true)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = System.Windows.Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = System.Windows.Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = System.Windows.Visibility.Visible;
                    imageEmpty.Visibility = System.Windows.Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    registrosDataGrid.Visibility = System.Windows.Visibility.Collapsed;
                    txtRegistros.Visibility = System.Windows.Visibility.Collapsed;
                }                
            }
            else
            {
                // Listar already collapsed the grid and the count, so only the message panel and
                // the error image need to be shown.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = System.Windows.Visibility.Visible;
                imageError.Visibility = System.Windows.Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
