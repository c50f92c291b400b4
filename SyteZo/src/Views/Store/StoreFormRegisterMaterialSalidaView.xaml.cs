/*
 * Records a warehouse outflow ("salida") of materials handed to the technician chosen in
 * comboTecnico, in one of two modes: up to eight material rows, each with a quantity and optional
 * useful-life values, or up to three numeric series ranges for a row-1 material that has
 * registered series. Category, subcategory and material combo boxes are filled in cascade from the
 * repository, and each row's controls are found by a name prefix plus the row number stored in
 * their Tag. btnGuardar_Click validates the active mode, hides the input panel and starts the
 * BackgroundWorker, whose DoWork calls addAsignarMaterial once per row. That method reuses or
 * creates the crew assignment, checks stock, adds the salida, stamps its id on the series gathered
 * in _listar and links assignment and salida, leaving StateAdd for RunWorkerCompleted to show
 * success or failure. Shared fields such as _listar, cantidadSerie and the State flags carry
 * results from one step to the next, so the steps must run in this order.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Store
{
    public partial class StoreFormRegisterMaterialSalidaView : Window
    {
        /// <summary>
        /// Context ids copied from the MainModel in the constructor; they are written into every
        /// record and query model this window sends to the repository.
        /// </summary>
        int IdUser;
        int IdAcna;
        int IdCliente;
        int IdProyecto;
        /// <summary>
        /// Outcome flags written by addAsignarMaterial: StateCuadrilla once an assignment id is
        /// found, StateExistencia once stock covers the quantity, StateAdd once the salida is
        /// linked to the assignment; StateAdd decides the final message.
        /// </summary>
        bool StateAdd;
        bool StateExistencia;
        bool StateCuadrilla;
        /// <summary>
        /// Set by validateSeriesMedidorAsignar when any number in the last checked range had no
        /// series record; ValidarRangoSeries reads it and resets it after each range.
        /// </summary>
        bool StateSeriesNoExistentes;
        /// <summary>
        /// Comma-separated list of the numbers in the last checked range that had no series record,
        /// for example "1001, 1004"; validateSeriesMedidorAsignar empties both strings at the start
        /// of each range.
        /// </summary>
        string _serieNoExistente;
        string _serieExistente;
        /// <summary>
        /// fecha1 holds the last date that triggered a technician reload and fecha2 the newly
        /// normalized one; fecha1 starts null, so the first valid date always reloads the list.
        /// </summary>
        string fecha1; string fecha2;
        /// <summary>
        /// Permission values copied from myPermission in the constructor, after the caller's values
        /// (if any) have been applied to it.
        /// </summary>
        string PermissionRegistrar;
        string PermissionEditar;
        string PermissionEliminar;
        /// <summary>
        /// Number of matching series that btnGuardar_Click counted through ValidarSeriesOMedidores;
        /// in series mode worker_DoWork passes it as the quantity to register.
        /// </summary>
        int cantidadSerie;

        /// <summary>
        /// Started only by btnGuardar_Click; its two handlers are attached once, in the
        /// constructor.
        /// </summary>
        readonly BackgroundWorker worker = new BackgroundWorker();
        private _MainModalView? _viewModal = null;
        IStoreMaterialRepository myRepository;
        /// <summary>
        /// Series models found by validateSeriesMedidorAsignar, each already holding its Id;
        /// btnGuardar_Click empties the list before each save, and addAsignarMaterial stamps the
        /// new SalidaId on every entry.
        /// </summary>
        ObservableCollection<StoreMaterialModel> _listar = new ObservableCollection<StoreMaterialModel>();
        PermissionModel myPermission = new PermissionModel();

        /// <summary>
        /// Win32 SendMessage, used by pnlControlerBar_MouseLeftButtonDown to hand a mouse press to
        /// the native window procedure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern nint SendMessage(nint hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Fills the category and technician combos from the repository with nothing selected,
        /// copies the caller's permissions into myPermission when given, attaches the worker
        /// handlers and hides the loading panel, message panel and both status images until a save
        /// runs. A null repository result leaves that combo without items.
        /// </summary>
        public StoreFormRegisterMaterialSalidaView(MainModel parametro, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new StoreMaterialRepository();
            IdUser = parametro.UserId;
            IdAcna = parametro.AcnaId;
            IdCliente = parametro.ClienteId;
            IdProyecto = parametro.ProyectoId;
            cantidadSerie = 0;

            // Carga inicial de categorías
            ObservableCollection<StoreMaterialModel>? responseCategoria = myRepository.GetByCategorias();
            if (responseCategoria != null)
            {
                comboCategoria.ItemsSource = responseCategoria;
                comboCategoria.SelectedIndex = -1;
            }

            // Carga inicial de técnicos
            ObservableCollection<StoreMaterialModel>? responseTecnico = myRepository.GetByTecnico(IdCliente);
            if (responseTecnico != null)
            {
                comboTecnico.ItemsSource = responseTecnico;
                comboTecnico.SelectedIndex = -1;
            }

            // With a null argument, myPermission keeps the default values of a new
            // PermissionModel, and those defaults are what the three permission fields receive
            // below.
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

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sends the non-client left-button-down message with the caption hit-test code, so Windows
        /// treats a press on this bar like a press on a title bar and drags the borderless window.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        /// <summary>
        /// Escape takes the same path as the Cancelar button; passing null for sender and args is
        /// fine because btnCancelar_Click reads neither.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Llamar al método para cerrar o realizar la acción deseada
                btnCancelar_Click(null, null); // Invocar el evento de cierre del botón
            }
        }

        /// <summary>
        /// Closes the view returned by _MainModalView.GetViewModal before closing this window
        /// itself; btnFinalizar_Click follows the same steps after a save.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        /// <summary>
        /// Setting Handled to true drops the typed text, so only input that int.TryParse accepts,
        /// such as a digit, reaches the box; letters and a lone "." or "-" are rejected.
        /// </summary>
        private void OnPreviewTextInput_NumericOnly(object sender, TextCompositionEventArgs e)
        {
            // Solo permite dígitos numéricos
            e.Handled = !IsTextNumeric(e.Text);
        }

        private static bool IsTextNumeric(string text)
        {
            // Verifica si el texto ingresado puede convertirse en un número
            return int.TryParse(text, out _);
        }

        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        /// <summary>
        /// Registers one outflow row in a fixed order of repository calls: look up or create the
        /// crew assignment, re-read its id, check stock, add the salida, read back its id, attach
        /// it to any series in _listar and link assignment and salida. Each step runs only if the
        /// previous one produced a positive id or enough stock, so an early failure writes nothing
        /// further and leaves StateAdd false.
        /// </summary>
        private void addAsignarMaterial(int almacenMaterial, int cantidad, string vidautilCantidad, string vidautilPeriodo)
        {
            try
            {
                // A row with a zero or negative material id or quantity is skipped without a
                // message, and the flags keep whatever values they had before this call.
                if (almacenMaterial > 0 && cantidad > 0)
                {
                    // The three flags are reset on every call, and worker_DoWork calls this once
                    // per row, so StateAdd reports only this row; worker_DoWork combines the rows.
                    StateAdd = false; StateExistencia = false; StateCuadrilla = false;

                    // TransaccionId is a random number from 10 to 10000000, since Random.Next
                    // excludes its upper bound; PersonalId assumes a technician is selected, which
                    // btnGuardar_Click checks before the worker starts.
                    StoreMaterialModel? _myrecord = new StoreMaterialModel() {
                        TransaccionId = new Random().Next(10, 10000001),
                        Acna = IdAcna, UsuarioId = IdUser, ClienteId = IdCliente, ProyectoId = IdProyecto,
                        PersonalId = (int)comboTecnico.SelectedValue,
                        AlmacenId = almacenMaterial,
                        Cantidad = cantidad
                    };

                    // Validar y asignar vidautilcantidad
                    if (!string.IsNullOrEmpty(vidautilCantidad) && double.TryParse(vidautilCantidad, out var _vidautilCantidad) && _vidautilCantidad > 0)
                    {
                        _myrecord.VidaUtilCantidad = _vidautilCantidad;
                    }
                    else { _myrecord.VidaUtilCantidad = null; }

                    // Validar y asignar vidautilperiodo
                    if (!string.IsNullOrEmpty(vidautilPeriodo) && int.TryParse(vidautilPeriodo, out var _vidautilPeriodo) && _vidautilPeriodo > 0)
                    {
                        _myrecord.PeriodoId = _vidautilPeriodo;
                    }
                    else { _myrecord.PeriodoId = -1; }

                    // The useful-life values are kept only as a pair: amount "6" with an empty
                    // period parses to 6 and -1 above, and this step turns it into null and -1, so
                    // a lone amount or a lone period is never stored.
                    if (_myrecord.VidaUtilCantidad == null || _myrecord.PeriodoId == -1)
                    {
                        _myrecord.VidaUtilCantidad = null;
                        _myrecord.PeriodoId = -1;
                    }
                    if (_myrecord!=null)
                    {
                        // One fresh repository instance serves the whole registration sequence
                        // that follows.
                        myRepository = new StoreMaterialRepository();

                        // Verificar si la asignación de cuadrilla ya existe
                        var _existeCuadrilla = myRepository.GetValidateAsignacionCuadrilla(_myrecord);
                        // A result of zero or less means no assignment exists yet for this user,
                        // technician and context, so one is created; the lookup below then runs in
                        // both cases so that _asignaId is always read back from the store.
                        if (_existeCuadrilla <= 0)
                        {
                            // Crear la asignación de cuadrilla si no existe
                            myRepository.AddAsignacionCuadrilla(_myrecord);
                        }

                        // Obtener nuevamente el id_asigna
                        var _asignaId = myRepository.GetValidateAsignacionCuadrilla(_myrecord);
                        // If the assignment still cannot be found, nothing more is written for
                        // this row and every flag stays false.
                        if (_asignaId > 0)
                        {
                            StateCuadrilla = true;
                            // Validar existencia del material
                            var _existencia = myRepository.ValidateExistencia(_myrecord);

                            int _salidaId = -1;
                            // For example, with 10 units in stock and Cantidad 4 the salida is
                            // created; with 3 in stock it is not, and StateAdd stays false.
                            if (_existencia >= _myrecord.Cantidad)
                            {
                                StateExistencia = true;

                                // Crear la salida y obtener su ID
                                myRepository.AddSalida(_myrecord);
                                // The id of the new salida is obtained by looking the record up
                                // again, since AddSalida itself gives no id back here.
                                _salidaId = myRepository.GetValidateSalida(_myrecord);

                                if (_salidaId > 0 && _asignaId > 0)
                                {
                                    // Aseguramos de que cada registro tenga el salidaId
                                    if (_listar.Count > 0)
                                    {
                                        // In material mode _listar is empty, because
                                        // btnGuardar_Click clears it and only series validation
                                        // fills it, so this loop runs only for series outflows and
                                        // ties every validated series to this one salida.
                                        foreach (StoreMaterialModel registro in _listar)
                                        {
                                            registro.SalidaId = _salidaId;
                                            myRepository.EditSalidaSerie(registro);
                                        }
                                    }

                                    // Asociar la asignación con la salida
                                    myRepository.AddAsignacionMateriales(_asignaId, _salidaId);

                                    // Verificar si se logró asociar correctamente
                                    if (myRepository.ValidateAsignacionMateriales(_asignaId, _salidaId))
                                    {                                        
                                        // StateAdd turns true only after the link between
                                        // assignment and salida has been read back, and nothing
                                        // after this point can throw and undo it.
                                        StateAdd = true;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("Por favor, complete todos los campos correctamente.");
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception in the sequence, including a failed cast of
                // comboTecnico.SelectedValue, ends here; StateAdd was reset at the start, so the
                // worker reports failure.
                MessageBox.Show("" + e.Message, "no se pudo registrar los datos");
            }
        }

        /// <summary>
        /// Adds up the matching series in the three Desde/Hasta pairs and returns the total, or 0
        /// when the series panel is hidden. The error text is cleared first so that
        /// btnGuardar_Click, which checks its length, sees only this run. Example: 100 to 102 all
        /// found plus a missing 200 returns 3 and shows "No existe/disponible: 200".
        /// </summary>
        private int ValidarSeriesOMedidores()
        {
            int _result = 0;
            errorMessageSerie.Visibility = Visibility.Collapsed;
            errorMessageSerie.Text = string.Empty;

            if (panelInputSerie.Visibility == Visibility.Visible)
            {
                var existentes = new List<string>();
                var errores = new List<string>();

                // Validar cada rango y recopilar resultados
                _result += ValidarRangoSeries(txtDesde1.Text, txtHasta1.Text, existentes, errores);
                _result += ValidarRangoSeries(txtDesde2.Text, txtHasta2.Text, existentes, errores);
                _result += ValidarRangoSeries(txtDesde3.Text, txtHasta3.Text, existentes, errores);

                // Mostrar mensaje si hay errores
                if (errores.Any())
                {
                    errorMessageSerie.Visibility = Visibility.Visible;
                    errorMessageSerie.Text = $"No existe/disponible: {string.Join(", ", errores)}";
                }
            }

            return _result;
        }

        /// <summary>
        /// A blank Desde returns 0 without touching either list; a blank Hasta is treated
        /// downstream as a single-number range. After counting, it checks stock for this range's
        /// count alone and shows or hides btnGuardar and txtErrorExistencia9 to match.
        /// </summary>
        private int ValidarRangoSeries(string desde, string hasta, List<string> series, List<string> errores)
        {
            if (string.IsNullOrWhiteSpace(desde)) return 0;

            int count = 0;
            try
            {
                count = validateSeriesMedidorAsignar(desde, hasta); // Validar el rango

                // Agregar resultados al listado correspondiente
                if (StateSeriesNoExistentes)
                {
                    // The whole comma-separated list of missing numbers becomes one entry, and the
                    // flag is cleared so the next range starts without it.
                    errores.Add(_serieNoExistente);
                    StateSeriesNoExistentes = false;
                }
                else
                {
                    series.Add(_serieExistente);
                }
            }
            catch (Exception ex)
            {
                // An exception here becomes an entry in errores, which makes
                // ValidarSeriesOMedidores show it with the missing series.
                errores.Add($"Error al validar series: {ex.Message}");
            }

            // With no matching series the stock check is skipped and the visibility of btnGuardar
            // and the stock error stays as it was.
            if (count > 0)
            {
                txtErrorExistencia9.Visibility = Visibility.Hidden;

                // Crear modelo para validar existencias
                StoreMaterialModel _material = new StoreMaterialModel()
                {
                    ClienteId = IdCliente,
                    ProyectoId = IdProyecto,
                    AlmacenId = (int)comboMaterial1.SelectedValue
                };

                myRepository = new StoreMaterialRepository();
                var _existencia = myRepository.ValidateExistencia(_material);

                // Example: 5 in stock and 3 series shows Guardar; 2 in stock hides it. Since each
                // range is checked alone, the last range with matches decides this state, and
                // btnGuardar_Click checks the summed count again.
                if (_existencia >= count && _existencia > 0)
                {
                    txtErrorExistencia9.Visibility = Visibility.Hidden;
                    btnGuardar.Visibility = Visibility.Visible;
                }
                else
                {
                    txtErrorExistencia9.Visibility = Visibility.Visible;
                    btnGuardar.Visibility = Visibility.Hidden;
                }
            }

            return count;
        }

        /// <summary>
        /// Parses Desde and Hasta as long values and queries every number of the inclusive range as
        /// a series of the material chosen in comboMaterial1. Matches get their Id and are appended
        /// to _listar; misses are collected in _serieNoExistente. Example: 1000 to 1002 with 1001
        /// missing returns 2 and leaves "1001" as the missing list. Input errors show a message and
        /// return 0.
        /// </summary>
        private int validateSeriesMedidorAsignar(string _desde, string _hasta)
        {
            _serieNoExistente = "";
            _serieExistente = "";
            int result = 0;
            StateSeriesNoExistentes = false;

            try
            {
                // Validar si _desde es nulo o vacío
                if (string.IsNullOrEmpty(_desde))
                {
                    MessageBox.Show("Debe proporcionar un valor inicial en 'Desde'.", "Error de entrada");
                    return result;
                }

                // Convertir _desde y _hasta a enteros para trabajar con rangos
                if (!long.TryParse(_desde, out long startValue))
                {
                    MessageBox.Show("'Desde' debe ser un número válido.", "Error de entrada");
                    return result;
                }

                // Without Hasta the range holds just the Desde value, so range below is 0 and the
                // loop runs once.
                long endValue = startValue; // Si no hay _hasta, trabaja solo con un valor
                if (!string.IsNullOrEmpty(_hasta))
                {
                    if (!long.TryParse(_hasta, out endValue))
                    {
                        MessageBox.Show("'Hasta' debe ser un número válido.", "Error de entrada");
                        return result;
                    }

                    // A reversed range such as 50 to 40 is rejected rather than swapped.
                    if (endValue < startValue)
                    {
                        MessageBox.Show("'Hasta' no puede ser menor que 'Desde'.", "Error de rango");
                        return result;
                    }
                }

                // Calcular la diferencia del rango
                long range = endValue - startValue;

                // The loop below runs range + 1 times with one repository query per number: 1000
                // to 1500 gives range 500 and 501 lookups.
                myRepository = new StoreMaterialRepository();

                // Iterar sobre los valores del rango
                for (int i = 0; i <= range; i++)
                {
                    long currentValue = startValue + i; // Valor actual en el rango

                    // Crear el modelo y configurar la serie
                    StoreMaterialModel serieMaterial = new StoreMaterialModel()
                    {
                        Serie = currentValue.ToString(),
                        ClienteId = IdCliente,
                        ProyectoId = IdProyecto,
                        AlmacenId = (int)comboMaterial1.SelectedValue // Obtener el ID del material seleccionado
                    };

                    // Validar si la serie existe
                    int id = myRepository.ValidateSerieMaterial(serieMaterial);
                    // Only a positive id from ValidateSerieMaterial counts as an existing,
                    // available series.
                    if (id > 0)
                    {
                        result++; // Incrementar el resultado si la serie es válida
                        serieMaterial.Id = id;
                        // _listar collects matches from all three ranges until btnGuardar_Click
                        // clears it at the next save attempt.
                        _listar.Add(serieMaterial);
                    }
                    else
                    {
                        // Agregar la serie no válida a la lista con una coma como separador
                        _serieNoExistente += (!string.IsNullOrEmpty(_serieNoExistente) ? ", " : "") + serieMaterial.Serie;
                        StateSeriesNoExistentes = true;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception shows its message and the method returns the number of matches
                // counted before it.
                MessageBox.Show(e.Message, "No se pudo registrar los datos");
            }

            return result;
        }

        /// <summary>
        /// Checks the technician, then validates whichever input panel is visible: material mode
        /// checks each selected row's quantity, and series mode requires a material with registered
        /// series, a positive series count, enough stock for that count and an empty series error
        /// text. Any failure returns without starting the worker.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Cada intento de guardado parte sin las series de un intento anterior.
            _listar.Clear();

            // Validar técnico seleccionado
            if (!ValidarTecnicoSeleccionado())
                return;

            if (panelInputMaterial.Visibility == Visibility.Visible)
            {
                // Validar materiales y cantidades
                if (!ValidarMateriales())
                {
                    return;
                }
            }
            else if (panelInputSerie.Visibility == Visibility.Visible)
            {
                // SelectedValue must be present and read as an integer material id; otherwise the
                // save stops with a message.
                if (comboMaterial1.SelectedValue != null && int.TryParse(comboMaterial1.SelectedValue.ToString(), out int idMaterial))
                {
                    bool _tieneSerie = myRepository.TieneRegistrosMaterialSerie(idMaterial) > 0;

                    if (_tieneSerie)
                    {
                        // This count is also the quantity that worker_DoWork will register for the
                        // salida.
                        cantidadSerie = ValidarSeriesOMedidores();

                        if (!(cantidadSerie > 0))
                        {
                            MessageBox.Show("Error al contabilizar la cantidad de series de medidor.");
                            return;
                        }

                        // Validar existencia del material
                        StoreMaterialModel _material = new StoreMaterialModel()
                        {
                            AlmacenId = idMaterial,
                            ClienteId = IdCliente,
                            ProyectoId = IdProyecto
                        };

                        myRepository = new StoreMaterialRepository();
                        var _existencia = myRepository.ValidateExistencia(_material);

                        // All three must hold: stock covers the count, stock is positive, and no
                        // range reported missing series. For example, 3 series found and 1 missing
                        // blocks the save even when stock is enough.
                        if (_existencia >= cantidadSerie &&
                            _existencia > 0 &&
                            (errorMessageSerie.Text.Length == 0))
                        {
                            txtErrorExistencia9.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            txtErrorExistencia9.Visibility = Visibility.Visible;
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

            // Si todas las validaciones pasan
            PrepararUIParaGuardar();
            // PrepararUIParaGuardar has already hidden btnGuardar, so the worker cannot be started
            // a second time while it runs.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Requires exactly the dd/MM/yyyy pattern in the invariant culture and a real calendar
        /// date, so "31/02/2024" is rejected although it matches the pattern.
        /// </summary>
        private bool ValidarFechaAsignada()
        {
            if (string.IsNullOrWhiteSpace(txtFechaAsignada.Text))
            {
                MessageBox.Show("El campo de fecha no puede estar vacío.");
                return false;
            }

            if (!DateTime.TryParseExact(txtFechaAsignada.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
            {
                MessageBox.Show("Seleccione una fecha en formato dd/MM/yyyy.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// A SelectedIndex of -1 means no technician has been chosen.
        /// </summary>
        private bool ValidarTecnicoSeleccionado()
        {
            if (comboTecnico.SelectedIndex < 0)
            {
                MessageBox.Show("El campo de Técnico está vacío.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rows without a selected material are ignored; any selected material whose quantity is
        /// empty, non-numeric or not above zero stops the whole save with a message naming that
        /// row's combo box.
        /// </summary>
        private bool ValidarMateriales()
        {
            var materialCantidadPairs = new List<(ComboBox, TextBox)>
            {
                (comboMaterial1, txtCantidad1),
                (comboMaterial2, txtCantidad2),
                (comboMaterial3, txtCantidad3),
                (comboMaterial4, txtCantidad4),
                (comboMaterial5, txtCantidad5),
                (comboMaterial6, txtCantidad6),
                (comboMaterial7, txtCantidad7),
                (comboMaterial8, txtCantidad8)
            };

            foreach (var (comboMaterial, txtCantidad) in materialCantidadPairs)
            {
                if (comboMaterial.SelectedIndex < 0)
                {
                    continue; // Material no seleccionado
                }

                if (!double.TryParse(txtCantidad.Text, out double _cantidad) || _cantidad <= 0)
                {
                    MessageBox.Show($"El campo de Cantidad asociado a {comboMaterial.Name} es inválido o está vacío.");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Swaps the input panel for the loading panel and hides Guardar while the worker runs.
        /// </summary>
        private void PrepararUIParaGuardar()
        {
            panelInput.Visibility = Visibility.Hidden;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The whole body is marshalled back to the UI thread with Dispatcher.Invoke because it
        /// reads WPF controls, which can only be accessed on the thread that created them; the
        /// worker thread just waits until it finishes.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (panelInputMaterial.Visibility == Visibility.Visible)
                {
                    // Each tuple is saved on its own, so one failing row does not stop the others.
                    // StateAdd ends true only when every row was registered.
                    var materialesValidos = ObtenerMaterialesValidos();
                    // An empty list starts the result at false, so a save with no usable row ends
                    // with the failure message; with three rows where the second fails, the result
                    // is also false.
                    bool todosRegistrados = materialesValidos.Count > 0;
                    foreach (var (almacenMaterial, cantidad, vidautilCantidad, vidautilPeriodo) in materialesValidos)
                    {
                        addAsignarMaterial(almacenMaterial, cantidad, vidautilCantidad, vidautilPeriodo);
                        todosRegistrados = todosRegistrados && StateAdd;
                    }
                    StateAdd = todosRegistrados;
                }
                else
                {
                    // Series mode registers a single row for the material in comboMaterial1 with
                    // cantidadSerie as its quantity; the empty useful-life strings become null and
                    // -1 in addAsignarMaterial.
                    addAsignarMaterial(
                        (int)comboMaterial1.SelectedValue,
                        cantidadSerie,
                        string.Empty,
                        string.Empty
                    );
                }
            });
        }

        /// <summary>
        /// The success or failure panel replaces Guardar and Cancelar, leaving only Finalizar, so
        /// this window performs one save at most.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;
            if (StateAdd==true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                Message.Text = $"Nuevo registro de salida de almacén. ";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
                Message.Text = "Hubo un error al registrar la salida. Verifica las ultimas transacciones realizadas.";
            }
        }

        /// <summary>
        /// Builds the rows that worker_DoWork registers, skipping without a message any row whose
        /// material id, integer quantity, useful-life amount or period fails to parse as a positive
        /// value. Example: material 15, quantity "4", amount "12" and period value "3" give (15, 4,
        /// "12", "3").
        /// </summary>
        private List<(int almacenMaterial, int cantidad, string vidautilCantidad, string vidautilPeriodo)> ObtenerMaterialesValidos()
        {
            var materialesValidos = new List<(int almacenMaterial, int cantidad, string vidautilCantidad, string vidautilPeriodo)>();

            var materialCantidadPairs = new List<(ComboBox combo, TextBox cantidad, TextBox vidautilCantidad, ComboBox vidautilPeriodo)>
            {
                (comboMaterial1, txtCantidad1, txtVidaUtilCantidad1, comboVidaUtilPeriodo1),
                (comboMaterial2, txtCantidad2, txtVidaUtilCantidad2, comboVidaUtilPeriodo2),
                (comboMaterial3, txtCantidad3, txtVidaUtilCantidad3, comboVidaUtilPeriodo3),
                (comboMaterial4, txtCantidad4, txtVidaUtilCantidad4, comboVidaUtilPeriodo4),
                (comboMaterial5, txtCantidad5, txtVidaUtilCantidad5, comboVidaUtilPeriodo5),
                (comboMaterial6, txtCantidad6, txtVidaUtilCantidad6, comboVidaUtilPeriodo6),
                (comboMaterial7, txtCantidad7, txtVidaUtilCantidad7, comboVidaUtilPeriodo7),
                (comboMaterial8, txtCantidad8, txtVidaUtilCantidad8, comboVidaUtilPeriodo8),
            };

            foreach (var (comboMaterial, txtCantidad, txtVidaUtilCantidad, comboVidaUtilPeriodo) in materialCantidadPairs)
            {
                // Verificar si se seleccionó un material
                if (comboMaterial.SelectedValue == null || !int.TryParse(comboMaterial.SelectedValue.ToString(), out int almacenMaterial))
                {
                    continue;
                }

                // Validar que la cantidad sea mayor a 0
                if (!int.TryParse(txtCantidad.Text, out int cantidad) || cantidad <= 0)
                {
                    continue;
                }

                // Validar 'vidautilCantidad' (opcional)
                if (!string.IsNullOrEmpty(txtVidaUtilCantidad.Text) && (!double.TryParse(txtVidaUtilCantidad.Text, out double vidautilCantidad) || vidautilCantidad <= 0))
                {
                    continue;
                }

                // Validar 'vidautilPeriodo' si 'vidautilCantidad' es válido
                if (comboVidaUtilPeriodo.SelectedIndex > 0 && (!int.TryParse(comboVidaUtilPeriodo.SelectedValue.ToString(), out int vidautilPeriodo) || vidautilPeriodo <= 0))
                {
                    continue;
                }

                // Obtener valores
                string vidautilCantidadValor = txtVidaUtilCantidad.Text?.ToString() ?? string.Empty;
                // The period value becomes an empty string when nothing is selected, and
                // addAsignarMaterial then drops the useful-life pair.
                string vidautilPeriodoValor = comboVidaUtilPeriodo.SelectedValue?.ToString() ?? string.Empty;

                // Agregar a la lista
                materialesValidos.Add((almacenMaterial, cantidad, vidautilCantidadValor, vidautilPeriodoValor));
            }

            return materialesValidos;
        }

        /// <summary>
        /// The Tag number N of the typed box selects txtCantidadN, txtErrorExistenciaN and
        /// comboMaterialN. In material mode it checks stock for the typed quantity and shows or
        /// hides that row's stock error; with the series panel visible it only shows Guardar again.
        /// </summary>
        private void txtCantidad_KeyUp(object sender, KeyEventArgs e)
        {
            if (sender is TextBox _textBox)
            {
                if (sender is not TextBox _txtCantidad)
                    return;

                // Verificar si el TextBox tiene un Tag válido
                if (_textBox.Tag == null || !int.TryParse(_textBox.Tag.ToString(), out int _dynamicTag))
                {
                    // A box without an integer Tag cannot be matched to its row, so the check
                    // stops here with a message.
                    MessageBox.Show($"El TextBox de cantidad {_txtCantidad.Name} no tiene un Tag válido asignado."+_textBox.Tag?.ToString());
                    return;
                }

                // Validar cantidad ingresada y existencia
                string comboMaterialName = _txtCantidad.Name;
                int _tagValue = _dynamicTag;

                // Buscar el TextBox y los controles asociados por su nombre y Tag
                var _currentTextBox = FindTextBoxByTag("txtCantidad", _tagValue);
                var _errorTextBlock = FindTextBlockByTag("txtErrorExistencia", _tagValue);

                // Configurar visibilidad inicial
                _errorTextBlock.Visibility = Visibility.Hidden;

                // Buscar control asociado (ComboBox)
                var comboMaterial = (ComboBox)FindName($"comboMaterial{_tagValue}");
                if (comboMaterial == null)
                {
                    MessageBox.Show($"No se encontró el ComboBox correspondiente para {comboMaterialName}.");
                    return;
                }
                errorMessageSerie.Visibility = Visibility.Hidden;
                if (panelInputSerie.Visibility != Visibility.Visible)
                {
                    // Ejecutar lógica solo si el texto del TextBox no está vacío
                    if (_txtCantidad.Text.Length > 0)
                    {
                        // Validar si se ha seleccionado un material
                        if (comboMaterial.SelectedIndex < 0)
                        {
                            MessageBox.Show("Por favor, seleccione el material de salida.");
                            return;
                        }

                        // Text that is not an integer, such as "2.5", leaves the row's stock error
                        // hidden and skips the stock query.
                        if (!int.TryParse(_currentTextBox.Text, out int _cantidad)) return; // Parsear el texto del TextBox

                        // Construir modelo y validar existencia
                        myRepository = new StoreMaterialRepository();
                        var _material = new StoreMaterialModel
                        {
                            AlmacenId = (int)comboMaterial.SelectedValue,
                            ClienteId = IdCliente,
                            ProyectoId = IdProyecto
                        };

                        var _existencia = myRepository.ValidateExistencia(_material);

                        // Ajustar visibilidad de mensajes y botones
                        if (_existencia >= _cantidad && _existencia > 0)
                        {
                            // Example: with 8 in stock, typing 8 hides the error and typing 10
                            // shows it; with 0 in stock every quantity shows it.
                            _errorTextBlock.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            _errorTextBlock.Visibility = Visibility.Visible;
                        }
                    }
                }
                else
                {
                    // Al corregir un rango de series, Guardar vuelve a mostrarse para validarlo de nuevo.
                    btnGuardar.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// A new category returns the form to material mode and refills the subcategory combo of
        /// each of the eight rows, then empties that row's material list, quantity, useful-life
        /// amount and period, so nothing chosen under the previous category remains.
        /// </summary>
        private void comboCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // Validar SelectedValue de categoría
            if (comboCategoria.SelectedValue == null || !int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId))
            {
                MessageBox.Show("Por favor, selecciona una categoría válida.");
                return;
            }
            panelInputSerie.Visibility = Visibility.Hidden;
            panelInputMaterial.Visibility = Visibility.Visible;
            txtCantidad1.Visibility = Visibility.Visible;

            // Iterar por los tags y manejar los controles correspondientes
            foreach (var tag in GetTagsForSubCategories())
            {
                // Generar dinámicamente los nombres de los controles
                var _comboSubCategoria = FindComboBoxByTag("comboSubCategoria", tag);
                var _comboMaterial = FindComboBoxByTag("comboMaterial", tag);
                var _txtCantidad = FindTextBoxByTag("txtCantidad", tag);
                var _errorTextBlock = FindTextBlockByTag("txtErrorExistencia", tag);
                var _txtVidaUtilCantidad = FindTextBoxByTag("txtVidaUtilCantidad", tag);
                var _comboVidaUtilPeriodo = FindComboBoxByTag("comboVidaUtilPeriodo", tag);

                // Validar que los controles encontrados sean los esperados
                if (_comboSubCategoria == null || _comboMaterial == null || _txtCantidad == null)
                {
                    // A row with missing controls is reported and skipped; the other rows are
                    // still refilled.
                    MessageBox.Show($"No se encontraron controles relacionados con el Tag {tag}. Verifica la configuración.");
                    continue;
                }

                // Manejar el ComboBox dinámico para subcategorías
                HandleComboBoxChange(
                    comboCategoria, 
                    _comboSubCategoria, 
                    id => {
                        // HandleComboBoxChange passes comboCategoria's own selected value as id,
                        // which equals categoriaId here, so the lambda uses only the captured
                        // value.
                        if (tag==1)
                        {
                            // Si el tag es 1 entonces traera todas las subcategorias que dependan de la categoria
                            return myRepository.GetBySubCategorias(categoriaId);
                        }
                        else
                        {
                            //Si el tag es diferente de 1 entonces traera todas las subcategorias que dependan de la categoria y el proyecto, pero que sea diferente a material que maneja series
                            return myRepository.GetBySubCategoriasNoSeries(categoriaId, IdProyecto);
                        }                        
                    }
                );

                // Limpiar y reiniciar controles dependientes
                _comboMaterial.ItemsSource = null;
                // The material list of the row is emptied, because its subcategory has just been
                // reloaded with nothing selected.
                _comboMaterial.SelectedIndex = -1;
                _txtCantidad.Text = string.Empty;
                if (_errorTextBlock != null) _errorTextBlock.Visibility = Visibility.Hidden;

                if (_txtVidaUtilCantidad != null) _txtVidaUtilCantidad.Text = string.Empty;

                // Reiniciar comboVidaUtilPeriodo
                if (_comboVidaUtilPeriodo != null)
                {
                    _comboVidaUtilPeriodo.ItemsSource = null;
                    _comboVidaUtilPeriodo.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Loads the material combo of the same row using the project, the current category and the
        /// chosen subcategory, then clears that row's quantity, useful-life fields and stock error.
        /// The form is also returned to material mode, so a row-1 series selection must be made
        /// again.
        /// </summary>
        private void comboSubCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // Validar que el sender sea el ComboBox correcto
            if (sender is ComboBox _comboSubCategoria)
            {
                panelInputSerie.Visibility = Visibility.Hidden;
                panelInputMaterial.Visibility = Visibility.Visible;
                txtCantidad1.Visibility = Visibility.Visible;
                // Verificar si el ComboBox tiene un Tag válido
                if (_comboSubCategoria.Tag == null || !int.TryParse(_comboSubCategoria.Tag.ToString(), out int tagNumero))
                {
                    MessageBox.Show("El ComboBox de subcategoría no tiene un Tag válido asignado.");
                    return;
                }

                // Generar los nombres dinámicos para los controles dependientes
                var comboMaterial = FindComboBoxByTag("comboMaterial", tagNumero);
                var txtCantidad = FindTextBoxByTag("txtCantidad", tagNumero);
                var errorTextBlock = FindTextBlockByTag("txtErrorExistencia", tagNumero);
                var txtVidaUtilCantidad = FindTextBoxByTag("txtVidaUtilCantidad", tagNumero);
                var comboVidaUtilPeriodo = FindComboBoxByTag("comboVidaUtilPeriodo", tagNumero);

                // Validar que los controles encontrados sean los esperados
                if (comboMaterial == null || txtCantidad == null)
                {
                    MessageBox.Show($"No se encontraron controles dependientes para el Tag {tagNumero}. Verifica la configuración.");
                    return;
                }

                // Manejar el cambio del ComboBox
                HandleComboBoxChange(_comboSubCategoria, comboMaterial, subcategoriaId =>
                {
                    // Verificar la categoría seleccionada al momento de invocar
                    if (int.TryParse(comboCategoria.SelectedValue?.ToString(), out int categoriaId))
                    {
                        // If the category no longer parses, null is returned and
                        // HandleComboBoxChange empties the material combo.
                        return myRepository.GetByAlmacenMaterial(IdProyecto, categoriaId, subcategoriaId);
                    }
                    else
                    {
                        MessageBox.Show("Selecciona una categoría válida antes de elegir una subcategoría.");
                        return null;
                    }
                });

                // Limpiar y restablecer campos dependientes
                txtCantidad.Text = string.Empty;

                if (errorTextBlock != null)
                {
                    errorTextBlock.Visibility = Visibility.Hidden; // Ocultar mensajes de error
                }

                if (txtVidaUtilCantidad != null)
                {
                    txtVidaUtilCantidad.Text = string.Empty; // Limpiar campo de vida útil cantidad
                }

                if (comboVidaUtilPeriodo != null)
                {
                    comboVidaUtilPeriodo.ItemsSource = null; // Reiniciar ComboBox de vida útil periodo
                    comboVidaUtilPeriodo.SelectedIndex = -1; // Seleccionar ningún elemento
                }
            }
            else
            {
                MessageBox.Show("El evento no fue disparado por un ComboBox válido.");
            }
        }

        /// <summary>
        /// Clears the row's quantity and useful-life fields, then, for a selected material, loads
        /// the useful-life periods of that row. Only row 1 can switch the form into series mode,
        /// when the chosen material has registered series; rows 2 to 8 are filled only with
        /// subcategories that exclude series materials.
        /// </summary>
        private void comboMaterial_Change(object sender, SelectionChangedEventArgs e)
        {
            // Validar que el sender sea un ComboBox
            if (sender is ComboBox comboMaterial)
            {
                // Verificar si el Tag del ComboBox es válido
                if (comboMaterial.Tag == null || !int.TryParse(comboMaterial.Tag.ToString(), out int tag))
                {
                    MessageBox.Show("El ComboBox de material no tiene un Tag válido asignado.");
                    return;
                }

                // Limpiar campos de cantidad relacionados
                ClearQuantityFields(tag);

                // Limpiar campos de vida útil relacionados (si existen)
                var txtVidaUtilCantidad = FindTextBoxByTag("txtVidaUtilCantidad", tag);
                var comboVidaUtilPeriodo = FindComboBoxByTag("comboVidaUtilPeriodo", tag);

                if (txtVidaUtilCantidad != null)
                {
                    txtVidaUtilCantidad.Text = string.Empty;
                }

                if (comboVidaUtilPeriodo != null)
                {
                    comboVidaUtilPeriodo.ItemsSource = null; // Reiniciar vida útil periodo
                    comboVidaUtilPeriodo.SelectedIndex = -1; // Seleccionar ningún elemento
                }

                // Si hay un material seleccionado, cargar los periodos de vida útil
                if (comboMaterial.SelectedValue != null && int.TryParse(comboMaterial.SelectedValue.ToString(), out int almacenMaterialId))
                {
                    // Either branch below clears all three Desde/Hasta pairs, so ranges typed for
                    // an earlier material are never validated against a new one.
                    if (tag==1)
                    {
                        // Validar si el material seleccionado tiene series
                        bool tieneSerie = myRepository.TieneRegistrosMaterialSerie(almacenMaterialId) > 0;
                        if (tieneSerie)
                        {
                            // Mostrar el panel para ingresar series
                            panelInputSerie.Visibility = Visibility.Visible;
                            panelInputMaterial.Visibility = Visibility.Hidden;

                            // Ocultar el txtCantidad dinámico y los campos de vida útil
                            var txtErrorExistencia = FindTextBoxByTag("txtCantidad", tag);
                            if (txtErrorExistencia != null)
                            {
                                txtErrorExistencia.Visibility = Visibility.Hidden;
                                txtVidaUtilCantidad.Visibility = Visibility.Hidden;
                                comboVidaUtilPeriodo.Visibility = Visibility.Hidden;
                            }

                            ClearSerieFields(tag);
                        }
                        else
                        {
                            // Mostrar el panel para ingresar cantidad
                            panelInputSerie.Visibility = Visibility.Hidden;
                            panelInputMaterial.Visibility = Visibility.Visible;

                            // Mostrar el txtCantidad dinámico y los campos de vida útil
                            var txtErrorExistencia = FindTextBoxByTag("txtCantidad", tag);
                            if (txtErrorExistencia != null)
                            {
                                txtErrorExistencia.Visibility = Visibility.Visible;
                                txtVidaUtilCantidad.Visibility = Visibility.Visible;
                                comboVidaUtilPeriodo.Visibility = Visibility.Visible;
                            }
                            ClearSerieFields(tag);
                        }
                    }
                    // Cargar los periodos de vida útil
                    var periodos = myRepository.GetByVidaUtilPeriodos();
                    if (periodos != null)
                    {
                        comboVidaUtilPeriodo.ItemsSource = periodos;
                        comboVidaUtilPeriodo.SelectedIndex = -1; // Seleccionar ningún elemento
                    }
                }
                else
                {
                    // This branch is reached whenever the event fires with no material value that
                    // parses as an integer.
                    MessageBox.Show("Por favor, selecciona un material válido.");
                }

                // Ocultar mensajes de error relacionados
                TextBlock errorExistencia = FindTextBlockByTag("txtErrorExistencia", tag);
                if (errorExistencia != null)
                {
                    errorExistencia.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                MessageBox.Show("El evento no fue disparado por un ComboBox válido.");
            }
        }

        /// <summary>
        /// Loads the target combo with getDataFunc applied to the source combo's selected integer
        /// value; when the function returns null the target is emptied instead. The source's Tag
        /// must be an integer and picks which txtErrorExistencia block is hidden afterwards.
        /// </summary>
        private void HandleComboBoxChange(ComboBox sourceComboBox, ComboBox targetComboBox, Func<int, IEnumerable<object>> getDataFunc)
        {
            // Validar el Tag del ComboBox fuente
            if (sourceComboBox.Tag == null || !int.TryParse(sourceComboBox.Tag.ToString(), out int tag))
            {
                MessageBox.Show($"El ComboBox {sourceComboBox.Name} no tiene un Tag válido.");
                return;
            }

            // Validar el SelectedValue del ComboBox fuente
            if (sourceComboBox.SelectedValue != null && int.TryParse(sourceComboBox.SelectedValue.ToString(), out int selectedValue))
            {
                // Cargar los datos en el ComboBox destino
                var data = getDataFunc(selectedValue);
                if (data != null)
                {
                    targetComboBox.ItemsSource = data;
                    targetComboBox.SelectedIndex = -1; // Seleccionar ningún elemento
                }
                else
                {
                    // Reiniciar el ComboBox destino si no hay datos
                    targetComboBox.ItemsSource = null;
                    // Items.Clear is only allowed while ItemsSource is null, otherwise WPF throws
                    // InvalidOperationException, so clearing ItemsSource on the line before must
                    // come first.
                    targetComboBox.Items.Clear();
                    targetComboBox.SelectedIndex = -1; // Asegurarse de que no hay selección
                }
            }
            else
            {
                MessageBox.Show($"Por favor, selecciona un valor válido en {sourceComboBox.Name}.");
            }

            // Ocultar mensajes de error relacionados
            var errorTextBlock = FindTextBlockByTag("txtErrorExistencia", tag);
            if (errorTextBlock != null)
            {
                errorTextBlock.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// These lookups build the control name from prefix and number, for example
        /// ("comboMaterial", 3) gives "comboMaterial3"; the as cast returns null when no element
        /// has that name or it has another type.
        /// </summary>
        private ComboBox? FindComboBoxByTag(string prefix, int tag)
        {
            return FindName($"{prefix}{tag}") as ComboBox;
        }

        private TextBox? FindTextBoxByTag(string prefix, int tag)
        {
            return FindName($"{prefix}{tag}") as TextBox;
        }

        private TextBlock? FindTextBlockByTag(string prefix, int tag)
        {
            return FindName($"{prefix}{tag}") as TextBlock;
        }

        /// <summary>
        /// The eight row numbers, matching the eight material rows of the form.
        /// </summary>
        private IEnumerable<int> GetTagsForSubCategories()
        {
            // Devuelve los valores de Tag para los ComboBox dinámicos (1 a 8)
            return Enumerable.Range(1, 8);
        }

        private void ClearQuantityFields(int tag)
        {
            var txtCantidad = FindTextBoxByTag("txtCantidad", tag);
            if (txtCantidad != null)
            {
                txtCantidad.Text = string.Empty;
            }
        }

        /// <summary>
        /// Empties all three Desde/Hasta pairs of the series panel.
        /// </summary>
        private void ClearSerieFields(int tag)
        {
            txtDesde1.Text = string.Empty;
            txtDesde2.Text = string.Empty;
            txtDesde3.Text = string.Empty;
            txtHasta1.Text = string.Empty;
            txtHasta2.Text = string.Empty;
            txtHasta3.Text = string.Empty;
        }

        /// <summary>
        /// Normalizes the assigned date when the box loses focus: backslashes, hyphens and dots
        /// become "/", the text is split into day, month and year, and each part is completed or
        /// replaced by today's value when it is empty or out of range. A part still holding the
        /// "__" or "____" placeholder resets the whole box to the empty mask.
        /// </summary>
        private void txtFechaAsignada_LostFocus(object sender, RoutedEventArgs e)
        {
            // Reemplaza las barras invertidas, guiones o puntos por "/"
            Regex regex = new Regex(@"(\\|-|\.)");
            string _textRegexString = regex.Replace(txtFechaAsignada.Text, "/");

            // Divide la fecha en componentes
            string[] _texRegexStringComponents = _textRegexString.Split('/');
            string d = _texRegexStringComponents[0].Trim(); // Día
            string m = _texRegexStringComponents[1].Trim(); // Mes
            string a = _texRegexStringComponents[2].Trim(); // Año

            // Si algún componente está vacío, establece "__/__/____"
            if ((d.ToString() == "__") || (m.ToString() == "__") || (a.ToString() == "____"))
            {
                txtFechaAsignada.Text = "__/__/____";
            }
            else
            {
                // Elimina caracteres no deseados de los componentes
                Regex regString = new Regex(@"(\\|_|\.)");
                // Underscores left by the input mask and stray separators are removed from each
                // part before it is parsed.
                d = regString.Replace(d.ToString(), "");
                m = regString.Replace(m.ToString(), "");
                a = regString.Replace(a.ToString(), "");

                // Lógica para corregir el año si está vacío o incorrecto
                if (a.Length == 0)
                {
                    // Short years are completed: an empty year becomes the current one, one digit
                    // d becomes "202d", two digits "xy" become "20xy" and three digits get a
                    // trailing "0".
                    a = DateTime.Today.ToString("yyyy"); // Año actual
                }
                if (a.Length == 1)
                {
                    a = "202" + a;
                }
                if (a.Length == 2)
                {
                    a = "20" + a;
                }
                if (a.Length == 3)
                {
                    a = a + "0";
                }

                // Only the current year or the one before is accepted; any other year is replaced
                // by the current year.
                if (int.Parse(a.ToString()) > int.Parse(DateTime.Today.ToString("yyyy")) ||
                    int.Parse(a.ToString()) < (int.Parse(DateTime.Today.ToString("yyyy")) - 1))
                {
                    a = DateTime.Today.ToString("yyyy");
                }

                // Lógica para corregir el mes si está vacío o incorrecto
                if (m.Length == 0)
                {
                    m = "1";
                }
                // Month rules in order: empty becomes "1", below 1 becomes the current month, one
                // digit gets a leading zero and above 12 becomes the current month, so "3" gives
                // "03" and "13" gives the current month.
                if (int.Parse(m.ToString()) < 1)
                {
                    m = DateTime.Today.ToString("MM");
                }
                if (m.Length == 1)
                {
                    m = "0" + m;
                }
                if (int.Parse(m.ToString()) > 12)
                {
                    m = DateTime.Today.ToString("MM");
                }

                // Lógica para corregir el día si está vacío o incorrecto
                if (d.Length == 0)
                {
                    // The day follows the same rules as the month; the checks below then cap it by
                    // month length and replace an overflowing day with today's day number.
                    d = "1";
                }
                if (int.Parse(d.ToString()) < 1)
                {
                    d = DateTime.Today.ToString("dd");
                }
                if (d.Length == 1)
                {
                    d = "0" + d;
                }

                // Verifica si el mes es febrero y ajusta los días máximos
                if (int.Parse(m.ToString()) == 2)
                {
                    // Gregorian leap-year rule: a year divisible by 400, or by 4 but not by 100,
                    // allows day 29 in February.
                    if ((int.Parse(a.ToString()) % 400 == 0) ||
                        ((int.Parse(a.ToString()) % 4 == 0) && (int.Parse(a.ToString()) % 100 != 0)))
                    {
                        if (int.Parse(d.ToString()) > 29)
                        {
                            d = DateTime.Today.ToString("dd");
                        }
                    }
                    else
                    {
                        if (int.Parse(d.ToString()) > 28)
                        {
                            d = DateTime.Today.ToString("dd");
                        }
                    }
                }

                // Ajusta días máximos para meses con 31 días
                if ((int.Parse(m.ToString()) == 1) ||
                    (int.Parse(m.ToString()) == 3) ||
                    (int.Parse(m.ToString()) == 5) ||
                    (int.Parse(m.ToString()) == 7) ||
                    (int.Parse(m.ToString()) == 8) ||
                    (int.Parse(m.ToString()) == 10) ||
                    (int.Parse(m.ToString()) == 12))
                {
                    if (int.Parse(d.ToString()) > 31)
                    {
                        d = DateTime.Today.ToString("dd");
                    }
                }

                // Ajusta días máximos para meses con 30 días
                if ((int.Parse(m.ToString()) == 4) ||
                    (int.Parse(m.ToString()) == 6) ||
                    (int.Parse(m.ToString()) == 9) ||
                    (int.Parse(m.ToString()) == 11))
                {
                    if (int.Parse(d.ToString()) > 30)
                    {
                        d = DateTime.Today.ToString("dd");
                    }
                }

                // Calcular la diferencia entre la fecha de hoy y la fecha ingresada
                if ((m.Length == 2) && (d.Length == 2) && (a.Length == 4) && (a.StartsWith("20")))
                {
                    DateTime hoy = DateTime.Today;
                    // The date is built only when day, month and year have the exact widths and
                    // the year starts with "20".
                    DateTime fecha = DateTime.ParseExact(d + "/" + m + "/" + a, "dd/MM/yyyy", CultureInfo.InvariantCulture);

                    TimeSpan diferencia = hoy - fecha;
                    // Both dates are at midnight, so TotalDays is a whole number: three days in
                    // the past shows "hace 3 dia(s)"; the same day shows no alert.
                    if (diferencia.TotalDays > 0)
                    {
                        MessageBox.Show("La Fecha De Asignación es de hace " + diferencia.TotalDays.ToString() + " dia(s).", "Alerta");
                    }
                    if (diferencia.TotalDays < 0)
                    {
                        MessageBox.Show("La Fecha De Asignación corresponde para los trabajos que se realizarán dentro de " + (-1 * diferencia.TotalDays).ToString() + " dia(s)", "Alerta");
                    }

                    // Actualiza el texto del campo con la fecha corregida
                    txtFechaAsignada.Text = d + "/" + m + "/" + a;
                    fecha2 = txtFechaAsignada.Text;
                    // The technician list is reloaded only when the normalized date differs from
                    // the last one that caused a reload.
                    if (fecha1 != fecha2)
                    {
                        comboTecnico.ItemsSource = null;
                        comboTecnico.SelectedIndex = -1;
                        listarTecnico(txtFechaAsignada.Text); // Llama al método para obtener los datos   
                        fecha1 = fecha2;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the technician selection and reloads the list for IdCliente, so a technician
        /// picked under an earlier date has to be chosen again; a null result leaves the combo
        /// empty.
        /// </summary>
        private void listarTecnico(string fechaAsignada)
        {
            // Inicializar la interfaz de usuario
            comboTecnico.ItemsSource = null;
            comboTecnico.SelectedIndex = -1;

            ObservableCollection<StoreMaterialModel>? response = myRepository.GetByTecnico(IdCliente);
            if (response != null)
            {
                comboTecnico.ItemsSource = response;
            }
        }
    }
}
