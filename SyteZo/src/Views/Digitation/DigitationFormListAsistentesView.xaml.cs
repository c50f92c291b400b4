/*
 * Shows a window that lists the assistant assignments for the client and year in the caller's
 * parameters, optionally narrowed to one inspector picked in a combo box. The constructor copies
 * the caller's parameters and permissions, looks up the year through the repository, fills the
 * inspector combo and starts the first load. Every load goes through Listar, which shows the
 * loading panel and starts the shared BackgroundWorker. DoWork runs the query and leaves its
 * result in the _listar and StateList fields, and RunWorkerCompleted reads those fields to show
 * the grid with a count, an empty message or an error message.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormListAsistentesView : Window
    {

        #region CONFIGURACION VENTANA
		/// <summary>
		/// Native call used by the title-bar handler to pass a mouse press on to Windows, so the
		/// window can be dragged.
		/// </summary>
		[DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);


        /// <summary>
        /// Taken from _MainModalView.GetViewModal() on exit, so the shared modal view is closed
        /// together with this window.
        /// </summary>
        private _MainModalView _viewModal = null;

        #endregion

        #region DECLARACION DE VARIABLES GLOBALES
        /// <summary>
        /// Written by DoWork and read by RunWorkerCompleted; false means the query threw, and it
        /// selects the error message.
        /// </summary>
        private bool StateList = false;

        /// <summary>
        /// A fresh model filled field by field, so nothing done to it here changes the caller's
        /// object.
        /// </summary>
        private MainModel myParametros = new MainModel();
        private PermissionModel myPermission = new PermissionModel();
        private IDigitationAsignacionAsistenteRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Result of the last successful load; it becomes the grid's DataContext.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<DigitationAsignacionAsistenteModel> _listar;

        #endregion


        public DigitationFormListAsistentesView(MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationAsignacionAsistenteRepository();

            //PARAMETROS DEL MODEL GLOBAL
            #region PARAMETROS
            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
                // Anio is not copied from the caller but fetched from the repository by AcnaId;
                // when _myParametros is null every field keeps its MainModel default.
                myParametros.Anio = myRepository.GetAnio(_myParametros.AcnaId);
            }

            titleVentana.Text = "Lista de asisgnación de asistentes";
            #endregion

            //VERIFICA PERMISOS DE ACCION PARA OCULTAR O MOSTRAR BOTONES
            #region PERMISOS
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar    = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar  = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer      = _myPermission.PermissionLeer;
            }

            // The permission is a string compared with "Visible"; any other value, including null
            // when no permissions were passed, collapses the register button.
            btnRegister.Visibility = (myPermission.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed);
            #endregion

            // Handlers are attached once here; every later Listar call reuses this same worker.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // The combo is filled before the first load because DoWork reads its selection; with
            // nothing selected the inspector Id sent is 0.
            listarInspector();
            Listar();
        }


        #region MOVER VENTANA Y BOTONES (MAXIMIZAR,MINIMIZAR Y CERRAR)
        //MOVER VENTANA
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // WM_NCLBUTTONDOWN with HT_CAPTION makes Windows treat the press as one on a title bar
            // and start moving the window.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        #endregion

        #region METODOS PARA BUSQUEDA U LISTADO
        private void listarInspector()
        {
            // When the repository returns null the combo keeps whatever items it already had.
            var _lista = myRepository.GetByInspector(myParametros.ClienteId);
            if (_lista != null)
                comboInspector.ItemsSource = _lista;
        }

        #endregion

        #region ACCIONES DE BOTONES
        /// <summary>
        /// Escape goes through the same path as the exit button, passing null for sender and args.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            //cerrar ventana con touch Escape
            if (e.Key == Key.Escape) btnSalir_Click(null,null);
        }

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);

            this.Close();
        }

        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            // This window closes first, and the register form gets the same parameter and
            // permission copies.
            this.Close();
            var myForm = new DigitationFormRegisterAsignacionAsistenteView(myParametros,myPermission);
            myForm.Topmost = true;
            myForm.Show();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Refresh reloads the inspector list as well as the records.
            listarInspector();
            Listar();
        }

        /// <summary>
        /// Each selection change asks for a reload; a change made while a load is running starts no
        /// new load.
        /// </summary>
        private void comboInspector_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Listar();
        }

        //INICIANDO PROCESO DE CARGA
        private void Listar()
        {
            //INICIALIZANDO MENSAJES
            panelLoading.Visibility = Visibility.Visible;
            // Everything except the loading panel is hidden until the completion handler decides
            // what to show.
            panelMessage.Visibility = Visibility.Hidden;
            imageEmpty.Visibility   = Visibility.Hidden;
            imageError.Visibility   = Visibility.Hidden;
            registrosDataGrid.Visibility  = Visibility.Hidden;
            txtRegistros.Visibility  = Visibility.Hidden;

            if (worker == null)
            {
                var _worker = new BackgroundWorker();
                _worker.DoWork += worker_DoWork;
                _worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                _worker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                // Starts only when the worker is idle; a call during a running load has no effect.
                worker.RunWorkerAsync();
            }
        }

        //LISTADO DE DATOS
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread, which is needed to read
            // comboInspector; the repository query therefore also runs on the UI thread while the
            // worker thread waits.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    int Id = 0;
                    // SelectedIndex is -1 when nothing is selected, and Id then stays 0.
                    if (comboInspector.SelectedIndex >= 0)
                        Id = (int)comboInspector.SelectedValue;

                    // Reset before the query so that if it throws, the flag stays false and the
                    // error message is shown.
                    StateList = false;
                    _listar = myRepository.GetByAll(myParametros.ClienteId, myParametros.Anio, Id, myPermission);
                    if (_listar.Count >= 0) 
                        StateList = true;
                    else
                        StateList = false;

                }
                catch (Exception ex)
                {
                    // The exception is shown and swallowed; _listar keeps its previous value and
                    // StateList stays false.
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });
        }
        //CALLBACK QUE INDICA DE LA OPERACION FINALIZO  
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //DETENIENDO LOADING OOPERACION FINALIZO
            panelLoading.Visibility = Visibility.Hidden;
            // Three outcomes: items found shows the grid, an empty list shows the empty message,
            // and a failed query shows the error message.
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;

                    txtRegistros.Visibility = Visibility.Visible;
                    // For example, 12 items gives "12 Registros Cargados".
                    txtRegistros.Text       = _listar.Count.ToString()+" Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";
                    registrosDataGrid.Visibility = Visibility.Hidden;
                    txtRegistros.Visibility  = Visibility.Hidden;
                }
            }
            else
            {
                // In the error branch the grid and count stay hidden from when Listar hid them.
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;
                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }

        #endregion

    }
}
