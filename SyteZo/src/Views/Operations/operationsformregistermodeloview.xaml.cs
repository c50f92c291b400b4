/*
 * Registers a new model under a brand. The constructor fills the brand fields from IdMarca and
 * keeps a copy of the permissions, and btnGuardar_Click checks the model name and brand before
 * starting the BackgroundWorker. worker_DoWork switches to the UI thread and builds an
 * OperationsModeloModel from the form. It adds the model only when Validate finds no match, then
 * reads back the new Id and adds an auxiliary detail record. StateAdd, set there, decides which
 * message worker_RunWorkerCompleted shows, and Cancel or Escape reopens the models list for the
 * same type and brand.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para operationsformregistermodeloview.xaml
    /// </summary>
    public partial class OperationsFormRegisterModeloView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        PermissionModel myPermission = new PermissionModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// StateAdd starts false, so a duplicate, a failed re-check or an exception all end on the
        /// "Alto!" message.
        /// </summary>
        int IdTipoEquipo, IdMarca; Boolean StateAdd;

        string LlamadoDesdeModuloDigitacion;
        string PermissionRegistrar, PermissionEditar, PermissionEliminar;

        IOperationsModeloRepository myRepository;

        public OperationsFormRegisterModeloView(int _idTipoEquipo, int _idMarca, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsModeloRepository();
            IdTipoEquipo = _idTipoEquipo; IdMarca = _idMarca;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            // txtMarcaId stays empty when no brand is found, and btnGuardar_Click then refuses to
            // save.
            var getByMarca = myRepository.GetByMarca(IdMarca);
            if (getByMarca != null)
            { txtMarcaId.Text = getByMarca.Id.ToString(); txtMarca.Text = getByMarca.Marca.ToString(); }

            // Copies the four permission values into a local PermissionModel that is passed back
            // to the list on cancel; a null argument keeps the defaults.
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

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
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
            // Reopens the list for the same type and brand; the Topmost toggle brings it to the
            // front without leaving it always on top.
            var irALista = new OperationsFormListModelosView(IdTipoEquipo, IdMarca, LlamadoDesdeModuloDigitacion, myPermission);
            irALista.Topmost = true; irALista.Topmost = false;
            irALista.Show();
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The model name is required first, then both brand fields; worker_DoWork saves the
            // name exactly as typed.
            if (txtModelo.Text.Length == 0)
            { MessageBox.Show("Campo de Modelo está vacío"); return; }
            else
            {
                if (txtMarca.Text.Length == 0 || txtMarcaId.Text.Length == 0)
                { MessageBox.Show("Campo Marca está vacío"); return; }
                else
                {
                    // Hides the inputs and the save button while the worker runs, and the IsBusy
                    // check prevents a second start.
                    panelInput.Visibility = Visibility.Collapsed; panelLoading.Visibility = Visibility.Visible; btnGuardar.Visibility = Visibility.Collapsed;

                    if (worker == null) { BackgroundWorker worker2 = new BackgroundWorker(); worker2.DoWork += worker_DoWork; worker2.RunWorkerAsync(); }
                    else if (worker.IsBusy != true) { worker.RunWorkerAsync(); }
                }
            }
        }

        /// <summary>
        /// Lower-cases each space-separated word, upper-cases its first letter and skips empty
        /// pieces. For example, "  hola   MUNDO " splits into "", "", "hola", "", "", "MUNDO", "";
        /// the kept words give "Hola Mundo " and Trim returns "Hola Mundo".
        /// </summary>
        string capitalizeText(string text)
        {
            string[] words = text.Split(' ');
            string temp = "";

            for (int i = 0; i < words.Count(); i++)
            {
                words[i] = words[i].Trim().ToLower();
                if (words[i].Length == 0) continue;
                string word = char.ToUpper(words[i][0]) + words[i].Substring(1);
                temp = temp + word + " ";
            }
            return temp.Trim();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread because it reads text boxes and may show a message box.
            this.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    myRepository = new OperationsModeloRepository();
                    OperationsModeloModel equipo = new OperationsModeloModel();

                    // Int32.Parse throws on a non-numeric brand id, and the catch below reports
                    // that error.
                    equipo.MarcaId = Int32.Parse(txtMarcaId.Text);
                    equipo.Modelo = txtModelo.Text.ToString();
                    // A true result means the model already exists under this brand, so nothing is
                    // added.
                    var validate = myRepository.Validate(equipo);
                    if (validate == true) { StateAdd = false; }
                    if (validate == false)
                    {
                        myRepository.Add(equipo);
                        // The new Id is read back before the re-check, and the auxiliary detail is
                        // added only after Validate confirms the model exists. StateAdd is set
                        // after that call, so if the call throws, the result stays "Alto!".
                        equipo.Id = myRepository.GetModelo(equipo);
                        var validate_eq = myRepository.Validate(equipo);
                        if (validate_eq == true)
                        {
                            myRepository.AddModeloDetalleEQAuxiliar(equipo);
                            StateAdd = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is not rethrown, so worker_RunWorkerCompleted still shows a
                    // result.
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            }));
        }

        /// <summary>
        /// On success the message repeats the model and brand text still held in the form.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed; btnGuardar.Visibility = Visibility.Collapsed; btnCancelar.Visibility = Visibility.Collapsed; panelMessage.Visibility = Visibility.Visible; btnFinalizar.Visibility = Visibility.Visible;
            if (StateAdd == true) { State.Text = "Listo!"; imageMessageListo.Visibility = Visibility.Visible; imageMessageAlto.Visibility = Visibility.Collapsed; Message.Text = "Se registró el Modelo " + txtModelo.Text.ToString() + " en la Marca " + txtMarca.Text.ToString() + "."; }
            else { State.Text = "Alto!"; imageMessageAlto.Visibility = Visibility.Visible; imageMessageListo.Visibility = Visibility.Collapsed; Message.Text = "Los datos han sido registrados anteriormente."; }
        }
    }
}
