/*
 * Lists the records returned by GetByPendientesAll for one Acna between two typed dates, narrowed
 * by a search text, and can hand the same criteria to an export window. Nothing loads when the
 * window opens. Listar runs only once both date boxes have text; it shows the loading panel and
 * then starts the shared BackgroundWorker or queues a rerun. worker_DoWork builds a
 * DigitationFiltrarModel from IdAcna and the date texts and stores the query result in _listar and
 * StateList. worker_RunWorkerCompleted turns that result into the grid, an empty notice or an
 * error notice.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormListFiltrarPendientesView.xaml
    /// </summary>
    public partial class DigitationFormListFiltrarPendientesView : Window
    {
        /// <summary>
        /// Win32 SendMessage, used so the top panel can drag the window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private int IdAcna;
        private Boolean StateList;
        /// <summary>
        /// Set when Listar is called during a load; when the shared worker completes, it turns this
        /// flag into one rerun.
        /// </summary>
        private Boolean ListarPendiente;
        private String PermissionRegistrar;
        private String PermissionEditar;
        private String PermissionEliminar;
        private _MainModalView _viewModal = null;
        /// <summary>
        /// The window's own copy of the caller's permissions, also passed to the export window.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private IDigitationFiltrarRepository myRepository;
        readonly BackgroundWorker worker = new BackgroundWorker();
        private ObservableCollection<DigitationFiltrarModel> _listar;
        public DigitationFormListFiltrarPendientesView(int _idAcna, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new DigitationFiltrarRepository();
            IdAcna = _idAcna;

            titleVentana.Text = "Suministros Pendientes";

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
            // Export is shown only when the register permission is exactly "Visible"; any other
            // value, including null, hides it.
            btnExportar.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;

            worker.DoWork += worker_DoWork;
            // No load starts here; the grid stays empty until dates are entered and Listar runs.
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Hands the drag to the system as a press on the title bar.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnSalir_Click(null, null);
            }
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            // Both date boxes must have text; the dates are passed on as typed, with no format
            // check here.
            if (txtFechaDesde.Text == string.Empty || txtFechaHasta.Text == string.Empty)
            {
                MessageBox.Show("rango de fechas no válido");
                return;
            }

            // This window closes before the export window opens with the Acna, permission copy,
            // both dates and search text.
            this.Close();
            string pBuscar = txtBuscar.Text;
            DigitationFormExport2FiltrarPendientesView wind = new DigitationFormExport2FiltrarPendientesView(IdAcna, myPermission, 
                txtFechaDesde.Text, txtFechaHasta.Text, pBuscar);
            wind.Topmost = true;
            // Topmost is cleared before Show, so the export window opens with normal stacking.
            wind.Topmost = false;
            wind.Show();
            return;
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // With either date box empty, every key release shows the empty-date message instead
            // of loading.
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // The checks come before any panel change, so a rejected call leaves the previous
            // result on screen.
            if (txtFechaDesde.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fecha Desde está vacío");
                return;
            }
            if (txtFechaHasta.Text.Length == 0)
            {
                MessageBox.Show("Campo de Fecha Hasta está vacío");
                return;
            }

            this.panelLoading.Visibility = Visibility.Visible;
            this.panelMessage.Visibility = Visibility.Collapsed;
            this.imageEmpty.Visibility = Visibility.Collapsed;
            this.imageError.Visibility = Visibility.Collapsed;
            this.registrosDataGrid.Visibility = Visibility.Collapsed;
            this.txtRegistros.Visibility = Visibility.Collapsed;
            if (worker == null)
            {
                var workerc = new BackgroundWorker();
                workerc.DoWork += worker_DoWork;
                workerc.RunWorkerCompleted += worker_RunWorkerCompleted;
                workerc.RunWorkerAsync();
                
            }
            else if (!worker.IsBusy)
            {
                // A request made while a load runs is queued; that load's completion handler
                // then starts one more load instead of replacing the loading panel.
                worker.RunWorkerAsync();
            }
            else
            {
                // Several calls during one load still produce only one rerun.
                ListarPendiente = true;
            }
            
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread through the dispatcher so the text boxes can be read directly;
            // the window does not respond while the query runs.
            this.Dispatcher.Invoke(() => {
                try
                {                    
                    String valueTxt = this.txtBuscar.Text;
                    StateList = false;

                    DigitationFiltrarModel myModelFiltrar = new DigitationFiltrarModel();
                    myModelFiltrar.Acna = this.IdAcna;
                    // The dates go into the model as raw text from the boxes.
                    myModelFiltrar.FechaDesde = this.txtFechaDesde.Text;
                    myModelFiltrar.FechaHasta = this.txtFechaHasta.Text;

                    _listar = myRepository.GetByPendientesAll(valueTxt, myModelFiltrar);
                    // A count is never negative, so this holds whenever a list comes back.
                    if (!(_listar.Count < 0))
                    {
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    // StateList is still false after this message, so the error notice follows.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a completion of the field worker triggers the rerun, which restarts it directly
            // instead of going through Listar, so the dates are not checked again and the loading
            // panel stays up from the earlier call.
            if (ListarPendiente && sender == worker)
            {
                ListarPendiente = false;
                worker.RunWorkerAsync();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    // For example, 5 rows gives "5 Registros pendientes".
                    txtRegistros.Text = _listar.Count.ToString() + " Registros pendientes";
                }
                else
                {
                    // With zero rows, the empty notice shows and the grid and count are hidden.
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
                // On failure the error notice shows; the grid and count stay collapsed from
                // Listar.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
