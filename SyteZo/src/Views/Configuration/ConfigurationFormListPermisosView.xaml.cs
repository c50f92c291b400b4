/*
 * Shows a searchable list of permission records and switches the window between loading, grid,
 * empty and error panels. Listar resets the panels and starts the BackgroundWorker. If the worker
 * is already busy, it sets a pending flag instead. DoWork runs the repository query on the UI
 * thread through the Dispatcher and records the rows and a success flag. The completion handler
 * then either restarts for a pending request or shows the outcome. Register, edit and delete open
 * another window and close this one, while exit also closes the shared modal from _MainModalView.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormListPermisosView : Window
    {
        /// <summary>
        /// Win32 SendMessage, used by the control-bar handler to start a window drag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Set true by DoWork only when the query finished without an exception; the completion
        /// handler uses it to choose between the data or empty panel and the error panel.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Set when Listar is called while a fetch runs; several keystrokes during one fetch
        /// collapse into a single extra fetch.
        /// </summary>
        private bool ListarPendiente;

        private _MainModalView _viewModal = null;
        private IConfigurationPermisosRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Rows from the latest query, written in DoWork and bound to the grid on completion.
        /// </summary>
        private ObservableCollection<ConfigurationPermisosModel> _listar;

        public ConfigurationFormListPermisosView()
        {
            InitializeComponent();
            myRepository = new ConfigurationPermisosRepository();
            titleVentana.Text = "Lista De Permisos";

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            Listar();
        }

        /// <summary>
        /// WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press on the bar as a press on
        /// a title bar, so the window moves with the mouse.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnSalir_Click(null, null);
            }
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal is closed before this window closes.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            var NewView = new ConfigurationFormRegisterPermisoView();
            // Toggling Topmost on and off brings the new window to the front without leaving it
            // pinned above other windows.
            NewView.Topmost = true;
            NewView.Topmost = false;
            NewView.Show();
            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationPermisosModel datosConsulta = registrosDataGrid.SelectedItem as ConfigurationPermisosModel;
            // Only rows with a positive Id open the modules view, and this list then closes.
            if (datosConsulta.Id > 0)
            {
                var RolId = datosConsulta.Id;
                var NewView = new ConfigurationFormListModulosView(RolId);
                NewView.Topmost = true;
                NewView.Topmost = false;
                NewView.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationPermisosModel datosConsulta = registrosDataGrid.SelectedItem as ConfigurationPermisosModel;
            if (datosConsulta.Id > 0)
            {
                var PermisoEliminar = datosConsulta.Id;

                var NewView = new ConfigurationFormDeletePermisoView(PermisoEliminar);
                NewView.Topmost = true;
                NewView.Topmost = false;
                NewView.Show();
                this.Close();
            }
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release queries again. A request made while a fetch is still running is
            // queued and runs when that fetch ends.
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the search box first makes the refresh query with an empty search text.
            txtBuscar.Text = "";
            Listar();
        }

        private void Listar()
        {
            // Every panel but loading is hidden, even when the request only gets queued, so
            // loading stays visible until a result is shown.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;

            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            if (worker == null)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            else
            {
                // RunWorkerAsync throws InvalidOperationException while IsBusy is true, so a busy
                // worker gets the request through ListarPendiente instead.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
                else
                {
                    ListarPendiente = true;
                }
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the block on the UI thread, which reading txtBuscar.Text
            // requires; the repository call therefore also runs there while the worker thread
            // waits.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    string Search = txtBuscar.Text;

                    // Cleared before the query so that an exception leaves it false and the error
                    // panel is shown.
                    StateList = false;
                    _listar = myRepository.GetByAll(Search);

                    if (!(_listar.Count < 0))
                    {
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A pending request wins: this result is not shown, loading stays visible, and the new
            // fetch reads the current search text.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            // For example, 0 rows shows the empty panel and 5 rows shows the grid with "5
            // Registros Cargados".
            if (StateList)
            {
                if (_listar.Count > 0)
                {// Listar Data
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;

                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {// No hay datos para mostrar
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";

                    registrosDataGrid.Visibility = Visibility.Collapsed;
                    txtRegistros.Visibility = Visibility.Collapsed;
                }
            }
            else
            {// Error al consultar a la base de datos
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }

        /// <summary>
        /// A row click takes the same path as Edit, using the selected row.
        /// </summary>
        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            btnEdit_Click(null, null);
        }
    }
}
