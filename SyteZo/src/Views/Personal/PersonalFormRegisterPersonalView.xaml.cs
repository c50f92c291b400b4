/*
 * Collects a new personal record for the client passed to the constructor and adds it through
 * IPersonalHomeRepository. The constructor fills the Sexo, Tipo Documento and Cargo combos; the
 * client is fixed rather than chosen on the form. calculateProgressRegister shows how many of the
 * seven required fields are filled, and btnGuardar_Click checks them and starts the
 * BackgroundWorker. worker_DoWork validates and adds the record and sets StateAdd, and
 * worker_RunWorkerCompleted shows the matching message. Cancel asks for confirmation, while
 * btnFinalizar closes the shared modal view and this window directly.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Personal
{
    /// <summary>
    /// Lógica de interacción para PersonalFormRegisterPersonalView.xaml
    /// </summary>
    public partial class PersonalFormRegisterPersonalView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int
            lParam);
        /// <summary>
        /// Client the new record belongs to; it is copied into myModel.ClienteId instead of being
        /// read from a combo.
        /// </summary>
        private int IdCliente;
        /// <summary>
        /// Written inside worker_DoWork and read by worker_RunWorkerCompleted; it is true only when
        /// Validate returned false before Add and true after it.
        /// </summary>
        private bool StateAdd;
        private _MainModalView _viewModal = null;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private IPersonalHomeRepository myRepository;


        public PersonalFormRegisterPersonalView(int _idCliente)
        {
            InitializeComponent();

            // The lookup lists are bound before any input, so the combos have items to select; a
            // null list leaves that combo empty and blocks saving.
            myRepository = new PersonalHomeRepository();


            this.IdCliente = _idCliente;

            var ListSexo = myRepository.GetBySexo();
            if (ListSexo != null)
            {
                this.comboSexo.ItemsSource = ListSexo;
            }

            var ListTipoDocumento = myRepository.GetByTipoDocumento();
            if (ListTipoDocumento != null)
            {
                this.comboTipoDocumento.ItemsSource = ListTipoDocumento;
            }

            var ListCargo = myRepository.GetByCargo();
            if (ListCargo != null)
            {
                this.comboCargo.ItemsSource = ListCargo;
            }

            this.worker.DoWork += worker_DoWork;
            this.worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            //loading
            this.panelLoading.Visibility = Visibility.Collapsed;
            this.btnGuardar.Visibility = Visibility.Visible;

            //message
            this.panelMessage.Visibility = Visibility.Collapsed;
            
        }

        /// <summary>
        /// HT_CAPTION makes the system treat a press on this bar as a title-bar press, so dragging
        /// the bar moves the window.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape reuses the cancel path, so it also asks for confirmation.
            if (e.Key == Key.Escape)
            {
                this.btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only a Yes answer closes the shared modal view and this window; No leaves the form
            // and its input as they are.
            MessageBoxResult result = MessageBox.Show("¿Desea cancelar sin guardar datos?", "Confirmación", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                _viewModal = _MainModalView.GetViewModal();
                _viewModal.close(null, null);
                this.Close();
            }
        }

        /// <summary>
        /// Closes without the confirmation that the cancel button asks for.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The same ordered checks as in the edit form, but without Cliente and Estado; only
            // the first failing field is reported, and the second name is optional.
            if (txtNombre1.Text.Length == 0)
            {
                MessageBox.Show("Campo de Primer Nombre está vacío");
            }
            else if (txtApellidoPaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Paterno está vacío");
            }
            else if (txtApellidoMaterno.Text.Length == 0)
            {
                MessageBox.Show("Campo de Apellido Materno está vacío");
            }
            else if (comboSexo.SelectedIndex < 0)
            {
                MessageBox.Show("Campo Sexo está vacío");
            }
            else if (comboTipoDocumento.SelectedIndex < 0)
            {
                MessageBox.Show("Campo Tipo De Documento está vacío");
            }
            else if (txtNumeroDocumento.Text.Length == 0)
            {
                MessageBox.Show("Campo de DNI/CE está vacío.");
            }
            else if (txtNumeroDocumento.Text.Length < 8)
            {
                MessageBox.Show("El DNI/CE debe contener como mínimo 8 digitos.");
            }
            else if (comboCargo.SelectedIndex < 0)
            {
                MessageBox.Show("Campo Cargo está vacío");
            }
            else
            {
                // Hiding btnGuardar stops a second RunWorkerAsync call while the worker is busy,
                // which BackgroundWorker would reject with an exception.
                this.panelInput.Visibility = Visibility.Collapsed;
                this.panelLoading.Visibility = Visibility.Visible;

                this.btnGuardar.Visibility = Visibility.Collapsed;


                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Lowercases each word and uppercases its first letter, dropping extra spaces: "maría
        /// JOSÉ" becomes "María José".
        /// </summary>
        private string capitalizeText(string text)
        {
            string Textcapitalized = "";
            text = text.Trim();

            if (text != string.Empty)
            {
                string[] words = text.Split(' ');
                for (int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    if (words[i].Length == 0) continue;
                    string word_capitalized = char.ToUpper(words[i][0]) + words[i].Substring(1);
                    Textcapitalized = Textcapitalized + word_capitalized + " ";
                }
            }

            return Textcapitalized.Trim();
        }

        /// <summary>
        /// Counts the filled required fields out of seven and shows the rounded percentage. With 5
        /// filled, 5 / 7 * 100 = 71.43, which rounds to "71%"; the second name is not counted.
        /// </summary>
        private void calculateProgressRegister(object sender, KeyEventArgs e)
        {
            // Must equal the number of checks below so that filling every field gives exactly
            // 100%.
            double totalFields = 7;
            double fieldsRegister = 0;

            if (txtNombre1.Text.Length > 0) fieldsRegister++;
            if (txtApellidoPaterno.Text.Length > 0) fieldsRegister++;
            if (txtApellidoMaterno.Text.Length > 0) fieldsRegister++;
            if (comboSexo.SelectedIndex >= 0) fieldsRegister++;
            if (comboTipoDocumento.SelectedIndex >= 0) fieldsRegister++;
            if (txtNumeroDocumento.Text.Length > 0) fieldsRegister++;
            if (comboCargo.SelectedIndex >= 0) fieldsRegister++;

            double percent = (fieldsRegister / totalFields) * 100;
            percent = Math.Round(percent);

            this.progressRegister.Text = (percent) + "%";
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Marshalled to the UI thread because it reads the controls; RunWorkerCompleted fires
            // only after it returns.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.myRepository = new PersonalHomeRepository();
                    PersonalHomeModel myModel = new PersonalHomeModel();

                    myModel.ClienteId = this.IdCliente;
                    myModel.Nombre = this.capitalizeText(this.txtNombre1.Text);
                    myModel.SegundoNombre = this.capitalizeText(this.txtNombre2.Text);
                    myModel.ApellidoPaterno = this.capitalizeText(this.txtApellidoPaterno.Text);
                    myModel.ApellidoMaterno = this.capitalizeText(this.txtApellidoMaterno.Text);
                    myModel.TipoDocumentoId = (int)this.comboTipoDocumento.SelectedValue;
                    // The names are capitalized, but the document number is stored exactly as
                    // typed.
                    myModel.Dni = this.txtNumeroDocumento.Text;
                    myModel.CargoId = (int)this.comboCargo.SelectedValue;
                    myModel.SexoId = (int)comboSexo.SelectedValue;

                    // When Validate returns true, Add is not called and the stop message follows.
                    bool state = this.myRepository.Validate(myModel);
                    if (state)
                    {
                        this.StateAdd = false;
                    }

                    // After Add, a second Validate decides success; the local StateAdd shadows the
                    // field of the same name.
                    if (!state)
                    {
                        this.myRepository.Add(myModel);
                        bool StateAdd = this.myRepository.Validate(myModel);
                        if (StateAdd)
                        {
                            this.StateAdd = true;
                        }
                    }

                }
                catch (Exception err)
                {
                    // StateAdd becomes true only as the last step, so after an exception the
                    // completed handler shows the stop message.
                    MessageBox.Show(err.Message, "no se pudo registrar los datos");
                }
            });

        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.panelLoading.Visibility = Visibility.Collapsed;

            this.btnGuardar.Visibility = Visibility.Collapsed;

            this.btnCancelar.Visibility = Visibility.Collapsed;
            this.panelMessage.Visibility = Visibility.Visible;
            this.btnFinalizar.Visibility = Visibility.Visible;


            if (StateAdd)
            {
                this.State.Text = "Listo!";
                this.imageMessageListo.Visibility = Visibility.Visible;
                this.imageMessageAlto.Visibility = Visibility.Collapsed;


                // Unlike the edit form, the message uses the name as typed rather than the
                // capitalized form that was saved.
                this.Message.Text = "Datos registrados de " + this.txtNombre1.Text.ToString() + " " + this.txtApellidoPaterno.Text.ToString() + ".";
            }
            else
            {
                this.State.Text = "Alto!";
                this.imageMessageAlto.Visibility = Visibility.Visible;
                this.imageMessageListo.Visibility = Visibility.Collapsed;

                this.Message.Text = "Los datos han sido registrados anteriormente.";
            }
        }
    }
}
