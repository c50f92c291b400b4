/*
 * Lists permission records filtered by the search box and opens the add, edit, delete and
 * module-list windows for the selected row. At construction it reads edit and delete flags for the
 * permissions process from ModulosClass. These two flags gate the edit, delete and module actions
 * and the visibility of two context menus. Loads go through Listar, which shows the loading panel
 * and starts a BackgroundWorker. worker_DoWork runs the query on the UI thread through
 * Dispatcher.Invoke, and worker_RunWorkerCompleted shows the grid, the empty message or the error
 * message.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormListPermisosView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Rows of the last query, written by worker_DoWork and read by worker_RunWorkerCompleted.
        /// </summary>
        private List<ConfigurationPermisosModel> _listar;

        private string IdRegistro;
        /// <summary>
        /// True when the last query returned a list without throwing; false leads to the error
        /// message.
        /// </summary>
        private Boolean StateList;
        private IConfigurationPermisosRepository myRepository;

        /// <summary>
        /// Set only in the constructor. Both stay false when verificarModuloUsuario returns null,
        /// which blocks editing, deleting and viewing modules.
        /// </summary>
        private Boolean validatePermisionEdit;
        private Boolean validatePermisionDelete;

        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ConfigurationFormListPermisosView()
        {
            InitializeComponent();

            validatePermisionEdit = false;
            validatePermisionDelete = false;

            ModulosClass myModulosClass = new ModulosClass();
            // The returned entry's puedeEditar and puedebBorrar values become the two flags.
            var validateModule = myModulosClass.verificarModuloUsuario(ModulosEstandar.Configuration, ModulosProceso.ConfigurationPermisos);
            if (validateModule != null)
            {
                validatePermisionEdit = validateModule.puedeEditar;
                validatePermisionDelete = validateModule.puedebBorrar;
            }

            // The worker events are wired before the first Listar, so its completion is handled.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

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
            // A new home window is built each time, and this list window is closed, not hidden.
            ConfigurationFormHomeView home = new ConfigurationFormHomeView();
            home.Topmost = true;
            home.Topmost = false;
            home.Show();

            this.Close();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormAddPermisoView Window = new ConfigurationFormAddPermisoView();
            Window.Topmost = true;
            Window.Topmost = false;
            Window.Show();
            this.Close();
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {

            // The edit flag is checked before the selection, so a user without it sees the refusal
            // even when no row is selected.
            if (validatePermisionEdit == false)
            {
                MessageBox.Show("No cuenta con el permiso para realizar esta acción", "No autorizado");
                return;
            }

            if (registrosDataGrid.SelectedItem == null)
                return;
            var data = registrosDataGrid.SelectedItem as ConfigurationPermisosModel;
            if (data.Id > 0)
            {
                int _idActually = data.Id;

                ConfigurationFormEditPermisoView Window = new ConfigurationFormEditPermisoView(_idActually);
                Window.Topmost = true;
                Window.Topmost = false;
                Window.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {

            // Same order as edit: the flag first, then the selection and the id.
            if (validatePermisionDelete == false)
            {
                MessageBox.Show("No cuenta con el permiso para realizar esta acción", "No autorizado");
                return;
            }

            if (registrosDataGrid.SelectedItem == null)
                return;
            var data = registrosDataGrid.SelectedItem as ConfigurationPermisosModel;
            if (data.Id > 0)
            {
                int _idActually = data.Id;

                ConfigurationFormDeletePermisoView Window = new ConfigurationFormDeletePermisoView(_idActually);
                Window.Topmost = true;
                Window.Topmost = false;
                Window.Show();
                this.Close();
            }
        }

        private void btnVerModulos_Onclik(object sender, RoutedEventArgs e)
        {

            // Viewing modules is gated by the edit flag, not by a flag of its own.
            if (validatePermisionEdit == false)
            {
                MessageBox.Show("No cuenta con el permiso para realizar esta acción", "No autorizado");
                return;
            }


            if (registrosDataGrid.SelectedItem == null)
                return;
            var data = registrosDataGrid.SelectedItem as ConfigurationPermisosModel;
            if (data.Id > 0)
            {
                int _idActually = data.Id;

                // The modules window comes back here by creating a new instance of this window,
                // which loads the list again in its constructor.
                ConfigurationFormListModulosView Window = new ConfigurationFormListModulosView(_idActually);
                Window.Topmost = true;
                Window.Topmost = false;
                Window.Show();
                this.Close();
            }
        }

        /// <summary>
        /// A row click opens the delete dialog, so it is subject to the delete flag.
        /// </summary>
        private void RowAbrirDetalle_Click(object sender, MouseButtonEventArgs e)
        {
            btnDelete_Click(null, null);
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        /// <summary>
        /// btnMoreMenu1 shows its context menu only with the edit flag and btnMoreMenu2 only with
        /// the delete flag. Any other button shows its menu whenever it has one. When a flag
        /// refuses, the menu is collapsed and the method returns before the show step.
        /// </summary>
        private void Menu_MouseEnter(object sender, MouseEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;
            switch (btn.Name)
            {
                case "btnMoreMenu1":
                    if (validatePermisionEdit == false)
                    {
                        btn.ContextMenu.Visibility = Visibility.Collapsed;
                        return;
                    }
                    break;
                case "btnMoreMenu2":
                    if (validatePermisionDelete == false)
                    {
                        btn.ContextMenu.Visibility = Visibility.Collapsed;
                        return;
                    }
                    break;
            }

            if (btn != null && btn.ContextMenu != null)
            {
                btn.ContextMenu.Visibility = Visibility.Visible;
            }
        }

        private void Menu_MouseLeave(object sender, MouseEventArgs e)
        {
            var btn = sender as System.Windows.Controls.Button;

            if (btn != null && btn.ContextMenu != null)
            {
                btn.ContextMenu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike the modules list, a call made while the worker is busy is dropped. The grid then
        /// keeps the result for the search text read when the running load started.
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
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    String _search = txtBuscar.Text;

                    StateList = false;
                    // A new repository is created for every load.
                    myRepository = new ConfigurationPermisosRepository();

                    _listar = myRepository.GetByAll(_search);
                    // Count is never negative, so any returned list sets the flag. A null result
                    // throws on Count and lands in the catch with the flag still false.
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


        /// <summary>
        /// Runs after every load, successful or not, because the catch inside worker_DoWork keeps
        /// exceptions from reaching the worker. With 3 rows the counter reads "3 Registros
        /// Cargados".
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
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
