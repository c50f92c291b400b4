/*
 * Registers a new marca for one tipo de equipo, or returns to the marcas list on cancel or Escape.
 * The constructor fills the tipo fields from the repository and wires the worker. btnGuardar
 * checks the three inputs, swaps the form for the loading panel and starts the worker, whose
 * DoWork builds the model, checks for an existing record, inserts it and checks again, leaving the
 * outcome in StateAdd. The completion handler then shows either a success message or a "registered
 * before" message. After a save attempt, the input panel and the save and cancel buttons are
 * hidden, and this code never shows them again.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Operations
{
    public partial class OperationsFormRegisterMarcaView : Window
    {
        private int TipoEquipo = 0;
        private PermissionModel myPermission = new PermissionModel();
        private string PermissionRegistrar, PermissionEditar, PermissionEliminar;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Starts false and is set true only when the record is absent before the insert and
        /// present after it; every other outcome leaves the failure message.
        /// </summary>
        private Boolean StateAdd;
        private string LlamadoDesdeModuloDigitacion = "";
        private IOperationsMarcaRepository myRepository;

        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        public OperationsFormRegisterMarcaView(int _tipoEquipo, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new OperationsMarcaRepository();
            TipoEquipo = _tipoEquipo;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;


            // Looks up the tipo by the given id; if nothing comes back, the two tipo boxes keep
            // their XAML contents, and saving is refused while either of them is empty.
            var _marca = myRepository.GetByTipoEquipo(TipoEquipo);
            if (_marca != null)
            {
                txtTipoId.Text = _marca.Id.ToString();
                txtTipo.Text = _marca.TipoEquipo.ToString();
            }

            // With a null argument the defaults of a fresh PermissionModel stay in place.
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
                      
            //habilitar paneles
            panelLoading.Visibility = System.Windows.Visibility.Collapsed;            
            btnGuardar.Visibility = System.Windows.Visibility.Visible;                        
            panelMessage.Visibility = System.Windows.Visibility.Collapsed;
            imageMessageAlto.Visibility = System.Windows.Visibility.Collapsed;
            imageMessageListo.Visibility = System.Windows.Visibility.Collapsed;

            //habilitar el background
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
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
            // Cancel discards any typed values and opens a fresh marcas list for the same tipo.
            OperationsFormListMarcasView frm = new OperationsFormListMarcasView(TipoEquipo, LlamadoDesdeModuloDigitacion, myPermission);
            frm.Topmost = true;
            frm.Topmost = false;
            frm.Show();
            this.Close();
        }
        /// <summary>
        /// Capitalises each space-separated word and joins the words with single spaces, dropping
        /// empty pieces. Example: "  hOLA   mundo" splits into empty strings, "hOLA" and "mundo",
        /// giving "Hola Mundo".
        /// </summary>
        private string capitalizeText(string text)
        {
            string[] words = text.Split(' ');
            string output = "";

            for (var i = 0; i < words.Length; i++)
            {
                words[i] = words[i].Trim().ToLower();
                if (words[i].Length == 0) continue;
                string formatted = char.ToUpper(words[i][0]) + words[i].Substring(1);                
                output += formatted + " ";
            }

            return output.Trim();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and report only the first empty field; the tipo needs both
            // its id and its name.
            if (txtMarca.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre de Marca está vacío");
            }
            else if (txtAbreviatura.Text.Length == 0)
            {
                MessageBox.Show("Campo de Abreviatura está vacío");
            }            
            else if (txtTipo.Text.Length == 0 || txtTipoId.Text.Length == 0)
            {
                MessageBox.Show("Campo Tipo está vacío");
            }
            else
            {                
                // Hiding the input panel and the save button keeps a second click from starting
                // another save while one is running.
                panelInput.Visibility = System.Windows.Visibility.Collapsed;
                panelLoading.Visibility = System.Windows.Visibility.Visible;
                btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
                                    
                if (worker == null)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += new DoWorkEventHandler(worker_DoWork);
                    worker.RunWorkerAsync();
                }
                else
                {
                    if (!worker.IsBusy)
                        worker.RunWorkerAsync();
                }
            }
        }
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread through Dispatcher.Invoke, so the text boxes can be read
            // directly.
            this.Dispatcher.Invoke(new Action(() => {
                try
                {
                    myRepository = new OperationsMarcaRepository();
                    OperationsMarcaModel myModel = new OperationsMarcaModel();
                    myModel.Marca = txtMarca.Text.ToString();
                    // The abreviatura is stored in upper case and the marca exactly as typed;
                    // int.Parse throws on a non-numeric tipo id, and the catch reports it.
                    myModel.Abreviatura = txtAbreviatura.Text.ToString().ToUpper();
                    myModel.TipoEquipoId = int.Parse(txtTipoId.Text);

                    // A true result here is treated as an existing record, so nothing is inserted.
                    Boolean validate = myRepository.Validate(myModel);
                    if (validate == true)
                    {
                        StateAdd = false;
                    }
                    if (validate == false)
                    {                        
                        myRepository.Add(myModel);

                        // The second Validate confirms that the insert took effect; if it still
                        // returns false, StateAdd keeps its value and the failure message is
                        // shown.
                        Boolean validar = myRepository.Validate(myModel);
                        if (validar == true)
                            StateAdd = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            }));
        }
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = System.Windows.Visibility.Collapsed;
            // Save and cancel are hidden, and btnFinalizar is shown in their place.
            btnGuardar.Visibility = System.Windows.Visibility.Collapsed;
            btnCancelar.Visibility = System.Windows.Visibility.Collapsed;

            panelMessage.Visibility = System.Windows.Visibility.Visible;
            btnFinalizar.Visibility = System.Windows.Visibility.Visible;

            if (StateAdd == true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = System.Windows.Visibility.Visible;
                imageMessageAlto.Visibility = System.Windows.Visibility.Collapsed;
                // The message echoes the text boxes, so the abreviatura appears as typed even
                // though it was stored in upper case; for example, "Norte" and "nrt" give "Se
                // registró la Marca Norte con Abreviatura nrt."
                Message.Text = "Se registró la Marca " + txtMarca.Text.ToString() + " con Abreviatura " + txtAbreviatura.Text.ToString() + ".";
            }
            else
            {
                // Every non-success ends here, so an exception or a failed recheck also shows the
                // "registered before" text.
                State.Text = "Alto!";
                imageMessageAlto.Visibility = System.Windows.Visibility.Visible;
                imageMessageListo.Visibility = System.Windows.Visibility.Collapsed;
                Message.Text = "Los datos han sido registrados anteriormente.";
            }
        }
    }
}
