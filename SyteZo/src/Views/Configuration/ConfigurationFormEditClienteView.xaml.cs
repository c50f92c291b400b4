/*
 * Edits one client's Nombre, Sede and Ruc fields and saves them through the client repository. The
 * constructor loads the record by id into three text boxes and writes the id into datosRegistro,
 * the model shared with the worker. The save handler checks the required fields, normalises the
 * text with capitalizeText, copies it into datosRegistro and starts the worker. The worker skips
 * the edit when Validate reports the data as already existing; otherwise it calls Edit and
 * confirms with ValidateEdit, leaving the result in StateEdit and the message lines for
 * RunWorkerCompleted to show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using System.ComponentModel;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Lógica de interacción para ConfigurationFormEditClienteView.xaml
    /// </summary>
    public partial class ConfigurationFormEditClienteView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only by the control-bar handler to pass a mouse press on to
        /// the window manager.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        readonly BackgroundWorker worker = new BackgroundWorker();

        int IdRegistro;
        /// <summary>
        /// Outcome of the worker run; it is never reset, so it is false unless ValidateEdit
        /// confirmed the edit.
        /// </summary>
        bool StateEdit;
        /// <summary>
        /// Model sent to the repository: only Id is set at construction, and the other fields are
        /// filled by the save handler before the worker starts.
        /// </summary>
        ConfigurationClientesModel datosRegistro = new ConfigurationClientesModel();

        IConfigurationClientesRepository         myRepository;

        public ConfigurationFormEditClienteView(int _idRegistro)
        {
            InitializeComponent();

            myRepository        = new ConfigurationClientesRepository();
            // The id goes into the model right away so Validate, Edit and ValidateEdit all refer
            // to this record.
            IdRegistro          = _idRegistro; datosRegistro.Id = IdRegistro;
            ConfigurationClientesModel row_registro = myRepository.GetByCliente(IdRegistro);
            if (row_registro != null)
            {
                 txtNombre.Text = row_registro.Nombre.ToString();
                 txtSede.Text   = row_registro.Sede.ToString();
                 txtRuc.Text    = row_registro.Ruc.ToString();
            }

            // RunWorkerCompleted is raised on the UI thread that started the worker, so its
            // handler can write controls directly.
            worker.DoWork               += new DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted   += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            panelLoading.Visibility         = Visibility.Collapsed;
            btnGuardar.Visibility           = Visibility.Visible;
            panelMessage.Visibility         = Visibility.Collapsed;
            imageMessageAlto.Visibility     = Visibility.Collapsed;
            imageMessageListo.Visibility    = Visibility.Collapsed;
        }
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Sends the non-client left-button-down message with the caption hit-test code, so
            // dragging the control bar moves the window.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { btnCancelar_Click(null, null); }
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListClientesView view_main = new ConfigurationFormListClientesView();
            view_main.Topmost = true;
            view_main.Topmost = false;
            view_main.Show();

            this.Close();
        }
        /// <summary>
        /// Splits on single spaces, trims and lowercases each piece, capitalises its first letter
        /// and rejoins the pieces with one space, dropping empty ones. Example: "  juan  PEREZ "
        /// splits into "", "", "juan", "", "PEREZ", "" and becomes "Juan Perez". Empty input
        /// returns empty, and so does a text of only spaces. The case changes use the current
        /// culture.
        /// </summary>
        private string capitalizeText(string text)
        {
            string   result = "";

            if (text != string.Empty)
            {
                string[] array = text.Split(' ');
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = array[i].Trim().ToLower();
                    if (array[i].Length == 0)
                        continue;
                    string  str = char.ToUpper(array[i][0]) + array[i].Substring(1);
                    result      = result + str + " ";
                }
            }

            return result.Trim();
        }
        private void ValidateNumeroEntero_KeyDown(object sender, KeyEventArgs e)
        {
            // Leaves the event unhandled only for top-row digits, keypad digits and Tab; every
            // other key is marked handled.
            if (((int)e.Key >= (int)Key.D0 && (int)e.Key <= (int)Key.D9) ||
                ((int)e.Key >= (int)Key.NumPad0 && (int)e.Key <= (int)Key.NumPad9) ||
                e.Key == Key.Tab)
                e.Handled = false;
            else
                e.Handled = true;
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty name is refused; a name made only of spaces passes this check and is
            // stored as empty after capitalizeText.
            if (txtNombre.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
            }
            else
            {
                txtNombre.Text          = capitalizeText(txtNombre.Text);
                datosRegistro.Nombre    = txtNombre.Text;

                // Sede is optional: an empty box is sent as an empty string, so the saved value is
                // cleared rather than kept.
                if (txtSede.Text.Length > 0)
                {
                    txtSede.Text        = capitalizeText(txtSede.Text);
                    datosRegistro.Sede  = txtSede.Text;
                }
                else{
                    datosRegistro.Sede = "";
                }
                // Ruc is required. When it is empty, the name and Sede boxes have already been
                // rewritten and copied into datosRegistro but nothing is saved; pressing save
                // again repeats the steps, and capitalizeText gives the same text the second time.
                if (txtRuc.Text.Length  == 0){
                    MessageBox.Show("Campo de Ruc está vacío");
                }
                else
                {
                    // Ruc also goes through capitalizeText, so its letters are lowercased except
                    // the first of each word, while digits stay unchanged.
                    txtRuc.Text         = capitalizeText(txtRuc.Text);
                    datosRegistro.Ruc   = txtRuc.Text;

                    // Loading state; the save button is hidden so the worker is not started again
                    // while busy.
                    panelInput.Visibility           = Visibility.Collapsed;
                    panelLoading.Visibility         = Visibility.Visible;
                    btnGuardar.Visibility           = Visibility.Collapsed;

                    worker.RunWorkerAsync();
                }
            }
        }
        private void worker_DoWork(object sender,
                                    DoWorkEventArgs e)
        {
            // Dispatcher.Invoke runs the body on the UI thread, so it can write the message
            // blocks; the repository calls also run there.
            this.Dispatcher.Invoke(() =>
            {
                try
                {

                    myRepository = new ConfigurationClientesRepository();
                    // A true result means the data already exists on another record: the edit is
                    // skipped and the failure text is shown.
                    bool row_state = myRepository.Validate(datosRegistro);

                    if (row_state)
                    {
                        StateEdit      = false;
                        Message1.Text  = "Cliente "+ datosRegistro.Nombre.ToString();
                        Message2.Text  = "Datos ya existen en otro registro.";
                        Message3.Text  = "Intente nuevamente.";
                    }

                    if (!row_state)
                    {
                        myRepository.Edit(datosRegistro);
                        // The edit counts only when ValidateEdit confirms it afterwards; otherwise
                        // StateEdit stays false and the message lines are left unchanged.
                        bool row_edit = myRepository.ValidateEdit(datosRegistro);

                        if (row_edit)
                        {
                            StateEdit      = true;
                            Message1.Text  = "Cliente "+ datosRegistro.Nombre.ToString();
                            // Sede may be the empty string set by the save handler, which leaves a
                            // leading space before the Ruc.
                            Message2.Text  = datosRegistro.Sede.ToString() + " " + datosRegistro.Ruc.ToString();
                            Message3.Text  = "Actualizado con éxito.";
                        }
                    }

                }
                catch (Exception err)
                {
                    // The error is shown and swallowed; StateEdit is not set to true, so the
                    // failure view follows.
                    MessageBox.Show(err.Message, "no se pudo Actualizar los datos");
                }
            });
    
        }
        private void worker_RunWorkerCompleted(
                            object sender,
                            RunWorkerCompletedEventArgs e)
        {
            // Result state: only the finish button remains, so the window cannot return to input.
            panelLoading.Visibility         = Visibility.Collapsed;
            btnGuardar.Visibility           = Visibility.Collapsed;
            btnCancelar.Visibility          = Visibility.Collapsed;
            panelMessage.Visibility         = Visibility.Visible;
            btnFinalizar.Visibility         = Visibility.Visible;

            // Only the heading and icon are chosen here; the message lines come from the worker.
            if (StateEdit)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility  = Visibility.Collapsed;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility  = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;

            }
        }

    }
}
