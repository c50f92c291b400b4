/*
 * Lists personal records for a client in a data grid and opens modal forms to register, edit or
 * delete them. The constructor reads the permissions for module 3, shows or hides the register
 * button from them, wires the BackgroundWorker and runs a first load. Every load goes through
 * Listar, whether it comes from the update button, from Enter, or from a modal form closing.
 * Listar shows the loading panel and starts the worker. worker_DoWork fills _listar and sets the
 * StateList and Init flags, and worker_RunWorkerCompleted reads them to choose which panel to
 * show.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.Views.Personal;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views
{
    /// <summary>
    /// Lógica de interacción para PersonalHomeView.xaml
    /// </summary>
    public partial class PersonalHomeView : UserControl
    {
        private int IdPermission;
        /// <summary>
        /// Module number passed with IdPermission to GetByPermission, so the permissions fetched
        /// apply to this view only.
        /// </summary>
        private int IdModulo = 3;

        /// <summary>
        /// Holds the permission strings, "Visible" or "Collapsed", that drive the register button
        /// and are passed to GetByAll on every load.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel()!;

        /// <summary>
        /// Set by worker_DoWork once the list is fetched without an exception, and read by
        /// worker_RunWorkerCompleted.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Stays true until the user filters or searches. If a load fails while it is still true,
        /// the starting panel is shown instead of the error message.
        /// </summary>
        private bool Init;

        private IPermissionRepository myRepositoryPermission;
        private IPersonalHomeRepository myRepository;

        private MainView? _viewModal = null;

        private readonly BackgroundWorker worker = new BackgroundWorker();
        private ObservableCollection<PersonalHomeModel> _listar;

        public PersonalHomeView()
        {
            InitializeComponent();

            myRepositoryPermission = new PermissionRepository();
            myRepository = new PersonalHomeRepository();

            // Everything starts collapsed, so with no permission id, or no record for it, the
            // register button stays hidden.
            myPermission.PermissionRegistrar = "Collapsed";
            myPermission.PermissionEditar = "Collapsed";
            myPermission.PermissionEliminar = "Collapsed";
            myPermission.PermissionLeer = "Collapsed";

            // The permission id is read from a control's text rather than passed in, and empty
            // text skips the lookup.
            if (MyPermissionId.Text != "")
            {
                IdPermission = int.Parse(MyPermissionId.Text);
                PermissionModel myPermissionTemp = myRepositoryPermission.GetByPermission(IdModulo, IdPermission)!;
                if (myPermissionTemp != null)
                {
                    myPermission.PermissionRegistrar = myPermissionTemp.PermissionRegistrar;
                    myPermission.PermissionEditar = myPermissionTemp.PermissionEditar;
                    myPermission.PermissionEliminar = myPermissionTemp.PermissionEliminar;
                    myPermission.PermissionLeer = myPermissionTemp.PermissionLeer;
                }
            }

            // Only the exact string "Visible" shows the button and its separator; any other value
            // collapses both.
            btnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;
            SeparatorbtnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;

            Init = true;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Initial load. With no filter or search set, a failure here leads to the starting
            // panel because Init is still true.
            btnUpDate_Click(null!, null!);
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();

            // The client id comes from the MyClienteId text and must parse as an integer, or
            // int.Parse throws.
            int ClienteId = int.Parse(MyClienteId.Text.ToString());
            PersonalFormRegisterPersonalView myForm = new PersonalFormRegisterPersonalView(ClienteId);
            // Setting Topmost to true and then to false brings the form to the front without
            // leaving it always on top.
            myForm.Topmost = true;
            myForm.Topmost = false;

            myForm.ShowDialog();

            // ShowDialog blocks until the form closes, so the list reloads only after the
            // registration is finished.
            btnUpDate_Click(null!, null!);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // Edit and delete act only on a selected row whose Id is above zero.
            if (registrosDataGrid.SelectedItem == null) return;

            PersonalHomeModel __viewModal = registrosDataGrid.SelectedItem as PersonalHomeModel;
            if (__viewModal!.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();

                int ClienteId = int.Parse(MyClienteId.Text.ToString());
                int id = __viewModal.Id;

                PersonalFormEditPersonalView myForm = new PersonalFormEditPersonalView(id);
                myForm.Topmost = true;
                myForm.Topmost = false;
                myForm.ShowDialog();

                btnUpDate_Click(null!, null!);
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            PersonalHomeModel __viewModal = registrosDataGrid.SelectedItem as PersonalHomeModel;
            if (__viewModal!.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();

                int id = __viewModal.Id;

                PersonalFormDeletePersonalView myForm = new PersonalFormDeletePersonalView(id);
                myForm.Topmost = true;
                myForm.Topmost = false;
                myForm.ShowDialog();

                btnUpDate_Click(null!, null!);
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter anywhere in the control reloads the list with the current filter and search
            // text.
            if (e.Key == Key.Return)
            {
                Listar();
            }
        }

        private void btnUpDate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // Resets the view to the loading state before each load; worker_RunWorkerCompleted
            // later decides which panel replaces it.
            panelLoading.Visibility = Visibility.Visible;
            panelInicio.Visibility = Visibility.Collapsed;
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
                // If a load is already running, no second one starts, and the running load's
                // completion restores the panels.
                if (!worker.IsBusy)
                {
                    worker.RunWorkerAsync();
                }
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke because it reads
            // radio buttons and text boxes. The worker thread only waits, and the repository call
            // also runs on the UI thread.
            this.Dispatcher.Invoke(() =>
            {

                try
                {
                    // Filter codes are "all" by default, "1" for inspector and "2" for asistente.
                    // If both were checked, the later check wins and gives "2". Any filter or
                    // non-empty search clears Init.
                    string filter = "all";
                    if (rdbFilterInspector.IsChecked == true)
                    {
                        Init = false;
                        filter = "1";
                    }
                    if (rdbFilterAsistente.IsChecked == true)
                    {
                        Init = false;
                        filter = "2";
                    }

                    string search = txtSearch.Text;
                    if (search != "") Init = false;

                    // A client id that does not parse throws here; the catch shows the message and
                    // StateList stays false.
                    int ClienteId = int.Parse(MyClienteId.Text);

                    // Cleared before the call so that an exception from GetByAll leaves it false.
                    StateList = false;
                    _listar = myRepository.GetByAll(ClienteId, filter, search, myPermission)!;
                    if (_listar.Count < 0)
                    {

                    }
                    else
                    {
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    // After the message box, the completion handler shows either the starting
                    // panel or the error panel, depending on Init.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;

            // When the list was fetched, its count chooses between the grid and the empty-data
            // message. For 12 rows the footer reads "12 Registros Cargados".
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    // The grid binds through its DataContext, so each load's collection replaces
                    // the previous one.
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
                // A failed load while Init is still true, such as the first load at construction,
                // shows the starting panel rather than an error.
                if (Init)
                {
                    panelLoading.Visibility = Visibility.Collapsed;
                    panelInicio.Visibility = Visibility.Visible;
                    panelMessage.Visibility = Visibility.Collapsed;
                    imageEmpty.Visibility = Visibility.Collapsed;
                    imageError.Visibility = Visibility.Collapsed;
                    registrosDataGrid.Visibility = Visibility.Collapsed;
                    txtRegistros.Visibility = Visibility.Collapsed;
                }
                else
                {
                    // Once the user has filtered or searched, a failure shows the error image and
                    // message.
                    State.Text = "Lo sentimos!";

                    panelMessage.Visibility = Visibility.Visible;
                    imageError.Visibility = Visibility.Visible;
                    Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
                }
            }
        }
    }
}
