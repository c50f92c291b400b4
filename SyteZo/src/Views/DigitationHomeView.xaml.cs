/*
 * Shows a searchable grid of records for the id held in MyAcnaId, and opens modal forms that act
 * on the selected row or on ids read from the view's text controls. The constructor loads the
 * action permissions for module 1 into one PermissionModel, which goes to the list query and to
 * most dialogs. Every reload goes through Listar, which starts one shared BackgroundWorker. Its
 * DoWork runs the query on the UI thread through the Dispatcher and leaves the list, the error
 * text and the empty flag in fields. The completion handler reads those fields to show the grid,
 * the empty panel or the error panel. A reload asked for during a run is queued as a single rerun,
 * and after every dialog closes the view reloads and clears the search box.
 */
using System;
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.Views.Digitation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SyteZo.Views
{
    /// <summary>
    /// Lógica de interacción para DigitationHomeView.xaml
    /// </summary>
    public partial class DigitationHomeView : UserControl
    {
        /// <summary>
        /// Parsed from MyPermissionId only in the constructor, and used only for the permission
        /// lookup.
        /// </summary>
        private int IdPermission;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted. It is true only when the
        /// last run returned at least one row, which shows the grid instead of the empty panel.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy. The completion handler clears it and
        /// starts one more run, so any number of requests during a run become a single rerun.
        /// </summary>
        private bool ListarPendiente;
        /// <summary>
        /// Null after a successful run. After a failed run it holds the exception message, which
        /// sends the completion handler to the error panel.
        /// </summary>
        private string ErrorMessage;
        private MainView _viewModal = null;
        /// <summary>
        /// Module number passed with IdPermission to GetByPermission.
        /// </summary>
        private int IdModulo = 1;
        /// <summary>
        /// Passed to GetByAll and to every dialog that takes permissions, so it is filled in the
        /// constructor before the first Listar.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private IPermissionRepository myRepositoryPermission;
        private IMainRepository myRepositoryMain;
        private IDigitationHomeRepository myRepository;
        /// <summary>
        /// Written in DoWork and bound to the grid in the completion handler. Both run on the UI
        /// thread, so no lock guards it.
        /// </summary>
        private ObservableCollection<DigitationHomeModel> _listar;
        /// <summary>
        /// One worker is shared by all reloads, and the IsBusy check in Listar keeps it to one run
        /// at a time.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Permissions start hidden and the worker handlers are attached once, so every later
        /// reload reuses this single worker.
        /// </summary>
        public DigitationHomeView()
        {
            InitializeComponent();
            myRepositoryPermission = new PermissionRepository();
            myRepository = new DigitationHomeRepository();

            // Every action starts as "Collapsed", so when no permission record is found, nothing
            // is shown.
            myPermission.PermissionRegistrar = "Collapsed";
            myPermission.PermissionEditar = "Collapsed";
            myPermission.PermissionEliminar = "Collapsed";
            myPermission.PermissionLeer = "Collapsed";

            // MyPermissionId is read right after InitializeComponent, so only a value already
            // present when the control is built takes effect. int.Parse throws on non-numeric
            // text.
            if (!(MyPermissionId.Text == ""))
            {
                IdPermission = int.Parse(MyPermissionId.Text);
                var _record = myRepositoryPermission.GetByPermission(IdModulo, IdPermission);
                // A null record leaves the collapsed defaults in place.
                if (!(_record == null))
                {
                    myPermission.PermissionRegistrar = _record.PermissionRegistrar;
                    myPermission.PermissionEditar = _record.PermissionEditar;
                    myPermission.PermissionEliminar = _record.PermissionEliminar;
                    myPermission.PermissionLeer = _record.PermissionLeer;
                }
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }
        public event EventHandler DigitationHomeViewLoaded;
        /// <summary>
        /// Raises DigitationHomeViewLoaded first, then loads the list with an empty search.
        /// </summary>
        private void DigitationHomeView_Loaded(object sender, RoutedEventArgs e)
        {
            DigitationHomeViewLoaded?.Invoke(this, EventArgs.Empty);

            txtSearch.Text = string.Empty;
            txtSearch.Focus();
            btnUpDate_Click(null, null);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Each dialog handler first shows the view returned by MainView.GetViewModal, then
            // reads its ids with int.Parse. Empty or non-numeric text throws FormatException after
            // that view is shown and before the dialog is created.
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();

            var modelProyecto = new MainModel
            {
                UserId = int.Parse(UserId.Text.ToString()),
                AcnaId = int.Parse(MyAcnaId.Text.ToString()),
                ClienteId = int.Parse(MyClienteId.Text.ToString()),
            };

            // ShowDialog blocks until the import window closes, so the reload below sees whatever
            // the dialog changed.
            var winRegisterImport = new DigitationFormListImportView(modelProyecto, myPermission);
            winRegisterImport.ShowDialog();
            // The worker reads txtSearch through Dispatcher.Invoke, which can only run after this
            // handler returns. The reload therefore uses the cleared search text. The same order
            // follows every dialog in this view.
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();

            // Unlike the other dialogs, export gets the year from MyAnio and no permission model.
            int myClienteId = int.Parse(MyClienteId.Text.ToString());
            int myAnio = int.Parse(MyAnio.Text.ToString());
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            var winFormExport = new DigitationFormExport2View(myAcnaId, myClienteId, myAnio);
            // Topmost ends false, so the dialog does not stay above other windows.
            winFormExport.Topmost = true;
            winFormExport.Topmost = false;
            winFormExport.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }



        private void btnCertificado_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            // The certificate list gets the user id as well as the AcnaId and client id.
            int myUserId = int.Parse(UserId.Text.ToString());
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            int myClienteId = int.Parse(MyClienteId.Text.ToString());
            var winFormCertificados = new DigitationFormListCertificadosView(myUserId, myAcnaId, myClienteId, myPermission);
            winFormCertificados.Topmost = true;
            winFormCertificados.Topmost = false;
            winFormCertificados.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }

        private void btnAsistente_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();

            var modelProyecto = new MainModel
            {
                UserId = int.Parse(UserId.Text.ToString()),
                AcnaId = int.Parse(MyAcnaId.Text.ToString()),
                ClienteId = int.Parse(MyClienteId.Text.ToString()),
            };

            // Same MainModel shape as import, built fresh for this dialog.
            var winFormAsistente = new DigitationFormListAsistentesView(modelProyecto, myPermission);
            winFormAsistente.Topmost = true;
            winFormAsistente.Topmost = false;
            winFormAsistente.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }

        /// <summary>
        /// Acts on the grid's selected row, not on the row whose button raised the click, because
        /// sender is ignored.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, including F2 on an empty grid, the method returns before
            // anything is shown.
            if (registrosDataGrid.SelectedItem == null) return;
            var _myModal = registrosDataGrid.SelectedItem as DigitationHomeModel;
            // Rows with an Id of zero or less open nothing.
            if (_myModal.Id > 0)
            {

                _viewModal = MainView.GetViewModal();
                _viewModal.Show();
                // Combines the ids from the text controls with the selected row's Id, CodigoImport
                // and IdProduccion. IdProyecto is added after the project lookup.
                var _myContraste = new DigitationContrasteModel
                {
                    IdUser = int.Parse(UserId.Text.ToString()),
                    IdAcna = int.Parse(MyAcnaId.Text.ToString()),
                    IdCliente = int.Parse(MyClienteId.Text.ToString()),
                    Anio = int.Parse(MyAnio.Text.ToString()),
                    IdAnio = int.Parse(MyAnioId.Text.ToString()),
                    Id = _myModal.Id,
                    PdCodigoImport = _myModal.CodigoImport,
                    IdProduccion = _myModal.IdProduccion,
                };

                myRepositoryMain = new MainRepository();
                // The project is looked up by client id with a fixed second argument of 1, and its
                // Id becomes IdProyecto.
                var _record = myRepositoryMain.GetByProyecto(_myContraste.IdCliente, 1);
                // When the client has no project, no form opens.
                if (_record == null) return;
                _myContraste.IdProyecto = _record.Id;

                // The status picks the form. "P" opens Contraste0 and "E" opens RegisterContraste.
                // "I" depends on ValidateSiExisteEfectivo. Any other value, null included, opens
                // NoEfectivo.
                if (!(_myModal.EstadoRealizado == "P"))
                {
                    if (_myModal.EstadoRealizado == "E")
                    {
                        var winFormContraste = new DigitationFormRegisterContrasteView(_myContraste, myPermission);
                        winFormContraste.Topmost = true;
                        winFormContraste.Topmost = false;
                        winFormContraste.ShowDialog();
                        btnUpDate_Click(null, null);
                        txtSearch.Text = string.Empty;
                        txtSearch.Focus();
                    }
                    else if (_myModal.EstadoRealizado == "I")
                    {
                        // The check receives the full contraste model, IdProyecto included.
                        var _exist = myRepository.ValidateSiExisteEfectivo(_myContraste);
                        // True opens NoEfectivo and false opens Contraste0.
                        if (_exist)
                        {
                            var winFormContrasteNoEfectivo = new DigitationFormRegisterContrasteNoEfectivoView(_myContraste, myPermission);
                            // Topmost stays true here and in the two branches below, so these
                            // dialogs stay above other windows.
                            winFormContrasteNoEfectivo.Topmost = true;
                            winFormContrasteNoEfectivo.ShowDialog();
                            btnUpDate_Click(null, null);
                            txtSearch.Text = string.Empty;
                            txtSearch.Focus();

                        }
                        else
                        {
                            var winFormContraste0 = new DigitationFormRegisterContraste0View(_myContraste, myPermission);
                            winFormContraste0.Topmost = true;
                            winFormContraste0.ShowDialog();
                            btnUpDate_Click(null, null);
                            txtSearch.Text = string.Empty;
                            txtSearch.Focus();
                        }

                    }
                    else
                    {
                        var winFormContrasteNoEfectivo = new DigitationFormRegisterContrasteNoEfectivoView(_myContraste, myPermission);
                        winFormContrasteNoEfectivo.Topmost = true;
                        winFormContrasteNoEfectivo.ShowDialog();
                        btnUpDate_Click(null, null);
                        txtSearch.Text = string.Empty;
                        txtSearch.Focus();
                    }


                }
                else
                {
                    // For example, a row with EstadoRealizado "P" comes here. The same Contraste0
                    // form also opens for "I" when ValidateSiExisteEfectivo returns false, but
                    // there Topmost is left true.
                    var winFormContraste0 = new DigitationFormRegisterContraste0View(_myContraste, myPermission);
                    winFormContraste0.Topmost = true;
                    winFormContraste0.Topmost = false;
                    winFormContraste0.ShowDialog();
                    btnUpDate_Click(null, null);
                    txtSearch.Text = string.Empty;
                    txtSearch.Focus();
                }
            }
        }

        /// <summary>
        /// Like editing, this acts on the selected row, and Suministro is passed as the third
        /// argument.
        /// </summary>
        private void btnLiberarBorrador_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;
            var _myModal = registrosDataGrid.SelectedItem as DigitationHomeModel;
            if (_myModal.Id > 0)
            {
                _viewModal = MainView.GetViewModal();
                _viewModal.Show();
                
                // Only the row's Id, IdProduccion and Suministro reach this dialog. No permission
                // model and no ids from the text controls are passed.
                int myId = _myModal.Id;
                int IdProduccion = _myModal.IdProduccion;
                string myEmail = _myModal.Suministro;
                var winFormLiberarBorrador = new DigitationFormLiberarBorradorView(myId, IdProduccion, myEmail);
                winFormLiberarBorrador.Topmost = true;
                winFormLiberarBorrador.Topmost = false;
                winFormLiberarBorrador.ShowDialog();
                btnUpDate_Click(null, null);
                txtSearch.Text = string.Empty;
                txtSearch.Focus();
            }
        }

        /// <summary>
        /// KeyUp bubbles up from child controls, so Enter or F2 typed in txtSearch also arrives
        /// here.
        /// </summary>
        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Listar reads txtSearch again, so pressing Enter searches with the text currently
                // typed.
                Listar();
                if (banner1.Visibility == Visibility.Visible)
                {
                    banner1.Visibility = Visibility.Hidden;
                }

                // Listar only starts the worker, so the Items checked here are still those of the
                // previous load.
                if (registrosDataGrid.Items.Count > 0 && registrosDataGrid.SelectedItem == null)
                {
                    var _firstItem = registrosDataGrid.Items[0];
                    // Selecting a row here lets a following F2 edit it without a click.
                    registrosDataGrid.SelectedItem = _firstItem;
                }
            }


            if (e.Key == Key.F2)
            {


                // With no selection, F2 edits the first row.
                if (registrosDataGrid.Items.Count > 0 && registrosDataGrid.SelectedItem == null)
                {
                    var _firstItem = registrosDataGrid.Items[0];
                    registrosDataGrid.SelectedItem = _firstItem;
                }

                if (banner1.Visibility == Visibility.Visible)
                {
                    banner1.Visibility = Visibility.Hidden;
                }
                // Editing then applies the same status rules as a double-click on the row.
                btnEdit_Click(null, null);
            }

            // Tab only hides banner1 and does not reload.
            if (e.Key == Key.Tab)
            {

                if (banner1.Visibility == Visibility.Visible)
                {
                    banner1.Visibility = Visibility.Hidden;
                }

            }

        }

        /// <summary>
        /// Sender and event args are unused, which is why the other handlers call this with nulls.
        /// </summary>
        private void btnUpDate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void registrosDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Acts on whatever row is selected, so a double-click outside a row still edits the
            // previously selected row.
            btnEdit_Click(null, null);
        }



        #region Listar
        private void Listar()
        {
            // Only the loading panel is shown. The grid, the counter and the message images stay
            // hidden until the completion handler picks what to reveal.
            panelLoading.Visibility = Visibility.Visible;
            panelInicio.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Hidden;

            imageEmpty.Visibility = Visibility.Hidden;
            imageError.Visibility = Visibility.Hidden;
            registrosDataGrid.Visibility = Visibility.Hidden;
            txtRegistros.Visibility = Visibility.Hidden;

            if (worker == null)
            {
                var newWorker = new BackgroundWorker();
                newWorker.DoWork += worker_DoWork;
                newWorker.RunWorkerCompleted += worker_RunWorkerCompleted;
                newWorker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                // RunWorkerAsync throws InvalidOperationException on a busy worker, which the
                // IsBusy check avoids.
                worker.RunWorkerAsync();
            }
            else
            {
                // The running job's completion handler sees this flag and starts another run,
                // which reads the newest search text. For example, three reload requests during
                // one run produce only one extra run.
                ListarPendiente = true;
            }

        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This local hides the field. It is the worker that raised DoWork, and it is used only
            // for the cancellation check.
            var worker = sender as BackgroundWorker;

            // Controls can only be read on the UI thread. The whole body, repository call
            // included, runs there while the worker thread waits.
            Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    // Trim keeps leading or trailing spaces from changing the search, and an empty
                    // box passes an empty string.
                    string mySearch = txtSearch.Text.Trim();
                    int myAcnaId = int.Parse(MyAcnaId.Text);
                    // Reset on every run so the completion handler sees only this run's result.
                    ErrorMessage = null;
                    StateList = false;
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // If GetByAll returns null, the Count below throws and the catch records its
                    // message, so the error panel appears.
                    _listar = myRepository.GetByAll(myAcnaId, mySearch, myPermission);
                    if (_listar.Count > 0)
                    {
                        // An empty list leaves StateList false, which shows the "Sin Datos!" panel
                        // instead of the grid.
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a non-numeric MyAcnaId, ends in the error panel with
                    // this message.
                    ErrorMessage = ex.Message;
                }
            }));
        }

        /// <summary>
        /// In the cancelled and error cases, the grid stays hidden as Listar left it.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // While a request is pending, this run's result is not shown, and the loading panel
            // stays up until the rerun completes.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }
            panelLoading.Visibility = Visibility.Hidden;

            // A cancelled run sets only State, and panelMessage stays hidden as Listar left it.
            if (e.Cancelled)
            {
                State.Text = "Operación cancelada";
            }
            else if (String.IsNullOrEmpty(ErrorMessage))
            {
                // State.Text is not changed on success, so it keeps any text from an earlier
                // empty, error or cancelled run.
                if (StateList)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    // The grid receives this run's collection through its DataContext.
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    // For example, 25 rows show "25 Registros Cargados".
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    // The grid and the counter are hidden again here, although Listar already hid
                    // them.
                    registrosDataGrid.Visibility = Visibility.Hidden;
                    txtRegistros.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                // The exception message is shown exactly as it was thrown.
                Message.Text = ErrorMessage;
            }
        }
        #endregion

        private void btnFiltrarPendientes_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            // The Pendientes, Borradores, SyncDoc and NoSyncDoc dialogs receive only the AcnaId
            // and the permission model.
            var winFormPendientes = new DigitationFormListFiltrarPendientesView(myAcnaId, myPermission);
            winFormPendientes.Topmost = true;
            winFormPendientes.Topmost = false;
            winFormPendientes.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }

        private void btnFiltrarBorradores_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            var winFormBorradores = new DigitationFormListFiltrarBorradoresView(myAcnaId, myPermission);
            winFormBorradores.Topmost = true;
            winFormBorradores.Topmost = false;
            winFormBorradores.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }

        private void btnUpDateResumen_Click(object sender, RoutedEventArgs e)
        {
            // Only hides banner1. Unlike btnUpDate_Click, it does not call Listar.
            if (banner1.Visibility == Visibility.Visible)
            {
                banner1.Visibility = Visibility.Hidden;
            }
        }

        private void ClearScape_KeyDown(object sender, KeyEventArgs e)
        {
            // Clearing the text does not reload the list, so the grid keeps its rows until the
            // next Enter or reload, which then uses the empty search.
            if (e.Key == Key.Escape)
            {
                // Casting sender lets the handler serve any TextBox. A sender that is not a
                // TextBox still has Escape marked handled.
                var _myTextBox = sender as TextBox;
                if (_myTextBox != null)
                {
                    _myTextBox.Text = string.Empty; // Limpiar el texto del TextBox
                }
                e.Handled = true; // Marcar el evento como manejado
            }
        }

        private void btnSyncDoc_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            var winFormSync = new DigitationFormSyncDocView(myAcnaId, myPermission);
            winFormSync.Topmost = true;
            winFormSync.Topmost = false;
            winFormSync.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }

        private void btnNoSyncDoc_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = MainView.GetViewModal();
            _viewModal.Show();
            int myAcnaId = int.Parse(MyAcnaId.Text.ToString());
            // ShowDialog blocks here too, so the reload below sees the state the dialog left.
            var winFormNoSyncDoc = new DigitationFormListFiltrarNoSyncDocView(myAcnaId, myPermission);
            winFormNoSyncDoc.Topmost = true;
            winFormNoSyncDoc.Topmost = false;
            winFormNoSyncDoc.ShowDialog();
            btnUpDate_Click(null, null);
            txtSearch.Text = string.Empty;
            txtSearch.Focus();
        }
    }



}
