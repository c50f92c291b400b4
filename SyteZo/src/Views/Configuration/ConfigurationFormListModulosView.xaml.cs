/*
 * Lists the modules available for one permission, filtered by the search box, and opens the detail
 * editor for a selected module. Every load goes through Listar, which shows the loading panel and
 * starts a BackgroundWorker. worker_DoWork runs the query on the UI thread through
 * Dispatcher.Invoke and stores the rows and a success flag in fields. worker_RunWorkerCompleted
 * turns them into the grid, the empty message or the error message. A load requested while one is
 * running sets ListarPendiente, and the completion handler then starts one more load instead of
 * showing the older result.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormListModulosView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Rows from the last query, passed from worker_DoWork to worker_RunWorkerCompleted through
        /// this field.
        /// </summary>
        private ObservableCollection<ConfigurationModulosModel> _listar;

        /// <summary>
        /// Id of the permission whose modules are listed; it is also passed on to the detail
        /// editor.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// True when the last query returned a collection without throwing; false sends the
        /// completion handler to the error message.
        /// </summary>
        private Boolean StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy. Several such calls collapse into one
        /// extra load.
        /// </summary>
        private Boolean ListarPendiente;
        private IConfigurationModulosRepository myRepository;

        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ConfigurationFormListModulosView(int _idRegistro)
        {
            InitializeComponent();

            IdRegistro = _idRegistro;
            myRepository = new ConfigurationModulosRepository(); 
            // Example: a permission whose Nombre is "Admin" gives the title "Admin: Modulos
            // Disponibles". With no record, the title keeps the text it already had.
            ConfigurationModulosModel data = myRepository.GetByPermiso(IdRegistro);
            if (data != null)
            {
                titleVentana.Text = data.Nombre.ToString() + ": Modulos Disponibles";
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // The worker events are wired before this first load, so its completion is handled.
            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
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
            ConfigurationFormListPermisosView Window = new ConfigurationFormListPermisosView();
            Window.Topmost = true;
            Window.Topmost = false;
            Window.Show();

            this.Close();
        }

        /// <summary>
        /// Opens the detail editor with both the permission id and the selected module's id, then
        /// closes this list. Nothing happens when no row is selected or the id is below 1.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null)
                return;
            var data = registrosDataGrid.SelectedItem as ConfigurationModulosModel;
            if (data.Id > 0)
            {
                int _idActually = data.Id;

                ConfigurationFormEditPermisoDetalleView Window = new ConfigurationFormEditPermisoDetalleView(IdRegistro, _idActually);
                Window.Topmost = true;
                Window.Topmost = false;
                Window.Show();
                this.Close();
            }
        }

        /// <summary>
        /// Row clicks take the same path as the edit button, so the same selection checks apply.
        /// </summary>
        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            btnEdit_Click(null, null);
        }

        /// <summary>
        /// Every key release starts a new load. A key pressed while a load is still running is
        /// queued, so one more load runs after it and the grid reflects the current search text.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        /// <summary>
        /// Every call resets the view to the loading state, even when the load is only queued.
        /// </summary>
        private void Listar()
        {
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;
            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;
            if (worker == null)
            {
                var worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                ListarPendiente = true;
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    String _search = txtBuscar.Text;

                    // Reset before the query, so a call that throws leaves the flag false.
                    StateList = false;                    

                    _listar = myRepository.GetByAll(_search);
                    // Count is never negative, so any returned collection sets the flag. A null
                    // result throws on Count and ends in the catch.
                    if (_listar.Count >= 0)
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
            // The worker is no longer busy when this runs, so Listar can start the queued load at
            // once. The loading panel stays up and this result is not shown.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            panelLoading.Visibility = Visibility.Collapsed;
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    // With 5 rows this reads "5 Registros Cargados".
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";

                    registrosDataGrid.Visibility = Visibility.Collapsed;
                    txtRegistros.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
