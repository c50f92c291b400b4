/*
 * Shows a client's certificates for one Acna year in a grid, and reloads them when the search
 * text, the radio filter or the inspector combo changes or when refresh is pressed. Every load
 * goes through Listar, which switches to the loading panel and starts the shared BackgroundWorker.
 * worker_DoWork runs the query and leaves its result in _listar and StateList.
 * worker_RunWorkerCompleted then turns that result into the grid, an empty notice or an error
 * notice. The action buttons close this window and open another view, passing on the ids and the
 * permission copy.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.ComponentModel;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormListCertificadosView.xaml
    /// </summary>
    public partial class DigitationFormListCertificadosView : Window
    {
        /// <summary>
        /// Win32 SendMessage, used by pnlControlerBar_MouseLeftButtonDown to hand a drag of the
        /// window over to the system.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private int IdUser;
        private int IdAcna;
        private int IdCliente;
        /// <summary>
        /// Year text fetched once in the constructor from IdAcna and passed unchanged to every
        /// GetByAll query.
        /// </summary>
        private string IdAnio;
        /// <summary>
        /// Written by worker_DoWork to record whether the last query returned a list, and read by
        /// worker_RunWorkerCompleted to choose between showing results and showing the error
        /// notice.
        /// </summary>
        private Boolean StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy; being a bool, several such calls
        /// collapse into a single follow-up load.
        /// </summary>
        private Boolean ListarPendiente;
        private String PermissionRegistrar;
        private String PermissionEditar;
        private string PermissionEliminar;
        private _MainModalView _viewModal = null;
        /// <summary>
        /// The window's own copy of the caller's permissions: it decides button visibility, goes
        /// into every query and is handed to each window opened from here.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private IDigitationCertificadoRepository myRepository;
        /// <summary>
        /// One worker is reused for every load, and its handlers are attached once in the
        /// constructor.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Result of the last query; worker_RunWorkerCompleted binds it to the grid.
        /// </summary>
        private ObservableCollection<DigitationCertificadoModel> _listar;
        public DigitationFormListCertificadosView(int _idUser, int _idAcna, int _idCliente, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new DigitationCertificadoRepository();
            IdUser = _idUser;
            IdAcna = _idAcna;
            IdCliente = _idCliente;
            IdAnio = myRepository.GetAnio(IdAcna);

            titleVentana.Text = "Lista De Certificados";

            // With a null permission argument, the fields keep whatever a new PermissionModel
            // holds.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;
            // Only the exact string "Visible" shows a button; any other value, including null,
            // collapses it.
            btnRegister.Visibility = myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;
            btnDeleteAll.Visibility = myPermission.PermissionEliminar == "Visible" ? Visibility.Visible : Visibility.Collapsed;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            listarInspector();
            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so the
            // system drags the window as if its title bar were pressed.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void listarInspector()
        {
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape closes the window the same way the exit button does.
                btnSalir_Click(null, null);
            }
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // This list closes first; the register window receives the same user, Acna, client and
            // permission copy.
            this.Close();
            DigitationFormRegisterCertificadoView wind = new DigitationFormRegisterCertificadoView(IdUser, IdAcna, IdCliente, myPermission);
            wind.Topmost = true;
            wind.Show();
            return;
        }

        private void btnDeleteAll_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            DigitationFormDeleteAllCertificadoView wind = new DigitationFormDeleteAllCertificadoView(IdUser, IdAcna, IdCliente, myPermission);
            wind.Topmost = true;
            wind.Show();
            return;
        }

        private void btnLiberar_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            DigitationCertificadoModel objEmpleado = registrosDataGrid.SelectedItem as DigitationCertificadoModel;

            // A row with an Id of zero or below opens nothing and leaves this window open.
            if (objEmpleado.Id > 0)
            {
                int id = objEmpleado.Id;
                DigitationFormLiberarCertificadoView wind = new DigitationFormLiberarCertificadoView(IdUser, IdAcna, IdCliente, id, myPermission);
                wind.Topmost = true;
                // Topmost is set before Show and cleared after it, so the new window comes to the
                // front once and then stacks normally.
                wind.Show();
                wind.Topmost = false;
                this.Close();
                return;
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            DigitationCertificadoModel objEmpleado = registrosDataGrid.SelectedItem as DigitationCertificadoModel;

            if (objEmpleado.Id > 0)
            {
                int id = objEmpleado.Id;
                Console.WriteLine("id certi "+id.ToString());
                DigitationFormDeleteCertificadoView wind = new DigitationFormDeleteCertificadoView(IdUser, IdAcna, IdCliente, id, myPermission);
                wind.Topmost = true;
                wind.Show();
                wind.Topmost = false;
                this.Close();
                return;
            }
        }

        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            // Every key release starts or queues a reload; DoWork reads the search box when it
            // runs, so a queued reload sees the latest text.
            Listar();                                   
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            listarInspector(); 

            // Clears the search and resets the filter to all before reloading, so refresh lists
            // every certificate.
            txtBuscar.Text = "";
            rdbFilterTodo.IsChecked = true;
            Listar();
        }

        private void btnRdioButton_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void comboInspector_Change(object sender, SelectionChangedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // Leaves only the loading panel visible; worker_RunWorkerCompleted later reveals the
            // grid or one of the messages.
            this.panelLoading.Visibility = Visibility.Visible;
            this.panelMessage.Visibility = Visibility.Collapsed;
            this.imageEmpty.Visibility = Visibility.Collapsed;
            this.imageError.Visibility = Visibility.Collapsed;
            this.registrosDataGrid.Visibility = Visibility.Collapsed;
            this.txtRegistros.Visibility = Visibility.Collapsed;
            if (worker == null)
            {
                var workerc = new BackgroundWorker();
                workerc.DoWork += worker_DoWork;
                workerc.RunWorkerCompleted += worker_RunWorkerCompleted;
                workerc.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                // A request made while a load runs is queued; that load's completion handler
                // then runs it instead of replacing the loading panel.
                worker.RunWorkerAsync();
            }
            else
            {
                // Example: typing three letters quickly starts a load on the first key and sets
                // this flag on the next two, so completion runs just one more load with all three
                // letters.
                ListarPendiente = true;
            }
        }

        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body, query included, runs on the UI thread through the dispatcher, so the
            // controls can be read directly, but the window does not respond while the query runs.
            this.Dispatcher.Invoke(() => {
                try
                {
                    int filtro = 0;
                    // Later checks override earlier ones: rdbFilterTodo gives 0, rdbFilterLibres
                    // 1, rdbFilterUtilizados 2, and with none checked the filter stays 0.
                    if (rdbFilterTodo.IsChecked.GetValueOrDefault())
                    {
                        filtro = 0;                        
                    }
                    if (rdbFilterLibres.IsChecked.GetValueOrDefault())
                    {
                        filtro = 1;
                    }
                    if (rdbFilterUtilizados.IsChecked.GetValueOrDefault())
                    {
                        filtro = 2;
                    }

                    String valueTxt = this.txtBuscar.Text;
                    // The inspector argument is always 0 here.
                    int Inspector = 0;

                    // Cleared before the query, so an exception leaves completion on the error
                    // branch.
                    StateList = false;
                    _listar = myRepository.GetByAll(valueTxt, IdCliente, IdAnio, Inspector, filtro, myPermission);
                    // A count is never negative, so StateList becomes true whenever GetByAll
                    // returns a list.
                    if (!(_listar.Count < 0))
                    {
                        StateList = true;
                    }
                }
                catch (Exception ex)
                {
                    // After this message StateList is still false, so completion also shows the
                    // error notice.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A queued request reruns through Listar, which resets the panels and restarts the
            // load; the result just fetched is not displayed.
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
                    // For example, 12 rows gives "12 Registros Cargados".
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    
                    // With zero rows, the empty notice shows and the grid and count are hidden.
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
                
                // On failure the error notice shows; the grid and count stay collapsed from
                // Listar.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }
    }
}
