/*
 * Lists clients, filtered by the search box, and opens the register, edit, delete or detail
 * windows from it, closing itself each time. Each reload goes through Listar, which puts the
 * window in its loading state and starts the shared BackgroundWorker. worker_DoWork fills _listar
 * and StateList. worker_RunWorkerCompleted then shows the grid, the empty panel or the error panel
 * from those two fields. ListarPendiente links the request side to the completion side, so a
 * reload asked for during a load runs once that load ends.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormListClientesView.xaml
    /// </summary>
    public partial class ConfigurationFormListClientesView : Window
    {
        /// <summary>
        /// Set true by the loader whenever the repository returns a collection; the completion
        /// handler reads it to choose between the result view and the error panel.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Marks a reload asked for while the worker was busy; the completion handler clears it and
        /// reloads once, so several requests during one load collapse into a single query.
        /// </summary>
        private bool ListarPendiente;
        private IConfigurationClientesRepository myRepository;
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// Last result of GetByAll, written by the loader and bound to the grid only when it has
        /// rows.
        /// </summary>
        private ObservableCollection<ConfigurationClientesModel> _listar;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        private _MainModalView _viewModal = null;

        public ConfigurationFormListClientesView()
        {
            InitializeComponent();
            myRepository = new ConfigurationClientesRepository();
            this.titleVentana.Text = "Lista De Clientes";
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so
            // dragging the custom bar moves the window as a title bar would.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Verifica si se presionó la tecla ESC
            {
                btnSalir_Click(null, null);
            }
        }
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal view returned by _MainModalView.GetViewModal before this window;
            // sender and args are unused, which is what lets the Escape handler pass null.
            this._viewModal = _MainModalView.GetViewModal();
            this._viewModal.close(null, null);
            this.Close();
        }
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormRegisterClienteView oView = new ConfigurationFormRegisterClienteView();
            oView.Topmost = true;
            oView.Topmost = false;
            oView.Show();
            this.Close();
        }
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row nothing happens; rows whose Id is not positive are ignored
            // too, and this list closes only after the edit form is shown.
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationClientesModel data = registrosDataGrid.SelectedItem as ConfigurationClientesModel;
            if (data.Id > 0)
            {
                int idRegistro = data.Id;
                ConfigurationFormEditClienteView oView = new ConfigurationFormEditClienteView(idRegistro);
                oView.Topmost = true;
                oView.Topmost = false;
                oView.Show();
                this.Close();
            }
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationClientesModel data = registrosDataGrid.SelectedItem as ConfigurationClientesModel;
            if (data.Id > 0)
            {
                int idRegistro = data.Id;
                ConfigurationFormDeleteClienteView oView = new ConfigurationFormDeleteClienteView(idRegistro);
                oView.Topmost = true;
                oView.Topmost = false;
                oView.Show();
                this.Close();
            }
        }
        /// <summary>
        /// Reloads on every key release; if a load is running the new text is queried as soon as
        /// that load ends.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the box first makes the reload list every client, since the loader reads
            // txtBuscar.Text when it runs.
            txtBuscar.Text = "";
            Listar();
        }
        private void Listar()
        {
            // Every call resets the view to the loading state, hiding message, images, grid and
            // count, even when the query is only queued.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageEmpty.Visibility = Visibility.Hidden;
            imageError.Visibility = Visibility.Hidden;
            registrosDataGrid.Visibility = Visibility.Hidden;
            txtRegistros.Visibility = Visibility.Hidden;
            if (worker == null)
            {
                var oWorker = new System.ComponentModel.BackgroundWorker();
                oWorker.DoWork += worker_DoWork;
                oWorker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                // Calling RunWorkerAsync on a busy worker throws, so the request is only flagged;
                // typing "a" then "b" during the "a" load sets the flag, and the rerun uses "ab"
                // without ever showing the "a" result.
                ListarPendiente = true;
            }
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke, since it reads
            // txtBuscar.Text and may show a message box; the worker thread just waits for it.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string buscar = txtBuscar.Text;
                    StateList = false;
                    _listar = myRepository.GetByAll(buscar);
                    // Count is never negative, so StateList becomes true whenever GetByAll returns
                    // a collection; an exception, including one from a null result, leaves it
                    // false.
                    if (!(_listar.Count < 0)) StateList = true;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }

            });
        }
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A queued request takes priority over showing this result: the loading panel stays up
            // and a fresh query starts with the current search text.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            // The worker was created on the UI thread, so this handler runs there and can set
            // controls directly.
            panelLoading.Visibility = Visibility.Hidden;

            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    // The collection goes into DataContext, so the grid's XAML binding takes its
                    // rows from there.
                    registrosDataGrid.DataContext = _listar;

                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";

                    registrosDataGrid.Visibility = Visibility.Hidden;
                    txtRegistros.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                // Reached only when the query threw; the grid and count stay hidden because Listar
                // hid them.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }

        }

        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationClientesModel data = registrosDataGrid.SelectedItem as ConfigurationClientesModel;
            if (data.Id > 0)
            {
                int idRegistro = data.Id;
                ConfigurationFormListClientesNormasView oView = new ConfigurationFormListClientesNormasView(idRegistro);
                oView.Topmost = true;
                oView.Topmost = false;
                oView.Show();
                this.Close();
            }
        }
    }
}
