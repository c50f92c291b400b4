/*
 * Shows a filterable list of store transactions for one project in a WPF window with a custom
 * title bar. The constructor copies the caller's ids and permissions, presets the date boxes and
 * combos, fills the technician combo, wires the background worker and runs a first search.
 * Category, subcategory, material and movement changes cascade through the dependent combos and
 * call ListarTecnicos, which rebuilds the shared parametros object from the current controls. A
 * search validates the dates and starts the worker, whose query result and StateList flag decide
 * whether the completion handler shows the grid, an empty message or an error message.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;
using System.Globalization;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormListTransaccionView.xaml
    /// </summary>
    public partial class StoreFormListTransaccionView : Window
    {
        /// <summary>
        /// Ids copied from the MainModel in the constructor; IdProyecto is the one sent with every
        /// query.
        /// </summary>
        private int IdCliente, IdProyecto, IdUser, IdAcna;
        /// <summary>
        /// Set by worker_DoWork and read by worker_RunWorkerCompleted; it is true when the query
        /// finished without an exception, even if it returned no rows.
        /// </summary>
        private bool StateList;
        private string PermissionRegistrar, PermissionEditar, PermissionEliminar;
        /// <summary>
        /// Replaced with a fresh StoreHomeRepository on every worker run.
        /// </summary>
        private IStoreHomeRepository myRepository;
        private IStoreMaterialRepository myRepositoryMaterial;
        [DllImport("user32.dll")]// PARA ARRASTRAR LA VENTANA.
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        private _MainModalView _viewModal = null;
        /// <summary>
        /// Result of the last transaction query, read by the completion handler to pick the grid or
        /// the empty message.
        /// </summary>
        private ObservableCollection<StoreHomeModel> _listar;
        /// <summary>
        /// Keeps the default PermissionModel values when the constructor receives null permissions.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// One filter object shared by ListarTecnicos, the search button, the technician combo and
        /// the worker, so each writer overwrites fields the others read later.
        /// </summary>
        private StoreHomeModel parametros = new StoreHomeModel();
        /// <summary>
        /// One readonly worker reused for every search; its handlers are attached once in the
        /// constructor.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Setup order matters: the movement combo gets a selection before ListarTecnicos reads its
        /// SelectedItem, and the worker handlers are attached before the first search starts the
        /// worker.
        /// </summary>
        public StoreFormListTransaccionView(MainModel parametro, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new StoreHomeRepository(); myRepositoryMaterial = new StoreMaterialRepository();
            IdUser = parametro.UserId;
            IdAcna = parametro.AcnaId;
            IdCliente = parametro.ClienteId;
            IdProyecto = parametro.ProyectoId;
            Console.WriteLine("IdProyecto en transaacion " + IdProyecto.ToString());

            titleVentana.Text = "Transacciones";
            // With null permissions, only the defaults of the new PermissionModel reach the three
            // permission fields.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            /*******PERMISOS************/
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;
            /*******CARGAR FECHAS DE LOS PICKERDATA************/
            txtFechaDesde.Text = DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            txtFechaHasta.Text = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            /*******CARGAR COMBOS************/
            comboMovimiento.Items.Add("Todos");
            comboMovimiento.Items.Add("Ingreso");
            comboMovimiento.Items.Add("Salida");
            comboMovimiento.Items.Add("Reingreso");
            comboMovimiento.SelectedIndex = 0;
            var listCategoria = myRepositoryMaterial.GetByCategorias();
            if (listCategoria != null)
            {
                comboCategoria.ItemsSource = listCategoria;
                comboCategoria.SelectedIndex = -1;
            }
            ListarTecnicos();
            worker.DoWork += worker_DoWork; worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // Runs the initial search with null arguments, the same path the search button takes.
            btnSearch_Click(null, null);
        }
        /**---BARRA SUPERIOR PERSONALIZADA PARA ARRASTRAR, MINIMIZAR Y CERRAR LA VENTANA---**/
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows handle the press as a
            // title-bar press, so the borderless window can be dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(Object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the exit handler, so it closes the same things the exit button
                // does.
                btnSalir_Click(null, null);
            }
        }
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // Calls close on the instance returned by _MainModalView.GetViewModal before closing
            // this window itself.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }
        private void ListarTecnicos()
        {
            // The technician list is cleared first, so it stays empty if the query returns null or
            // no rows.
            comboTecnico.ItemsSource = null; comboTecnico.SelectedIndex = -1;
            // Resets each filter to an empty string or -1 before reading the controls, so a filter
            // no longer selected does not carry over from an earlier call.
            parametros.FechaDesde = String.Empty; parametros.FechaHasta = String.Empty;
            parametros.CategoriaId = -1; parametros.SubCategoriaId = -1; parametros.MaterialId = -1; parametros.TipoMovimiento = String.Empty;
            /**FECHA**/
            if (DateTime.TryParseExact(txtFechaDesde.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaDesde) &&
                DateTime.TryParseExact(txtFechaHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaHasta))
            {
                // A reversed range is swapped rather than rejected; for example, Desde the 20th
                // and Hasta the 5th become a range from the 5th to the 20th.
                if (fechaDesde > fechaHasta)
                {
                    DateTime temp = fechaHasta;
                    fechaHasta = fechaDesde;
                    fechaDesde = temp;
                }

                // The dates are sent to the repository as yyyy-MM-dd, not in the dd/MM/yyyy form
                // typed in the boxes.
                parametros.FechaDesde = fechaDesde.ToString("yyyy-MM-dd");
                parametros.FechaHasta = fechaHasta.ToString("yyyy-MM-dd");
            }
            /**CATEGORIAS**/
            if (comboCategoria.SelectedValue != null && int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId))
            {
                parametros.CategoriaId = categoriaId;
            }
            /**SUB-CATEGORIAS**/
            if (comboSubCategoria.SelectedValue != null && int.TryParse(comboSubCategoria.SelectedValue.ToString(), out int subCategoriaId))
            {
                parametros.SubCategoriaId = subCategoriaId;
            }
            /**MATERIALES**/
            if (comboMaterial.SelectedValue != null && int.TryParse(comboMaterial.SelectedValue.ToString(), out int materialId))
            {
                parametros.MaterialId = materialId;
                Console.WriteLine("parametros.MaterialId " + parametros.MaterialId.ToString());
            }
            /**MOVIMIENTO**/
            if (comboMovimiento.SelectedIndex != 0)
            {
                parametros.TipoMovimiento = comboMovimiento.SelectedItem.ToString();
                Console.WriteLine(parametros.TipoMovimiento);
            }
            /****TECNICO****/
            parametros.ProyectoId = IdProyecto;
            // The technician query uses every filter gathered above, including the project.
            var listTecnico = myRepository.GetByTecnicos(parametros);
            if (listTecnico != null && listTecnico.Any())
            {
                comboTecnico.ItemsSource = listTecnico;
                comboTecnico.SelectedIndex = -1;
            }

            parametros.TipoMovimiento = comboMovimiento.SelectedItem.ToString();
        }

        /// <summary>
        /// Loads subcategories for the chosen category. Any change that leaves no parseable
        /// category id shows a warning, yet the material combo is still cleared and the technicians
        /// are still re-listed.
        /// </summary>
        private void comboCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboCategoria.SelectedValue != null && int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId))
            {
                var listSubCategoria = myRepositoryMaterial.GetBySubCategorias(categoriaId);
                if (listSubCategoria != null)
                {
                    comboSubCategoria.ItemsSource = listSubCategoria;
                    comboSubCategoria.SelectedIndex = -1;
                }
                else
                {
                    // ItemsSource is nulled before Items.Clear because a WPF ItemsControl does not
                    // allow Items to be modified while ItemsSource is set.
                    comboSubCategoria.ItemsSource = null; comboSubCategoria.Items.Clear(); comboSubCategoria.SelectedIndex = -1;
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecciona una categoría válida.");
            }
            // Materials depend on the subcategory, so any category change empties them.
            comboMaterial.ItemsSource = null; comboMaterial.Items.Clear(); comboMaterial.SelectedIndex = -1;

            ListarTecnicos();
        }

        private void comboSubCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // Clearing materials first means a failed or empty lookup leaves the material combo
            // empty.
            comboMaterial.ItemsSource = null; comboMaterial.Items.Clear(); comboMaterial.SelectedIndex = -1;
            if (comboSubCategoria.SelectedValue != null && int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId) &&
                int.TryParse(comboSubCategoria.SelectedValue.ToString(), out int subCategoriaId))
            {
                var param = new StoreMaterialModel();
                // Materials are filtered by project, category and subcategory together.
                param.ProyectoId = IdProyecto; param.CategoriaId = categoriaId; param.SubCategoriaId = subCategoriaId;
                var listMaterial = myRepository.GetByMaterial(param);
                if (listMaterial != null && listMaterial.Any())
                {
                    comboMaterial.ItemsSource = listMaterial;
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecciona una Subcategoría válida.");
            }
            ListarTecnicos();
        }
        /// <summary>
        /// Checks both date boxes in order and stops at the first empty or unparseable one with a
        /// message. Only the dates and project are written here; the other filters stay as
        /// ListarTecnicos last set them.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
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
            // The same reversed-range swap as in ListarTecnicos, written as a tuple swap.
            if (fechaDesde > fechaHasta)
            {
                (fechaHasta, fechaDesde) = (fechaDesde, fechaHasta);
            }
            parametros.FechaDesde = fechaDesde.ToString("yyyy-MM-dd");
            parametros.FechaHasta = fechaHasta.ToString("yyyy-MM-dd");

            parametros.ProyectoId = IdProyecto;
            Listar();
        }
        /**-LISTAR-**/
        private void Listar()
        {
            // Every result view is hidden and the loading panel shown until the completion handler
            // decides which view to reveal.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageEmpty.Visibility = Visibility.Hidden;
            imageError.Visibility = Visibility.Hidden;
            registrosDataGrid.Visibility = Visibility.Hidden;
            txtRegistros.Visibility = Visibility.Hidden;
            if (worker == null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            else
            {
                // A search requested while a query is still running is ignored, not queued.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }
        /**-BACKGROUNDWORKER-**/
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke because it reads the
            // technician combo, so the background thread only waits for it.
            Dispatcher.Invoke(() =>
            {
                StateList = false;
                try
                {
                    myRepository = new StoreHomeRepository();
                    // With no technician selected, parametros keeps whatever PersonalId it already
                    // held.
                    if (comboTecnico.SelectedValue != null && int.TryParse(comboTecnico.SelectedValue.ToString(), out int personalId))
                    {
                        parametros.PersonalId = personalId;
                    }
                    _listar = myRepository.GetByTransaccionesAlmacen(parametros);
                    // If the repository returns null, Any throws and the catch leaves StateList
                    // false; otherwise StateList ends up true whatever the row count, and
                    // emptiness is handled on completion.
                    StateList = _listar.Any();
                    StateList = true;
                }
                catch (Exception ex)
                {
                    // On failure the user sees a message box here, and the completion handler then
                    // shows the error panel.
                    Console.WriteLine("Error al listar los datos: " + ex.Message);
                    MessageBox.Show("Hubo un problema al listar los datos. Por favor, intente nuevamente.", "Error");
                }
            });
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The loading panel is hidden in every outcome.
            panelLoading.Visibility = Visibility.Hidden;
            if (StateList)
            {
                // Only a successful query with rows shows the grid and the row count, for example
                // "12 Registros Cargados".
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    // The grid's ItemsSource binds to its DataContext.
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    // Successful query with zero rows: shows the empty image and message instead
                    // of the grid.
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    registrosDataGrid.Visibility = Visibility.Hidden;
                    txtRegistros.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Failed query: the grid and count were already hidden by Listar, so only the
                // error panel appears.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
        private void txtFecha_LostFocus(object sender, RoutedEventArgs e)
        {

            // Only the Hasta box is checked here; an unparseable value is replaced with today's
            // date, while the Desde box is left for the search validation.
            if (!DateTime.TryParseExact(txtFechaHasta.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime fechaHasta))
            {
                txtFechaHasta.Text = DateTime.Today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }
        /// <summary>
        /// Movement and material changes re-list the technicians so the combo matches the new
        /// filters.
        /// </summary>
        private void comboMovimiento_Change(object sender, SelectionChangedEventArgs e)
        {
            ListarTecnicos();
        }
        private void comboMaterial_Change(object sender, SelectionChangedEventArgs e)
        {
            ListarTecnicos();
        }
        /// <summary>
        /// Keeps PersonalId in step with the technician combo, using -1 when nothing parseable is
        /// selected.
        /// </summary>
        private void comboInspector_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboTecnico.SelectedValue != null && int.TryParse(comboTecnico.SelectedValue.ToString(), out int personalId))
            {
                parametros.PersonalId = personalId;
            }
            else
            {
                parametros.PersonalId = -1;
            }
        }
    }
}
