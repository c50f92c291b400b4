using SyteZo.ViewModel;
using SyteZo.Views;
using System.Windows;

namespace SyteZo
{
    public partial class App : Application
    {
        // Pantalla de carga, luego inicio de sesión; la ventana de login se oculta al validar al usuario.
        private void ApplicationStart(object sender, StartupEventArgs e)
        {
            var initView = new LoginInitView();
            initView.Closed += (s, ev) =>
            {
                var loginView = new LoginSessionView();
                loginView.IsVisibleChanged += (s2, ev2) =>
                {
                    if (!loginView.IsVisible && loginView.IsLoaded)
                    {
                        var mainView = new MainView { DataContext = new MainViewModel() };
                        MainWindow = mainView;
                        mainView.Show();
                    }
                };
                loginView.Show();
            };
            initView.Show();
        }
    }
}
