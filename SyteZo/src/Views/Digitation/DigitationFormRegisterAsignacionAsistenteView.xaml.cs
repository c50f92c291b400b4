/*
 * Registers the assignment of an assistant to an inspector on a given date for the current client.
 * Leaving the date box rewrites its day, month and year into a complete dd/MM/yyyy value and warns
 * how far that date is from today. When the date changes, it clears both combos and reloads the
 * inspectors. Picking an inspector fills its DNI and loads the assistants GetByAsistente returns
 * for the client, that date and that inspector; picking an assistant fills its DNI. Guardar checks
 * the three inputs and runs a BackgroundWorker that adds the assignment unless ValidateAsignacion
 * already finds it. The worker sets StateAdd and StateExiste for the completed handler's message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using SyteZo.Models;
using SyteZo.Repositories;
using System.ComponentModel;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormRegisterAsignacionAsistenteView : System.Windows.Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Set by worker_DoWork to true when ValidateAsignacion finds the assignment after the add
        /// step.
        /// </summary>
        bool StateAdd;
        /// <summary>
        /// Set by worker_DoWork to true when the assignment already existed before any add. The
        /// completed handler uses it to tell "already registered" apart from a failure.
        /// </summary>
        bool StateExiste;
        /// <summary>
        /// Last date text for which the inspector list was loaded. It is compared with fecha2 so
        /// the combos are reset only when the normalized date actually changes.
        /// </summary>
        private string fecha1;
        private string fecha2;
        /// <summary>
        /// Window-owned copy of the caller's user, ACNA and client ids. ClienteId drives every
        /// repository lookup here, and the whole model is passed back to the list window.
        /// </summary>
        MainModel myParametros = new MainModel();
        PermissionModel myPermission = new PermissionModel();
        string PermissionRegistrar;
        string PermissionEditar;
        string PermissionEliminar;
        private IDigitationAsignacionAsistenteRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public DigitationFormRegisterAsignacionAsistenteView(MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new DigitationAsignacionAsistenteRepository();
            //PERMISOS
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            //PARAMETROS
            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;
            //subproceso
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }
        #region WindowMove
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion
        
        /// <summary>
        /// Lets through only top-row digits, keypad digits and Tab. Every other key is marked
        /// handled, so the box does not receive it.
        /// </summary>
        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key >= Key.D0 && e.Key <= Key.D9)
                || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9)
                || e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        /// <summary>
        /// Rewrites the typed date into a complete dd/MM/yyyy value or resets it to the empty mask.
        /// Each part is padded, defaulted or replaced by today's value in a fixed order: year, then
        /// month, then day.
        /// </summary>
        private void txtFechaAsignada_LostFocus(object sender, RoutedEventArgs e)
        {
            // Backslashes, hyphens and dots are turned into slashes, so "5-3-2" or "5.3.2" splits
            // into the same three parts as "5/3/2".
            Regex myRegex = new Regex(@"(\\|-|\.)");
            string cadena1 = myRegex.Replace(txtFechaAsignada.Text, "/");
            string[] words = cadena1.Split(new char[] { '/' });

            // The text is split into exactly three parts: day, month and year. A part that still
            // shows the mask placeholder ("__" or "____") resets the whole box to the empty mask.
            string fechaAsignada1 = words[0].Trim();
            string fechaAsignada2 = words[1].Trim();
            string fechaAsignada3 = words[2].Trim();

            if (fechaAsignada1.ToString() == "__" || fechaAsignada2.ToString() == "__" || fechaAsignada3.ToString() == "____")
            {
                txtFechaAsignada.Text = "__/__/____";
            }
            else
            {
                // Strips leftover underscores, backslashes and dots inside each part, so a
                // half-filled mask like "5_" becomes "5".
                Regex myRegex2 = new Regex(@"(\\|_|\.)");

                fechaAsignada1 = myRegex2.Replace(fechaAsignada1.ToString(), "");
                fechaAsignada2 = myRegex2.Replace(fechaAsignada2.ToString(), "");
                fechaAsignada3 = myRegex2.Replace(fechaAsignada3.ToString(), "");

                // Year padding: empty becomes the current year, one digit d becomes "202d", two
                // digits dd become "20dd", and three digits get a trailing "0".
                if (fechaAsignada3.Length == 0) //año
                {
                    fechaAsignada3 = DateTime.Today.ToString("yyyy");
                }

                if (fechaAsignada3.Length == 1)
                {
                    fechaAsignada3 = "202" + fechaAsignada3;
                }
                if (fechaAsignada3.Length == 2)
                {
                    fechaAsignada3 = "20" + fechaAsignada3;
                }
                if (fechaAsignada3.Length == 3)
                {
                    fechaAsignada3 += "0";
                }

                // The year must be the current year or the one before it. Anything outside that
                // window, including a padded result like "2029", is replaced by the current year.
                if (int.Parse(fechaAsignada3.ToString()) > int.Parse(DateTime.Today.ToString("yyyy")) ||
                    int.Parse(fechaAsignada3.ToString()) < (int.Parse(DateTime.Today.ToString("yyyy"))) - 1)
                {
                    fechaAsignada3 = DateTime.Today.ToString("yyyy");
                }

                // Month: empty becomes "1". A value below 1, such as "00", becomes the current
                // month. A single digit is zero-padded ("3" to "03"). A value over 12 becomes the
                // current month.
                if (fechaAsignada2.Length == 0)//mes
                {
                    fechaAsignada2 = "1";
                }

                if (int.Parse(fechaAsignada2.ToString()) < 1)
                {
                    fechaAsignada2 = DateTime.Today.ToString("MM");
                }
                if (fechaAsignada2.Length == 1)
                {
                    fechaAsignada2 = "0" + fechaAsignada2;
                }
                if (int.Parse(fechaAsignada2.ToString()) > 12)
                {
                    fechaAsignada2 = DateTime.Today.ToString("MM");
                }

                // Day: empty becomes "1", a value below 1 becomes today's day, and a single digit
                // is zero-padded. The upper limit depends on the month and is checked below.
                if (fechaAsignada1.Length == 0)//dia
                {
                    fechaAsignada1 = "1";
                }

                if (int.Parse(fechaAsignada1.ToString()) < 1)
                {
                    fechaAsignada1 = DateTime.Today.ToString("dd");
                }
                if (fechaAsignada1.Length == 1)
                {
                    fechaAsignada1 = "0" + fechaAsignada1;
                }


                // Leap-year rule: the year is divisible by 400, or by 4 but not by 100. February
                // allows 29 days in a leap year and 28 otherwise. A larger day is replaced by
                // today's day.
                if (int.Parse(fechaAsignada2.ToString()) == 2)
                {
                    if ((int.Parse(fechaAsignada3.ToString()) % 400 == 0) || ((int.Parse(fechaAsignada3.ToString()) % 4 == 0) && (int.Parse(fechaAsignada3.ToString()) % 100 != 0)))
                    {
                        //Está verificandp los dias si es bisiesto
                        if (int.Parse(fechaAsignada1.ToString()) > 29)
                        {
                            fechaAsignada1 = DateTime.Today.ToString("dd");
                        }
                    }
                    else
                    {
                        //Está verificandp los dias si no es bisiesto
                        if (int.Parse(fechaAsignada1.ToString()) > 28)
                        {
                            fechaAsignada1 = DateTime.Today.ToString("dd");
                        }
                    }
                }

                // Months 1, 3, 5, 7, 8, 10 and 12 allow up to 31 days.
                if (int.Parse(fechaAsignada2.ToString()) == 1 || int.Parse(fechaAsignada2.ToString()) == 3 ||
                    int.Parse(fechaAsignada2.ToString()) == 5 || int.Parse(fechaAsignada2.ToString()) == 7 ||
                    int.Parse(fechaAsignada2.ToString()) == 8 || int.Parse(fechaAsignada2.ToString()) == 10 ||
                    int.Parse(fechaAsignada2.ToString()) == 12)
                {
                    if (int.Parse(fechaAsignada1.ToString()) > 31)
                    {
                        fechaAsignada1 = DateTime.Today.ToString("dd");
                    }
                }

                // Months 4, 6, 9 and 11 allow up to 30 days.
                if (int.Parse(fechaAsignada2.ToString()) == 4 || int.Parse(fechaAsignada2.ToString()) == 6 ||
                    int.Parse(fechaAsignada2.ToString()) == 9 || int.Parse(fechaAsignada2.ToString()) == 11)
                {
                    if (int.Parse(fechaAsignada1.ToString()) > 30)
                    {
                        fechaAsignada1 = DateTime.Today.ToString("dd");
                    }
                }

                // Applied only when day and month have two characters and the year has four
                // starting with "20". For example, a month typed as "012" parses as 12 and passes
                // the checks above, but its length of 3 skips this block, so the box keeps what
                // was typed.
                if (fechaAsignada2.Length == 2 && fechaAsignada1.Length == 2 && fechaAsignada3.Length == 4 && (fechaAsignada3.StartsWith("20")))
                {
                    DateTime fechaActual = DateTime.Today;
                    DateTime fecha_formateada = DateTime.ParseExact(fechaAsignada1 + "/" + fechaAsignada2 + "/" + fechaAsignada3, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    // Both dates are at midnight, so TotalDays is a whole number. A positive value
                    // means the date is in the past: three days back shows "hace 3 dia(s)". A
                    // negative value means it is in the future, and the sign is flipped for the
                    // message.
                    TimeSpan CalcularFecha = (fechaActual - fecha_formateada);

                    if (CalcularFecha.TotalDays > 0)
                    {
                        MessageBox.Show("La Fecha De Asignación es de hace " + CalcularFecha.TotalDays + " dia(s)." , "Alerta");
                    }

                    if (CalcularFecha.TotalDays < 0)
                        MessageBox.Show("La Fecha De Asignación corresponde para los trabajos que se realizarán dentro de " + (CalcularFecha.TotalDays * -1) + " dia(s)", "Alerta");

                    txtFechaAsignada.Text = fechaAsignada1 + "/" + fechaAsignada2 + "/" + fechaAsignada3;
                    fecha2 = txtFechaAsignada.Text;

                    // A new date clears both combos and their DNI boxes before reloading the
                    // inspectors, so no inspector or assistant picked for the previous date
                    // survives.
                    if (fecha1 != fecha2)
                    {
                        comboInspector.ItemsSource = null;
                        comboInspector.SelectedIndex = -1;
                        txtInspectorDni.Text = string.Empty;

                        comboAsistente.ItemsSource = null;
                        comboAsistente.SelectedIndex = -1;
                        txtAsistenteDni.Text = string.Empty;

                        listarInspector();
                        fecha1 = fecha2;
                    }
                    
                }
            }
        }
        /// <summary>
        /// Loads the client's inspectors into comboInspector. An empty or null result leaves the
        /// combo without items. Clearing ItemsSource first raises comboInspector_Change with index
        /// -1, which that handler ignores.
        /// </summary>
        void listarInspector()
        {
            Console.WriteLine("llama al listarinspector");
            comboInspector.ItemsSource = null;
            comboInspector.SelectedIndex = -1;
            txtInspectorDni.Text = string.Empty;
            var list = myRepository.GetByInspector(myParametros.ClienteId);
            if (list != null && list.Any())
            {
                comboInspector.ItemsSource = list;
            }
        }
        private void comboInspector_Change(object sender, SelectionChangedEventArgs e)
        {
            // The SelectedIndex guard skips the change events raised when ItemsSource is cleared.
            if (comboInspector.SelectedIndex >= 0) //inspector seleccionado
            {
                // The selected value is cast to int, so the combo's SelectedValuePath must point
                // at an int member. The same id is used both for the DNI lookup and as the
                // inspector argument of GetByAsistente.
                var codigoCuadrilla = (int)comboInspector.SelectedValue;
                var Fecha = txtFechaAsignada.Text;
                DigitationAsignacionAsistenteModel vistaPersonalModel = myRepository.GetByPersonal(codigoCuadrilla);
                if (vistaPersonalModel != null)
                {
                    txtInspectorDni.Text = vistaPersonalModel.PersonalDni;
                }
                // The assistant combo and its DNI are cleared before reloading, so an assistant
                // chosen for another inspector can't stay selected.
                comboAsistente.ItemsSource = null;
                comboAsistente.SelectedIndex = -1;
                txtAsistenteDni.Text = string.Empty;
                var list = myRepository.GetByAsistente(myParametros.ClienteId,Fecha, codigoCuadrilla);
                if (list != null)
                {
                    comboAsistente.ItemsSource = list;
                }

            }
        }
        private void comboAsistente_Change(object sender, SelectionChangedEventArgs e)
        {
            if (comboAsistente.SelectedIndex >= 0)
            {
                // Same int cast as for the inspector. Only the DNI box is filled here; the id
                // itself is read again from the combo when saving.
                var codigoAsistente = (int)comboAsistente.SelectedValue;
                DigitationAsignacionAsistenteModel vistaPersonalModel = myRepository.GetByPersonal(codigoAsistente);
                if (vistaPersonalModel != null)
                {
                    txtAsistenteDni.Text = vistaPersonalModel.PersonalDni;
                }
            }
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Leaving without saving asks for confirmation. Only Yes reopens the assistant list
            // and closes this window; No keeps the form as it is.
            var result = MessageBox.Show("¿Desea cancelar sin guardar?", "Confirmación",
                MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                DigitationFormListAsistentesView listAsistentes = new DigitationFormListAsistentesView(myParametros, myPermission);
                // Setting Topmost to true and then back to false brings the list window to the
                // front without keeping it above other windows.
                listAsistentes.Topmost = true;
                listAsistentes.Topmost = false;
                listAsistentes.Show();
                this.Close();
            }
        }
        /// <summary>
        /// Shown only after the worker completes. It returns to the list without a confirmation
        /// prompt.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            DigitationFormListAsistentesView listAsistentes = new DigitationFormListAsistentesView(myParametros, myPermission);
            listAsistentes.Topmost = true;
            listAsistentes.Topmost = false;
            listAsistentes.Show();
            this.Close();
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            
            // Checks stop at the first problem: date empty or still the mask, then no inspector,
            // then no assistant.
            if (txtFechaAsignada.Text == string.Empty || txtFechaAsignada.Text == "__/__/____")
            {
                MessageBox.Show("Campo Fecha Asignada está vacío", "Alerta");
            }
            else if (comboInspector.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Inspector está vacío", "Alerta");
            }
            else if (comboAsistente.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Asistente está vacío", "Alerta");
            }
            else
            {

                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;
                if (worker == null)
                {
                    var worker = new BackgroundWorker();
                    worker.DoWork += worker_DoWork;
                    worker.RunWorkerAsync();
                }
                else if (!worker.IsBusy)
                {
                    // The worker is started only when it isn't already running, since calling
                    // RunWorkerAsync on a busy BackgroundWorker throws InvalidOperationException.
                    worker.RunWorkerAsync();
                }
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body runs on the UI thread through Dispatcher.Invoke because it reads the date
            // box and both combos.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new DigitationAsignacionAsistenteRepository();
                    var model = new DigitationAsignacionAsistenteModel();
                    model.ClienteId = myParametros.ClienteId;
                    model.FechaAsignada = txtFechaAsignada.Text;
                    model.NombreInspectorId = (int)comboInspector.SelectedValue;
                    model.NombreAsistenteId = (int)comboAsistente.SelectedValue;

                    // Both flags are reset before any repository call, so a failure or a missing
                    // cuadrilla reports the generic Alto message.
                    StateAdd = false;
                    StateExiste = false;

                    // The assignment is saved only when GetByCuadrilla returns a record with a
                    // positive Id for the chosen inspector. Otherwise both flags stay false.
                    var list = myRepository.GetByCuadrilla(model.NombreInspectorId);
                    if (list != null && list.Id > 0) //si existe la cuadrilla
                    {
                        //obtenemos el id
                        model.CuadrillaId = list.Id;
                        // Checked before adding. A match sets StateExiste and skips AddAsignacion,
                        // so the same assignment is not inserted twice.
                        bool StateValidate = myRepository.ValidateAsignacion(model);
                        StateExiste = StateValidate;
                        if (!StateValidate)
                        { 
                            myRepository.AddAsignacion(model);
                        }

                        // Checked again after the add step to confirm the row is present. This
                        // also sets StateAdd when the assignment already existed.
                        StateValidate = myRepository.ValidateAsignacion(model);
                        if (StateValidate)
                        {
                            StateAdd = true;
                        }
                    }
                }
                catch (Exception ex)
                {

                    // The message box shows the exception. Flags keep whatever was set before the
                    // failure, which the completed handler then reports.
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            });
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            // Success requires a confirmed row that did not exist before. A row that existed
            // before shows "registrados anteriormente", and every other outcome shows "No se pudo
            // registrar".
            if (StateAdd && !StateExiste)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Asignación registrada correctamente.";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = StateExiste ? "Los datos han sido registrados anteriormente." : "No se pudo registrar los datos.";
            }
        }
    }
}
