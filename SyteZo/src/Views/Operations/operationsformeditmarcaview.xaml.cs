/*
 * Edits one marca record in a window prefilled from the repository by id. The constructor fills
 * the text boxes, copies the caller's permissions and wires the BackgroundWorker. btnGuardar
 * checks for empty fields and starts the worker. worker_DoWork upper-cases marca and abreviatura,
 * calls Edit only when ValidateEdit returns false, and then confirms the write with Validate.
 * StateEdit carries that outcome to worker_RunWorkerCompleted, which shows the Listo or Alto
 * panel, while Cancel and Escape reopen the marca list for the same equipment type and close this
 * window.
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
    /// <summary>
    /// Lógica de interacción para OperationsFormEditMarcaView.xaml
    /// </summary>
    public partial class OperationsFormEditMarcaView : Window
    {
        /// <summary>
        /// Win32 SendMessage, used only to let Windows drag this borderless-style window from its
        /// control bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// TipoEquipo is read only to reopen the marca list for the same type on cancel; IdRegistro
        /// is the marca row loaded and updated.
        /// </summary>
        private int TipoEquipo;
        private int IdRegistro;
        private string LlamadoDesdeModuloDigitacion;
        /// <summary>
        /// Reset to false before validation and set to true only when Validate returns true after
        /// Edit.
        /// </summary>
        private bool StateEdit;

        /// <summary>
        /// Starts as a default PermissionModel, so a null argument keeps defaults; otherwise the
        /// caller's four values are copied into this separate instance.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IOperationsMarcaRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public OperationsFormEditMarcaView(int _tipoEquipo, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new OperationsMarcaRepository();

            TipoEquipo = _tipoEquipo;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;
            // If GetByMarca returns null the text boxes stay empty and btnGuardar refuses to save,
            // showing the empty-field message.
            var GetData = myRepository.GetByMarca(IdRegistro);
            if (GetData != null)
            {
                txtMarca.Text = GetData.Marca.ToString();
                txtAbreviatura.Text = GetData.Abreviatura.ToString();
                txtTipo.Text = GetData.TipoEquipo.ToString();
                txtTipoId.Text = GetData.TipoEquipoId.ToString();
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

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;

        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Para mover la pantalla
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The cancel handler ignores its arguments, so null is enough for Escape to reuse
                // it.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Passes the same type, caller string and permission copy back, so the list opens in
            // the context this window was given.
            OperationsFormListMarcasView formListMarca = new OperationsFormListMarcasView(TipoEquipo, LlamadoDesdeModuloDigitacion, myPermission);
            formListMarca.Topmost = true;
            formListMarca.Topmost = false;
            formListMarca.Show();
            this.Close();
        }

        
        /// <summary>
        /// Rebuilds text word by word: each space-separated word is trimmed, lower-cased and given
        /// an upper-case first character, then the words are rejoined with single spaces, e.g.
        /// "hOLA mUNDO" gives "Hola " then "Mundo ", trimmed to "Hola Mundo".
        /// </summary>
        private string capitalizeText(string text)
        {
            string[] words = text.Split(' ');
            string capitalText = "";

            for (int i = 0; i < words.Length; i++)
            {
                words[i] = words[i].Trim().ToLower();
                // A word that is empty, from an empty input or two adjacent spaces, has no
                // character at index 0, so this throws IndexOutOfRangeException.
                string word = Char.ToUpper(words[i][0]) + words[i].Substring(1);
                capitalText += word + " ";
            }

            // Trim removes the space appended after the last word.
            return capitalText.Trim();
        }
        
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Fields are checked in order and only the first empty one is reported; text of spaces
            // counts as filled.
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
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;

                if (worker == null)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += worker_DoWork;
                    worker.RunWorkerAsync();
                }
                else
                {
                    // Guardar stays visible in this form during a run, so IsBusy stops a second
                    // click from calling RunWorkerAsync, which throws InvalidOperationException
                    // while the worker is busy.
                    if (!worker.IsBusy)
                        worker.RunWorkerAsync();
                }
            }

        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The text boxes can only be read on the UI thread; with the whole body inside Invoke,
            // the repository calls run there too and the worker thread just waits.
            this.Dispatcher.Invoke(() => { 

                try
                {
                    myRepository = new OperationsMarcaRepository();

                    var model = new OperationsMarcaModel();
                    model.Id = IdRegistro;
                    // Marca and abreviatura are saved in upper case whatever was typed, e.g. "abc"
                    // is written as "ABC".
                    model.Marca = txtMarca.Text.ToString().ToUpper();
                    model.Abreviatura = txtAbreviatura.Text.ToString().ToUpper();
                    // Non-numeric text makes int.Parse throw; the catch shows the message and the
                    // result panel reports Alto.
                    model.TipoEquipoId = int.Parse( txtTipoId.Text );

                    StateEdit = false;

                    // Validar Si existe el Registro en la Data Edit
                    var ValidateEdit = myRepository.ValidateEdit(model);
                    // A true result skips Edit entirely and leads to the Alto text asking the user
                    // to check that the data do not match another record.
                    if (ValidateEdit)
                    {
                        StateEdit = false;
                    }
                    else
                    {
                        // Actualizar los datos Registrados en la tabla
                        myRepository.Edit(model);

                        //Validar Si existe dicho registro
                        var ValidateEdit2 = myRepository.Validate(model);
                        // Con Id > 0, Validate busca solo este registro: true confirma los valores guardados.
                        if (ValidateEdit2)
                        {
                            StateEdit = true;
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Errors are shown and swallowed here, so RunWorkerCompleted sees no error and
                    // reports Alto with StateEdit still false.
                    MessageBox.Show(ex.Message, "no se pudo actualizar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Muestra el aviso Listo o Alto en pantalla, indicando si el proceso se realizo satisfactoriamente
            panelLoading.Visibility = Visibility.Hidden;
            // Guardar and Cancelar are hidden so the only remaining step is Finalizar on the
            // result panel.
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateEdit)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                // The message shows the text boxes as typed, not the upper-cased values that
                // worker_DoWork wrote.
                Message.Text = "Datos Actualizados, Marca " + txtMarca.Text.ToString() + " con Abreviatura " + txtAbreviatura.Text.ToString() + ".";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
                // Shown when ValidateEdit blocked the edit, when Validate could not confirm it, or
                // after a caught exception.
                Message.Text = "Los datos no se actualizaron correctamente. Verifique que los datos no sean igual a otro registro.";
            }
        }
    }
}
