/*
 * Lists configuration records in a data grid, filtered by a search box and an active/inactive
 * radio choice, and opens modal forms to register, edit, delete or inspect them. Listar reads the
 * filter controls, queries the repository and binds the result. btnUpDate_Click wraps Listar and
 * switches the panels between the empty-state message and the grid. Each dialog handler first
 * shows the MainView returned by MainView.GetViewModal, then blocks on ShowDialog. Once the dialog
 * closes, the handler reloads the list so changes made there appear.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views
{
    public partial class ConfigurationHomeView : UserControl
    {
        /// <summary>
        /// Created in the constructor; Listar calls GetByAll on it for every reload.
        /// </summary>
        private IConfigurationHomeRepository myRepository;
        private MainView _viewModal = null!;
        /// <summary>
        /// Holds the latest query result and is also the grid's ItemsSource. Its Count decides
        /// whether the grid or the empty message is shown.
        /// </summary>
        private ObservableCollection<ConfigurationHomeModel> _listar;
        public ConfigurationHomeView()
        {
            // InitializeComponent and the repository must exist before the initial reload below,
            // because Listar reads txtSearch and the radio buttons and queries myRepository.
            InitializeComponent();
            myRepository = new ConfigurationHomeRepository();
            // Carga la lista al abrir, como PersonalHomeView.
            btnUpDate_Click(null!, null!);
        }
        private void btnRegisterUsuario_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            Configuration.ConfigurationFormRegisterUsuarioView _frm = new();
            _frm.Topmost = true; _frm.Topmost = false;
            _frm.ShowDialog();
            btnUpDate_Click(null!, null!);
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationHomeModel _module = registrosDataGrid.SelectedItem as ConfigurationHomeModel;
            // Only a selected row with a positive Id opens the edit form, which receives that Id;
            // any other selection does nothing.
            if (_module.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();
                int _id = _module.Id;
                Configuration.ConfigurationFormEditUsuarioView _frm = new(_id);
                _frm.Topmost = true; _frm.Topmost = false;
                _frm.ShowDialog();
                btnUpDate_Click(null!, null!);
            }
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationHomeModel _module = registrosDataGrid.SelectedItem as ConfigurationHomeModel;
            if (_module.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();
                int _id = _module.Id;
                Configuration.ConfigurationFormDeleteUsuarioView _frm = new(_id);
                _frm.Topmost = true; _frm.Topmost = false;
                _frm.ShowDialog();
                btnUpDate_Click(null!, null!);
            }
        }
        private void btnUpDate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
            // The controls start in the empty state, and the block below overrides it when rows
            // come back. Example: 0 rows leaves the message and empty image visible, while 3 rows
            // shows the grid and the total.
            State.Text = "Sin Datos!";
            Message.Text = "No se encontraron datos para mostrar.";
            panelInicio.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;
            imageEmpty.Visibility = Visibility.Visible;
            imageError.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Collapsed;
            registrosTotal.Visibility = Visibility.Collapsed;
            if (_listar.Count > 0)
            {
                panelInicio.Visibility = Visibility.Collapsed;
                panelMessage.Visibility = Visibility.Collapsed;
                imageEmpty.Visibility = Visibility.Collapsed;
                imageError.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Collapsed;
                registrosDataGrid.Visibility = Visibility.Visible;
                registrosTotal.Visibility = Visibility.Visible;
            }
        }
        private void Listar()
        {
            string value = txtSearch.Text;
            string status = "all";
            // Status defaults to "all". If both radios report checked, the later test wins and
            // status is "0". Example: text "ana" with rdbActivo checked queries GetByAll("ana",
            // "1").
            if (rdbActivo.IsChecked.GetValueOrDefault()) status = "1";
            if (rdbDesactivado.IsChecked.GetValueOrDefault()) status = "0";
            _listar = myRepository.GetByAll(value, status);
            registrosDataGrid.ItemsSource = _listar;
            // Example: 3 records gives "3 - Registros Cargados".
            registrosTotal.Text = _listar.Count.ToString() + " - Registros Cargados";
        }
        private void RowDetalle_UsuarioEntornos(object sender, MouseButtonEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationHomeModel _module = registrosDataGrid.SelectedItem as ConfigurationHomeModel;
            if (_module.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();
                int _id = _module.Id;
                // Follows the same positive Id rule as edit and delete, passing the selected row's
                // Id to this list form.
                Configuration.ConfigurationFormListUsuarioEntornoPermisosView _frm = new(_id);
                _frm.Topmost = true; _frm.Topmost = false;
                _frm.ShowDialog();
                btnUpDate_Click(null!, null!);
            }
        }
        private void btnListPermisos_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            // Needs no selected row, unlike edit and delete, but still reloads the grid after the
            // form closes.
            Configuration.ConfigurationFormListPermisosView _frm = new();
            _frm.Topmost = true; _frm.Topmost = false;
            _frm.ShowDialog();
            btnUpDate_Click(null!, null!);
        }
        private void btnListClientes_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            Configuration.ConfigurationFormListClientesView _frm = new();
            _frm.Topmost = true; _frm.Topmost = false;
            _frm.ShowDialog();
            btnUpDate_Click(null!, null!);
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release reruns the query with the current text and status filter, so the
            // grid follows typing.
            btnUpDate_Click(null!, null!);
        }
    }
}
