/*
 * Shows a filterable list of store materials in a borderless window, with a text search, a
 * category combo and a dependent subcategory combo. Every change to the filters goes through
 * Listar, which shows the loading panel and runs the shared BackgroundWorker. worker_DoWork builds
 * a StoreMaterialModel filter from the controls and asks IStoreMaterialRepository for the matching
 * rows. worker_RunWorkerCompleted then shows the grid with a row count, a no-data notice or an
 * error notice. Copied permission strings decide whether registering and editing are offered; both
 * of those actions close this window and open another form.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormListMaterialesView.xaml
    /// </summary>
    public partial class StoreFormListMaterialesView : Window
    {
        /// <summary>
        /// Win32 SendMessage from user32, used here only by the title-bar drag handler.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// True only when the last load returned a list; the completion handler uses it
        /// to choose between the grid and the notice panel.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy; the completion handler clears it and
        /// starts exactly one further load, so any number of keystrokes during a load collapse into
        /// a single reload.
        /// </summary>
        private bool ListarPendiente;
        private _MainModalView _viewModal = null;
        /// <summary>
        /// Local copies filled field by field in the constructor; when the caller passes null, the
        /// defaults of a new model remain and are forwarded to the register and edit forms.
        /// </summary>
        private MainModel myParametros = new MainModel();
        private PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// Each permission string is only acted on when it equals "Visible"; any other value, null
        /// included, hides the related control.
        /// </summary>
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IStoreMaterialRepository myRepository;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted only after StateList is
        /// true, so it is never dereferenced while a failed load leaves it stale.
        /// </summary>
        private ObservableCollection<StoreMaterialModel> _listar;

        /// <summary>
        /// A single worker serves every load; Listar starts it only when it is idle, so input that
        /// arrives during a load starts one more load when it ends.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public StoreFormListMaterialesView(MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new StoreMaterialRepository();

            titleVentana.Text = "Lista De Materiales, Herramientas y EPP";

            // Copies individual properties rather than keeping the caller's instance.
            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
                myParametros.ProyectoId = _myParametros.ProyectoId;
            }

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

            // Registrar y la columna Editar solo con el permiso en "Visible".
            btnRegister.Visibility = (PermissionRegistrar == "Visible") ? Visibility.Visible : Visibility.Collapsed;
            columnAcciones.Visibility = (PermissionEditar == "Visible") ? Visibility.Visible : Visibility.Collapsed;

            // The handlers must be attached before the first Listar call below, because that call
            // starts the worker.
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);


            // Categories are loaded before the first list, so the combo already has its items
            // while the initial unfiltered load runs.
            listarCategorias();
            Listar();
        }

        /// <summary>
        /// Sending WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as one on a
        /// caption bar, so the borderless window can be dragged from this panel.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        //listar las Categorias
        private void listarCategorias()
        {
            // ItemsSource is set to null first because WPF throws on Items.Clear while an
            // ItemsSource is bound; if the repository returns null the combo stays empty.
            comboCategoria.ItemsSource = null;
            comboCategoria.Items.Clear();
            comboCategoria.SelectedIndex = -1;

            ObservableCollection<StoreMaterialModel> lisTemp = myRepository.GetByCategorias();
            if (lisTemp != null) { comboCategoria.ItemsSource = lisTemp; }
        }


        //listar las Subcategoria
        private void listarSubCategorias(int categoria)
        {
            // The subcategories are looked up by the value currently selected in comboCategoria;
            // with no category selected the combo is left empty, which btnUpdate_Click relies on
            // after resetting the categories.
            comboSubCategoria.ItemsSource = null;
            comboSubCategoria.Items.Clear();
            comboSubCategoria.SelectedIndex = -1;

            if (comboCategoria.SelectedIndex > -1)
            {
                ObservableCollection<StoreMaterialModel> lisTemp = myRepository.GetBySubCategorias(int.Parse(comboCategoria.SelectedValue.ToString()));
                if (lisTemp != null) { comboSubCategoria.ItemsSource = lisTemp; }
            }
        }

        /// <summary>
        /// Escape runs the same close path as the exit button, passing null sender and arguments.
        /// </summary>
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

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // This window is closed before the register form opens, and that form receives the
            // same parameter and permission copies.
            this.Close();
            var frm = new StoreFormRegisterMaterialView(myParametros, myPermission);
            frm.Topmost = true;
            frm.Show();
        }

        private void btnEditar_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            StoreMaterialModel myMaterial = registrosDataGrid.SelectedItem as StoreMaterialModel;

            // Only rows with a positive MaterialId open the edit form.
            if (myMaterial.MaterialId > 0)
            {
                int id = myMaterial.MaterialId;

                var frm = new StoreFormEditMaterialView(id, myParametros, myPermission);
                frm.Topmost = true;
                frm.Show();
                // Topmost is set and cleared around Show so the new form comes to the front once
                // without staying above other windows.
                frm.Topmost = false;
                this.Close();
            }



        }

        /// <summary>
        /// Each key release starts or queues a load; loads requested while one runs are merged
        /// through ListarPendiente.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // After listarCategorias the category selection is -1, so listarSubCategorias leaves
            // the subcategory combo empty.
            listarCategorias();
            listarSubCategorias(0);

            // The selection change handlers act only for an index above -1, so these resets start
            // no load; the Listar call below is the single reload.
            txtBuscar.Text = "";
            comboSubCategoria.SelectedIndex = -1;
            comboCategoria.SelectedIndex = -1;
            Listar();
        }

        private void Listar()
        {
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            if (worker == null)
            {
                BackgroundWorker wor = new BackgroundWorker();
                wor.DoWork += new DoWorkEventHandler(worker_DoWork);
                wor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

                wor.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                // Both the constructor and every filter change end up here.
                worker.RunWorkerAsync();
            }
            else
            {
                // No second RunWorkerAsync is attempted on a busy worker; the request is only
                // remembered.
                ListarPendiente = true;
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body, the repository call included, runs on the UI thread through
            // Dispatcher.Invoke because it reads the text box and combo boxes; the worker thread
            // only waits for it.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Reset first so a thrown exception leaves it false and the completion handler
                    // shows the error notice.
                    StateList = false;

                    StoreMaterialModel filtro = new StoreMaterialModel();

                    // Filtro de texto
                    if (txtBuscar.Text.Length > 0)
                    {
                        // A text of only spaces still enters here and sets Search to an empty
                        // string after Trim.
                        filtro.Search = txtBuscar.Text.ToString().Trim();
                    }
                    // Filtro de categoría
                    if (comboCategoria.SelectedIndex > -1 &&
                        int.TryParse(comboCategoria.SelectedValue.ToString(), out int valor) &&
                        valor > 0)
                    {
                        // TryParse plus the positive check leave the filter unset for a
                        // non-numeric value or, for example, a selected value of "0".
                        filtro.CategoriaId = valor;
                    }

                    // Filtro de subcategoría
                    if (comboSubCategoria.SelectedIndex > -1 &&
                        int.TryParse(comboSubCategoria.SelectedValue.ToString(), out int valorSub) &&
                        valorSub > 0)
                    {
                        filtro.SubCategoriaId = valorSub;
                    }

                    // If this call throws, _listar keeps its earlier value but StateList stays
                    // false, so that value is not shown.
                    _listar = myRepository.GetByAllMaterial(filtro);
                    // An empty result still sets StateList, so the completion handler shows the
                    // no-data notice.
                    if (_listar != null) { StateList = true; }

                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // IsBusy is already false when this handler runs, so the Listar call below can restart
            // the same worker; the screen stays in its loading state until that load finishes.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            // Listar already collapsed the grid, count and notices, so the branches below only
            // reveal what applies.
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
                // Reached when the repository returned null or threw; in the latter case a message
                // box has already been shown.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }


        private void comboCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboCategoria.SelectedIndex > -1)
            {
                // Reloading the subcategories clears their selection to -1, which
                // comboSubCategoria_Change ignores, so a category change causes one load here with
                // no subcategory filter.
                listarSubCategorias(int.Parse(comboCategoria.SelectedValue.ToString()));
                Listar();
            }
        }

        private void comboSubCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // Changes to -1 from clearing or resetting are skipped, so only a real subcategory
            // choice reloads the list.
            if (comboSubCategoria.SelectedIndex > -1)
            { Listar(); }
        }
    }
}
