/*
 * Lists material-settlement rows for a date range and an optional technician, and passes the
 * current filter on to the export window. The constructor reads the client and project ids, copies
 * the permissions, sets the range to yesterday through today, fills the technician combo, wires
 * the BackgroundWorker and runs a first search. btnSearch_Click checks the dates and writes them
 * into parametros, then Listar shows the loading panel and starts the worker. Its DoWork calls the
 * repository through the Dispatcher, and RunWorkerCompleted shows the grid, the empty panel or the
 * error panel depending on StateList and the row count.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormListLiquidacionMaterialesView.xaml
    /// </summary>
    public partial class StoreFormListLiquidacionMaterialesView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// IdCliente and IdProyecto are copied into every query below; all four come from the
        /// MainModel passed to the constructor.
        /// </summary>
        private int IdCliente, IdProyecto, IdUser, IdAcna;
        /// <summary>
        /// Set to true by worker_DoWork only when the repository returns a list;
        /// worker_RunWorkerCompleted uses it to choose between showing the results and showing the
        /// error panel.
        /// </summary>
        private bool StateList = false;
        private string PermissionRegistrar, PermissionEditar, PermissionEliminar;

        /// <summary>
        /// The last validated search filter. btnExportar_Click hands this object to the export
        /// window, so the export follows the last search, not any later edits in the date boxes.
        /// </summary>
        private StoreLiquidacionMaterialesModel parametros = new StoreLiquidacionMaterialesModel();

        private IStoreLiquidacionMaterialesRepository myRepository;
        private ObservableCollection<StoreLiquidacionMaterialesModel> _listar;

        /// <summary>
        /// Wired once in the constructor and reused by every call to Listar.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();

        private _MainModalView _viewModal = null;
        private PermissionModel myPermission = new PermissionModel();

        public StoreFormListLiquidacionMaterialesView(MainModel parametro, PermissionModel _myPermission)
        {
            InitializeComponent();
            // Created before listarTecnico is called further down, because that method uses this
            // field.
            myRepository = new StoreLiquidacionMaterialesRepository();
            IdUser = parametro.UserId;
            IdAcna = parametro.AcnaId;
            IdCliente = parametro.ClienteId;
            IdProyecto = parametro.ProyectoId;
            titleVentana.Text = "Liquidación de materiales";

            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            this.PermissionRegistrar = myPermission.PermissionRegistrar;
            this.PermissionEditar = myPermission.PermissionEditar;
            this.PermissionEliminar = myPermission.PermissionEliminar;

            // Both dates use the dd/MM/yyyy invariant format, the same one btnSearch_Click and
            // listarTecnico parse with.
            txtFechaDesde.Text = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            txtFechaHasta.Text = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            // Fills the combo and leaves nothing selected, so the first search below is made with
            // PersonalId -1.
            listarTecnico();

            // Handlers are attached before the first search so that its completion is handled.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            btnSearch_Click(null, null);
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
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
            this.Close();
        }        

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Each date is checked for blank text and then for an exact dd/MM/yyyy match; the
            // first failure shows its message and stops the search.
            if (string.IsNullOrWhiteSpace(txtFechaDesde.Text))
            {
                MessageBox.Show("El campo de Fecha Desde no puede estar vacío.");
                return;
            }
            if (!DateTime.TryParseExact(txtFechaDesde.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaDesde))
            {
                MessageBox.Show("Fecha Desde: Seleccione una fecha en formato dd/MM/yyyy.");
                return;
            }

            if (string.IsNullOrWhiteSpace(txtFechaHasta.Text))
            {
                MessageBox.Show("El campo de Fecha Hasta no puede estar vacío.");
                return;
            }
            if (!DateTime.TryParseExact(txtFechaHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaHasta))
            {
                MessageBox.Show("Fecha Hasta: Seleccione una fecha en formato dd/MM/yyyy.");
                return;
            }

            // A reversed range is swapped rather than refused: a From date later than the To date
            // becomes the end of the range.
            if (fechaDesde > fechaHasta)
            {
                var temp = fechaDesde;
                fechaDesde = fechaHasta;
                fechaHasta = temp;
            }

            // The parsed dates are written back with DateTime.ToString(), which uses the current
            // culture's format, not dd/MM/yyyy.
            parametros.FechaDesde = fechaDesde.ToString();
            parametros.FechaHasta = fechaHasta.ToString();
            parametros.ClienteId = IdCliente;
            parametros.ProyectoId = IdProyecto;
            // -1 stands for no technician chosen; otherwise the combo's SelectedValue is cast to
            // int.
            parametros.PersonalId = comboTecnico.SelectedIndex > -1 ? (int)comboTecnico.SelectedValue : -1;
            Listar();
        }

        private void Listar()
        {
            // Resets the view to the loading state; worker_RunWorkerCompleted decides what to show
            // afterwards.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            if (worker == null)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += this.worker_DoWork;
                worker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body is invoked on the UI thread, so the repository call and any message box run
            // there while the worker thread waits.
            this.Dispatcher.Invoke(() =>
            {
                // Reset before each load, so a failed call leaves it false and the completed
                // handler shows the error panel.
                StateList = false;

                try
                {
                    myRepository = new StoreLiquidacionMaterialesRepository();
                    _listar = myRepository.LiquidacionMaterial(parametros);
                    // A null result counts as a failure, while an empty list counts as success
                    // with no data.
                    StateList = _listar != null;
                }
                catch (Exception ex)
                {
                    // The exception is logged and shown here and is not rethrown, so StateList
                    // stays false.
                    Console.WriteLine("Error al listar los datos: " + ex.Message);
                    MessageBox.Show("Hubo un problema al listar los datos. Por favor, intente nuevamente.", "Error");
                }
            });
        }

        /// <summary>
        /// Picks one of three outcomes: rows found shows the grid and its count, an empty list
        /// shows the no-data panel, and a failure shows the error panel.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;

            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    // For example, 12 rows give the text "12 Registros Cargados".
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
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }

        /// <summary>
        /// Only checks that both date boxes have text; the export uses the filter saved by the last
        /// successful search.
        /// </summary>
        private void btnExportar_Click(object sender, RoutedEventArgs e)
        {
            if (txtFechaDesde.Text == string.Empty || txtFechaHasta.Text == string.Empty)
            {
                MessageBox.Show("rango de fechas no válido");
                return;
            }
            
            // This window is closed before the export window is created and shown, so only the
            // export window stays open.
            Close();
            StoreFormExport2FiltrarLiquidacionView modal = new StoreFormExport2FiltrarLiquidacionView(parametros, myPermission);
            modal.Topmost = true;
            modal.Topmost = false;
            modal.Show();
        }

        /// <summary>
        /// Reloads the technicians when a date box loses focus, so the combo matches the range;
        /// this also clears the current selection.
        /// </summary>
        private void txtFecha_LostFocus(object sender, RoutedEventArgs e)
        {
            listarTecnico();
        }

        /// <summary>
        /// Checks and swaps the dates the same way btnSearch_Click does, then asks the repository
        /// for the technicians in that range for this client and project. When the result is null,
        /// the combo keeps its previous items.
        /// </summary>
        private void listarTecnico()
        {
            StoreLiquidacionMaterialesModel _data = new StoreLiquidacionMaterialesModel();
            if (string.IsNullOrWhiteSpace(txtFechaDesde.Text))
            {
                MessageBox.Show("El campo de Fecha Desde no puede estar vacío.");
                return;
            }
            if (!DateTime.TryParseExact(txtFechaDesde.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaDesde))
            {
                MessageBox.Show("Fecha Desde: Seleccione una fecha en formato dd/MM/yyyy.");
                return;
            }

            if (string.IsNullOrWhiteSpace(txtFechaHasta.Text))
            {
                MessageBox.Show("El campo de Fecha Hasta no puede estar vacío.");
                return;
            }
            if (!DateTime.TryParseExact(txtFechaHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaHasta))
            {
                MessageBox.Show("Fecha Hasta: Seleccione una fecha en formato dd/MM/yyyy.");
                return;
            }

            if (fechaDesde > fechaHasta)
            {
                var temp = fechaDesde;
                fechaDesde = fechaHasta;
                fechaHasta = temp;
            }
            StoreLiquidacionMaterialesModel parametrosTecnico = new StoreLiquidacionMaterialesModel
            {
                FechaDesde = fechaDesde.ToString(),
                FechaHasta = fechaHasta.ToString(),
                ClienteId = IdCliente,
                ProyectoId = IdProyecto,
            };

            ObservableCollection<StoreLiquidacionMaterialesModel> data = myRepository.GetByTecnico(parametrosTecnico);
            if (data != null)
            {
                comboTecnico.ItemsSource = data;
                // Clearing the selection means the next search covers every technician (PersonalId
                // -1) until one is picked.
                comboTecnico.SelectedIndex = -1;
            }
        }
    }
}
