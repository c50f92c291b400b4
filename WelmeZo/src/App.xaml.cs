using System.Windows;

namespace WelmeZo
{
    public partial class App : Application
    {
        // El actualizador recibe la ruta del ZIP como primer argumento.
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow(e.Args).Show();
        }
    }
}
