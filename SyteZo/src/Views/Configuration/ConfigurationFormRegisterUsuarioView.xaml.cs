/*
 * Registers a new user from a form of names, DNI/CE, permission and password. The constructor
 * loads the permission choices into the combo. btnGuardar_Click checks the fields in order,
 * normalizes the names and fills datosRegistro, then starts the BackgroundWorker. DoWork runs on
 * the UI thread through the Dispatcher: it asks the repository whether the user exists and, if
 * not, adds it and checks again to confirm, setting StateAdd and the message texts. The completion
 * handler hides the form buttons and shows a "Listo" or "Alto" panel with the Finalizar button.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormRegisterUsuarioView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// True only when the insert was confirmed by the second Validate; an existing user, an
        /// exception or an unconfirmed add leave it false.
        /// </summary>
        private bool StateAdd;

        private _MainModalView _viewModal = null;
        private IConfigurationHomeRepository myRepository;

        /// <summary>
        /// One model instance, filled by the save handler and read by DoWork.
        /// </summary>
        ConfigurationHomeModel datosRegistro = new ConfigurationHomeModel();

        private readonly BackgroundWorker worker = new BackgroundWorker();

        public ConfigurationFormRegisterUsuarioView()
        {
            InitializeComponent();
            myRepository = new ConfigurationHomeRepository();

            // If this returns null the combo stays empty, and saving stops at the permission
            // check.
            var _listarPermisos = myRepository.GetByPermisos(0);
            if (_listarPermisos != null)
            {
                comboPermiso.ItemsSource = _listarPermisos;
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            // Starting state: only the input panel and the Guardar button are visible.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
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
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        /// <summary>
        /// Splits on single spaces, trims and lowercases each piece, uppercases its first letter,
        /// skips pieces left empty by repeated spaces, and joins with one space; "  juAN   carlos"
        /// gives "Juan Carlos", and an empty string gives "".
        /// </summary>
        private string capitalizeText(string text)
        {
            string _text = "";

            if (text != string.Empty)
            {
                string[] items = text.Split(' ');
                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = items[i].Trim().ToLower();
                    if (items[i].Length == 0) continue;
                    string t1 = items[i].Substring(0, 1).ToUpper() + items[i].Substring(1);
                    _text += t1 + " ";
                }
            }

            return _text.Trim();
        }

        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row digits, keypad digits and Tab get through; every other key, Backspace
            // and arrows included, is marked handled and ignored.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) ||
                (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void ValidateLetras_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int caracter = Convert.ToInt32(Convert.ToChar(e.Text));

            // Accepts only ASCII letters, codes 65–90 (A–Z) and 97–122 (a–z); letters such as á or
            // ñ are rejected.
            if ((caracter >= 65 && caracter <= 90) || ((caracter >= 97) && (caracter <= 122)))
                e.Handled = false;
            else
                e.Handled = true;
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in field order and stop at the first failure, so fields checked earlier
            // are already capitalized and copied into datosRegistro by then.
            if (txtNombre.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre está vacío.");
                return;
            }

            // The normalized text is written back into the box, so the user sees the capitalized
            // form.
            txtNombre.Text = capitalizeText(txtNombre.Text);
            datosRegistro.Nombre = txtNombre.Text;

            if (txtNombreSegundo.Text.Length > 0)
            {
                txtNombreSegundo.Text = capitalizeText(txtNombreSegundo.Text);
                datosRegistro.NombreSegundo = txtNombreSegundo.Text;
            }
            else
            {
                // An empty optional second name is stored as "".
                datosRegistro.NombreSegundo = "";
            }

            if (txtApellidoPaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Paterno está vacío.");
                return;
            }

            txtApellidoPaterno.Text = capitalizeText(txtApellidoPaterno.Text);
            datosRegistro.ApellidoPaterno = txtApellidoPaterno.Text;

            if (txtApellidoMaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Materno está vacío.");
                return;
            }

            txtApellidoMaterno.Text = capitalizeText(txtApellidoMaterno.Text);
            datosRegistro.ApellidoMaterno = txtApellidoMaterno.Text;

            if (txtDni.Text.Length == 0)
            {
                MessageBox.Show("Campo de DNI/CE está vacío.");
                return;
            }

            // Only the length is checked here, with a minimum of 8 and no maximum.
            if (txtDni.Text.Length < 8)
            {
                MessageBox.Show("El DNI/CE debe contener como mínimo 8 digitos.");
                return;
            }

            datosRegistro.Usuario = txtDni.Text;

            if (comboPermiso.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Permiso está vacío.");
                return;
            }

            // The cast requires the combo's selected value to be a boxed int.
            datosRegistro.PermisoId = (int)comboPermiso.SelectedValue;

            if (txtPassword0.Text.Length == 0 || txtPassword1.Text.Length == 0)
            {
                MessageBox.Show("Campo de Contraseña está vacío.");
                return;
            }

            // Exact, case-sensitive comparison of the two entries.
            if (txtPassword0.Text != txtPassword1.Text)
            {
                MessageBox.Show("Campo de Contraseñas no coinciden.");
                return;
            }

            datosRegistro.Contrasenia = txtPassword1.Text;

            if (txtPassword1.Text.Length < 6)
            {
                MessageBox.Show("Campo de Contraseña debe contener como mínimo 6 digitos.");
                return;
            }

            datosRegistro.Contrasenia = txtPassword1.Text;

            // Hiding Guardar while the worker runs keeps the save from being started a second
            // time.
            panelInput.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;
            worker.RunWorkerAsync();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    // A new repository instance is created for each save.
                    myRepository = new ConfigurationHomeRepository();
                    var getResultValidate = myRepository.Validate(datosRegistro);
                    // True means the user already exists: the "Alto" messages are set and nothing
                    // is added.
                    if (getResultValidate)
                    {
                        StateAdd = false;
                        Message1.Text = "Usuario " + datosRegistro.Usuario;
                        Message2.Text = "Ya se encuentra registrado.";
                        Message3.Text = "Intente con otro usuario.";
                    }

                    if (!(getResultValidate))
                    {
                        myRepository.Add(datosRegistro);
                        // A second lookup confirms that the insert took effect; if it returns
                        // false, StateAdd stays false and no message text is set.
                        var oValidate = myRepository.Validate(datosRegistro);
                        if (oValidate)
                        {
                            StateAdd = true;
                            Message1.Text = "Usuario " + datosRegistro.Usuario;
                            Message2.Text = datosRegistro.Nombre + " " + datosRegistro.ApellidoPaterno;
                            Message3.Text = "Registrado con éxito.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo registrar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Guardar and Cancelar are both hidden, leaving only Finalizar, so the form cannot be
            // submitted again.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
            }
        }
    }
}
