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
                    if (loginView.IsVisible || !loginView.IsLoaded) return;
                    // Oculta sin usuario validado (Alt+F4): se sale del programa.
                    if (!System.Threading.Thread.CurrentPrincipal.Identity.IsAuthenticated)
                    {
                        Shutdown();
                        return;
                    }
                    var mainView = new MainView { DataContext = new MainViewModel() };
                    MainWindow = mainView;
                    mainView.Closed += (s3, ev3) => Shutdown();
                    mainView.Show();
                };
                loginView.Show();
            };
            initView.Show();
        }
    }
}
