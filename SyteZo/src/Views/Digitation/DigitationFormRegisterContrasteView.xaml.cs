/*
 * Hosts a WPF window for registering or editing a contrast digitation record. The constructor
 * copies the record's identifiers and the caller's permissions into fields, subscribes the
 * background worker's handlers, moves focus to the contrast date field and then runs PanelInicial.
 * The field values are in place before PanelInicial runs, so the form's initial state can draw on
 * them. Dragging the control bar moves the window through a native SendMessage call on the
 * window's own handle.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.Views;
using SyteZo.Views.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteView : Window
    {
        private OperationsFormListMarcasView _operationsFormListMarcasView;
        private _MainModalView _viewModal = null;

        /// <summary>
        /// Starts as a fresh PermissionModel, so when the caller passes no permissions the form
        /// keeps that model's default values.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();      

        #region VARIABLE GLOBAL
        /// <summary>
        /// Filled once in the constructor from the incoming parameter model; IdRegistro comes from
        /// its Id property and NombreAnio from its Anio property.
        /// </summary>
        private int IdUser, IdAcna, IdCliente, IdProyecto, IdAnio, NombreAnio, IdRegistro;
        private string CodigoImport;
        private int IdRegistroProduccion;
        private bool campoRequeridoPorCliente;
        private string StateText = string.Empty;
        private bool State_temp = false;
        private bool State_escape = false;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;
        private string temp_numeroCertificado;
        private int errorLecturaRetirado = 0;
        private int errorLecturaInstalado = 0;
        private int noCoincideAñoRetirado = 0;
        private int noCoincideAñoInstalado = 0;
        private int noCoincideMarcaRetirado = 0;
        private int noCoincideMarcaInstalado = 0;
        private int noCoincideSerieRetirado = 0;
        private int noCoincideSerieInstalado = 0;
        private string[] datoNoCoincide = { };
        private int datoNoCoincideLength = 0;
        bool loadInit;
        bool StateAdd, StateEdit;
        string numeroSuministroSincronizado = string.Empty;
        string numeroCertificadoSincronizado = string.Empty;
        string codigoCertificadoSincronizado = string.Empty;
        /// <summary>
        /// Readonly, so the same worker instance and the same handlers serve every run.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        DigitationContrasteModel datosProgramacion = new DigitationContrasteModel();
        DigitationContrasteModel datosProduccion = new DigitationContrasteModel();
        ObservableCollection<DigitationContrasteModel> MaterialesInstalados = new ObservableCollection<DigitationContrasteModel>();
        ObservableCollection<DigitationContrasteModel> MaterialesRecuperados = new ObservableCollection<DigitationContrasteModel>();
        IDigitationContrasteRepository myRepository;
        List<ComboBox> comboMateriales;
        #endregion

        /// <summary>
        /// Native user32 entry point, used only to start a window drag from the custom control bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern nint SendMessage(nint hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Every identifier is read from parametros with no null check, so a null parameter model
        /// fails here.
        /// </summary>
        public DigitationFormRegisterContrasteView(DigitationContrasteModel parametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationContrasteRepository();
            this.IdUser = parametros.IdUser;
            this.IdAcna = parametros.IdAcna;
            this.IdCliente = parametros.IdCliente;
            this.IdProyecto = parametros.IdProyecto;
            this.IdAnio = parametros.IdAnio;
            this.NombreAnio = parametros.Anio;
            this.IdRegistro = parametros.Id;
            this.CodigoImport = parametros.PdCodigoImport;
            this.IdRegistroProduccion = parametros.IdProduccion;
            this.Topmost = false;

            System.Threading.Thread.Sleep(50);
            // A null _myPermission skips the copy, leaving myPermission with its defaults rather
            // than throwing.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            // Read from myPermission after the optional copy, so these strings hold either the
            // caller's values or the defaults.
            this.PermissionRegistrar = myPermission.PermissionRegistrar;
            this.PermissionEditar = myPermission.PermissionEditar;
            this.PermissionEliminar = myPermission.PermissionEliminar;

            // Se enlazan una sola vez, así cada guardado corre el mismo DoWork y su cierre.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Focus is requested before PanelInicial runs.
            this.txtFechaContraste.Focus();
            PanelInicial();
        }

        /// <summary>
        /// Handles a left-button press on the control bar and lets the window be dragged from
        /// there.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Passes the codes named WM_NCLBUTTONDOWN and HT_CAPTION from Util, so Windows handles
            // the press the way it handles a press on a title bar and the window follows the
            // mouse.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
    }
}
