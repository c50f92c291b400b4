/*
 * Records material entering a warehouse, either as a new purchase or as a technician's return,
 * through a modal WPF window. The category, subcategory and material combos load each other in
 * turn, and choosing a material decides between entering a plain quantity and entering up to three
 * serial-number ranges. Saving first checks the inputs on the click handler; series ranges are
 * checked here one by one against the repository, and the matches are kept in a shared list. A
 * BackgroundWorker then runs the repository writes, which are sent back onto the UI thread. A
 * shared success flag decides which result message the completion handler shows.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views.Store
{
    public partial class StoreFormRegisterMaterialIngresoView : Window
    {
        #region Fields

        /// <summary>
        /// Win32 message and hit-test code sent together by the title-bar drag handler, so Windows
        /// handles the mouse press as if it were on a native caption.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 161;
        private const int HTCAPTION = 2;
        /// <summary>
        /// Wired once in the constructor. RunWorkerAsync throws if the worker is still busy, so the
        /// save button is hidden while a save runs.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Copied from the MainModel in the constructor and used as fixed filters in every
        /// repository query and record written from this window.
        /// </summary>
        private int IdUser;
        private int IdAcna;
        private int IdCliente;
        private int IdProyecto;
        /// <summary>
        /// Set by the save work and read by the completion handler to choose between the "Listo!"
        /// and "Alto!" results; it is reset to false at the start of each save.
        /// </summary>
        private bool StateAdd;
        /// <summary>
        /// Set by comboMaterial_change: true when the selected material already has a warehouse
        /// entry for the project. When false, validacionDatos requires txtCodigo and creates the
        /// entry.
        /// </summary>
        private bool ExisteAlmacen;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;
        /// <summary>
        /// Output of validateSeriesMedidorAsignar, read and reset by ValidarRangoSeries: true when
        /// at least one serial in the range was not found.
        /// </summary>
        private bool StateSeriesNoExistentes;
        /// <summary>
        /// Comma-separated serials from the last range that the repository did not accept for
        /// return, for example "501, 503".
        /// </summary>
        private string _serieNoExistente;
        private string _serieExistente;
        /// <summary>
        /// Total serials accepted across all three ranges, set in btnGuardar_Click. It becomes the
        /// negative quantity of a series-based return.
        /// </summary>
        private long cantidadSerie;
        /// <summary>
        /// Replaced with a new repository instance each time validateSeriesMedidorAsignar runs, so
        /// later calls use that instance.
        /// </summary>
        private IStoreMaterialRepository myRepository;
        private _MainModalView _viewModal = null;
        /// <summary>
        /// Serials accepted for return, each carrying the Id the repository returned. It is cleared
        /// at the start of each save, filled during series validation, and read by the save work to
        /// update each serial.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel> _listar = new System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel>();
        private PermissionModel myPermission = new PermissionModel();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Needs a MainModel for the user, client and project ids. The permission model may be
        /// null, in which case the window's own default PermissionModel values are used.
        /// </summary>
        public StoreFormRegisterMaterialIngresoView(MainModel parametro, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new StoreMaterialRepository();

            IdUser = parametro.UserId;
            IdAcna = parametro.AcnaId;
            IdCliente = parametro.ClienteId;
            IdProyecto = parametro.ProyectoId;

            // Categories are loaded once here; subcategories and materials are loaded later by the
            // combo change handlers.
            System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel> lstCategoria = myRepository.GetByCategorias();
            if (lstCategoria != null)
            {
                this.comboCategoria.ItemsSource = lstCategoria;
                this.comboCategoria.SelectedIndex = -1;
            }
            // Copies the four permission values into this window's own PermissionModel instead of
            // keeping the caller's object.
            if (_myPermission != null)
            {
                this.myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                this.myPermission.PermissionEditar = _myPermission.PermissionEditar;
                this.myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                this.myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = this.myPermission.PermissionRegistrar;
            PermissionEditar = this.myPermission.PermissionEditar;
            PermissionEliminar = this.myPermission.PermissionEliminar;
            // The order of these items matters: every check in this class uses index 0 for a new
            // entry and index 1 for a return.
            this.comboTipoIngreso.Items.Add("Nuevo ingreso");
            this.comboTipoIngreso.Items.Add("Devolución de material");
            this.comboTipoIngreso.SelectedIndex = 0;
            this.comboTecnico.Visibility = Visibility.Collapsed;
            // ItemsSource is set to null before Items.Clear, because WPF throws on Items.Clear
            // while an ItemsSource is bound.
            this.comboTecnico.ItemsSource = null;
            this.comboTecnico.Items.Clear();
            this.comboTecnico.SelectedIndex = -1;

            // Add items to comboCompra
            this.comboCompra.Items.Add("Empresa");
            // Index 0 is read as "Empresa" and any other index as "Cliente" when the record is
            // saved.
            this.comboCompra.Items.Add("Cliente");
            this.comboCompra.SelectedIndex = 0; // Default to "Empresa"

            // Add real save event handler            
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // Initial UI state
            txtErrorExistencia.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Collapsed;
            // The save button starts hidden; it appears only after a valid quantity is typed or a
            // series range is accepted.
            btnGuardar.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Win32 SendMessage, used only to start a window drag from the custom title bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        /// <summary>
        /// Sends WM_NCLBUTTONDOWN with HTCAPTION to this window's handle, so Windows moves the
        /// window while the mouse is held down on the bar.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this); SendMessage(helper.Handle, WM_NCLBUTTONDOWN, HTCAPTION, 0); }
        /// <summary>
        /// Escape runs the same path as the cancel button, passing null sender and args.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) { if (e.Key == Key.Escape) { btnCancelar_Click(null, null); } }
        /// <summary>
        /// Closes the shared modal view obtained from _MainModalView.GetViewModal, then this
        /// window.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e) { _viewModal = _MainModalView.GetViewModal(); _viewModal.close(null, null); this.Close(); }
        /// <summary>
        /// Blocks any typed text that int.TryParse rejects: "7" is accepted, while "a", "." and "-"
        /// are discarded.
        /// </summary>
        private void OnPreviewTextInput_NumericOnly(object sender, TextCompositionEventArgs e) { e.Handled = !IsTextNumeric(e.Text); }
        private static bool IsTextNumeric(string text) { int result; return int.TryParse(text, out result); }
        /// <summary>
        /// Shown after a save finishes. It closes the modal view and this window the same way as
        /// cancel.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e) { _viewModal = _MainModalView.GetViewModal(); _viewModal.close(null, null); this.Close(); }
        /// <summary>
        /// Checks the fields in a fixed order and shows a message for the first empty one: entry
        /// type, then technician (returns only), then material, then quantity (new entries only).
        /// </summary>
        private void validarCampos() { if (comboTipoIngreso.SelectedIndex < 0) { MessageBox.Show("Campo de Tipo de ingreso es inválido"); return; } if (comboTipoIngreso.SelectedIndex == 1 && comboTecnico.SelectedIndex < 0) { MessageBox.Show("Campo de Técnico es inválido"); return; } if (comboMaterial.SelectedIndex < 0) { MessageBox.Show("Campo de Material está vacío"); return; } if (comboTipoIngreso.SelectedIndex == 0 && txtCantidad.Text.Length == 0) { MessageBox.Show("Campo Cantidad está vacío"); return; } }
        /// <summary>
        /// Looks up the warehouse id for the selected material in this client and project. The cast
        /// needs comboMaterial.SelectedValue to hold a boxed int, otherwise it throws.
        /// </summary>
        private int AlmacenId() { int almacenId = -1; int materialId = (int)comboMaterial.SelectedValue; StoreMaterialModel temp = new StoreMaterialModel { ClienteId = IdCliente, MaterialId = materialId, ProyectoId = IdProyecto }; almacenId = myRepository.GetAlmacen(temp); return almacenId; }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Cada intento de guardado parte sin las series de un intento anterior.
            _listar.Clear();
            // When the series panel is visible, the checks below run in this order: the material
            // has a warehouse entry, that entry has serial records, at least one serial is
            // accepted, and none was rejected.
            validarCampos();

            // Quantity mode: only a non-empty quantity is required here; validacionDatos checks
            // its value later.
            if (this.panelInputSerie.Visibility == Visibility.Collapsed)
            {
                if (this.txtCantidad.Text.Length == 0)
                {
                    MessageBox.Show("Campo Cantidad está vacío---");
                    return;
                }
            }
            else if (this.panelInputSerie.Visibility == Visibility.Visible)
            {
                int materialId = (int)comboMaterial.SelectedValue;
                StoreMaterialModel temp = new StoreMaterialModel()
                {
                    ClienteId = this.IdCliente,
                    MaterialId = materialId,
                    ProyectoId = this.IdProyecto
                };
                int almacenId = this.AlmacenId();
                if (almacenId > 0)
                {
                    if (myRepository.TieneRegistrosMaterialSerie(almacenId) > 0)
                    {
                        // Runs the repository lookups for all three ranges. It sets cantidadSerie,
                        // fills _listar and writes rejected serials into errorMessageSerie, which
                        // the next check reads.
                        cantidadSerie = ValidarSeriesOMedidores();
                        if (cantidadSerie <= 0)
                        {
                            MessageBox.Show("Error al contabilizar la cantidad de series de material.");
                            return;
                        }

                        temp.AlmacenId = almacenId;
                        // Any rejected serial stops the save, even when others were accepted. For
                        // example, with 500–502 and 501 missing, the count is 2 but the message
                        // stays non-empty.
                        if (errorMessageSerie.Text.Length == 0)
                        {
                            this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
                        }
                        else
                        {
                            this.txtErrorExistencia.Visibility = System.Windows.Visibility.Visible;
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Error!. El material seleccionado no cuenta con series registradas.");
                        return;
                    }
                }
                else
                {
                    MessageBox.Show("Error!. El material seleccionado no es válido.");
                    return;
                }
            }

            // Preparar UI para guardado
            PrepararUIParaGuardar();

            // Iniciar guardado asíncrono en segundo plano
            worker.RunWorkerAsync();

        }
        /// <summary>
        /// Swaps the input panel for the loading panel; worker_RunWorkerCompleted later replaces
        /// the loading panel with the result panel.
        /// </summary>
        private void PrepararUIParaGuardar()
        {
            // Ocultar diseños de guardado normal
            panelInput.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// All of the work runs inside Dispatcher.Invoke, because it reads WPF controls that only
        /// the UI thread may touch. The worker thread only waits for the dispatcher to finish.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Ejecutar operaciones de base de datos en el hilo de la interfaz
            this.Dispatcher.Invoke(() =>
            {
                // Any exception, including those raised by validacionDatos, is shown in a message
                // box here. StateAdd stays false, so the completion handler shows "Alto!".
                try
                {
                    StateAdd = false;

                    StoreMaterialModel dataModel = validacionDatos();
                    if (dataModel == null)
                    {
                        throw new InvalidOperationException("Por favor, complete todos los campos correctamente.");
                    }

                    // Obtener datos de Compra según selección
                    dataModel.Compra = comboCompra.SelectedIndex == 0 ? "Empresa" : "Cliente";

                    // Parse datos de fecha
                    DateTime fechaCompra;
                    // The date text is parsed with the current culture; empty or unparsable text
                    // saves a null purchase date. comboCompra_Change fills this box only for
                    // "Empresa".
                    if (!string.IsNullOrWhiteSpace(txtFechaCompra.Text) && DateTime.TryParse(txtFechaCompra.Text, out fechaCompra))
                    {
                        dataModel.FechaCompra = fechaCompra;
                    }
                    else
                    {
                        dataModel.FechaCompra = null;
                    }
                    // Realizar el registro para INGRESO
                    if (comboTipoIngreso.SelectedIndex == 0)
                    {
                        myRepository.AddIngreso(dataModel);
                        if (myRepository.ValidateIngreso(dataModel))
                        {
                            StateAdd = true;
                        }
                    }
                    // Realizar el registro para DEVOLUCIÓN
                    if (comboTipoIngreso.SelectedIndex == 1)
                    {
                        Console.WriteLine("entra #1");
                        if (this.panelInputSerie.Visibility == Visibility.Collapsed)
                        {
                            dataModel.Cantidad = (dataModel.Cantidad * -1);
                            Console.WriteLine("entra #2");
                        }
                        else
                        {
                            dataModel.Cantidad = (cantidadSerie * -1);
                            Console.WriteLine("entra #3");                            
                        }

                        // The id of the new outgoing record, read back from GetValidateSalida,
                        // links it to the technician's crew. A value of 0 or less skips the
                        // assignment and any serial updates.
                        int id = -1;
                        myRepository.AddSalida(dataModel);
                        Console.WriteLine("entra #4");
                        id = myRepository.GetValidateSalida(dataModel);
                        Console.WriteLine("entra #5");
                        if (id > 0)
                        {
                            Console.WriteLine("entra #6");
                            myRepository.AddAsignacionMateriales(dataModel.CuadrillaId, id);
                            Console.WriteLine("entra #7");
                            if (myRepository.ValidateAsignacionMateriales(dataModel.CuadrillaId, id))
                            {
                                Console.WriteLine("entra #8");
                                StateAdd = true;
                            }
                            // Each serial accepted during validation is updated for re-entry,
                            // using the Id stored on it by validateSeriesMedidorAsignar.
                            if (cantidadSerie > 0)
                            {
                                if (this._listar.Count > 0)
                                {
                                    foreach (var item in this._listar)
                                    {
                                        Console.WriteLine("entra #9");
                                        myRepository.EditSalidaSerieReingreso(item);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error al registrar los datos---");
                }
            });
        }
        /// <summary>
        /// Clears the previous error text, then sums the accepted serials of the three Desde/Hasta
        /// pairs. Rejected serials from every range are joined into a single "No existe/asignada:"
        /// message.
        /// </summary>
        private long ValidarSeriesOMedidores()
        {
            long count = 0;

            // Reinicia los mensajes de error
            errorMessageSerie.Visibility = Visibility.Hidden;
            errorMessageSerie.Text = string.Empty;

            if (this.panelInputSerie.Visibility == Visibility.Visible)
            {
                List<string> series = new List<string>();
                List<string> errores = new List<string>();

                // Validar rangos de forma independiente
                count += ValidarRangoSeries(txtDesde1.Text, txtHasta1.Text, series, errores);
                count += ValidarRangoSeries(txtDesde2.Text, txtHasta2.Text, series, errores);
                count += ValidarRangoSeries(txtDesde3.Text, txtHasta3.Text, series, errores);

                // Muestra mensajes de error al final
                if (errores.Any())
                {
                    errorMessageSerie.Visibility = Visibility.Visible;
                    errorMessageSerie.Text = "No existe/asignada: " + string.Join(", ", errores);
                }
            }

            return count;
        }
        /// <summary>
        /// Checks one range and moves its outcome into the shared lists. A rejected range adds its
        /// comma-joined missing serials as one entry in errores. An exception becomes an error
        /// entry, so it also blocks the save.
        /// </summary>
        private long ValidarRangoSeries(
        string desde, string hasta,
        List<string> series,
        List<string> errores)
        {
            if (string.IsNullOrWhiteSpace(desde)) return 0;

            long count = 0;

            try
            {
                Console.WriteLine("entra #11");
                count = validateSeriesMedidorAsignar(desde, hasta);

                if (StateSeriesNoExistentes)
                {
                    errores.Add(_serieNoExistente);
                    // Reset right after it is read, so the next range starts without this range's
                    // result.
                    StateSeriesNoExistentes = false;
                }
                else
                {
                    series.Add(_serieExistente);
                }
            }
            catch (Exception ex)
            {
                errores.Add($"Error al validar series: {ex.Message}");
            }

            // Actualiza visibilidad de controles
            if (count > 0)
            {
                txtErrorExistencia.Visibility = Visibility.Collapsed;

                if (count > 0)
                {
                    txtErrorExistencia.Visibility = Visibility.Collapsed;
                    btnGuardar.Visibility = Visibility.Visible;
                }
                else
                {
                    txtErrorExistencia.Visibility = Visibility.Visible;
                    btnGuardar.Visibility = Visibility.Collapsed;
                }
            }

            return count;
        }
        /// <summary>
        /// Checks every serial from Desde to Hasta inclusive against the repository and returns how
        /// many were accepted. Accepted ones are added to _listar and rejected ones are collected
        /// in _serieNoExistente.
        /// </summary>
        private long validateSeriesMedidorAsignar(string _desde, string _hasta)
        {
            // Reinicia los valores del texto de error
            _serieNoExistente = "";
            _serieExistente = "";

            long count = 0;
            StateSeriesNoExistentes = false;

            try
            {
                // Input problems show a message and return 0 without setting
                // StateSeriesNoExistentes, so the range adds no error entry; with no other
                // accepted range, btnGuardar_Click reports a zero count.
                if (string.IsNullOrEmpty(_desde))
                {
                    MessageBox.Show("Debe proporcionar un valor inicial en 'Desde'.", "Error de entrada");
                    return count;
                }
                long desde;

                if (!long.TryParse(_desde, out desde))
                {
                    MessageBox.Show("'Desde' debe ser un número válido.", "Error de entrada");
                    return count;
                }

                // An empty Hasta means a single serial, for example Desde 700 alone checks only
                // 700.
                long hasta = desde;

                if (!string.IsNullOrEmpty(_hasta))
                {
                    if (!long.TryParse(_hasta, out hasta))
                    {
                        MessageBox.Show("'Hasta' debe ser un número válido.", "Error de entrada");
                        return count;
                    }

                    if (hasta < desde)
                    {
                        MessageBox.Show("'Hasta' no puede ser menor que 'Desde'.", "Error de rango");
                        return count;
                    }
                }

                // The loop runs rango + 1 times: Desde 500 and Hasta 502 give rango 2 and check
                // 500, 501 and 502.
                long rango = hasta - desde;

                myRepository = new Repositories.StoreMaterialRepository();

                for (long i = 0; i <= rango; i++)
                {
                    long serieActual = desde + i;
                    StoreMaterialModel serieMaterial = new StoreMaterialModel
                    {
                        Serie = serieActual.ToString(),
                        ClienteId = this.IdCliente,
                        AlmacenId = this.AlmacenId(),
                        ProyectoId = this.IdProyecto
                    };
                    Console.WriteLine("entra #12");
                    int resultado = myRepository.ValidateSerieMaterialReingreso(serieMaterial);

                    // A positive result is the id of the serial record; it is stored on the model
                    // so the save can update that record later.
                    if (resultado > 0)
                    {
                        count += 1;
                        serieMaterial.Id = resultado;
                        _listar.Add(serieMaterial);
                    }
                    else
                    {
                        _serieNoExistente += (!string.IsNullOrEmpty(_serieNoExistente) ? ", " : "") + serieMaterial.Serie;
                        StateSeriesNoExistentes = true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "No se pudo validar los datos");
            }

            return count;
        }
        /// <summary>
        /// Builds the record to save from the form and the stored ids. It either returns a filled
        /// model or throws an InvalidOperationException whose message starts with "Error al
        /// procesar los datos: ".
        /// </summary>
        private StoreMaterialModel validacionDatos()
        {
            try
            {
                StoreMaterialModel dataModel = new StoreMaterialModel();
                var rand = new Random();

                // Configurar datos básicos
                dataModel.TransaccionId = rand.Next(10, 10000001);
                dataModel.UsuarioId = IdUser;
                dataModel.ClienteId = IdCliente;
                dataModel.ProyectoId = IdProyecto;

                // Validar y asignar cuadrilla
                if (comboTipoIngreso.SelectedIndex == 1)
                {
                    int cuadrillaId;
                    if (comboTecnico.SelectedValue == null ||
                        !int.TryParse(comboTecnico.SelectedValue.ToString(), out cuadrillaId) ||
                        cuadrillaId <= 0)
                    {
                        throw new InvalidOperationException("Seleccione un material válido.");
                    }
                    dataModel.CuadrillaId = cuadrillaId;
                }

                // Validar y asignar material
                int materialId;
                if (comboMaterial.SelectedValue == null ||
                    !int.TryParse(comboMaterial.SelectedValue.ToString(), out materialId) ||
                    materialId <= 0)
                {
                    throw new InvalidOperationException("Seleccione un material válido.");
                }
                dataModel.MaterialId = materialId;

                // VALIDACIÓN CRÍTICA - Solo un punto de validación para CodigoMaterial
                if (!ExisteAlmacen)
                {
                    if (txtCodigo.Text.Length == 0)
                    {
                        throw new InvalidOperationException("Ingrese un código válido.");
                    }

                    // Solo asignar y añadir si hay texto
                    Console.WriteLine("entra #13");
                    dataModel.CodigoMaterial = txtCodigo.Text?.Trim();
                    myRepository.AddAlmacen(dataModel);
                }

                // Validar existencia de almacén
                Console.WriteLine("entra #14");
                // Whether the entry existed already or was just created, its id is read back here.
                // If the check fails, AlmacenId keeps its default and the next check throws.
                bool existeAlmacen = myRepository.ValidateAlmacen(this.IdProyecto, dataModel.MaterialId);
                if (existeAlmacen)
                {
                    Console.WriteLine("entra #15");
                    dataModel.AlmacenId = myRepository.GetAlmacen(dataModel);
                }

                // Validar que existe un almacenId válido
                int almacenId;
                if (!int.TryParse(dataModel.AlmacenId.ToString(), out almacenId) || almacenId <= 0)
                {
                    throw new InvalidOperationException("Almacén no válido.");
                }

                // Validar cantidad
                double cantidad = 0;
                // Quantity is checked only while its box is visible; in series mode Cantidad stays
                // 0 and the save work replaces it with the negative serial count.
                if (this.txtCantidad.Visibility == Visibility.Visible &&
                    (!double.TryParse(this.txtCantidad.Text, out cantidad) || cantidad <= 0))
                {
                    throw new InvalidOperationException("Ingrese una cantidad válida.");
                }
                dataModel.Cantidad = cantidad;

                // Asignar observación
                dataModel.Observacion = txtObservacion.Text?.Trim();

                return dataModel;
            }
            catch (Exception ex)
            {
                // Propagar con mensaje más claro
                throw new InvalidOperationException("Error al procesar los datos: " + ex.Message);
            }
        }
        /// <summary>
        /// Runs on the UI thread after the save work. Cancel and save are hidden, so Finalizar is
        /// the only way left to close the window.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Restaurar UI y mostrar resultados
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            // StateAdd false covers both a failed read-back and an exception during the save, and
            // both show the same "previously registered" text.
            if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Nuevo registro de ingreso a almacén. ";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = "Los datos han sido registrados anteriormente.";
            }
        }
        /// <summary>
        /// Switching the entry type resets the technician combo and hides the save button, so the
        /// user must re-enter quantity or series before saving.
        /// </summary>
        private void comboTipoIngreso_Change(object sender, SelectionChangedEventArgs e)
        {
            this.errorMessageSerie.Visibility = System.Windows.Visibility.Hidden;
            this.errorMessageSerie.Text = string.Empty;
            if (this.comboTipoIngreso.SelectedIndex > -1)
            {
                if (this.comboTipoIngreso.SelectedIndex == 1)
                {
                    this.comboTecnico.Visibility = Visibility.Visible;
                    Console.WriteLine("entra #16");
                    // Only technicians of this client with material available to return are
                    // offered; an empty or null result shows a message and leaves the combo empty.
                    System.Collections.ObjectModel.ObservableCollection<DigitationContrasteModel> lstTemp = myRepository.GetByTecnicosConMaterialDisponible(this.IdCliente);
                    if (lstTemp != null && lstTemp.Any())
                    {
                        this.comboTecnico.ItemsSource = lstTemp;
                        this.comboTecnico.SelectedIndex = -1;
                    }
                    else
                    {
                        MessageBox.Show("Sin técnicos con materiales disponibles para retornar a almacén.");
                        this.comboTecnico.ItemsSource = null;
                        this.comboTecnico.Items.Clear();
                        this.comboTecnico.SelectedIndex = -1;
                    }
                }
                else
                {
                    // Primero se limpia el combo de tecnicos para no mostrarlo.
                    this.comboTecnico.Visibility = Visibility.Collapsed;
                    this.comboTecnico.ItemsSource = null;
                    this.comboTecnico.Items.Clear();
                    this.comboTecnico.SelectedIndex = -1;
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecciona un Tipo de ingreso válido.");
                this.comboTecnico.Visibility = Visibility.Collapsed;
                this.comboTecnico.ItemsSource = null;
                this.comboTecnico.Items.Clear();
                this.comboTecnico.SelectedIndex = -1;
            }
            this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
            this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Loads the subcategories of the chosen category, then always empties the material combo,
        /// since its items belong to the previous subcategory.
        /// </summary>
        private void comboCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            this.errorMessageSerie.Visibility = System.Windows.Visibility.Hidden;
            this.errorMessageSerie.Text = string.Empty;
            int categoriaId;
            // When the selection is cleared (SelectedValue null), this message is shown as well.
            if (comboCategoria.SelectedValue != null && int.TryParse(comboCategoria.SelectedValue.ToString(), out categoriaId))
            {
                Console.WriteLine("entra #17");
                System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel> lstTemp = myRepository.GetBySubCategorias(categoriaId);
                if (lstTemp != null)
                {
                    this.comboSubCategoria.ItemsSource = lstTemp;
                    this.comboSubCategoria.SelectedIndex = -1;
                }
                else
                {
                    this.comboSubCategoria.ItemsSource = null;
                    this.comboSubCategoria.Items.Clear();
                    this.comboSubCategoria.SelectedIndex = -1;
                }
            }
            else
            {
                MessageBox.Show("Por favor, selecciona una categoria válido.");
            }
            this.comboMaterial.ItemsSource = null;
            this.comboMaterial.Items.Clear();
            this.comboMaterial.SelectedIndex = -1;
            this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
            this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Empties the material combo first, then reloads it for the chosen category and
        /// subcategory. The source depends on the entry type: all project materials for a new
        /// entry, or the selected technician's available materials for a return.
        /// </summary>
        private void comboSubCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            this.errorMessageSerie.Visibility = System.Windows.Visibility.Hidden;
            this.errorMessageSerie.Text = string.Empty;
            this.comboMaterial.ItemsSource = null;
            this.comboMaterial.Items.Clear();
            this.comboMaterial.SelectedIndex = -1;
            int categoriaId;
            int subCategoriaId;
            if (comboSubCategoria.SelectedValue != null &&
                int.TryParse(comboCategoria.SelectedValue.ToString(), out categoriaId) &&
                int.TryParse(comboSubCategoria.SelectedValue.ToString(), out subCategoriaId))
            {
                StoreMaterialModel dataModel = new StoreMaterialModel();
                dataModel.ClienteId = IdCliente;
                dataModel.CategoriaId = categoriaId;
                dataModel.SubCategoriaId = subCategoriaId;
                dataModel.ProyectoId = IdProyecto;

                if (this.comboTipoIngreso.SelectedIndex == 0)
                {
                    Console.WriteLine("entra #18");
                    System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel> lstTemp = myRepository.GetByMaterial(dataModel);
                    if (lstTemp != null && lstTemp.Any())
                    {
                        this.comboMaterial.ItemsSource = lstTemp;
                    }
                } else if (this.comboTipoIngreso.SelectedIndex == 1)
                {
                    int cuadrillaId;
                    // For a return with no technician chosen yet, no materials are loaded and no
                    // message is shown; the user must pick a technician and then choose the
                    // subcategory again.
                    if (this.comboTipoIngreso.SelectedIndex == 1 && this.comboTecnico.SelectedValue != null && int.TryParse(this.comboTecnico.SelectedValue.ToString(), out cuadrillaId))
                    {
                        dataModel.CuadrillaId = cuadrillaId;
                        Console.WriteLine("entra #19");
                        System.Collections.ObjectModel.ObservableCollection<StoreMaterialModel> lstTemp = myRepository.GetByMaterialDisponibleFromResults(dataModel);
                        if (lstTemp != null && lstTemp.Any())
                        {
                            this.comboMaterial.ItemsSource = lstTemp;
                        }
                        else
                        {
                            MessageBox.Show("Técnico no cuenta con materiales disponibles.", "Alerta");
                        }
                    }
                }                
            }
            else
            {
                MessageBox.Show("Por favor, selecciona una Subcategoria válido.");
            }
            this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
            this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Resets the form to quantity mode and clears every series box, then uses the material's
        /// warehouse entry to choose the input mode. No entry shows the code box. An entry on a
        /// return with serial records switches to series mode. Otherwise quantity entry stays.
        /// </summary>
        private void comboMaterial_change(object sender, SelectionChangedEventArgs e)
        {
            this.errorMessageSerie.Visibility = System.Windows.Visibility.Hidden;
            this.errorMessageSerie.Text = string.Empty;
            // Inicializar visibilidad de elementos
            this.txtErrorExistencia.Visibility = Visibility.Collapsed;
            this.btnGuardar.Visibility = Visibility.Collapsed;
            this.txtCantidad.Text = string.Empty;
            this.txtCantidad.Visibility = Visibility.Visible;
            this.txtCodigo.Visibility = Visibility.Collapsed;
            this.panelInputSerie.Visibility = Visibility.Collapsed;

            // Limpiar campos de series
            ClearSerieFields();

            // When the combo is being cleared (SelectedIndex -1), ExisteAlmacen keeps its previous
            // value until another material is chosen.
            if (comboMaterial.SelectedIndex > -1)
            {
                int materialId = (int)comboMaterial.SelectedValue;

                StoreMaterialModel tempDataModel = new StoreMaterialModel();
                tempDataModel.ClienteId = this.IdCliente;
                tempDataModel.MaterialId = materialId;
                tempDataModel.ProyectoId = this.IdProyecto;
                Console.WriteLine("entra #20");
                // Consultar si existe el material, con relación a proyecto.
                int almacenId = myRepository.GetAlmacen(tempDataModel);

                if (almacenId > 0)
                {
                    ExisteAlmacen = true;

                    // # INGRESO DE MATERIAL POR FACTURACIÓN
                    if (this.comboTipoIngreso.SelectedIndex == 0)
                    {
                        this.txtCantidad.Visibility = System.Windows.Visibility.Visible;
                        this.txtCantidad.Text = string.Empty;

                        this.txtCodigo.Visibility = System.Windows.Visibility.Collapsed;
                        this.panelInputSerie.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        // # DEVOLUCIÓN DE MATERIAL DEL TÉCNICO
                        // Verificar si tiene registros serie del material
                        Console.WriteLine("entra #21");
                        // A return of a material without serial records stays in quantity mode,
                        // and its quantity is negated at save time.
                        bool tieneSeries = myRepository.TieneRegistrosMaterialSerie(almacenId) > 0;
                        if (tieneSeries)
                        {
                            // Configurar para entrada por series/medidores
                            this.panelInputSerie.Visibility = Visibility.Visible;
                            this.txtCantidad.Visibility = Visibility.Collapsed;
                            this.txtCantidad.Text = string.Empty;
                        }
                    }
                }
                else
                {
                    this.txtCodigo.Visibility = Visibility.Visible;
                    ExisteAlmacen = false;
                }
            }
        }
        /// <summary>
        /// Called whenever the material changes, so ranges typed for one material are never checked
        /// against another.
        /// </summary>
        private void ClearSerieFields()
        {
            // Limpiar campos de series
            txtDesde1.Text = string.Empty;
            txtDesde2.Text = string.Empty;
            txtDesde3.Text = string.Empty;
            txtHasta1.Text = string.Empty;
            txtHasta2.Text = string.Empty;
            txtHasta3.Text = string.Empty;
        }
        /// <summary>
        /// In quantity mode, the save button appears only for a whole number above 0: "3" shows it,
        /// while "0", "2.5" or empty text show the existence error. In series mode the button is
        /// always shown.
        /// </summary>
        private void txtCantidad_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.panelInputSerie.Visibility == System.Windows.Visibility.Collapsed)
            {
                this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
                this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;

                int cantidad;
                if (int.TryParse(this.txtCantidad.Text, out cantidad))
                {
                    if (cantidad > 0)
                    {
                        this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
                        this.btnGuardar.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        this.txtErrorExistencia.Visibility = System.Windows.Visibility.Visible;
                        this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
                    }
                }
                else
                {
                    this.txtErrorExistencia.Visibility = System.Windows.Visibility.Visible;
                    this.btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
            else
            {
                this.txtErrorExistencia.Visibility = System.Windows.Visibility.Collapsed;
                this.btnGuardar.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// "Empresa" fills the purchase date with today's date in day/month/year form. "Cliente"
        /// clears and hides it, so the save stores a null date.
        /// </summary>
        private void comboCompra_Change(object sender, SelectionChangedEventArgs e)
        {
            if (this.comboCompra.SelectedIndex == 0)
            {
                this.txtFechaCompra.Text = DateTime.Now.ToString("dd/MM/yyyy");
                this.txtFechaCompra.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.txtFechaCompra.Text = string.Empty;
                this.txtFechaCompra.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        #endregion Methods
    }
}
