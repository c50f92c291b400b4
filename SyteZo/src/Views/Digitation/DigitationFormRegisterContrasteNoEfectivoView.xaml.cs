/**
 * @file: DigitationFormRegisterContrasteNoEfectivoView.xaml.cs
 * @date: 09/2024
 * @version: 1.0.0
 */

using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.Views;
using SyteZo.Views.Operations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContrasteNoEfectivoView.xaml
    /// </summary>
    public partial class DigitationFormRegisterContrasteNoEfectivoView : Window
    {
        /// <summary>
        /// Win32 SendMessage from user32, used by pnlControlerBar_MouseLeftButtonDown to let the
        /// custom control bar drag the window.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Shared modal overlay, fetched from _MainModalView.GetViewModal() just before closing;
        /// both a confirmed cancel and a confirmed save close it together with this window.
        /// </summary>
        private _MainModalView _viewModal = null;

        /// <summary>
        /// Holds the one open marks-list window; btnListMedidor_Click resets it to null from that
        /// window's Closed event, so a non-null value means the window is still open.
        /// </summary>
        private OperationsFormListMarcasView _operationsFormListMarcasView; // variable global
        // DESDE OTRAS PAGINAS
        private int IdUser = 0;
        /// <summary>
        /// Context ids copied from the caller's DigitationContrasteModel in the constructor;
        /// btnConvertirEfectivo_Click hands the same values to the effective-contrast form. IdAcna
        /// must be above zero before ComboInspector_Listar loads any inspector.
        /// </summary>
        private int IdAcna = 0;
        /// <summary>
        /// IdCliente selects the rules used across the form: 2 enables impediment code and subcode
        /// lookups and their checks at save, and values above 2 make the observation text mandatory
        /// at save.
        /// </summary>
        private int IdCliente = 0;
        private int IdProyecto = 0;
        private int IdAnio = 0;
        private int NombreAnio = 0;
        /// <summary>
        /// Supply record id: it loads the header data, and Validate(IdRegistro) in worker_DoWork
        /// decides between editing and adding.
        /// </summary>
        private int IdRegistro = 0;
        private string CodigoImport = "";

        /// <summary>
        /// Above zero means an impediment record already exists for this supply; the constructor
        /// then reloads it, and the conversion button deletes it.
        /// </summary>
        private int IdRegistroProduccion = 0;

        //***************************************
        //OBTENCION DE PERMISOS  ******************
        //***************************************
        private string PermissionRegistrar = "";
        private string PermissionEditar = "";
        private string PermissionEliminar = "";
        /// <summary>
        /// Certificate number loaded with the existing record. txtCertificado_LostFocus skips the
        /// already-used check when the typed number equals it.
        /// </summary>
        private string temp_numeroCertificado = "";
        /// <summary>
        /// True only while the constructor replays a saved record through the LostFocus handlers.
        /// It stops LimpiarCamposItem* from wiping dependent fields and validateItem* from showing
        /// error markers during that replay.
        /// </summary>
        private bool loadInit = false;
        /// <summary>
        /// Draft flag, set by btnGuardar_Click when PdBorrador is "1". Like loadInit, it suppresses
        /// field clearing and markers, and it also skips the field checks at save; it is reset
        /// before the worker starts.
        /// </summary>
        private bool State_temp = false;
        /// <summary>
        /// Outcome of the last save attempt, written by worker_DoWork and read by
        /// worker_RunWorkerCompleted; each branch clears the other flag before its repository call.
        /// </summary>
        private bool StateAdd = false;
        private bool StateEdit = false;
        /// <summary>
        /// seguroCodigoImpedimento is true when the accepted code has subcodes, which makes subcode
        /// 1 required at save; seguroSubCodigoImpedimento is true when subcode 1 was accepted by
        /// validateSubTipoImpedimentoCodigo.
        /// </summary>
        private bool seguroCodigoImpedimento = false;
        private bool seguroSubCodigoImpedimento = false;
        /// <summary>
        /// Starts as a new PermissionModel. The constructor copies the caller's four permissions
        /// into it, and it is passed on to the marks list and to the effective-contrast form.
        /// </summary>
        private SyteZo.Models.PermissionModel myPermission = new SyteZo.Models.PermissionModel();
        private string[] datoNoCoincide = new string[] { };
        /// <summary>
        /// Values captured from the loaded records; the external-document button opens the document
        /// only when both the certificate number and the code are non-empty.
        /// </summary>
        private string numeroSuministroSincronizado = string.Empty;
        private string numeroCertificadoSincronizado = string.Empty;
        private string codigoCertificadoSincronizado = string.Empty;

        //***************************************
        //METODOS DE ALIMENTACION Y ACTUALIZACION 
        //***************************************
        IDigitationContrasteRepository myRepository;
        /// <summary>
        /// datosProgramacion keeps the scheduled values of the supply, and its scheduled date is
        /// compared with the contrast date. datosProduccion accumulates every accepted field and is
        /// the object the worker saves.
        /// </summary>
        DigitationContrasteModel datosProgramacion = new DigitationContrasteModel();
        DigitationContrasteModel datosProduccion = new DigitationContrasteModel();
        /// <summary>
        /// Runs the save; its handlers are attached once in the constructor, and btnGuardar_Click
        /// only starts it.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Loads the supply record for IdRegistro into the read-only header fields and
        /// datosProgramacion. When IdRegistroProduccion is above zero, it also loads the saved
        /// impediment record and pushes each value through its field handler with loadInit set, so
        /// datosProduccion ends up holding exactly what those handlers accept. Permissions and the
        /// worker handlers are wired last, whether or not a record was found.
        /// </summary>
        public DigitationFormRegisterContrasteNoEfectivoView(DigitationContrasteModel parametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            // The repository must exist before any lookup below; worker_DoWork creates a fresh one
            // for each save.
            myRepository = new DigitationContrasteRepository();
            
            IdUser = parametros.IdUser;
            IdAcna = parametros.IdAcna;
            IdCliente = parametros.IdCliente;
            IdProyecto = parametros.IdProyecto;
            IdAnio = parametros.IdAnio;
            NombreAnio = parametros.Anio;
            IdRegistro = parametros.Id;
            CodigoImport = parametros.PdCodigoImport;
            IdRegistroProduccion = parametros.IdProduccion;

            // alimentación por services
            var resultRepository = myRepository.GetBySuministro(IdRegistro);
            // A missing supply record leaves every field empty; the else branch then offers to
            // close the window.
            if(resultRepository != null)
            {
                // registrar hora inicio digitación
                DateTime currentDate = DateTime.Now;
                // The start time is taken when the form opens, as current-culture text, and is
                // saved with datosProduccion; reopening an existing record sets a new start time
                // instead of reusing the stored one.
                datosProduccion.PdHoraInicioDigitacion = currentDate.ToString();

                //Cargos iniciales
                txtSST.Text = resultRepository.SST.Trim().ToString();
                txtManser.Text = resultRepository.Manser.Trim().ToString();
                txtSuministro.Text = resultRepository.Suministro.Trim().ToString();
                txtUsuario.Text = resultRepository.UsuarioNombre.Trim().ToString();
                txtDireccion.Text = resultRepository.UsuarioDireccion.Trim().ToString();
                txtDistrito.Text = resultRepository.UsuarioDistrito.Trim().ToString();
                // Rounded to two decimals both for display and for datosProgramacion; for example,
                // an average of 12.346 shows as 12.35.
                txtConsumo.Text = Math.Round(resultRepository.ConsumoPromedio, 2).ToString();
                txtLectura.Text = resultRepository.ProgramacionLectura.Trim().ToString();
                txtSemana.Text = "Importación "+resultRepository.Semana.Trim().ToString();

                //datos programados
                txtFechaProgramada.Text = resultRepository.ProgramacionFechaProgramada.Trim().ToString();
                // Must be dd/MM/yyyy text, because txtFechaContraste_LostFocus parses it with
                // ParseExact; while it is empty, that handler rejects every contrast date.
                datosProgramacion.ProgramacionFechaProgramada = resultRepository.ProgramacionFechaProgramada.Trim().ToString();
                datosProgramacion.ConsumoPromedio = Math.Round(resultRepository.ConsumoPromedio, 2);
                datosProgramacion.ProgramacionMarca = resultRepository.ProgramacionMarca.Trim().ToString();
                datosProgramacion.ProgramacionSerie = resultRepository.ProgramacionSerie.Trim().ToString();


                numeroSuministroSincronizado = resultRepository.Suministro.Trim().ToString();

                // oculto panel de actualizacion de registro
                panelActualizacionRegistro.Visibility = Visibility.Collapsed;


                //tipoDocumentoIdentidad
                comboUsuarioPresenteTipoDni.Items.Add("DNI");
                comboUsuarioPresenteTipoDni.Items.Add("DUPL");
                comboUsuarioPresenteTipoDni.Items.Add("CE");
                comboUsuarioPresenteTipoDni.Items.Add("CIP");
                comboUsuarioPresenteTipoDni.Items.Add("OT");
                comboUsuarioPresenteTipoDni.Items.Add("RUC");
                comboUsuarioPresenteTipoDni.Items.Add("CB_");
                comboUsuarioPresenteTipoDni.Items.Add("PAS");


                // Only client 2 is offered impediment codes: the code list comes from
                // GetByTipoImpedimento, and both subcode lists stay empty until a code is accepted
                // in comboImpedimentoCodigo_LostFocus. For every other client the impediment panel
                // is hidden, and no impediment checks run at save.
                if (IdCliente == 2)
                {
                    comboImpedimentoCodigo.ItemsSource = null;
                    comboImpedimentoCodigo.SelectedIndex = -1;
                    comboImpedimentoSubCodigo1.ItemsSource = null;
                    comboImpedimentoSubCodigo1.SelectedIndex = -1;
                    comboImpedimentoSubCodigo2.ItemsSource = null;
                    comboImpedimentoSubCodigo2.SelectedIndex = -1;
                    ObservableCollection<DigitationContrasteModel> parameters = myRepository.GetByTipoImpedimento();
                    if (parameters != null)
                    {
                        comboImpedimentoCodigo.ItemsSource = parameters;
                    }
                }
                else
                {
                    //ocultar panel de cliente que no tiene consideraciones de código de impedimento
                    //por ser un cliente particular
                    campoImpedimento.Visibility = Visibility.Collapsed; 
                }

                // Editing an existing impediment: loadInit is raised so that the handler calls
                // below fill datosProduccion without clearing dependent fields or showing markers,
                // and the registration panel shows when the record was digitised.
                if (IdRegistroProduccion > 0)
                {
                    var resultRepositoryProduccion = myRepository.GetBySuministroProduccion(IdRegistroProduccion);
                    if (resultRepositoryProduccion != null)
                    {
                        loadInit = true;
                        panelActualizacionRegistro.Visibility = Visibility.Visible;

                        //datos de registro de produccion
                        txtFechaRegistro.Text = "Inicio: " + resultRepositoryProduccion.PdHoraInicioDigitacion.ToString();
                        txtFechaActualizacion.Text = "Fin: " + resultRepositoryProduccion.PdHoraFinDigitacion.ToString();
                        txtTiempoTranscurrido.Text = "-";
                        // A duration equal to the text "Tiempo no registrado" keeps the "-"
                        // placeholder.
                        if (resultRepositoryProduccion.PdTiempoDigitacion.ToString() != "Tiempo no registrado")
                        {
                            txtTiempoTranscurrido.Text = "Tiempo: " + resultRepositoryProduccion.PdTiempoDigitacion.ToString();
                        }

                        //buscar datos del digitador el cual Match el Id registrador
                        var resultRepositoryDigitador = myRepository.GetByUsuarioDigitador(resultRepositoryProduccion.PdUsuarioRegistradorId);
                        // The digitiser's name comes from a second lookup by the registering user
                        // id stored in the production record.
                        txtDigitador.Text = resultRepositoryDigitador.PdUsuarioRegistradorNombre.ToString();


                        //datos de produccion en detallado

                        txtFechaContraste.Text = resultRepositoryProduccion.PdFechaContraste.Trim().ToString();
                        // Replay order matters here. The date must be accepted first, because
                        // ComboInspector_Listar only loads inspectors for a stored date. The squad
                        // must be chosen before the certificate, because txtCertificado_LostFocus
                        // requires PdCuadrilla and parses PdInspectorId.
                        txtFechaContraste_LostFocus(null, null);
                        //buscar datos copiados en txtFechaContraste y agregarlos en su ItemSource del comboInspector
                        ComboInspector_Listar();
                        // A stored squad is selected only when it parses as a positive integer;
                        // comboInspector_Change then copies that squad's inspector data, including
                        // the DNI, into datosProduccion.
                        if (resultRepositoryProduccion.PdCuadrilla.ToString() != string.Empty && resultRepositoryProduccion.PdCuadrilla != null)
                        {
                            if (int.Parse(resultRepositoryProduccion.PdCuadrilla) > 0)
                            {
                                comboInspector.SelectedValue = resultRepositoryProduccion.PdCuadrilla;
                                comboInspector_Change(null, null);
                            }
                        }


                        // A stored certificate keeps its number and document code for the
                        // external-document button and hides btnGarlanorView.
                        if(resultRepositoryProduccion.PdNumeroCertificado != string.Empty)
                        {
                            numeroCertificadoSincronizado = resultRepositoryProduccion.PdNumeroCertificado;
                            codigoCertificadoSincronizado = resultRepositoryProduccion.PdCodigoDoc;

                            // aqui ocultar boton de desincronizar certificado
                            btnGarlanorView.Visibility = Visibility.Collapsed;

                            txtCertificado.Text = resultRepositoryProduccion.PdNumeroCertificado.ToString();
                        }

                        // temp_numeroCertificado is set before the certificate handler runs, so
                        // the loaded number bypasses the usage check in that handler.
                        temp_numeroCertificado = resultRepositoryProduccion.PdNumeroCertificado.Trim().ToString();
                        txtCertificado_LostFocus(null, null);

                        // The code is replayed before the subcodes, because the code handler fills
                        // the subcode lists and sets seguroCodigoImpedimento, which the subcode
                        // check at save relies on.
                        if (IdCliente == 2)
                        {
                            comboImpedimentoCodigo.Text = resultRepositoryProduccion.PdImpedimentoCodigo.Trim().ToString();
                            comboImpedimentoCodigo_LostFocus(null, null);
                            comboImpedimentoSubCodigo1.Text = resultRepositoryProduccion.PdSubCodigoImpedimento1.Trim().ToString();
                            comboImpedimentoSubCodigo1_LostFocus(null, null);
                            comboImpedimentoSubCodigo2.Text = resultRepositoryProduccion.PdSubCodigoImpedimento2.Trim().ToString();
                            comboImpedimentoSubCodigo2_LostFocus(null, null);
                        }

                        // The present-person fields are stored through their handlers, which trim
                        // and upper-case non-empty text.
                        txtUsuarioPresente.Text = resultRepositoryProduccion.PdUsuarioPresente.Trim().ToString();
                        txtUsuarioPresente_LostFocus(null, null);
                        comboUsuarioPresenteTipoDni.Text = resultRepositoryProduccion.PdUsuarioPresenteTipoDni.Trim().ToString();
                        comboUsuarioPresenteTipoDni_Change(null, null);
                        txtUsuarioPresenteDni.Text = resultRepositoryProduccion.PdUsuarioPresenteDni.Trim().ToString();
                        txtUsuarioPresenteDni_LostFocus(null, null);
                        txtUsuarioPresenteParentesco.Text = resultRepositoryProduccion.PdUsuarioPresenteParentesco.Trim().ToString();
                        txtUsuarioPresenteParentesco_LostFocus(null, null);
                        txtObservacionDatosMedidor.Text = resultRepositoryProduccion.PdObservacionDatosMedidor.Trim().ToString();
                        txtObservacion.Text = resultRepositoryProduccion.PdObservacion.Trim().ToString();
                        txtObservacionDatosMedidor_LostFocus(null, null);
                        txtObservacion_LostFocus(null, null);

                    }
                }

            }
            else
            {
                // The prompt is deferred to the Loaded event so that it runs against a shown
                // window; answering Yes closes it, and answering No leaves an empty form open.
                this.Loaded += (s, args) => btnCancelar_Click(null, null);
            }
            // Cleared on every path, so handlers triggered by the user after construction clear
            // dependent fields and show markers again.
            loadInit = false;

            // Without a caller model, the four permissions keep the defaults of a new
            // PermissionModel.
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

            // Attached once here; BackgroundWorker.RunWorkerAsync throws if called while a
            // previous run is still busy.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // Focus starts on the contrast date, the field that the inspector and certificate
            // fields depend on.
            txtFechaContraste.Focus();
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Starts a window drag from the custom control bar: sending the non-client
        /// left-button-down message with the caption hit-test to this window's handle makes Windows
        /// move it as if its title bar were grabbed.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        /// <summary>
        /// F7 runs the same save path as the save button, including the replay of every field
        /// handler.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F7)
            {
                // Acción que desees realizar cuando se presione F7
                btnGuardar_Click(null,null);
            }
            if (e.Key == Key.Escape)
            {
            }
        }
        /// <summary>
        /// Cancelling asks for confirmation; on Yes, the shared modal overlay is closed before this
        /// window, and nothing entered is saved.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("¿Desea cancelar y cerrar la ventana sin guardar datos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
        }
        /// <summary>
        /// Deletes the current impediment record and reopens the same supply in the
        /// effective-contrast form. Success needs an existing record, a Yes answer, and
        /// ValidateProduccion returning false after the delete, which is read here as the record
        /// being gone.
        /// </summary>
        private void btnConvertirEfectivo_Click(object sender, RoutedEventArgs e)
        {
            bool stateOk = false;
            bool resultStateDesincronizarExternal = false;

            // Nothing is deleted when the form has no saved impediment record.
            if (IdRegistroProduccion > 0)
            {
                MessageBoxResult result2 = MessageBox.Show("¿Desea convertir el registro de impedimento a un registro efectivo? Al proceder con esta acción se eliminarán todos los datos registrados como impedimento y no se volverán a recuperar.", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result2 == MessageBoxResult.Yes)
                {
                    try
                    {
                        // The delete runs first; an exception from either call is shown and leaves
                        // stateOk false.
                        myRepository.DeleteProduccion(IdRegistroProduccion);
                        bool resultValidate = myRepository.ValidateProduccion(IdRegistroProduccion);
                        if (!resultValidate)
                        {
                            stateOk = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Error durante la conversión: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }

            if (stateOk)
            {
                string messageDesincronizar = string.Empty;
                if(resultStateDesincronizarExternal == true)
                    messageDesincronizar = "Archivo desincronizado con éxito de AltaraView.";

                MessageBoxResult result = MessageBox.Show("Registro impedimento eliminado con éxito. " + messageDesincronizar, "Confirmación", MessageBoxButton.OK);
                if (result == MessageBoxResult.OK)
                {
                    // This window closes before the effective form opens; that form receives the
                    // same context ids, with IdProduccion set to -1 instead of the deleted record
                    // id.
                    this.Close();
                    DigitationContrasteModel parametros = new DigitationContrasteModel()
                    {
                        IdUser = IdUser,
                        IdAcna = IdAcna,
                        IdCliente = IdCliente,
                        IdProyecto = IdProyecto,
                        IdAnio = IdAnio,
                        Anio = NombreAnio,
                        Id = IdRegistro,
                        PdCodigoImport = CodigoImport,
                        IdProduccion = -1,
                    };
                    DigitationFormRegisterContrasteView formRegisterView = new DigitationFormRegisterContrasteView(parametros, this.myPermission)
                    {
                        Topmost = true,
                    };
                    // ShowDialog blocks here until the effective-contrast form is closed.
                    formRegisterView.ShowDialog();
                }
            }
            if (stateOk && codigoCertificadoSincronizado != string.Empty && resultStateDesincronizarExternal != true)
            {
                MessageBox.Show("Hubo un error al Desincronizar el archivo escaneado. Contacte con soporte para solucionar el problema.", "Error");
            }
            else if (!stateOk)
            {
                MessageBox.Show("Hubo un error al convertir el impedimento. Por favor cierre la ventana y vuelva a intentar.", "Error");
            }
        }
        /// <summary>
        /// Saves the impediment. In draft mode all field checks are skipped and the draft form is
        /// shown instead. Otherwise every field handler is replayed so pending edits reach
        /// datosProduccion, and each check then requires the visible text to equal the value the
        /// handler stored, so an entry that was rejected or never committed blocks the save. After
        /// either path, the input is hidden and the worker starts.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // PdBorrador is read before the handlers are replayed, so it reflects the last
            // committed code or observation; for example, an empty or unknown impediment code for
            // client 2 sets it to "1".
            if (datosProduccion.PdBorrador == "1") {
                State_temp = true;
            }

            //validate de campos
            txtFechaContraste_LostFocus(null, null);
            // In draft mode these replays store values without clearing dependent fields or
            // showing markers.
            comboInspector_Change(null, null);
            txtCertificado_LostFocus(null, null);
            txtObservacionDatosMedidor_LostFocus(null, null);
            txtObservacion_LostFocus(null, null);

            // Client 2 also re-commits the code and then both subcodes, in that order, so the
            // subcode lists exist before the subcodes are checked.
            if (IdCliente == 2)
            {
                comboImpedimentoCodigo_LostFocus(null, null);
                comboImpedimentoSubCodigo1_LostFocus(null, null);
                comboImpedimentoSubCodigo2_LostFocus(null, null);
            }

            // The present-person fields are only re-committed while txtUsuarioPresente is visible.
            if (txtUsuarioPresente.Visibility == Visibility.Visible)
            {
                txtUsuarioPresente_LostFocus(null, null);
                comboUsuarioPresenteTipoDni_Change(null, null);
                txtUsuarioPresenteDni_LostFocus(null, null);
                txtUsuarioPresenteParentesco_LostFocus(null, null);
            }

            if (!State_temp)
            {
                // Each check compares the visible text with datosProduccion. For example, a date
                // typed but refused by the date handler leaves PdFechaContraste empty, so the two
                // differ and the save stops at the first failing field.
                if (this.txtFechaContraste.Text.Length == 0 || this.txtFechaContraste.Text != this.datosProduccion.PdFechaContraste)
                {
                    MessageBox.Show("Campo de Fecha De Contraste está vacío o es incorrecta. Ingrese un valor válido", "Error");
                    return;
                }
                // SelectedValue is the squad id, compared as text with the PdCuadrilla set by
                // comboInspector_Change.
                if (this.comboInspector.SelectedIndex < 0 || this.comboInspector.SelectedValue.ToString() != this.datosProduccion.PdCuadrilla)
                {
                    MessageBox.Show("Campo de Inspector está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                if (this.txtInspectorDni.Text.Length == 0 || this.txtInspectorDni.Text != this.datosProduccion.PdInspectorDni)
                {
                    MessageBox.Show("Campo de DNI De Inspector está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }
                // The certificate must be one that txtCertificado_LostFocus accepted as registered
                // and not yet used.
                if (this.txtCertificado.Text.Length == 0 || this.txtCertificado.Text != this.datosProduccion.PdNumeroCertificado)
                {
                    MessageBox.Show("Campo de Número De Acta está vacío o es incorrecto. Ingrese un valor válido", "Error");
                    return;
                }

                if (IdCliente == 2)
                {
                    if (this.comboImpedimentoCodigo.Text.Length == 0 || this.comboImpedimentoCodigo.Text != this.datosProduccion.PdImpedimentoCodigo)
                    {
                        MessageBox.Show("Campo de Código De Impedimento está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                    // Subcode 1 is required only when the accepted code has subcodes
                    // (seguroCodigoImpedimento), and it must itself have been accepted
                    // (seguroSubCodigoImpedimento); subcode 2 is never required.
                    if (this.comboImpedimentoCodigo.Text.Length > 0 && seguroCodigoImpedimento)
                    {
                        if (this.comboImpedimentoSubCodigo1.Text.Length == 0 || this.comboImpedimentoSubCodigo1.Text != this.datosProduccion.PdSubCodigoImpedimento1 || seguroSubCodigoImpedimento == false)
                        {
                            MessageBox.Show("Campo de Sub Código De Impedimento 1 está vacío o es incorrecto. Ingrese un valor válido", "Error");
                            return;
                        }
                    }
                }

                // Clients numbered above 2 must give a non-empty observation that matches the
                // committed one.
                if(IdCliente > 2)
                {
                    if (this.txtObservacion.Text.Length == 0 || (this.txtObservacion.Text.Length > 0 && this.txtObservacion.Text != this.datosProduccion.PdObservacion))
                    {
                        MessageBox.Show("Campo de Otras Observaciones y/o Comentarios adicionales está vacío o es incorrecto. Ingrese un valor válido", "Error");
                        return;
                    }
                }
            }
            else
            {
                // Draft mode opens the draft form modally, then continues to the save below once
                // that form closes.
                DigitationFormRegisterBorradorContrasteView formRegisterBorrador = new DigitationFormRegisterBorradorContrasteView()
                {
                    Topmost = true,
                };
                formRegisterBorrador.ShowDialog();
            }

            // Reset here so that handler calls after this point, including those after a failed
            // save, clear fields and show markers normally.
            State_temp = false;

            // The input panel stays hidden while saving; worker_RunWorkerCompleted either closes
            // the window or shows the panel again.
            panelInput.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;

            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Runs the save through Dispatcher.Invoke, so the repository calls and any error box
        /// execute on the UI thread while the worker thread waits. The ids fixed at construction
        /// are stamped onto datosProduccion, then Validate(IdRegistro) chooses between editing the
        /// existing impediment and adding a new one.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // A fresh repository instance is used for each save.
                    myRepository = new DigitationContrasteRepository();

                    // These ids come from construction, so every save targets the same supply,
                    // import code and production record.
                    datosProduccion.PdSuministroId = IdRegistro;
                    datosProduccion.PdCodigoImport = CodigoImport;
                    datosProduccion.Id = IdRegistroProduccion;
                    datosProduccion.PdUsuarioRegistradorId = IdUser;

                    // When true, a record already exists for the supply and is edited, with
                    // StateEdit set once EditImpedimento returns. When false, the record is added,
                    // and StateAdd is set only if a second Validate now finds it.
                    var validación = myRepository.Validate(IdRegistro);
                    if (validación)
                    {
                        StateAdd = false;

                        myRepository.EditImpedimento(datosProduccion);
                        this.StateEdit = true;
                    }
                    if (!validación)
                    {
                        StateEdit = false;
                        myRepository.AddImpedimento(datosProduccion);

                        var validación2 = myRepository.Validate(IdRegistro);
                        if (validación2)
                        {
                            this.StateAdd = true;
                        }
                    }
                }catch (Exception ex)
                {
                    // An exception leaves the flag of the failing branch unset, so the completed
                    // handler reports the failure and restores the input panel.
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
        });
        }
        /// <summary>
        /// Only a confirmed add or edit closes the modal overlay and this window; otherwise the
        /// input panel and both buttons are shown again.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility  = Visibility.Collapsed;

            if (StateAdd || StateEdit)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
            else
            {
                MessageBox.Show("Hubo un error no identificado. No se pueden guardar los datos. Comuníquese con el administrador", "Error");
                panelInput.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Visible;
                btnCancelar.Visibility = Visibility.Visible;
            }
        }

        //-----------------------------------------
        //--- FUNCIONES O METODOS DE VALIDACION  ---
        //-----------------------------------------

        private bool IsNumeric(string valor)
        {
            // Null or empty text is never numeric. The pattern takes an optional minus, optional
            // integer digits, an optional point and at least one trailing digit: "-1.5" and ".5"
            // match, while "5." and "1,5" do not.
            if (string.IsNullOrEmpty(valor))
                return false;

            // Expresión regular para verificar si el valor es numérico
            string pattern = @"^-?\d*\.?\d+$";

            return Regex.IsMatch(valor, pattern);
        }
        /// <summary>
        /// Only digit keys, from the top row or the numpad, and Tab reach the box; every other key
        /// is marked handled, and Escape also empties the box.
        /// </summary>
        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                if(e.Key == Key.Escape)
                {
                    TextBox textBox = sender as TextBox;
                    if (textBox != null)
                    {
                        textBox.Text = string.Empty;
                    }
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Escape empties the text box that raised the event and reruns the date, inspector and
        /// certificate handlers, so the cleared value also leaves datosProduccion and its dependent
        /// fields are cleared.
        /// </summary>
        private void KeysInput_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                if (e.Key == Key.Escape)
                {
                    textBox.Text = string.Empty;
                    txtFechaContraste_LostFocus(null,null);
                    comboInspector_Change(null, null);
                    txtCertificado_LostFocus(null, null);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Escape empties the combo box that raised the event, drops its selection and reruns
        /// comboInspector_Change.
        /// </summary>
        private void KeysCombo_KeyDown(object sender, KeyEventArgs e)
        {
            ComboBox comboTest = sender as ComboBox;
            if (comboTest != null)
            {
                if (e.Key == Key.Escape)
                {
                    comboTest.Text = string.Empty;
                    comboTest.SelectedIndex = -1;
                    comboInspector_Change(null, null);
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Same key rule as ValidateNumeroEntero_KeyDown, with the numpad decimal key and the
        /// period key also allowed.
        /// </summary>
        private void ValidateNumeroDecimal_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Puedes realizar cualquier otra validación aquí utilizando textBox.Text
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod) || e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                if (textBox != null)
                {
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = string.Empty;
                    }
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Extends the decimal key set with both minus keys, from the main keyboard and the numpad.
        /// </summary>
        private void ValidateNumeroDecimalSigno_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {
                // Puedes realizar cualquier otra validación aquí utilizando textBox.Text
            }
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || (e.Key == Key.Decimal || e.Key == Key.OemPeriod || e.Key == Key.OemMinus || e.Key == Key.Subtract) || e.Key == Key.Tab)
            {
                e.Handled = false;
            }
            else
            {
                if (textBox != null)
                {
                    if (e.Key == Key.Escape)
                    {
                        textBox.Text = string.Empty;
                    }
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Accepts digits with at most one point, and that point may be neither first nor last; a
        /// trailing '-' is also rejected. For example, "12.5" passes, ".5" fails the first check,
        /// and "1.2.3" fails when the second point raises contador to 2.
        /// </summary>
        private bool ValidDecimal(string numero)
        {
            int contador = 0;
            int largo = numero.Length;
            if (numero[0] == '.' || numero[largo - 1] == '.' || numero[largo - 1] == '-')
                return false;
            if (numero[0] == '-')
                contador++;
            for (int i = 0; i != largo; i++)
            {
                if (numero[i] == '.') contador++;
                else if (numero[i] < '0' || numero[i] > '9') return false;
                if (contador > 1) return false;
            }
            return true;
        }
        /// <summary>
        /// Counts the digits on each side of the point: before the first point there may be at most
        /// numEnteros, and after a point at most numDecimales. With 3 integer digits and 2
        /// decimals, "123.45" passes, "1234.5" fails at the fourth digit, and "1.234" fails at the
        /// third decimal.
        /// </summary>
        private bool CountIntsOrPoint(string numero, int numDecimales, int numEnteros)
        {
            int largo = numero.Length;
            int contador = 0;
            bool state = false;
            for (int i = 0; i != largo; i++)
            {
                // contador is raised before the point test, so a point resets it to 0 and the next
                // digit counts as 1.
                contador++;
                if (numero[i] == '.')
                {
                    contador = 0;
                    state = true;
                }
                else if ((state == true && contador > numDecimales) || (state == false && contador > numEnteros))
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Lets through only ASCII letters: codes 65–90 are A–Z and 97–122 are a–z, so digits,
        /// spaces and accented letters such as ñ are blocked.
        /// </summary>
        private void ValidateLetras_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int t = Convert.ToInt32(Convert.ToChar(e.Text));
            if ((t >= 65 && t <= 90) || (t >= 97 && t <= 122))
                e.Handled = false;
            else
                e.Handled = true;
        }
        /// <summary>
        /// Blocks every key except Tab, so the box can be tabbed through but not typed into.
        /// </summary>
        private void ValidateTab_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        //-----------------------------------------
        //--- REGIONES DE CODIGO  ---
        //-----------------------------------------

        //para cargar lista de items por User querys
        public string[] AddItemArrayWithList(string[] inputArray, string elementToAdd)
        {
            // Returns null for a null array, and the same array when the element is already
            // present; otherwise it returns a new array with the element appended. For example,
            // ["A","B"] with "C" gives ["A","B","C"], and with "A" gives back the original
            // instance.
            if (inputArray == null)
            {
                return null; // Devolver null si el array de entrada es null
            }
            else
            {
                // Buscar el índice del elemento a agregar en el array de entrada
                int indexToAdd = Array.IndexOf(inputArray, elementToAdd);

                // Si el elemento a agregar ya está presente en el array de entrada, devolver el array de entrada sin cambios
                if (indexToAdd >= 0)
                {
                    return inputArray;
                }

                // Crear una nueva lista para almacenar los elementos restantes
                List<string> resultList = new List<string>();

                // Recorrer el array de entrada y agregar todos los elementos a la nueva lista
                for (int i = 0; i < inputArray.Length; i++)
                {
                    resultList.Add(inputArray[i]);
                }

                // Agregar el elemento al final de la nueva lista
                resultList.Add(elementToAdd);

                // Convertir la lista resultante en un array y devolverlo
                return resultList.ToArray();
            }
        }
        /// <summary>
        /// Returns null for null input and the same array when the element is absent; otherwise it
        /// returns a new array without the element. Every equal occurrence is dropped, because the
        /// loop compares by string value: ["A","B","A"] without "A" gives ["B"].
        /// </summary>
        public string[] DeleteItemArrayWithList(string[] inputArray, string elementToRemove)
        {
            if (inputArray == null)
            {
                return null; // Devolver null si el array de entrada es null
            }
            else
            {
                // Buscar el índice del elemento a eliminar en el array de entrada
                int indexToRemove = Array.IndexOf(inputArray, elementToRemove);

                // Si el elemento a eliminar no se encuentra en el array de entrada, devolver el array de entrada sin cambios
                if (indexToRemove < 0)
                {
                    return inputArray;
                }

                // Crear una nueva lista para almacenar los elementos restantes
                List<string> resultList = new List<string>(inputArray.Length);

                // Recorrer el array de entrada y agregar todos los elementos, excepto el elemento a eliminar, a la nueva lista
                for (int i = 0; i < inputArray.Length; i++)
                {
                    if (inputArray[i] != elementToRemove)
                    {
                        resultList.Add(inputArray[i]);
                    }
                }

                // Convertir la lista resultante en un array y devolverlo
                return resultList.ToArray();
            }
        }

        //funciones de validación de items
        private void validateItemUsuario(int campo)
        {
            // Shows a field's error marker only when the field is empty and campo has reached that
            // field's position: the date needs campo ≥ 1, the inspector ≥ 4 and the certificate ≥
            // 8. So campo 1 can flag only the date, 7 can flag the date and the inspector, and 8
            // can flag all three. Nothing changes while loading or in draft mode.
            if (!loadInit && !State_temp)
            {
                // An empty date is the mask text "__/__/____", not an empty string.
                if (this.txtFechaContraste.Text == "__/__/____" && 1 <= campo)
                {
                    errorMessageFechaContraste.Visibility = Visibility.Visible;
                }else
                    errorMessageFechaContraste.Visibility = Visibility.Hidden;

                if (this.comboInspector.SelectedIndex < 0 && 4 <= campo)
                {
                    errorMessageInspector.Visibility = Visibility.Visible;
                }else
                    errorMessageInspector.Visibility = Visibility.Hidden;

                if (this.txtCertificado.Text.Length == 0 && 8 <= campo)
                {
                    errorMessageCertificado.Visibility = Visibility.Visible;
                }else
                    errorMessageCertificado.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Clears the fields that depend on the field numbered campo, and is skipped while loading
        /// or in draft mode. Traced for the values passed here: 1 (date) relists inspectors and
        /// clears the inspector data, 4 (inspector) clears only the inspector data, 7 clears the
        /// certificate, and 8 clears nothing. The value 3 is excluded from the first two groups.
        /// </summary>
        private void LimpiarCamposItemUsuario(int campo)
        {
            if (!loadInit && !State_temp)
            {
                if (4 > campo && campo != 3)
                {
                    ComboInspector_Listar();
                }

                if (5 > campo && campo != 3)
                {
                    datosProduccion.PdCuadrilla = string.Empty;
                    datosProduccion.PdInspectorId = string.Empty;
                    datosProduccion.PdInspectorNombreCompleto = string.Empty;
                    datosProduccion.PdInspectorNombre = string.Empty;
                    datosProduccion.PdInspectorApellido = string.Empty;
                    this.txtInspectorDni.Text = string.Empty;
                    datosProduccion.PdInspectorDni = string.Empty;

                }
                if (8 > campo && campo > 6)
                {
                    this.txtCertificado.Text = string.Empty;
                    datosProduccion.PdNumeroCertificado = string.Empty;
                    datosProduccion.PdNumeroCertificadoId = string.Empty;
                }
            }

        }
        /// <summary>
        /// Normalises a changed contrast date and, if it is accepted, stores it in datosProduccion
        /// and reloads the inspector list; a refused date restores the mask and leaves the stored
        /// date empty.
        /// </summary>
        private void txtFechaContraste_LostFocus(object sender, RoutedEventArgs e)
        {
            // Runs only when the text differs from the stored date, so leaving an accepted date
            // unchanged does nothing; any change first clears the inspector and relists through
            // LimpiarCamposItemUsuario(1).
            if (this.datosProduccion.PdFechaContraste != this.txtFechaContraste.Text)
            {
                LimpiarCamposItemUsuario(1);

                // Turns backslash, hyphen and point separators into '/', so "5-3-2024" becomes
                // "5/3/2024" and splits into "5", "3" and "2024".
                Regex substitution = new Regex("(\\\\|\\-|\\.)");
                string temp = substitution.Replace(this.txtFechaContraste.Text, "/");

                string[] parts = temp.Split('/');

                string t_day = parts[0].Trim().ToString();
                string t_month = parts[1].Trim().ToString();
                string t_year = parts[2].Trim().ToString();
                //validaciones cuando viene vacios los campos
                if (t_day.ToString() == "__" || t_month.ToString() == "__" || t_year.ToString() == "____")
                {
                    // Any part still made entirely of mask placeholders counts as no date: the
                    // mask is restored and the stored date is emptied.
                    this.txtFechaContraste.Text = "__/__/____";
                    datosProduccion.PdFechaContraste = string.Empty;
                    validateItemUsuario(1);
                }
                else
                {
                    // Removes leftover mask underscores, backslashes and points from each part, so
                    // a partly typed "5_" becomes "5".
                    Regex regexMascara = new Regex("(\\\\|\\_|\\.)");
                    t_day = regexMascara.Replace(t_day.ToString(), "");
                    t_month = regexMascara.Replace(t_month.ToString(), "");
                    t_year = regexMascara.Replace(t_year.ToString(), "");

                    // An empty year becomes the current year; for example, day "5", month "1" and
                    // an empty year end up as 05/01 of the current year.
                    if(t_year.Length == 0)
                    {
                        t_year = DateTime.Today.ToString("yyyy");
                    }
                    // Only the current and the previous year are allowed; any other year, such as
                    // 2019, becomes the current year.
                    if (int.Parse(t_year.ToString()) > int.Parse(DateTime.Today.ToString("yyyy")) || int.Parse(t_year.ToString()) < (int.Parse(DateTime.Today.ToString("yyyy")) - 1))
                    {
                        t_year = DateTime.Today.ToString("yyyy");
                    }
                    if (t_year.Length == 2)
                    {
                        t_year = "20" + t_year;
                    }
                    if (t_year.Length == 3)
                    {
                        t_year += "0";
                    }

                    // An empty month becomes 1, a month below 1 becomes the current month, and
                    // single digits gain a leading zero.
                    if (t_month.Length == 0)
                    {
                        t_month = "1";
                    }
                    if(int.Parse(t_month.ToString()) < 1)
                    {
                        t_month = DateTime.Today.ToString("MM");
                    }
                    if (t_month.Length == 1)
                    {
                        t_month = "0" + t_month;
                    }
                    // A month above 12, or one later than the current month within the current
                    // year, becomes the current month, so a date in a future month is never kept.
                    if( int.Parse(t_month.ToString()) > int.Parse(DateTime.Today.ToString("MM")) && int.Parse(t_year.ToString()) == int.Parse(DateTime.Today.ToString("yyyy")) || int.Parse(t_month.ToString()) > 12)
                    {
                        t_month = DateTime.Today.ToString("MM");
                    }

                    // The day follows the same pattern: empty becomes 1, below 1 becomes today's
                    // day, and single digits are zero-padded.
                    if (t_day.Length == 0)
                    {
                        t_day = "1";
                    }
                    if (int.Parse(t_day.ToString()) < 1)
                    {
                        t_day = DateTime.Today.ToString("dd");
                    }
                    if (t_day.Length == 1)
                    {
                        t_day = "0" + t_day;
                    }

                    // Days beyond the month's length are replaced by today's day of the month.
                    // February allows 29 only in leap years (divisible by 400, or divisible by 4
                    // but not by 100), so both 30/02 and 29/02/2023 become today's day.
                    if (int.Parse(t_month.ToString()) == 2)
                    {
                        if ((int.Parse(t_year.ToString()) % 400 == 0) || ((int.Parse(t_year.ToString()) % 4 == 0) && (int.Parse(t_year.ToString()) % 100 != 0)))
                        {
                            if (int.Parse(t_day.ToString()) > 29) {
                                t_day = DateTime.Today.ToString("dd");
                            }
                        }
                        else
                        {
                            if (int.Parse(t_day.ToString()) > 28) {
                                t_day = DateTime.Today.ToString("dd");
                            }
                        }
                    }

                    if ((int.Parse(t_month.ToString()) == 1) || (int.Parse(t_month.ToString()) == 3) || (int.Parse(t_month.ToString()) == 5) || (int.Parse(t_month.ToString()) == 7) || (int.Parse(t_month.ToString()) == 8) || (int.Parse(t_month.ToString()) == 10) || (int.Parse(t_month.ToString()) == 12))
                    {
                        if (int.Parse(t_day.ToString()) > 31)
                        {
                            t_day = DateTime.Today.ToString("dd");
                        }
                    }

                    if ((int.Parse(t_month.ToString()) == 4) || (int.Parse(t_month.ToString()) == 6) || (int.Parse(t_month.ToString()) == 9) || (int.Parse(t_month.ToString()) == 11))
                    {
                        if (int.Parse(t_day.ToString()) > 30)
                        {
                            t_day = DateTime.Today.ToString("dd");
                        }
                    }


                    // The stored date is emptied first and is only set again once the parts pass
                    // the shape check below.
                    datosProduccion.PdFechaContraste = string.Empty;
                    // The date is accepted only with a two-digit day and month, a four-digit year
                    // starting with "20", and a scheduled date to compare against; otherwise the
                    // mask is restored and an error is shown.
                    if (t_month.Length == 2 && t_day.Length == 2 && t_year.Length == 4 && t_year.StartsWith("20") && datosProgramacion.ProgramacionFechaProgramada != string.Empty)
                    {
                        // Both texts are day/month/year, so both are parsed with that exact
                        // pattern whatever the current culture.
                        DateTime fechaProgramada = DateTime.ParseExact(datosProgramacion.ProgramacionFechaProgramada.ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        DateTime fechaContraste = DateTime.ParseExact(t_day + "/" + t_month + "/" + t_year, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        // The difference is only reported, never used to reject the date. For
                        // example, scheduled 10/03/2024 and contrast 12/03/2024 give 2 days and an
                        // alert, while 08/03/2024 gives -2 and an error box, yet both dates are
                        // kept.
                        TimeSpan resultado = fechaContraste - fechaProgramada;
                        if (resultado.TotalDays < 0)
                        {
                            MessageBox.Show("La fecha de verificación es " + resultado.TotalDays.ToString() + " dia de lo programado", "Error");
                        }
                        if (resultado.TotalDays > 0)
                        {
                            MessageBox.Show("La fecha de verificación es mayor en " + resultado.TotalDays.ToString() + " dia de lo programado", "Alerta");
                        }

                        this.txtFechaContraste.Text = t_day + "/" + t_month + "/" + t_year ;
                        datosProduccion.PdFechaContraste = this.txtFechaContraste.Text;

                        // A newly accepted date reloads the inspectors available for that date.
                        ComboInspector_Listar();

                    }
                    else
                    {
                        MessageBox.Show("La Fecha De Contraste presenta error. Ingrese una fecha válida", "Error");
                        this.txtFechaContraste.Text = "__/__/____";
                        datosProduccion.PdFechaContraste = string.Empty;
                    }
                    validateItemUsuario(1);
                }
            }
        }
        /// <summary>
        /// Loads the inspectors for IdCliente and the accepted date, but only when a real date is
        /// stored and IdAcna is above zero. The list and selection are cleared first, along with
        /// the squad, inspector id and name, so a previous choice never survives a date change; an
        /// empty result leaves the list empty.
        /// </summary>
        private void ComboInspector_Listar()
        {
            if (this.datosProduccion.PdFechaContraste != "__/__/____" && this.datosProduccion.PdFechaContraste != string.Empty && this.datosProduccion.PdFechaContraste != null && this.IdAcna > 0)
            {
                comboInspector.ItemsSource = null;
                comboInspector.SelectedIndex = -1;

                datosProduccion.PdCuadrilla = string.Empty;
                datosProduccion.PdInspectorId = string.Empty;
                datosProduccion.PdInspectorNombre = string.Empty;

                ObservableCollection<DigitationContrasteModel> parameters = myRepository.GetByInspectorAllNorma(this.IdCliente, this.datosProduccion.PdFechaContraste);
                if (parameters.Count > 0)
                {
                    comboInspector.ItemsSource = parameters;
                }
            }
        }
        /// <summary>
        /// SelectedValue is the squad (SelectedValuePath is CuadrillaId) and must parse as an
        /// integer. A positive squad clears the inspector data and refills it from
        /// GetByCuadrillaPersonal. Zero or below clears it. With no selection, nothing changes.
        /// </summary>
        private void comboInspector_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboInspector.SelectedIndex > -1)
            {
                if (int.Parse(comboInspector.SelectedValue.ToString()) > 0)
                {
                    // Campo 4 clears the previous inspector data and the DNI box without relisting
                    // inspectors, since only values below 4 relist.
                    LimpiarCamposItemUsuario(4);
                    int cuadrilla = int.Parse(comboInspector.SelectedValue.ToString());
                    DigitationContrasteModel request = myRepository.GetByCuadrillaPersonal(cuadrilla);
                    if(request != null)
                    {
                        this.datosProduccion.PdCuadrilla = request.PdCuadrilla;
                        this.datosProduccion.PdInspectorId = request.PdInspectorId;
                        this.datosProduccion.PdInspectorNombreCompleto = request.PdInspectorNombreCompleto;
                        this.datosProduccion.PdInspectorNombre = request.PdInspectorNombre;
                        this.datosProduccion.PdInspectorApellido = request.PdInspectorApellido;
                        this.datosProduccion.PdInspectorDni = request.PdInspectorDni;
                        this.txtInspectorDni.Text = this.datosProduccion.PdInspectorDni;
                    }

                }
                else
                {
                    this.datosProduccion.PdCuadrilla = string.Empty;
                    this.datosProduccion.PdInspectorId = string.Empty;
                    this.datosProduccion.PdInspectorNombreCompleto = string.Empty;
                    this.datosProduccion.PdInspectorNombre = string.Empty;
                    this.datosProduccion.PdInspectorApellido = string.Empty;
                    this.datosProduccion.PdInspectorDni = string.Empty;
                }

            }
        }
        /// <summary>
        /// Choosing a squad different from the stored one clears the certificate (campo 7), except
        /// while loading; the date and inspector markers are refreshed either way.
        /// </summary>
        private void comboInspector_LostFocus(object sender, RoutedEventArgs e)
        {
            if (comboInspector.SelectedIndex > -1)
            {
                if (this.datosProduccion.PdCuadrilla != comboInspector.SelectedValue.ToString())
                {
                    if (!loadInit)
                        LimpiarCamposItemUsuario(7);
                }
            }
            validateItemUsuario(7);
        }
        /// <summary>
        /// Commits a changed certificate number, which needs a stored date and squad. The number
        /// must be known to validateCertificado for this client and, unless it equals the number
        /// loaded with the record, must not already be used according to
        /// validateCertificadoUtilizado. Any failure empties the box and both stored certificate
        /// values, and shows the certificate marker.
        /// </summary>
        private void txtCertificado_LostFocus(object sender, RoutedEventArgs e)
        {
            if(this.datosProduccion.PdNumeroCertificado != this.txtCertificado.Text)
            {
                LimpiarCamposItemUsuario(8);
                if (this.txtCertificado.Text != string.Empty && datosProduccion.PdFechaContraste != string.Empty && datosProduccion.PdCuadrilla != string.Empty)
                {
                    int idInspector = int.Parse(this.datosProduccion.PdInspectorId);
                    string numeroCertificado = this.txtCertificado.Text;

                    var resultado = myRepository.validateCertificado(this.IdCliente, numeroCertificado);
                    if(resultado == null)
                    {
                        MessageBox.Show("Número de certificado no está registrado o es incorrecto.", "Error");
                        this.txtCertificado.Text = string.Empty;
                        datosProduccion.PdNumeroCertificado = string.Empty;
                        datosProduccion.PdNumeroCertificadoId = string.Empty;
                        validateItemUsuario(8);
                        return;
                        //validar que el certificado no se registre 2 o mas veces

                    }
                    
                    // The number loaded with the record bypasses this usage check.
                    if(temp_numeroCertificado != numeroCertificado)
                    {
                        var resultCertificado = myRepository.validateCertificadoUtilizado(IdCliente, numeroCertificado);
                        //validar que solo puede existir 1 registro de certificado, si existen 2 bloquear el codigo
                        if(resultCertificado.CertificadoValidacion > 0)
                        {
                            MessageBox.Show("El Número de certificado ya ha sido utilizado.", "Alerta");
                            this.txtCertificado.Text = string.Empty;
                            this.datosProduccion.PdNumeroCertificado = string.Empty;
                            this.datosProduccion.PdNumeroCertificadoId = string.Empty;
                            validateItemUsuario(8);
                            return;
                        }
                    }

                    if (resultado != null) {
                        datosProduccion.PdNumeroCertificado = numeroCertificado;
                        // The certificate's id from the lookup is stored next to the number for
                        // the save.
                        datosProduccion.PdNumeroCertificadoId = resultado.Id.ToString();
                    }

                }else
                {
                    this.txtCertificado.Text = string.Empty;
                    this.datosProduccion.PdNumeroCertificado = string.Empty;
                    this.datosProduccion.PdNumeroCertificadoId = string.Empty;
                }
                validateItemUsuario(8);
            }
        }
        /// <summary>
        /// For client 2 only, shows the impediment-code marker when the code box is empty; every
        /// campo passed in is at least 1, so each call checks it.
        /// </summary>
        private void validateItemObservacion(int campo)
        {
            if (!loadInit && !State_temp)
            {
                if (IdCliente == 2)
                {
                    if (this.comboImpedimentoCodigo.Text.Length == 0 && 1 <= campo)
                    {
                        errorMessagetxtImpedimentoCodigo.Visibility = Visibility.Visible;
                    }
                    else
                        errorMessagetxtImpedimentoCodigo.Visibility = Visibility.Hidden;
                }
            }
        }
        /// <summary>
        /// Clears the stored impediment value numbered campo (1 for the code, 2 for subcode 1, 3
        /// for subcode 2), only for client 2 and not while loading or in draft mode.
        /// </summary>
        private void LimpiarCamposItemObservacion(int campo)
        {
            if (!loadInit && !State_temp)
            {
                if (IdCliente == 2)
                {
                    if (1 == campo)
                    {
                        this.datosProduccion.PdImpedimentoCodigo = string.Empty;
                    }
                    if (2 == campo)
                    {
                        this.datosProduccion.PdSubCodigoImpedimento1 = string.Empty;
                    }
                    if (3 == campo)
                    {
                        this.datosProduccion.PdSubCodigoImpedimento2 = string.Empty;
                    }
                }
            }

        }
        /// <summary>
        /// Only client 2 commits the meter observation, trimmed and upper-cased, to
        /// datosProduccion; for other clients the text stays as typed and is not stored.
        /// </summary>
        private void txtObservacionDatosMedidor_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IdCliente == 2)
            {
                if (this.datosProduccion.PdObservacionDatosMedidor != this.txtObservacionDatosMedidor.Text)
                {
                    if (this.txtObservacionDatosMedidor.Text != string.Empty)
                    {
                        this.txtObservacionDatosMedidor.Text = txtObservacionDatosMedidor.Text.Trim().ToUpper();
                        this.datosProduccion.PdObservacionDatosMedidor = txtObservacionDatosMedidor.Text;
                    }
                    else
                    {
                        this.txtObservacionDatosMedidor.Text = string.Empty;
                        datosProduccion.PdObservacionDatosMedidor = string.Empty;
                    }
                }
            }
        }
        /// <summary>
        /// Commits a changed impediment code for client 2. A code known to
        /// validateImpedimentoCodigo is stored upper-cased, clears the draft flag and refills both
        /// subcode lists from GetBySubTipoImpedimento; seguroCodigoImpedimento becomes true only
        /// when that list has entries. An unknown or empty code empties the stored code and sets
        /// PdBorrador to "1", which makes the next save a draft.
        /// </summary>
        private void comboImpedimentoCodigo_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IdCliente == 2)
            {
                
                if (this.datosProduccion.PdImpedimentoCodigo != this.comboImpedimentoCodigo.Text)
                {
                    LimpiarCamposItemObservacion(1);
                    seguroCodigoImpedimento = false;
                    if (this.comboImpedimentoCodigo.Text != string.Empty)
                    {
                        DigitationContrasteModel datos = new DigitationContrasteModel();

                        datos.PdImpedimentoCodigo = comboImpedimentoCodigo.Text.Trim().ToUpper();
                        DigitationContrasteModel resultado = myRepository.validateImpedimentoCodigo(datos);
                        if (resultado != null && resultado.Id > 0)
                        {
                            // Both the text and the stored value take the spelling returned by the
                            // lookup, so the comparison at save matches.
                            comboImpedimentoCodigo.Text = resultado.PdImpedimentoCodigo.Trim().ToUpper();
                            datosProduccion.PdImpedimentoCodigo = resultado.PdImpedimentoCodigo.Trim().ToUpper();
                            datosProduccion.PdBorrador = "0";
                            datosProduccion.PdRealizado = "0";

                            // Both subcode lists and their selections are reset before reloading,
                            // so subcodes of a previous code cannot stay selectable.
                            comboImpedimentoSubCodigo1.ItemsSource = null;
                            comboImpedimentoSubCodigo1.SelectedIndex = -1;
                            comboImpedimentoSubCodigo2.ItemsSource = null;
                            comboImpedimentoSubCodigo2.SelectedIndex = -1;
                            //Obtener y enviar data para poblar comboImpedimentoSubCodigo
                            ObservableCollection<DigitationContrasteModel> parametros = myRepository.GetBySubTipoImpedimento((int)comboImpedimentoCodigo.SelectedValue);

                            if(parametros != null && parametros.Any())
                            {
                                comboImpedimentoSubCodigo1.ItemsSource = parametros;
                                comboImpedimentoSubCodigo2.ItemsSource = parametros;

                                seguroCodigoImpedimento = true;
                            }
                        }
                        else
                        {
                            MessageBox.Show("Código de impedimento no existe o es incorrecto.", "Error");
                            comboImpedimentoCodigo.Text = string.Empty;
                            datosProduccion.PdImpedimentoCodigo = string.Empty;
                            datosProduccion.PdRealizado = "0";
                            datosProduccion.PdBorrador = "1";
                        }
                    }
                    else
                    {
                        comboImpedimentoCodigo.Text = string.Empty;
                        datosProduccion.PdImpedimentoCodigo = string.Empty;
                        datosProduccion.PdRealizado = "0";
                        datosProduccion.PdBorrador = "1";
                    }
                    validateItemObservacion(1);
                }
            }

        }
        /// <summary>
        /// Commits subcode 1 for client 2. seguroSubCodigoImpedimento is cleared on any change and
        /// set only when validateSubTipoImpedimentoCodigo returns a record with a positive Id,
        /// whose Impedimento text then replaces the typed text.
        /// </summary>
        private void comboImpedimentoSubCodigo1_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IdCliente == 2)
            {
                if (this.datosProduccion.PdSubCodigoImpedimento1 != this.comboImpedimentoSubCodigo1.Text)
                {
                    LimpiarCamposItemObservacion(2);
                    seguroSubCodigoImpedimento = false;

                    if (this.comboImpedimentoSubCodigo1.Text != string.Empty)
                    {
                        DigitationContrasteModel datos = new DigitationContrasteModel();

                        datos.PdSubCodigoImpedimento1 = comboImpedimentoSubCodigo1.Text.Trim().ToUpper();
                        DigitationContrasteModel resultado = myRepository.validateSubTipoImpedimentoCodigo(datos.PdSubCodigoImpedimento1);
                        if (resultado != null && resultado.Id > 0)
                        {
                            comboImpedimentoSubCodigo1.Text = resultado.Impedimento.Trim().ToUpper();
                            datosProduccion.PdSubCodigoImpedimento1 = resultado.Impedimento.Trim().ToUpper();

                            seguroSubCodigoImpedimento = true;
                        }
                        else
                        {
                            MessageBox.Show("Sub código de impedimento 1 no existe o es incorrecto.", "Error");
                            comboImpedimentoSubCodigo1.Text = string.Empty;
                            datosProduccion.PdSubCodigoImpedimento1 = string.Empty;
                        }
                    }
                    else
                    {
                        comboImpedimentoSubCodigo1.Text = string.Empty;
                        datosProduccion.PdSubCodigoImpedimento1 = string.Empty;
                    }
                    validateItemObservacion(1);
                }
            }

        }
        /// <summary>
        /// Subcode 2 is checked the same way as subcode 1 but sets no flag; the save does not
        /// require it.
        /// </summary>
        private void comboImpedimentoSubCodigo2_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IdCliente == 2)
            {
                if (this.datosProduccion.PdSubCodigoImpedimento2 != this.comboImpedimentoSubCodigo2.Text)
                {
                    LimpiarCamposItemObservacion(3);

                    if (this.comboImpedimentoSubCodigo2.Text != string.Empty)
                    {
                        DigitationContrasteModel datos = new DigitationContrasteModel();

                        datos.PdSubCodigoImpedimento2 = comboImpedimentoSubCodigo2.Text.Trim().ToUpper();
                        DigitationContrasteModel resultado = myRepository.validateSubTipoImpedimentoCodigo(datos.PdSubCodigoImpedimento2);
                        if (resultado != null && resultado.Id > 0)
                        {
                            comboImpedimentoSubCodigo2.Text = resultado.Impedimento.Trim().ToUpper();
                            datosProduccion.PdSubCodigoImpedimento2 = resultado.Impedimento.Trim().ToUpper();
                        }
                        else
                        {
                            MessageBox.Show("Sub código de impedimento 2 no existe o es incorrecto.", "Error");
                            comboImpedimentoSubCodigo2.Text = string.Empty;
                            datosProduccion.PdSubCodigoImpedimento2 = string.Empty;
                        }
                    }
                    else
                    {
                        comboImpedimentoSubCodigo2.Text = string.Empty;
                        datosProduccion.PdSubCodigoImpedimento2 = string.Empty;
                    }
                    validateItemObservacion(1);
                }
            }

        }
        /// <summary>
        /// Commits the observation upper-cased. For clients above 2, a non-empty observation sets
        /// PdRealizado and PdBorrador to "0", so the next save is not treated as a draft. An
        /// unchanged empty text is set to empty again in both places.
        /// </summary>
        private void txtObservacion_LostFocus(object sender, RoutedEventArgs e)
        {
            if(this.datosProduccion.PdObservacion != this.txtObservacion.Text)
            {
                if (this.txtObservacion.Text != string.Empty)
                {
                    this.txtObservacion.Text = txtObservacion.Text.Trim().ToUpper();
                    if (IdCliente > 2)
                    {
                        datosProduccion.PdRealizado = "0";
                        datosProduccion.PdBorrador = "0";
                    }
                    datosProduccion.PdObservacion = txtObservacion.Text;
                }
                else
                {
                    this.txtObservacion.Text = string.Empty;
                    this.datosProduccion.PdObservacion = string.Empty;
                }

            }else
                if (this.txtObservacion.Text == string.Empty)
                {
                    this.txtObservacion.Text = string.Empty;
                    datosProduccion.PdObservacion = string.Empty;
                }
        }
        /// <summary>
        /// Commits the present person's name upper-cased, then refreshes the impediment-code
        /// marker.
        /// </summary>
        private void txtUsuarioPresente_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.datosProduccion.PdUsuarioPresente != this.txtUsuarioPresente.Text)
            {
                if (this.txtUsuarioPresente.Text != string.Empty)
                {
                    this.txtUsuarioPresente.Text = this.txtUsuarioPresente.Text.Trim().ToUpper();
                    this.datosProduccion.PdUsuarioPresente = this.txtUsuarioPresente.Text;
                }
                else
                {
                    this.txtUsuarioPresente.Text = string.Empty;
                    this.datosProduccion.PdUsuarioPresente = string.Empty;
                }
                validateItemObservacion(5);
            }
        }
        /// <summary>
        /// The items are plain strings, so SelectedValue is the chosen text, such as "DNI"; with no
        /// selection the stored type is emptied.
        /// </summary>
        private void comboUsuarioPresenteTipoDni_Change(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboUsuarioPresenteTipoDni.SelectedIndex > -1)
            {
                this.datosProduccion.PdUsuarioPresenteTipoDni = this.comboUsuarioPresenteTipoDni.SelectedValue.ToString();
            }
            else
            {
                if (!loadInit && !State_temp) this.comboUsuarioPresenteTipoDni.SelectedIndex = -1;
                this.datosProduccion.PdUsuarioPresenteTipoDni = string.Empty;
            }
        }
        /// <summary>
        /// Tab without a document type is swallowed, and BeginInvoke queues a refocus on the combo
        /// after the key event finishes, so the user cannot tab past without choosing a type.
        /// </summary>
        private void comboUsuarioPresenteTipoDni_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab && this.comboUsuarioPresenteTipoDni.SelectedIndex < 0 )
            {
                e.Handled = true;
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.comboUsuarioPresenteTipoDni.Focus();
                    this.comboUsuarioPresenteTipoDni.SelectedIndex = -1;
                    this.datosProduccion.PdUsuarioPresenteTipoDni = string.Empty;
                }));
            }
        }
        /// <summary>
        /// Same commit pattern for the ID number: trimmed, upper-cased and stored, then the
        /// impediment-code marker is refreshed.
        /// </summary>
        private void txtUsuarioPresenteDni_LostFocus(object sender, RoutedEventArgs e)
        {
            if (datosProduccion.PdUsuarioPresenteDni != this.txtUsuarioPresenteDni.Text)
            {
                if (this.txtUsuarioPresenteDni.Text != string.Empty)
                {
                    this.txtUsuarioPresenteDni.Text = txtUsuarioPresenteDni.Text.Trim().ToUpper();
                    this.datosProduccion.PdUsuarioPresenteDni = txtUsuarioPresenteDni.Text;
                }
                else
                {
                    this.txtUsuarioPresenteDni.Text = string.Empty;
                    this.datosProduccion.PdUsuarioPresenteDni = string.Empty;
                }
                validateItemObservacion(6);
            }
        }
        /// <summary>
        /// Same commit pattern for the relationship text of the person present.
        /// </summary>
        private void txtUsuarioPresenteParentesco_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.datosProduccion.PdUsuarioPresenteParentesco != this.txtUsuarioPresenteParentesco.Text)
            {
                if (this.txtUsuarioPresenteParentesco.Text != string.Empty)
                {
                    this.txtUsuarioPresenteParentesco.Text = txtUsuarioPresenteParentesco.Text.Trim().ToUpper();
                    this.datosProduccion.PdUsuarioPresenteParentesco = txtUsuarioPresenteParentesco.Text;
                }
                else
                {
                    this.txtUsuarioPresenteParentesco.Text = string.Empty;
                    this.datosProduccion.PdUsuarioPresenteParentesco = string.Empty;
                }
                validateItemObservacion(7);
            }
        }
        /// <summary>
        /// Opens at most one marks-list window at a time, and brings it forward with Activate while
        /// it is open. Topmost is switched on for the first Show and off again, so the window
        /// starts in front without staying pinned above the others.
        /// </summary>
        private void btnListMedidor_Click(object sender, RoutedEventArgs e)
        {
            if (_operationsFormListMarcasView == null)
            {
                _operationsFormListMarcasView = new SyteZo.Views.Operations.OperationsFormListMarcasView(1, "Digitacion", myPermission);
                _operationsFormListMarcasView.Closed += (s, args) => _operationsFormListMarcasView = null;
                _operationsFormListMarcasView.Topmost = true;
                _operationsFormListMarcasView.Show();
                _operationsFormListMarcasView.Topmost = false;
            }
            else
            {
                // Asegura que la ventana secundaria esté al frente si ya está abierta
                _operationsFormListMarcasView.Activate();
            }
        }

        /// <summary>
        /// Opens the external document for the synchronised certificate through the shell, which
        /// hands the address to the default browser. Both the number and the document code must
        /// have been loaded with the record; otherwise a mismatch message is shown, and shell
        /// errors are shown in a message box.
        /// </summary>
        private void btnAltaraView_Click(object sender, RoutedEventArgs e)
        {
            if(numeroCertificadoSincronizado != string.Empty && codigoCertificadoSincronizado != string.Empty)
            {
                string targetUrl = "https://docviewer.example/doc.php?ref="+ codigoCertificadoSincronizado;
                try
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = targetUrl,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Error al abrir el enlace: " + ex.Message);
                }
            }
            else
            {
                MessageBox.Show("El valor de campo Número de certificado no coincide con el registrado previamente.");
            }
        }
    }
}
