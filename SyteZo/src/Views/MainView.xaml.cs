/*
 * Code-behind of the main window. It puts the shared modal overlay into modalHost and chains three
 * repository lookups keyed by the current user's UserId: loading fills the years, a chosen year
 * fills the clients, and a year plus a client give the environment whose Id goes to
 * MainViewModel.EntornoPermiso. Model is read from DataContext, which App sets before Show. It
 * also handles dragging the borderless window, minimizing it, and closing the application.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views
{
    public partial class MainView : Window
    {
        private IMainRepository myRepository;

        public MainView()
        {
            InitializeComponent();
            myRepository = new MainRepository();
            // La capa modal es la única instancia de _MainModalView; empieza oculta.
            modalHost.Content = _MainModalView.GetViewModal();
            // Passing nulls is fine because close ignores both arguments.
            close(null, null);
        }

        /// <summary>Muestra la capa modal y devuelve la ventana principal abierta.</summary>
        public static MainView GetViewModal()
        {
            _MainModalView.GetViewModal();
            // Gives null when the application's MainWindow is not a MainView, for example before
            // App assigns it.
            return Application.Current.MainWindow as MainView;
        }

        public void close(object sender, MouseButtonEventArgs e)
        {
            _MainModalView.GetViewModal().close(null, null);
        }

        private MainViewModel Model => DataContext as MainViewModel;

        // Entornos del usuario: año, luego cliente; el Id del entorno pasa a EntornoPermiso.
        private void MainView_Loaded(object sender, RoutedEventArgs e)
        {
            comboAnio.ItemsSource = myRepository.GetByAnio(Model.CurrentUserAccount.UserId);
        }

        private void comboAnio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the year clears the client list. SelectedValue is unboxed as int, so the
            // year combo must yield int values, or the cast throws.
            comboCliente.ItemsSource = comboAnio.SelectedValue == null ? null
                : myRepository.GetByCliente(Model.CurrentUserAccount.UserId, (int)comboAnio.SelectedValue);
        }

        private void comboCliente_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Replacing the client list can raise this event with nothing selected; a missing year
            // or client returns with no lookup.
            if (comboAnio.SelectedValue == null || comboCliente.SelectedValue == null) return;
            MainModel entorno = myRepository.GetByEntornoPermiso(Model.CurrentUserAccount.UserId, (int)comboAnio.SelectedValue, (int)comboCliente.SelectedValue);
            // A null result keeps the previous EntornoPermiso.
            if (entorno != null) Model.EntornoPermiso = entorno.Id.ToString();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left button is held down, hence the check.
            if (e.ButtonState == MouseButtonState.Pressed) DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        /// <summary>
        /// Ends the whole application, not just this window.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e) => Application.Current.Shutdown();
    }
}
