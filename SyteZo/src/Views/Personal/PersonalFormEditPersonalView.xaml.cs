/*
 * Loads one personal record into an edit form and writes the changed values back through
 * IPersonalHomeRepository. The constructor fills the five lookup combos from the repository, then
 * selects the stored ids and copies the stored text into the fields. btnGuardar_Click checks the
 * inputs and starts the BackgroundWorker. worker_DoWork builds a PersonalHomeModel, calls Validate
 * and Edit, and records the outcome in StateEdit, which worker_RunWorkerCompleted reads to choose
 * between the success and the stop message. Escape and btnCancelar both close the shared modal
 * view and then this window.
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
    /// Lógica de interacción para PersonalFormEditPersonalView.xaml
    /// </summary>
    public partial class PersonalFormEditPersonalView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called by pnlControlerBar_MouseLeftButtonDown to pass a mouse press
        /// to the system as if it were on the caption.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int
            lParam);
        /// <summary>
        /// Id of the record being edited; it is read once in the constructor and copied into
        /// myModel.Id before Validate and Edit.
        /// </summary>
        private int IdPersonal;
        /// <summary>
        /// Written inside worker_DoWork and read by worker_RunWorkerCompleted; it is true only when
        /// Validate returned false before Edit and true after it.
        /// </summary>
        private bool StateEdit;
        private _MainModalView _viewModal = null;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private IPersonalHomeRepository myRepository;

        public PersonalFormEditPersonalView(int _idPersonal)
        {
            InitializeComponent();

            // The lookup lists are bound before the record is read, so the SelectedValue
            // assignments below have items to match.
            myRepository = new PersonalHomeRepository();


            this.IdPersonal = _idPersonal;

            // A null list leaves that combo empty, and btnGuardar_Click then refuses to save
            // because the combo's SelectedIndex stays -1.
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

            var ListCliente = myRepository.GetByCliente();
            if (ListCliente != null)
            {
                this.comboCliente.ItemsSource = ListCliente;
            }

            var ListEstado = myRepository.GetByEstado();
            if (ListEstado != null)
            {
                this.comboEstado.ItemsSource = ListEstado;
            }

            // When no record comes back, every field stays blank and the required fields must be
            // filled by hand before a save is allowed.
            var personalModel = myRepository.GetByPersonal(IdPersonal);
            if(personalModel != null)
            {
                this.txtNombre1.Text = personalModel.Nombre.ToString();
                this.txtNombre2.Text = personalModel.SegundoNombre.ToString();
                this.txtApellidoPaterno.Text = personalModel.ApellidoPaterno.ToString();
                this.txtApellidoMaterno.Text = personalModel.ApellidoMaterno.ToString();
                this.comboSexo.SelectedValue = (int)personalModel.SexoId;
                this.comboTipoDocumento.SelectedValue = (int)personalModel.TipoDocumentoId;
                this.txtNumeroDocumento.Text = personalModel.Dni.ToString();
                this.comboCargo.SelectedValue = (int)personalModel.CargoId;
                this.comboCliente.SelectedValue = (int)personalModel.ClienteId;
                this.comboEstado.SelectedValue = (int)personalModel.EstadoId;
            }

            // The handlers are attached once here, so each RunWorkerAsync call runs worker_DoWork
            // and then worker_RunWorkerCompleted.
            this.worker.DoWork += worker_DoWork;
            this.worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            //loading
            this.panelLoading.Visibility = Visibility.Collapsed;
            this.btnGuardar.Visibility = Visibility.Visible;

            //message
            this.panelMessage.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// WM_NCLBUTTONDOWN with HT_CAPTION makes the system treat a press on this bar as a press
        /// on a title bar, so dragging the bar moves the window.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as the cancel button and passes a null sender and null
            // args, which that handler does not read.
            if (e.Key == Key.Escape)
            {
                this.btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the shared modal view returned by _MainModalView.GetViewModal and then this
            // window, with no confirmation.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The checks run in order and only the first failing field is reported; the second
            // name is optional. An empty Apellido Materno together with an empty Sexo shows only
            // the Apellido Materno message.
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
            else if (comboCliente.SelectedIndex < 0)
            {
                MessageBox.Show("Campo Cliente está vacío");
            }
            else if (comboEstado.SelectedIndex < 0)
            {
                MessageBox.Show("Campo Estado está vacío");
            }
            else
            {
                // Hiding btnGuardar stops a second click from calling RunWorkerAsync while the
                // worker is busy, which BackgroundWorker rejects with an exception.
                this.panelInput.Visibility = Visibility.Collapsed;
                this.panelLoading.Visibility = Visibility.Visible;

                this.btnGuardar.Visibility = Visibility.Collapsed;


                worker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Trims the text, lowercases each space-separated word and uppercases its first letter,
        /// skipping the empty words left by repeated spaces. "  jUAN  carlos " splits into "jUAN",
        /// "" and "carlos" and returns "Juan Carlos"; empty or all-space input returns "".
        /// </summary>
        private string capitalizeText(string text)
        {
            string Textcapitalized = "";
            text = text.Trim();

            if(text != string.Empty)
            {
                string[] words = text.Split(' ');
                for(int i = 0; i < words.Length; i++)
                {
                    words[i] = words[i].Trim().ToLower();
                    if (words[i].Length == 0) continue;
                    string word_capitalized = char.ToUpper(words[i][0]) + words[i].Substring(1);
                    Textcapitalized = Textcapitalized + word_capitalized + " ";
                }
            }
            
            return Textcapitalized.Trim();
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body is marshalled to the UI thread because it reads the form's controls;
            // the worker thread waits for it, and RunWorkerCompleted fires only after it returns.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.myRepository = new PersonalHomeRepository();
                    PersonalHomeModel myModel = new PersonalHomeModel();

                    // The casts take each item's *Id property (its SelectedValuePath) as an int.
                    // btnGuardar_Click has already made sure every combo has a selection.
                    myModel.ClienteId = (int)this.comboCliente.SelectedValue;
                    myModel.Nombre = this.capitalizeText(this.txtNombre1.Text);
                    myModel.SegundoNombre = this.capitalizeText(this.txtNombre2.Text);
                    myModel.ApellidoPaterno = this.capitalizeText(this.txtApellidoPaterno.Text);
                    myModel.ApellidoMaterno = this.capitalizeText(this.txtApellidoMaterno.Text);
                    myModel.TipoDocumentoId = (int)this.comboTipoDocumento.SelectedValue;
                    myModel.Dni = this.txtNumeroDocumento.Text;
                    myModel.CargoId = (int)this.comboCargo.SelectedValue;
                    myModel.SexoId = (int)comboSexo.SelectedValue;
                    myModel.EstadoId = (int)this.comboEstado.SelectedValue;


                    // The reset means a skipped or failed edit reports the stop message even if an
                    // earlier save succeeded.
                    this.StateEdit = false;

                    myModel.Id = this.IdPersonal;
                    // When Validate returns true, nothing is written and StateEdit stays false.
                    bool state = this.myRepository.Validate(myModel);
                    if (state)
                    {
                        this.StateEdit = false;
                    }

                    myModel.IdEdit = 1;

                    // After Edit, Validate is called again and only a true result marks the save
                    // as done; the local StateEdit shadows the field of the same name.
                    if (!state)
                    {
                        this.myRepository.Edit(myModel);
                        bool StateEdit = this.myRepository.Validate(myModel);
                        if (StateEdit)
                        {
                            this.StateEdit = true;
                        }
                    }
                    
                }
                catch (Exception err)
                {
                    // StateEdit is set to true only as the last step, so after an exception the
                    // completed handler shows the stop message.
                    MessageBox.Show(err.Message, "no se pudo actualizar los datos");
                }
            });

        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hides the save and cancel buttons and leaves btnFinalizar visible in their place.
            this.panelLoading.Visibility = Visibility.Collapsed;

            this.btnGuardar.Visibility = Visibility.Collapsed;

            this.btnCancelar.Visibility = Visibility.Collapsed;
            this.panelMessage.Visibility = Visibility.Visible;
            this.btnFinalizar.Visibility = Visibility.Visible;


            if (StateEdit)
            {
                this.State.Text = "Listo!";
                this.imageMessageListo.Visibility = Visibility.Visible;
                this.imageMessageAlto.Visibility = Visibility.Collapsed;

                // The name is passed through capitalizeText again so the message shows it in the
                // same form in which it was saved.
                this.Message.Text = "Los datos del Personal " + this.capitalizeText(this.txtNombre1.Text) + " " + this.capitalizeText(this.txtApellidoPaterno.Text) + " han sido actualizados.";
            }
            else
            {
                this.State.Text = "Alto!";
                this.imageMessageAlto.Visibility = Visibility.Visible;
                this.imageMessageListo.Visibility = Visibility.Collapsed;

                this.Message.Text = "Los datos no se actualizaron correctamente. Verifique que los datos no sean igual a otro registro.";
            }
        }
    }

}
