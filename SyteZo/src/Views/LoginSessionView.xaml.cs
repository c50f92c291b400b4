using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views
{
    public partial class LoginSessionView : Window
    {
        // URL que devuelve la última versión de la app
        static string versionUrl = "https://updates.example/actualizaciones/actualizador.php";

        // URL del archivo .zip con la actualización
        static string updateUrl = "https://updates.example/actualizaciones/actualizacion.zip";

        // Versión actual de la app (puedes obtenerla de tu proyecto o cargarla de un archivo local)
        static string localVersion = "1.0.4.9"; // Versión actual de tu aplicación

        public LoginSessionView()
        {
            InitializeComponent();
            txtUser.Focus();

            appVersion.Text = "versión " + localVersion;

            panelLoading.Visibility = Visibility.Hidden;

            // Verificar y actualizar si hay nueva versión
            _ = VerificarActualizacion();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;

        private void btnClose_Click(object sender, RoutedEventArgs e) => Environment.Exit(0);

        protected override void OnClosing(CancelEventArgs e)
        {
            Visibility = Visibility.Hidden;

            e.Cancel = true; // Cancelar el cierre predeterminado de la ventana
        }

        // Método para verificar si hay una nueva versión disponible
        private async Task VerificarActualizacion()
        {
            Console.WriteLine("Verificando actualizaciones...");
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    // Descargar el archivo de versión desde el servidor
                    string latestVersion = (await client.GetStringAsync(versionUrl)).Trim();

                    // Comparar las versiones (local y remota)
                    if (IsNewVersion(latestVersion, localVersion))
                    {
                        Console.WriteLine("Nueva versión disponible: " + latestVersion + ". Actualizando...");

                        datosSesion.Visibility = Visibility.Hidden;

                        panelLoading.Visibility = Visibility.Visible;
                        // Si la versión es nueva, descargar la actualización
                        await DescargarYActualizarAsync();
                    }
                    else
                    {
                        Console.WriteLine("La aplicación está actualizada.");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error verificando la versión: " + ex.Message);
            }
        }

        // Método para comparar las versiones
        static bool IsNewVersion(string latest, string current)
        {
            Version latestVersion = new Version(latest);
            Version currentVersion = new Version(current);
            return latestVersion > currentVersion;
        }

        // Método para descargar y actualizar la aplicación
        static async Task DescargarYActualizarAsync()
        {
            // Descargar el archivo de actualización desde el servidor
            string tempFile = Path.Combine(Path.GetTempPath(), "actualizacion.zip");
            using (HttpClient client = new HttpClient())
            {
                byte[] fileBytes = await client.GetByteArrayAsync(updateUrl);

                using (var fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write, FileShare.None, 4096, true))
                {
                    await fs.WriteAsync(fileBytes, 0, fileBytes.Length);
                }

                Console.WriteLine("tempFile " + tempFile);
            }

            Console.WriteLine("Actualización descargada. Cerrando aplicación para actualizar...");

            // Iniciar el proceso del actualizador
            Process.Start("WelmeZo.exe", "\"" + tempFile + "\"");

            // Salir del programa para que el archivo se pueda sobrescribir
            Environment.Exit(0);
        }
    }
}
