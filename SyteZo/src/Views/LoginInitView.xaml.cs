using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views
{
    /// <summary>
    /// Lógica de interacción para LoginInitView.xaml
    /// </summary>
    public partial class LoginInitView : Window
    {
        private System.Threading.CancellationTokenSource _cancellationTokenSource;
        public LoginInitView()
        {
            InitializeComponent();
            // Loading starts on Loaded, and closing the window cancels it through the token.
            this.Loaded += LoginInitView_Loaded;
            Closing += LoginInitView_Closing;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed) DragMove();
        }

        private async void LoginInitView_Loaded(object sender, RoutedEventArgs e)
        {
            _cancellationTokenSource = new System.Threading.CancellationTokenSource();

            try
            {
                await SimulateLoadingAsync(_cancellationTokenSource.Token);
            }
            catch (System.Threading.Tasks.TaskCanceledException)
            {
                // La tarea fue cancelada, no hacer nada.
            }
            finally
            {
                // The window closes itself whether loading finished or was cancelled.
                this.Close();
            }
        }
        private void LoginInitView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelar la operación al cerrar la ventana
            _cancellationTokenSource.Cancel();
        }
        private async Task SimulateLoadingAsync(System.Threading.CancellationToken cancellationToken)
        {

            int progressStep = 2;

            // A cancelled delay is caught here, so in that case the await in Loaded returns
            // normally.
            try
            {
                // Steps 0, 2, …, 100 give 51 updates of 40 ms each, roughly two seconds.
                for (int progress = 0; progress <= 100; progress += progressStep)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    progressBar.Value = progress;

                    // Simula un retraso para hacer visible el progreso
                    await Task.Delay(40, cancellationToken);
                }

                // Asegúrate de que la barra de progreso llegue al 100% al final
                progressBar.Value = 100;
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                // La tarea fue cancelada, manejar la excepción aquí si es necesario.
                System.Console.WriteLine($"Task canceled: {ex.Message}");
            }


        }




    }
}
