/*
 * Registers ranges of certificate numbers for a client and year, then reports which numbers were
 * already on record. The constructor fills the year and inspector combos from the repository and
 * copies the caller's permissions. Saving checks the first Desde/Hasta pair, then starts the
 * BackgroundWorker. The worker calls createCertificate once for each of the five pairs and gathers
 * the numbers that already existed into certificadoExistente. The completion handler reads that
 * field and StateAdd to pick the result message. Cancel and Finalizar both close the form and
 * reopen the certificate list with the same ids and permissions.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterCertificadoView.xaml
    /// </summary>
    /// 
    public partial class DigitationFormRegisterCertificadoView : Window
    {

        /// <summary>
        /// Ids from the caller are passed unchanged to the list view on cancel or finish; IdCliente
        /// also filters inspectors and becomes ClienteId on every saved certificate.
        /// </summary>
        private int IdUser;
        private int IdAcna;
        private int IdCliente;
        /// <summary>
        /// Gathers, across the five ranges, the numbers found already registered. It is reset at
        /// the start of each save and read by the completion handler.
        /// </summary>
        private string certificadoExistente;
        /// <summary>
        /// Starts false and only createCertificate ever sets it, always to true; the completion
        /// handler uses it to choose between the success and stop messages.
        /// </summary>
        private bool StateAdd;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;
        /// <summary>
        /// Own copy of the caller's permissions, so the list view reopened later gets the same four
        /// values; it stays default-constructed when the caller passes null.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        private readonly BackgroundWorker worker = new BackgroundWorker();

        private IDigitationCertificadoRepository myRepository;
        
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        public DigitationFormRegisterCertificadoView(int _idUser, int _idAcna, int _idCliente, PermissionModel _myPermission)
        {
            InitializeComponent();
            this.myRepository = new DigitationCertificadoRepository();

            IdUser = _idUser;
            IdAcna = _idAcna;
            IdCliente = _idCliente;


            // Years for this user; the first is preselected so that createCertificate has a
            // SelectedValue to cast whenever the list is not empty.
            ObservableCollection<DigitationCertificadoModel> registro = myRepository.GetByAnio(IdUser);
            if (registro != null)
            {
                comboAnio.ItemsSource = registro;
                comboAnio.SelectedIndex = 0;
            }

            // Inspectors are looked up by client, not by user; when the repository returns null
            // the combo stays empty.
            ObservableCollection<DigitationCertificadoModel> inspector = myRepository.GetByInspector(IdCliente);
            if(inspector != null)
            {
                comboInspector.ItemsSource = inspector;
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

            // Starting state: input and save button shown, loading and result panels hidden.
            // btnGuardar_Click and worker_RunWorkerCompleted move the form between these states.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }


        #region control para mover la ventana y cerrar la ventana con el Exit Ventana
        //Metodo para mover la ventana-Inicio
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sends a non-client left-button-down with the caption hit-test to this window's
            // handle, so Windows runs its own drag and the custom bar moves the window.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        //Metodo para mover la ventana-Fin

        #endregion

        #region Metodos para controlar el CERRAR la VENTANA Y LA PANTALLA COMPLETA-Inicio
        //Metodo para el botoon de cerrar ventana
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through the same confirmation as the Cancel button; the handler
                // ignores its sender and arguments, so null is passed.
                btnCancelar_Click(null, null);
            }
        }


        //Metodo para el botoon de cancelar y cerrar la ventana
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("¿Desea cancelar sin guardar datos?", "Confirmación",
                                                                  MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                // The form closes first, then the list opens modally, so this handler returns only
                // after the list window closes.
                this.Close();
                DigitationFormListCertificadosView listCertificado = new DigitationFormListCertificadosView(IdUser, IdAcna, IdCliente, myPermission);
                listCertificado.Topmost = true;
                listCertificado.Topmost = false;
                listCertificado.ShowDialog();
            }
        }

        #endregion


        /// <summary>
        /// Reachable only after a save finishes. It reopens the list non-modally and drops Topmost
        /// after Show, so the list comes up in front but does not stay above other windows.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {

            this.Close();
            DigitationFormListCertificadosView listCertificado = new DigitationFormListCertificadosView(IdUser, IdAcna, IdCliente, myPermission);
            listCertificado.Topmost = true;
            listCertificado.Show();
            listCertificado.Topmost = false;

        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Only the first Desde/Hasta pair is checked here. Pairs two to five reach
            // createCertificate unchecked, and an empty Desde there just skips the pair.
            if (txtDesde.Text.Length == 0)
            {
                MessageBox.Show("Campo Desde está vacío");
            }
            else if(txtHasta.Text.Length > 0 && txtDesde.Text.Length == 0)
            {
                MessageBox.Show("Campo Desde está vacío");
            }
            else if (txtHasta.Text.Length > 0 && txtDesde.Text.Length > 0 && Int32.TryParse(txtHasta.Text, out int hasta) && Int32.TryParse(txtDesde.Text, out int desde) && hasta < desde)
            {
                MessageBox.Show("Campo Desde debe ser menor al campo Hasta");
            }
            else
            {
                // Hides the input and the save button before starting, so the button can't be
                // clicked again while the worker runs.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                worker.RunWorkerAsync();
            }


        }


        #region metodos para transaccion
        /// <summary>
        /// Registers one range and returns a comma-separated list of numbers already present, or a
        /// message if the range is too large. An empty Desde does nothing; an empty Hasta registers
        /// Desde alone.
        /// </summary>
        private string createCertificate(string _desde, string _hasta)
        {
            string certifiacadoExistente = "";
            try
            {
                if (!string.IsNullOrEmpty(_desde))
                {
                // One model instance is reused for every number in the range; only DentroAlcance
                // and NumeroCertificado change between the Validate and Add calls.
                myRepository = new DigitationCertificadoRepository();
                DigitationCertificadoModel data = new DigitationCertificadoModel();
                data.ClienteId = IdCliente;
                // The cast needs SelectedValue to be a boxed int; with nothing selected it throws,
                // and the catch below reports the error.
                data.AnioAsignadoId = (int)comboAnio.SelectedValue;
                    #region controlador de número grandes
                    int countCertificado = 0;
                if (_hasta.Length > 0)
                {
                    // countCertificado counts the numbers after Desde, so the loop runs
                    // countCertificado + 1 times. For example, 100 to 105 gives 5 and registers
                    // six numbers.
                    countCertificado = Int32.Parse(_hasta) - Int32.Parse(_desde);
                }
                else
                {
                    countCertificado = 0;
                }
                    // The limit is on the difference: 100 to 800 (700) is accepted and registers
                    // 701 numbers. 100 to 801 is refused, and its text is returned where existing
                    // numbers would be.
                    if (countCertificado > 700)
                    {
                        MessageBox.Show("El rango de números no debe ser mayor a 700", "Alto");
                        certifiacadoExistente = "Rango de números mayor a 700 (" + _desde + " - " + _hasta + ")" ;
                        return certifiacadoExistente;
                    }
                    #endregion

                    int inicio = Int32.Parse(_desde);
                    int correlat = 0;
                    string concat = "";
                    for (int i = 0; i <= countCertificado; i++)
                    {
                        correlat = inicio + i;
                        // Pads to six digits, so 42 becomes 000042; values of a million or more
                        // keep all their digits.
                        string format = correlat.ToString("000000");
                        // When checked, the number gets the year combo's text and a dash in front,
                        // as in <year>-000042; when unchecked, it is the padded number alone.
                        if (checkDentroAlcance.IsChecked == true)
                        {
                            data.DentroAlcance = true;
                            concat = comboAnio.Text + "-" + format;
                        }
                        else
                        {
                            data.DentroAlcance = false;
                            concat = format.ToString();
                        }

                        data.NumeroCertificado = concat;

                        // A true result is taken to mean the number is already registered: it goes
                        // into the returned list and is not inserted again.
                        bool validate = myRepository.Validate(data);
                        if (validate)
                        {
                            certifiacadoExistente += (certifiacadoExistente != "" ? ", " : "") + correlat.ToString();
                            // StateAdd is left as it is here, so after all rows it is true when
                            // any number was confirmed after insert.
                        }
                        if (!validate)
                        {
                            myRepository.Add(data);

                            // This second Validate after Add is the only check that the insert
                            // took effect.
                            bool validateAdd = myRepository.Validate(data);
                            if (validateAdd)
                            {
                                StateAdd = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a non-numeric field, is shown in a message box. The
                // numbers gathered so far are still returned, so the remaining ranges still run.
                MessageBox.Show(e.Message, "no se pudo registrar los datos");
            }
            return certifiacadoExistente;

        }

        #endregion

        #region uso de backgraund para transaccion segundo plano

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole job is invoked on the UI thread because createCertificate reads the
            // combos, the check box and the text boxes, and shows message boxes.
            this.Dispatcher.Invoke(() =>
            {
                certificadoExistente = "";

                // The five ranges run in order, and each result is appended exactly as returned,
                // with no separator added between ranges.
                certificadoExistente += createCertificate(txtDesde.Text, txtHasta.Text);
                certificadoExistente += createCertificate(txtDesde2.Text, txtHasta2.Text);
                certificadoExistente += createCertificate(txtDesde3.Text, txtHasta3.Text);
                certificadoExistente += createCertificate(txtDesde4.Text, txtHasta4.Text);
                certificadoExistente += createCertificate(txtDesde5.Text, txtHasta5.Text);
            });

        }
        /// <summary>
        /// Runs after DoWork ends. Save and cancel stay hidden, so only Finalizar leaves the form.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            // StateAdd is true once any number in any range was confirmed inserted. Otherwise the
            // stop message is shown, including when every range was refused for size or failed.
            if (StateAdd == true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;

                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Registro de número(s) de acta. ";
                // The already-registered numbers are added to the success text only when some were
                // found.
                Message.Text += (certificadoExistente != "" ? "Los números " + certificadoExistente + " no se ingresaron debido a que ya se encuentran registrados." : "");
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;

                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = "Los datos han sido registrados anteriormente.";
            }
        }

        #endregion
    }
}
