/*
 * Frees a certificate number by deleting the production data tied to it, after showing the
 * certificate's year, inspector and number. The constructor loads the certificate by record id and
 * keeps its production id and number. It enables Guardar only when ValidateCheckCertificado
 * confirms the certificate, and copies the caller's permissions. Guardar checks the three text
 * fields and then runs the worker, which deletes recovered and used materials, verifies they are
 * gone, deletes the production record and verifies again, reporting a code through StateText. The
 * completion handler maps that code to the final message, and cancelling reopens the certificate
 * list with the same ids and permissions.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using MaterialDesignThemes.Wpf;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Effects;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormLiberarCertificadoView.xaml
    /// </summary>
    public partial class DigitationFormLiberarCertificadoView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// IdUser, IdAcna and IdCliente are only kept to reopen the certificate list on cancel.
        /// </summary>
        private int IdUser { get; set; }
        private int IdAcna { get; set; }
        private int IdCliente { get; set; }
        private int IdRegistro { get; set; }
        /// <summary>
        /// Taken from the loaded certificate and used as the key for the material deletes. It stays
        /// 0 when GetByCertificado returns null.
        /// </summary>
        private int IdProduccion { get; set; }
        private string NumeroCertificado { get; set; } = String.Empty;
        /// <summary>
        /// Outcome code written by DoWork and switched on in the completion handler: ELIMINADO,
        /// CERTIFICADO_LIGADO, NO_VALIDO or an exception message.
        /// </summary>
        private string StateText { get; set; } = String.Empty;
        private bool StateDelete { get; set; }

        private bool StateDeleteDoc { get; set; }
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private SyteZo.Models.IDigitationCertificadoRepository myRepository { get; set; }
        /// <summary>
        /// A local copy of the permissions, which keeps its defaults when the caller passes null.
        /// This copy is what gets handed back to the list view.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        //Permisos
        private string PermissionRegistrar { get; set; }
        private string PermissionEditar { get; set; }
        private string PermissionEliminar { get; set; }
        public DigitationFormLiberarCertificadoView(int _idUser, int _idAcna, int _idCliente, int _idRegistro, PermissionModel _myPermission)
        {
            //interaccion
            InitializeComponent();

            //Inicializando Repository
            myRepository = new DigitationCertificadoRepository();
            //recibiendo parametros
            IdUser = _idUser;
            IdAcna = _idAcna;
            IdCliente = _idCliente;
            IdRegistro = _idRegistro;

            // Loaded synchronously in the constructor, so the window is not shown until the
            // repository answers.
            DigitationCertificadoModel oCertificado = myRepository.GetByCertificado(IdRegistro);

            if(oCertificado != null)
            {
                txtAnio.Text = oCertificado.AnioAsignado.ToString();
                txtInspector.Text = oCertificado.NombreInspector.ToString();
                txtNumeroCertificado.Text = oCertificado.NumeroCertificado.ToString();
                IdProduccion = oCertificado.IdProduccion;
                NumeroCertificado = oCertificado.NumeroCertificado.ToString();

                //Comprobar si puede habilitarse
                checkUtilizado.IsChecked = false;
                // Guardar starts disabled and the check hidden. Only a positive
                // ValidateCheckCertificado below turns them on, so a loaded certificate that fails
                // it cannot be freed from here.
                btnGuardar.IsEnabled = false;
                inputCheck.Visibility = Visibility.Collapsed;


                //Validar
                bool checkCertificado = myRepository.ValidateCheckCertificado(IdRegistro);
                if (checkCertificado)
                {
                    inputCheck.Visibility = Visibility.Visible;
                    checkUtilizado.IsChecked = true;
                    btnGuardar.IsEnabled = true;
                }
            }

            //Validando permisos
            if (_myPermission != null)
            {
                // Copied member by member into the local model rather than keeping the caller's
                // reference.
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;

            //estado inicial de los paneles
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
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

            // Cancelling returns to the certificate list. The list is shown modally, and this
            // window only closes after that list is closed.
            DigitationFormListCertificadosView listCertificado = new DigitationFormListCertificadosView(IdUser, IdAcna, IdCliente, myPermission);
            // Setting Topmost on and then off brings the list to the front without leaving it
            // pinned above other windows.
            listCertificado.Topmost = true;
            listCertificado.Topmost = false;
            listCertificado.ShowDialog();
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Fields are checked in order and only the first empty one is reported. Nothing starts
            // until all three have text.
            if (txtAnio.Text.Length == 0)
            {
                MessageBox.Show("Campo de Año está vacío");
            }

            else if (txtInspector.Text.Length == 0)
            {
                MessageBox.Show("Campo de Técnico está vacío");
            }

            else if (txtNumeroCertificado.Text.Length == 0)
            {
                MessageBox.Show("Campo Número De Acta está vacío");
            }

            else
            {
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;
                // The handlers are attached when the work starts. Guardar is collapsed just above,
                // which keeps it from being pressed again while the worker runs.
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
                // Runs on the worker thread and touches no controls. It only uses fields set
                // earlier and reports through StateDelete and StateText.
                try
                {
                    StateDeleteDoc = false;

                    var paramater = new DigitationCertificadoModel();
                    paramater.Id = IdRegistro ;
                    paramater.NumeroCertificado = NumeroCertificado;
                    StateDelete = false;
                    // Checks that the certificate still validates before deleting anything. If it
                    // does not, nothing is deleted and the result is NO_VALIDO.
                    bool state = myRepository.ValidateCheckCertificado(paramater.Id);
                    if (!state)
                    {
                        StateText = "NO_VALIDO";
                        return;
                    }

                    // Both material tables are cleared first, keyed by the production id, because
                    // the production record is only deleted once neither has rows left.
                    myRepository.DeleteMaterialRecuperado(IdProduccion);
                    myRepository.DeleteMaterialUtilizado(IdProduccion);

                    bool comprobado= myRepository.ValidateMaterialRecuperado(IdProduccion);
                    bool comprobado2 = myRepository.ValidateMaterialUtilizado(IdProduccion);

                    // Example: if used material remains after its delete, comprobado2 is true,
                    // DeleteProduccion is skipped and the result is CERTIFICADO_LIGADO.
                    if (!comprobado && !comprobado2) 
                    {
                        myRepository.DeleteProduccion(IdRegistro);

                        // Success means the certificate no longer validates after the production
                        // delete. If it still does, the code falls through to CERTIFICADO_LIGADO.
                        bool success = myRepository.ValidateCheckCertificado(paramater.Id);
                        if (!success)
                        {
                            StateDelete = true;
                            StateText = "ELIMINADO";
                            return;
                        }
                    }
                    StateText = "CERTIFICADO_LIGADO";
                }

                catch (Exception err)
                {
                    // The exception text matches no case in the completion switch, so the default
                    // case shows it as an error.
                    StateText = err.Message;
                }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            Console.WriteLine("e.Result " + StateText);

            // RunWorkerCompleted is raised on the UI thread here, so the controls can be updated
            // directly from StateText.
            switch (StateText)
            {
                case "ELIMINADO":
                    State.Text = "Listo!";
                    imageMessageListo.Visibility = Visibility.Visible;
                    imageMessageAlto.Visibility = Visibility.Collapsed;
                    Message.Text = "Datos Eliminados, Número De Acta " + txtNumeroCertificado.Text + " ha sido liberado.";
                    break;
                case "CERTIFICADO_LIGADO":
                    State.Text = "Alto!";
                    imageMessageAlto.Visibility = Visibility.Visible;
                    imageMessageListo.Visibility = Visibility.Collapsed;
                    Message.Text = "El certificado aún está ligado a un suministro con material utilizado y/o recuperado.";
                    break;
                // This case only shows a box. The message panel is already visible, with State and
                // Message left as they were.
                case "NO_VALIDO":
                    MessageBox.Show("No se pudo validar el certificado.");
                    break;
                default:
                    State.Text = "Alto!";
                    imageMessageAlto.Visibility = Visibility.Visible;
                    imageMessageListo.Visibility = Visibility.Collapsed;
                    Message.Text = "Ocurrió un error; los datos pueden haberse eliminado parcialmente: " + StateText;
                    break;
            }
        }
    }
}
