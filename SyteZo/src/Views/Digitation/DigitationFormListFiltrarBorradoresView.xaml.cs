/*
 * Lists the draft records of one Acna within a date range, filtered by the search box, in a grid.
 * Typing in the search box or pressing update calls Listar, which checks that both dates have text
 * and shows the loading panel. It then runs the background worker or, if the worker is busy, marks
 * one more pass as pending. DoWork reads the search and date texts through the dispatcher, fetches
 * the list from the repository into _listar and sets StateList. The completion handler either
 * starts the pending pass or shows the grid with a count, an empty message or an error message.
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
using System.Windows.Media.Effects;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormListFiltrarBorradoresView.xaml
    /// </summary>
    public partial class DigitationFormListFiltrarBorradoresView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        //inicia recursos para creación de ventana modal de fondo
        private _MainModalView _viewModal = null;
        //termina recursos para creación de ventana modal de fondo

        //permisos
        private string PermissionRegistrar { get; set; }
        private string PermissionEditar { get; set; }
        private string PermissionEliminar { get; set; }

        /// <summary>
        /// Sent as Acna in every filter query.
        /// </summary>
        private int IdAcna { get; set; }

        /// <summary>
        /// Set by DoWork and read by the completion handler to choose between the result views and
        /// the error view.
        /// </summary>
        private bool StateList { get; set; }

        private readonly BackgroundWorker worker = new BackgroundWorker();

        private IDigitationFiltrarRepository myRepository { get; set; }

        /// <summary>
        /// Set when Listar is called while the worker is busy, and cleared when the completion
        /// handler starts the extra pass. Many requests during one pass therefore collapse into a
        /// single rerun.
        /// </summary>
        private bool pendingListar;

        /// <summary>
        /// Local copy of the permissions, left with its defaults when the caller passes null.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        public DigitationFormListFiltrarBorradoresView(int _idAcna, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationFiltrarRepository();
            //recibiendo parametros
            IdAcna = _idAcna;
            titleVentana.Text = "Registros En Borrador";

            //Validando permisos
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

            //Preparing for use background
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Replaced on every pass, and bound to the grid's DataContext when it has rows.
        /// </summary>
        private ObservableCollection<DigitationFiltrarModel> _listar { get; set; }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnSalir_Click(null, null);
            }
        }

        /// <summary>
        /// Closes the shared modal background before this window. Escape also comes here, with null
        /// arguments.
        /// </summary>
        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        /// <summary>
        /// Every key release starts or queues a query with the current text, so the date checks in
        /// Listar also run on each key.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }
        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }

        private void Listar()
        {
            // Dates are only checked for having text. The first empty one is reported, and the
            // panels are left unchanged.
            if(txtFechaDesde.Text.Length == 0)
            {

                MessageBox.Show("Campo de Fecha Desde está vacío");

            }

            else if (txtFechaHasta.Text.Length == 0)
            {

                MessageBox.Show("Campo de Fecha Hasta está vacío");

            }

            else
            {
                // Everything except the loading panel is hidden, so an old grid or message does
                // not show while the query runs.
                panelLoading.Visibility = Visibility.Visible;
                panelMessage.Visibility = Visibility.Collapsed;
                imageEmpty.Visibility = Visibility.Collapsed;
                imageError.Visibility = Visibility.Collapsed;
                registrosDataGrid.Visibility = Visibility.Collapsed;
                txtRegistros.Visibility = Visibility.Collapsed;

                //si es nulo se puede crear otro para la peticion
                if (worker == null)
                {
                    var worker_paralelo = new BackgroundWorker();
                    worker_paralelo.DoWork += worker_DoWork;
                    worker_paralelo.RunWorkerCompleted += worker_RunWorkerCompleted;
                    worker_paralelo.RunWorkerAsync();
                }
                //si no esta ocupado el trabajador principal se usa el principal
                else if (!worker.IsBusy)
                {
                    // A request made while the worker is busy is queued. When the running pass
                    // ends, one more pass runs and reads the current search text.
                    worker.RunWorkerAsync();
                }
                else
                {
                    pendingListar = true;
                }
            }

        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The work runs on the UI thread through the dispatcher because it reads the text
            // boxes. Each pass reads the current search text, which is what lets a queued pass
            // pick up the latest input.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string _search = txtBuscar.Text;
                    StateList = false;

                    var oFiltrarBorrdores = new DigitationFiltrarModel();
                    oFiltrarBorrdores.Acna = IdAcna;
                    oFiltrarBorrdores.FechaDesde = txtFechaDesde.Text;
                    oFiltrarBorrdores.FechaHasta = txtFechaHasta.Text;
                    // The dates go to the repository as the raw text of the fields.
                    _listar = myRepository.GetByBorradoresAll(_search, oFiltrarBorrdores);

                    // StateList stays false only if the fetch or the count throws. In that case
                    // the message box is shown, and the completion handler then shows the error
                    // panel.
                    if (_listar.Count >= 0)
                    {
                        StateList = true;
                    }

                }
                catch (Exception err)
                {
                    MessageBox.Show(err.Message, "no se pudo listar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A queued request starts a new pass and returns before any panel changes, so the
            // loading panel stays up until the last pass ends.
            if (pendingListar && sender == worker)
            {
                pendingListar = false;
                worker.RunWorkerAsync();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            if (StateList)
            {
                // Example: 12 rows show the grid with "12 Registros borradores", while zero rows
                // show the Sin Datos! panel instead.
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;
                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros borradores";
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
