/*
 * Edits the name of an equipment model in a borderless window. The constructor loads the model by
 * IdRegistro to fill the name, brand and brand-id fields and copies the caller's permissions.
 * Saving checks that the name and brand are filled and then runs the BackgroundWorker. Its DoWork
 * builds an OperationsModeloModel with the upper-cased name and the parsed brand id and calls
 * ValidateEdit, Edit and Validate, and StateEdit hands the outcome to RunWorkerCompleted for the
 * result panel. Cancelling or pressing Escape reopens the models list for the same type and brand.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.ComponentModel;
using SyteZo.Repositories;
using SyteZo.Models;
using System.Runtime.InteropServices;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para OperationsFormEditModeloView.xaml
    /// </summary>
    public partial class OperationsFormEditModeloView : Window
    {
        int IdTipoEquipo;
        int IdMarca;
        int IdRegistro;
        /// <summary>
        /// Set by worker_DoWork and read in worker_RunWorkerCompleted; true only when ValidateEdit
        /// returned false and Validate returned true after Edit.
        /// </summary>
        bool StateEdit;
        string LlamadoDesdeModuloDigitacion;
        /// <summary>
        /// This window's own copy of the caller's permissions, passed back to the list window on
        /// cancel.
        /// </summary>
        PermissionModel myPermission = new PermissionModel();
        string PermissionRegistrar;
        string PermissionEditar;
        string PermissionEliminar;

        private IOperationsModeloRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public OperationsFormEditModeloView(int _idTipoEquipo, int _idMarca, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new OperationsModeloRepository();

            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;

            //Carga Datos
            OperationsModeloModel datosGetByModelo = myRepository.GetByModelo(IdRegistro);
            // txtMarcaId holds the brand id that the save parses; if the lookup returns null the
            // fields keep their XAML content.
            if(datosGetByModelo != null)
            {
                txtModelo.Text = datosGetByModelo.Modelo.ToString();
                txtMarca.Text = datosGetByModelo.Marca.ToString();
                txtMarcaId.Text = datosGetByModelo.MarcaId.ToString();
            }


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

            //Cargar Background Worker
            worker.DoWork += worker_DoWork;
            // Handlers are attached once; btnGuardar_Click starts the worker only when it is idle,
            // so extra clicks during a save start nothing.
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;


            //Control de ventana y eventos
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        #region Controls Window

        /// <summary>
        /// Hands the mouse press to Windows as a press on the caption (the Util constants), so
        /// dragging the custom bar moves the window.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SendMessage(handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion

        /// <summary>
        /// Escape behaves exactly like Cancelar; that handler does not read the null sender and
        /// args.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }

        /// <summary>
        /// Reopens the models list for the same type and brand before closing; toggling Topmost on
        /// and off brings it to the front without pinning it there.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            OperationsFormListModelosView WinListModelos = new OperationsFormListModelosView(IdTipoEquipo, IdMarca, LlamadoDesdeModuloDigitacion, myPermission);
            WinListModelos.Topmost = true;
            WinListModelos.Topmost = false; 
            WinListModelos.Show();

            this.Close();
        }


        /// <summary>
        /// Reports only the first empty field; the brand check fails when either the brand name or
        /// the brand id text is empty.
        /// </summary>
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            /**
             * Validad que los campos esten llenos
             * */
            if (txtModelo.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre de Modelo está vacío");
            } else if(txtMarca.Text.Length == 0 || txtMarcaId.Text.Length == 0)
            {
                MessageBox.Show("Campo Marca está vacío");
            }
            else
            {
                // btnGuardar is not hidden here; RunWorkerCompleted collapses it once the save
                // finishes.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;

                if (worker == null)
                {
                    BackgroundWorker workerNew = new BackgroundWorker();
                    workerNew.DoWork += worker_DoWork;
                    workerNew.RunWorkerAsync(); //Script editar Equipo
                }
                else if (worker.IsBusy != true)
                {
                    worker.RunWorkerAsync(); //Script editar
                }
            }

        }

        /// <summary>
        /// Lower-cases each space-separated word, upper-cases its first letter and drops the empty
        /// words left by repeated spaces; for example "  hola   MUNDO " becomes "Hola Mundo".
        /// </summary>
        private string capitalizeText(string text)
        {
            string[] words = text.Split(' ');
            string newText = "";

            for (int i = 0; i < words.Length; i++)
            {
                words[i] = words[i].Trim().ToLower();
                if (words[i].Length == 0) continue;
                string word = char.ToUpper(words[i][0]) + words[i].Substring(1);
                newText = newText + word + " ";
            }

            return newText.Trim();
        }


        #region Event Worker
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread via Dispatcher.Invoke because it reads the text boxes; the
            // background thread only waits.
            Dispatcher.Invoke(() =>
            {

                try
                {
                    myRepository = new OperationsModeloRepository();

                    OperationsModeloModel data = new OperationsModeloModel();
                    data.Id = IdRegistro;
                    // The name is stored upper-cased, so "abc-1" is saved as "ABC-1"; int.Parse
                    // throws on a non-numeric brand id, and the catch below reports it.
                    data.Modelo = txtModelo.Text.ToString().ToUpper();
                    data.MarcaId = int.Parse(txtMarcaId.Text);


                    // Reset before each attempt; an exception anywhere below also leaves it false.
                    StateEdit = false;
                    // A true result is treated as a duplicate: Edit is skipped and StateEdit stays
                    // false.
                    bool ValidateEdit = myRepository.ValidateEdit(data);

                    if (ValidateEdit == true)
                    {
                        StateEdit = false; //No hizo ningun cambio, registro ya existe.
                    }

                    if (ValidateEdit == false)
                    {
                        // Success depends on Validate after Edit, not on Edit returning.
                        myRepository.Edit(data);
                        bool Validate = myRepository.Validate(data);

                        if (Validate == true)
                        {
                            StateEdit = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is shown inside the UI-thread call, and the result panel then
                    // still appears with the failure message.
                    MessageBox.Show(ex.Message, "no se pudo actualizar los datos");
                }
            });

        }

        /// <summary>
        /// The success text quotes the current text boxes, meaning the name as typed and not the
        /// upper-cased value that was saved.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            // Datos del panel Mensaje de alerta
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateEdit)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Datos Actualizados, Modelo " + txtModelo.Text.ToString() + " en la Marca " + txtMarca.Text.ToString() + ".";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = "Los datos no se actualizaron correctamente. Verifique que los datos no sean igual a otro registro.";
            }
        }

        #endregion



    }
}
