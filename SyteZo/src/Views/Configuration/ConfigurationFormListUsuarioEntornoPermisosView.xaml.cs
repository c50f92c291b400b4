/*
 * Shows which environments one user may access, filtered by the search box, and leads to the forms
 * that add or remove that access. The user id given to the constructor drives the window title,
 * every query and the register form. Listar, worker_DoWork and worker_RunWorkerCompleted pass the
 * load through the same fields: _listar holds the rows, StateList marks success and
 * ListarPendiente queues one reload. Each navigation action closes this window.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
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
    /// Lógica de interacción para ConfigurationFormListUsuarioEntornoPermisosView.xaml
    /// </summary>
    public partial class ConfigurationFormListUsuarioEntornoPermisosView : Window
    {
        private bool StateList;
        private bool ListarPendiente;
        /// <summary>
        /// User id given to the constructor; it scopes the title lookup and each list query, and
        /// goes to the register form.
        /// </summary>
        private int IdRegistro;
        private IConfigurationHomeRepository myRepository;
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        private ObservableCollection<ConfigurationHomeModel> _listar;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        private _MainModalView _viewModal = null;
        public ConfigurationFormListUsuarioEntornoPermisosView(int idRegistro)
        {
            InitializeComponent();
            myRepository = new ConfigurationHomeRepository();

            IdRegistro = idRegistro;
            string title = "Acceso A Entornos - ";
            // Runs synchronously in the constructor, before the first load starts; a null result
            // gives a title such as "Acceso A Entornos - ?".
            ConfigurationHomeModel oRegistro = myRepository.GetByUsuario(this.IdRegistro);
            if(oRegistro != null)
            {
                title += oRegistro.NombrePrimero + " " + oRegistro.ApellidoPaterno;
            }
            else
            {
                title += "?";
            }

            this.titleVentana.Text = title.ToString();

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            Listar();
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Lets a drag on the custom bar move the window: the caption hit-test code makes
            // Windows treat the press as a title-bar press.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) // Verifica si se presionó la tecla ESC
            {
                // Escape takes the same path as the exit button, which ignores its null arguments.
                btnSalir_Click(null, null);
            }
        }
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal view is closed first, then this window.
            this._viewModal = _MainModalView.GetViewModal();
            this._viewModal.close(null, null);
            this.Close();
        }
        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // The register form gets the user id so that new access rows belong to the user this
            // list shows.
            ConfigurationFormRegisterUsuarioEntornoPermisosView oView = new ConfigurationFormRegisterUsuarioEntornoPermisosView(IdRegistro);
            oView.Topmost = true;
            oView.Topmost = false;
            oView.Show();
            this.Close();
        }
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Needs a selected row with a positive Id; otherwise the click does nothing and the
            // list stays open.
            if (registrosDataGrid.SelectedItem == null) return;
            ConfigurationHomeModel data = registrosDataGrid.SelectedItem as ConfigurationHomeModel;
            if (data.Id > 0)
            {
                // This list closes before the delete form is built; the delete form receives the
                // access row id and the user id, to reopen this list.
                this.Close();
                int idRegistro = data.Id;
                ConfigurationFormDeleteUsuarioEntornoPermisosView oView = new ConfigurationFormDeleteUsuarioEntornoPermisosView(idRegistro, data.IdUser);
                oView.Topmost = true;
                oView.Topmost = false;
                oView.Show();
            }
        }
        /// <summary>
        /// Every key release reloads; while a load is still running the panels are reset and one
        /// more query starts when that load ends.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // With the box empty, the reload lists every environment of this user.
            txtBuscar.Text = "";
            Listar();
        }
        private void Listar()
        {
            // The loading state is shown at once, even when the query itself is only queued behind
            // a running one.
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
                // A busy worker cannot start again, so the request waits in the flag; any number
                // of key releases during one load yield a single extra query.
                ListarPendiente = true;
            }
        }
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Dispatcher.Invoke moves the query onto the UI thread, where txtBuscar.Text can be
            // read and the error box shown.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string buscar = txtBuscar.Text;
                    StateList = false;
                    // Results are limited to this user and then by the typed text.
                    _listar = myRepository.GetByAllUsuarioEntornos(this.IdRegistro, buscar);
                    // Because Count cannot be below zero, success means only that a collection
                    // came back; an empty one is handled by the completion handler.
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
            // The queued reload replaces this result, which is never displayed.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            panelLoading.Visibility = Visibility.Hidden;

            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    // Rows reach the grid through its DataContext binding.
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
                // The error panel is shown only when the query threw; the grid was already hidden
                // by Listar.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }

        }
    }
}
