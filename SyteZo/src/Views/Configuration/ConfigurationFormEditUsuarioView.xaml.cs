/*
 * Edits an existing user record: names, DNI/CE, permiso, estado and an optional new password. The
 * constructor fills the permiso combo and the two fixed estado items, then loads the user; a user
 * whose PermisoId is 1 gets permiso, estado and both password fields locked. Guardar checks the
 * fields in order, normalises the name casing and copies values into datosRegistro before starting
 * the BackgroundWorker. DoWork runs on the UI thread and edits the user only if Validate finds it,
 * and RunWorkerCompleted shows Listo! or Alto! based on StateEdit.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormEditUsuarioView.xaml
    /// </summary>
    public partial class ConfigurationFormEditUsuarioView : Window
    {
        #region "EDITAR IMPORTAR DLL"  
        /// <summary>
        /// Native SendMessage, used by the control bar handler to move the borderless window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 wMsg, int wParam, int lParam);
        #endregion

        /// <summary>
        /// Fetched only when cancelling, through _MainModalView.GetViewModal.
        /// </summary>
        private _MainModalView _viewModal = null;
        private int IdRegistro;
        private bool StateEdit;
        /// <summary>
        /// Id is set in the constructor, and btnGuardar_Click fills the remaining fields before
        /// each save.
        /// </summary>
        private ConfigurationHomeModel datosRegistro = new ConfigurationHomeModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        IConfigurationHomeRepository myRepository;
        public ConfigurationFormEditUsuarioView(int _idRegistro)
        {
            InitializeComponent();

            myRepository = new ConfigurationHomeRepository();

            IdRegistro = _idRegistro;
            // The Id is fixed here, so Validate and Edit always target the record this window was
            // opened for.
            datosRegistro.Id = IdRegistro;

            var permisos = myRepository.GetByPermisos(IdRegistro);
            if (permisos != null)
            {
                comboPermiso.ItemsSource = permisos;
            }

            comboEstado.Items.Add("Activo");
            comboEstado.Items.Add("Desactivado");

            var data = myRepository.GetByUsuario(IdRegistro);

            if (data != null)
            {
                txtNombre.Text = data.NombrePrimero.ToString();
                txtNombreSegundo.Text = data.NombreSegundo.ToString();
                txtApellidoPaterno.Text = data.ApellidoPaterno.ToString();
                txtApellidoMaterno.Text = data.ApellidoMaterno.ToString();
                txtDni.Text = data.Usuario.ToString();
                comboPermiso.SelectedValue = data.PermisoId;
                comboEstado.SelectedValue = data.Estado.ToString();

                // For PermisoId 1 these controls are disabled, but the save still sends their
                // loaded values and whatever the password fields contain.
                if (data.PermisoId == 1)
                {
                    comboPermiso.IsEnabled = false;
                    comboEstado.IsEnabled = false;
                    txtPassword0.IsEnabled = false;
                    txtPassword1.IsEnabled = false;
                }
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Barra de control 
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);

            // Uses the same window-drag message as the other configuration forms, with codes taken
            // from Util.Util.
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
            // Calls close on the shared modal view before closing this window, so that view is
            // handled first.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);

            Close();
        }

        /// <summary>
        /// Lowercases each word, uppercases its first letter and collapses spacing. Example: "
        /// jUAN  carlos" splits into "", "", "jUAN", "", "carlos"; the empty pieces are skipped and
        /// the result is "Juan Carlos". Empty input returns "".
        /// </summary>
        string capitalizeText(string text)
        {
            string phrase = string.Empty;
            if (text != string.Empty)
            {
                string[] split = text.Split(' ');

                for (int i = 0; i < split.Length; i++)
                {
                    split[i] = split[i].Trim().ToLower();
                    // Consecutive spaces produce empty pieces, and these are skipped here before
                    // split[i][0] would fail on them.
                    if (split[i].Length == 0)
                    {
                        continue;
                    }
                    string titleWord = char.ToUpper(split[i][0]) + split[i].Substring(1);
                    phrase += titleWord + " ";
                }
            }
            // Trim removes the space added after the last word.
            return phrase.Trim();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run top to bottom and stop at the first failure. Fields already normalised
            // before that point keep their new casing in the textboxes.
            if (txtNombre.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
                return;
            }
            txtNombre.Text = capitalizeText(txtNombre.Text);
            datosRegistro.Nombre = txtNombre.Text;

            // The second name is optional; when it is empty, datosRegistro.NombreSegundo is left
            // unchanged.
            if (txtNombreSegundo.Text.Length > 0)
            {
                txtNombreSegundo.Text = capitalizeText(txtNombreSegundo.Text);
                datosRegistro.NombreSegundo = txtNombreSegundo.Text;
            }

            if (txtApellidoPaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Paterno está vacío");
                return;
            }
            txtApellidoPaterno.Text = capitalizeText(txtApellidoPaterno.Text);
            datosRegistro.ApellidoPaterno = txtApellidoPaterno.Text;

            if (txtApellidoMaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Materno está vacío");
                return;
            }
            txtApellidoMaterno.Text = capitalizeText(txtApellidoMaterno.Text);
            datosRegistro.ApellidoMaterno = txtApellidoMaterno.Text;

            if (txtDni.Text.Length == 0)
            {
                MessageBox.Show("Campo de DNI/CE está vacío");
                return;
            }
            datosRegistro.Usuario = txtDni.Text;

            if (comboPermiso.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Permiso está vacío");
                return;
            }
            // The cast needs the combo's SelectedValue to be a boxed int.
            datosRegistro.PermisoId = (int)comboPermiso.SelectedValue; ;

            if (comboEstado.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Estado está vacío");
                return;
            }
            datosRegistro.Estado = comboEstado.SelectedValue.ToString();

            // Both password fields must match, even when both are empty.
            if (txtPassword0.Text != txtPassword1.Text)
            {
                MessageBox.Show("Campo de Contraseñas no coinciden");
                return;
            }
            // An empty password is sent as "", and the repository's Edit decides what that means.
            if (txtPassword1.Text.Length > 0)
            {
                datosRegistro.Contrasenia = txtPassword1.Text;
            }
            else
            {
                datosRegistro.Contrasenia = "";
            }

            //GUARDAR
            panelInput.Visibility = Visibility.Hidden;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Hidden;
            // All the validation above happens before this call, so the worker only starts with a
            // fully filled datosRegistro.
            worker.RunWorkerAsync();
        }

        #region "enviar datos"
        //enviar datos a la base de datos
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Everything runs on the UI thread through the Dispatcher because the message fields
            // are controls.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new ConfigurationHomeRepository();

                    // Editing happens only when Validate finds the user; otherwise the
                    // not-registered messages are shown and StateEdit is set to false.
                    bool existe = myRepository.Validate(datosRegistro);
                    if (!existe)
                    {
                        StateEdit = false;
                        Message1.Text = $"Usuario {datosRegistro.Usuario}";
                        Message2.Text = $"No se encuentra registrado.";
                        Message3.Text = $"Intente nuevamente.";
                    }

                    if (existe)
                    {
                        myRepository.Edit(datosRegistro);
                        // Success requires Validate to pass again after Edit; if it does not,
                        // StateEdit is not set in this branch.
                        bool pass = myRepository.Validate(datosRegistro);

                        if (pass)
                        {
                            StateEdit = true;
                            Message1.Text = $"Usuario {datosRegistro.Usuario}";
                            Message2.Text = $"{datosRegistro.Nombre} {datosRegistro.ApellidoPaterno}";
                            Message3.Text = $"Actualizado con éxito.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo actualizar los datos");
                }
            });
        }
        /// <summary>
        /// This runs after DoWork returns. It hides every input action and leaves btnFinalizar as
        /// the only way forward.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateEdit) { State.Text = "Listo!"; imageMessageListo.Visibility = Visibility.Visible; imageMessageAlto.Visibility = Visibility.Hidden; }
            else { State.Text = "Alto!"; imageMessageAlto.Visibility = Visibility.Visible; imageMessageListo.Visibility = Visibility.Hidden; }
        }
        #endregion
    }
}
