/*
 * Shows a filterable list of material series for one client and project. The constructor fills the
 * material and technician combos synchronously and defers the first load to the Loaded event.
 * After that, every filter control (the search and transaction boxes, the radio buttons, both
 * combos and the refresh button) calls ListarAsync. ListarAsync turns the current control values
 * into a StoreMaterialSerieModel with BuildFilter, queries the repository on a thread-pool thread,
 * and switches the window between loading, data, empty and error states. The _listarVersion
 * counter lets a newer load make the results of overlapping older loads be discarded.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormListSeriesView.xaml
    /// </summary>
    /// 
    public partial class StoreFormListSeriesView : Window
    {
        /// <summary>
        /// Win32 SendMessage import, used here by the caption-bar drag handler to pass a left click
        /// on to the system.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        int IdUser;
        int IdAcna;
        int IdCliente;
        int IdProyecto;
        IStoreMaterialSerieRepository myRepository;
        System.Collections.ObjectModel.ObservableCollection<StoreMaterialSerieModel> _listar;
        /// <summary>
        /// Incremented at the start of each ListarAsync call; a load whose captured value no longer
        /// matches was overtaken by a newer one and leaves the view untouched.
        /// </summary>
        private int _listarVersion;
        private _MainModalView _viewModal = null;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        /// <summary>
        /// Local copy of the caller's permissions, and also the object handed to the import window
        /// by btnRegister_Click.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        public StoreFormListSeriesView(MainModel parametros, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new StoreMaterialSerieRepository();

            IdUser = parametros.UserId;
            IdAcna = parametros.AcnaId;
            IdCliente = parametros.ClienteId;
            IdProyecto = parametros.ProyectoId;

            titleVentana.Text = "Lista De Series";

            //ASIGNAR LOS PERMISOS
            if (_myPermission != null)
            {
                // Values are copied field by field, so later property changes on the caller's
                // object do not reach this window.
                this.myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                this.myPermission.PermissionEditar = _myPermission.PermissionEditar;
                this.myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                this.myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            this.PermissionRegistrar = this.myPermission.PermissionRegistrar;
            this.PermissionEditar = this.myPermission.PermissionEditar;
            this.PermissionEliminar = this.myPermission.PermissionEliminar;

            // Only the exact string "Visible" shows the register button; any other value,
            // including null, collapses it.
            btnRegister.Visibility = (this.myPermission.PermissionRegistrar == "Visible") ? Visibility.Visible : Visibility.Collapsed;

            // Both combos are filled on the UI thread before the window is shown: materials by
            // project id, technicians by client id.
            listarMateriales();
            listarInspector();

            // The first load waits for Loaded, so the constructor returns without waiting for the
            // query.
            this.Loaded += async (_, __) => await ListarAsync();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Reporting a press on the caption lets the system run its normal window drag from the
            // custom control bar.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void listarInspector()
        {
            // A null result leaves whatever items the combo already had, which matters when the
            // refresh button calls this again.
            var response = myRepository.GetByTecnico(IdCliente);
            if (response != null)
            {
                comboTecnico.ItemsSource = response;
                // No technician selected; BuildFilter turns this into PersonalId -1.
                comboTecnico.SelectedIndex = -1;
            }
        }

        private void listarMateriales()
        {
            var response = myRepository.GetByMateriales(IdProyecto);
            if (response != null)
            {
                comboMaterial.ItemsSource = response;
                comboMaterial.SelectedIndex = -1;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the exit path with null arguments, which that handler does not
                // read.
                btnSalir_Click(null, null);
            }

        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal view is fetched and closed before this window itself closes.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        // ---------- Filtro a partir de controles ----------
        private StoreMaterialSerieModel BuildFilter()
        {
            // Client and project always come from the constructor; Search is trimmed, and a null
            // Text gives a null Search rather than an exception.
            var f = new StoreMaterialSerieModel
            {
                ClienteId = IdCliente,
                ProyectoId = IdProyecto,
                Search = txtSearch.Text?.Trim()
            };

            // Estado desde RadioButtons
            if (rdbFilterTodo.IsChecked == true) f.Estado = string.Empty;
            // The radio buttons share one group, so at most one of these assignments applies. The
            // codes are 0 free and 1 used.
            if (rdbFilterLibres.IsChecked == true) f.Estado = "0";
            if (rdbFilterUtilizados.IsChecked == true) f.Estado = "1";
            // Instalados: series con registro de producción (filtro Instalado del repositorio).
            if (rdbFilterInstalados.IsChecked == true) f.Instalado = "1";

            // Combos (nullable-safe)
            if (comboMaterial.SelectedIndex > -1 && comboMaterial.SelectedValue != null)
                f.AlmacenId = (int)comboMaterial.SelectedValue;
            else f.AlmacenId = -1;

            // -1 marks each unset numeric filter. Non-numeric text such as "12a" also gives -1
            // instead of an error, while " 15 " parses to 15 because int.TryParse accepts
            // surrounding whitespace.
            if (!string.IsNullOrWhiteSpace(txtTransaccion.Text) && int.TryParse(txtTransaccion.Text, out var idX))
                f.TransaccionId = idX;
            else
                f.TransaccionId = -1;

            // The unboxing cast requires SelectedValue to hold an int; no selection gives -1,
            // meaning no technician filter.
            if (comboTecnico.SelectedIndex > -1 && comboTecnico.SelectedValue != null)
                f.PersonalId = (int)comboTecnico.SelectedValue;
            else f.PersonalId = -1;

            return f;
        }


        private async Task ListarAsync()
        {
            // Example: two quick key presses start loads 1 and 2. If load 1 finishes last, its
            // version 1 differs from _listarVersion 2, so it returns without touching the grid.
            var version = ++_listarVersion;
            SetLoadingView();

            try
            {
                var filtro = BuildFilter();

                // Only the repository call goes to the thread pool. BuildFilter reads controls, so
                // it runs first on the UI thread.
                var resultado = await Task.Run(() => myRepository.GetByAll(filtro));
                // Only the most recent load updates the grid.
                if (version != _listarVersion) return;
                _listar = resultado;
                if (_listar != null && _listar.Count > 0)
                {
                    SetDataView();
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    // A null result and an empty collection both show the empty view.
                    SetEmptyView();
                }

            }
            catch (Exception ex)
            {
                // A failure from a load that was already overtaken is ignored too, so an old error
                // cannot cover newer data.
                if (version != _listarVersion) return;
                SetErrorView(ex.Message);
            }
        }

        

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // This window closes first, and the import window gets a fresh MainModel with the same
            // ids plus the same permission copy.
            Close();

            MainModel myParametros = new MainModel
            {
                UserId = this.IdUser,
                AcnaId = this.IdAcna,
                ClienteId = this.IdCliente,
                ProyectoId = this.IdProyecto,
                Modal = 1
            };

            var window = new StoreFormListSerieImportView(myParametros, myPermission);
            window.Show();


        }

        /// <summary>
        /// Every key release starts a new load, including navigation keys; the version counter
        /// keeps only the last result.
        /// </summary>
        private async void txtSearch_Keyup(object sender, System.Windows.Input.KeyEventArgs e)
        {
            await ListarAsync();
        }
        private async void txtTransaccion_Keyup(object sender, System.Windows.Input.KeyEventArgs e)
        {
            await ListarAsync();
        }
        private async void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Refresh reloads technicians but not materials, then resets every filter. Setting the
            // combos to -1 can raise their SelectionChanged handlers, each starting its own load;
            // the final ListarAsync gets the highest version, so its result is the one kept.
            listarInspector();
            txtSearch.Text = string.Empty;
            txtTransaccion.Text = string.Empty;
            comboTecnico.SelectedIndex = -1;
            comboMaterial.SelectedIndex = -1;
            rdbFilterTodo.IsChecked = true;
            await ListarAsync();
        }
        private async void btnRdioButton_Click(object sender, RoutedEventArgs e)
        {
            await ListarAsync();
        }
        private async void comboMaterial_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            await ListarAsync();
        }
        private async void comboInspector_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            await ListarAsync();
        }

        /// <summary>
        /// Each state setter assigns all six elements, so exactly one state shows and the previous
        /// one needs no cleanup.
        /// </summary>
        private void SetLoadingView()
        {
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;
        }

        private void SetDataView()
        {
            panelLoading.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Visible;
            txtRegistros.Visibility = Visibility.Visible;
        }

        private void SetEmptyView()
        {
            panelLoading.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;
            imageEmpty.Visibility = Visibility.Visible;
            imageError.Visibility = Visibility.Collapsed;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            State.Text = "Sin Datos!";
            Message.Text = "No se encontraron datos para mostrar.";
        }

        private void SetErrorView(string message)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Visible;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            State.Text = "Lo sentimos!";
            // A blank exception message falls back to the generic text.
            Message.Text = string.IsNullOrWhiteSpace(message)
                ? "Se tuvo problemas para mostrar los datos solicitados."
                : message;
        }
    }
}
