using SyteZo.Views.Dashboard;
using System.Windows;
using System.Windows.Controls;

namespace SyteZo.Views
{
    public partial class DashboardHomeView : UserControl
    {
        public DashboardHomeView()
        {
            InitializeComponent();
        }

        // Al abrir el módulo: capa modal y pantalla de carga, que cierra la capa al terminar su animación.
        private void DashboardHomeView_Loaded(object sender, RoutedEventArgs e)
        {
            MainView.GetViewModal();
            new DashboardLoadingView { Owner = Window.GetWindow(this) }.Show();
        }
    }
}
