/*
 * Deletes certificate numbers for one client, either range by range or all at once, behind a
 * loading panel, and then reports the outcome. The constructor fills the year and inspector combos
 * and wires a BackgroundWorker. The save button checks the first range and the empty-delete button
 * sets deleteAll; both then start the worker. worker_DoWork copies the checkbox, year and ten
 * range boxes from the UI thread into fields, then either calls deleteCertificate for each of the
 * five Desde/Hasta pairs or runs one bulk delete, and worker_RunWorkerCompleted reads deleteCount
 * and the two message lists to show success or stop and name the skipped numbers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Interop;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormDeleteAllCertificadoView : Window
    {
        /// <summary>
        /// Win32 SendMessage, called only from the control bar handler to pass a press on that bar
        /// to Windows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        private int IdUser;
        private int IdAcna;
        private int IdCliente;
        /// <summary>
        /// Counts certificates confirmed gone, shared by all range calls in one run; any value
        /// above zero makes the completion show success.
        /// </summary>
        private int deleteCount = 0;
        /// <summary>
        /// Comma-separated not-found numbers, capped at 20 per range and cleared at the start of
        /// each worker run; a range wider than 500 puts a single note here instead.
        /// </summary>
        private string certificadoNoExistente = string.Empty;
        /// <summary>
        /// Comma-separated numbers skipped because they are linked, holding only the six-digit
        /// part, capped at 20 per range.
        /// </summary>
        private string certificadoUtilizado = string.Empty;

        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;
        /// <summary>
        /// Set by btnEliminarVacios_Click; it switches the worker to the bulk delete and makes the
        /// completion leave out the per-number lists.
        /// </summary>
        private bool deleteAll = false;
        /// <summary>
        /// Read from the controls on the UI thread when the worker starts, so the deletes can run
        /// off it.
        /// </summary>
        private bool dentroAlcance;
        /// <summary>
        /// The year combo's SelectedValue, unboxed to int for each query while dentroAlcance is
        /// set.
        /// </summary>
        private object anioSeleccionado;
        /// <summary>
        /// The year combo's displayed text, used as the prefix of in-scope certificate numbers and
        /// of the bulk delete.
        /// </summary>
        private string anioNombre;

        //parametros de permisos de visualizacion para la ventana
        private PermissionModel myPermission = new PermissionModel();
        //repositorio de la interface
        private IDigitationCertificadoRepository myRepository;
        //validacion para el loadimg
        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Loads the combos and copies permissions before the window shows; the loading panel,
        /// message panel and status images start hidden, so only the input side and the save button
        /// appear.
        /// </summary>
        public DigitationFormDeleteAllCertificadoView(int _idUser, int _idAcna, int _idCliente, PermissionModel _myPermission)
        {
            InitializeComponent();
            //inicializamos la interface
            myRepository = new DigitationCertificadoRepository();
            IdUser = _idUser;
            IdAcna = _idAcna;
            IdCliente = _idCliente;
            // The combo shows AnioAsignado and uses AnioAsignadoId as its SelectedValue, which is
            // cast to int when building queries.
            var listAnio = myRepository.GetByAnio(IdUser);
            // A null list leaves the combo unbound, so SelectedIndex stays below zero and the
            // buttons refuse in-scope deletes with the empty-year message.
            if (listAnio != null)
            {
                comboAnio.ItemsSource = listAnio;
            }
            var listInspector= myRepository.GetByInspector(IdCliente);
            if (listInspector != null)
            {
                comboInspector.ItemsSource = listInspector;
            }

            //datos de seguridad para mostrar los botones
            if (_myPermission != null)
            {
                // Copied field by field; when no permission model is passed, the defaults of a new
                // PermissionModel stay.
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }
            PermissionRegistrar = myPermission.PermissionRegistrar;
            PermissionEditar = myPermission.PermissionEditar;
            PermissionEliminar = myPermission.PermissionEliminar;

            // The handlers are attached once here; both buttons start this same worker.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;


        }
        //evento para la ventana modal
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Sends a non-client left-button-down with the caption hit-test code, so Windows moves
            // the window as if its title bar were being dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        //evento para cerrar la ventana
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Passing null sender and args works because btnCancelar_Click uses neither.
                btnCancelar_Click(null, null);
            }
        }
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            // After this window closes, a new list window opens modally with the same ids and
            // permissions, so the list is loaded afresh after the deletes.
            DigitationFormListCertificadosView listCertificado = new DigitationFormListCertificadosView(IdUser, IdAcna, IdCliente, myPermission);
            // Setting Topmost on and then off raises the new window without leaving it pinned
            // above other windows.
            listCertificado.Topmost = true;
            listCertificado.Topmost = false;
            listCertificado.ShowDialog();
        }
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The year is required only when the in-scope box is checked, because only then does
            // it become part of the numbers.
            if (checkDentroAlcance.IsChecked.GetValueOrDefault() && comboAnio.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Año está vacío");
            }
            else if (txtDesde.Text.Length == 0)
            {
                // Only the first Desde is required; the other four ranges may stay empty and are
                // then skipped by deleteCertificate.
                MessageBox.Show("Campo Desde está vacío");
            }
            else if (txtHasta.Text.Length > 0 && txtDesde.Text.Length > 0 && int.TryParse(txtHasta.Text, out int numHasta) && int.TryParse(txtDesde.Text, out int numDesde) && numHasta < numDesde)
            {
                // Text that is not a number skips this swap; deleteCertificate then reports it.
                txtDesde.Text = numHasta.ToString();
                // The swap ends this click without starting the worker, so the user sees the
                // corrected order and presses again; for example, Desde 40 and Hasta 10 become
                // Desde 10 and Hasta 40.
                txtHasta.Text = numDesde.ToString();
            }
            else
            {
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                // The save button is hidden before the worker starts, so it cannot be pressed
                // again while the run is in progress.
                worker.RunWorkerAsync();
            }
        }

        private void btnEliminarVacios_Click(object sender, RoutedEventArgs e)
        {
            if (checkDentroAlcance.IsChecked.GetValueOrDefault() && comboAnio.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Año está vacío");
                return;
            }
            // Unlike the save path, no range is checked here, because the bulk delete ignores the
            // Desde/Hasta boxes.
            deleteAll = true;
            panelInput.Visibility = Visibility.Collapsed;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Deletes one Desde/Hasta range. An empty Desde skips the range and an empty Hasta deletes
        /// only Desde; text that is not a number throws, is shown in a message box, and leaves the
        /// later ranges to run.
        /// </summary>
        private void deleteCertificate(string _desde, string _hasta)
        {
            try
            {
                if (!string.IsNullOrEmpty(_desde))
                {
                    //instanciamos el repositorio
                    myRepository = new DigitationCertificadoRepository();

                    int diferencia = 0;
                    if (_hasta.Length > 0)
                    {
                        // Example: Desde 5 and Hasta 8 give 3, so the loop below visits 5, 6, 7
                        // and 8; a Hasta below Desde gives a negative value and the loop runs zero
                        // times.
                        diferencia = int.Parse(_hasta) - int.Parse(_desde);
                    }
                    else
                    {
                        diferencia = 0;
                    }

                    // Above 500 means more than 501 numbers, and such a range is skipped as a
                    // whole.
                    if (diferencia > 500)
                    {
                        MessageBox.Show("El rango de números no debe ser mayor a 500", "Alto");
                        // This is an assignment, so it replaces anything earlier ranges put in the
                        // not-found list.
                        certificadoNoExistente = "Rango de números mayor a 500 (" + _desde + " - " + _hasta + ")";
                        return;
                    }

                    int numcer = int.Parse(_desde);
                    int item = 0;
                    string certificadoNro = string.Empty;
                    // Both caps are local, so each range can add up to 20 entries to each list.
                    int numMaxCertificadoUtilizados = 0;
                    int numMaxCertificadoNoRegistrado = 0;

                    for (int i = 0; i <= diferencia; i++)
                    {
                        var query = new DigitationCertificadoModel();
                        query.ClienteId = IdCliente;
                        item = numcer + i;
                        // Pads to six digits, so 7 becomes 000007.
                        var zero = item.ToString("000000");
                        if (dentroAlcance)
                        {
                            query.AnioAsignadoId = (int)anioSeleccionado;
                            query.DentroAlcance = true;
                            // In scope, the number is the combo text, a dash and the padded
                            // number, for example X-000007 for combo text X; out of scope it is
                            // only the padded number.
                            certificadoNro = anioNombre + "-" + zero;
                        }
                        else
                        {
                            query.DentroAlcance = false;
                            certificadoNro = zero.ToString();
                        }
                        query.NumeroCertificado = certificadoNro.ToString();

                        // A false result sends the number to the not-found list; a true one leads
                        // to the lookup and the delete.
                        var validate = myRepository.Validate(query);
                        if (!validate)
                        {
                            if (numMaxCertificadoNoRegistrado < 20)
                            {
                                certificadoNoExistente = certificadoNoExistente
                                            + (!string.IsNullOrEmpty(certificadoNoExistente) ? ", " : string.Empty)
                                            + query.NumeroCertificado;
                                numMaxCertificadoNoRegistrado++;
                            }
                        }

                        if (validate)
                        {
                            var certificado = myRepository.GetByCertificadoAllDelete(query);
                            // An Id of zero or less is passed over without any entry in either
                            // list.
                            if (certificado.Id > 0)
                            {
                                // A linked certificate is not deleted; it goes to the linked list
                                // instead.
                                var certificadoLigado = myRepository.ValidateCheckCertificado(certificado.Id);
                                if (!certificadoLigado)
                                {
                                    query.Id = certificado.Id;
                                    myRepository.Delete(query.Id);
                                    // The count rises only when a second Validate reports the
                                    // number gone, so a delete that left the row in place is not
                                    // counted.
                                    var existeTrasEliminar = myRepository.Validate(query);
                                    if (!existeTrasEliminar)
                                    {
                                        deleteCount++;
                                    }
                                }
                                else
                                {
                                    if (numMaxCertificadoUtilizados < 20)
                                    {
                                        // Only the padded number is listed here, without the year
                                        // prefix that the not-found list carries.
                                        certificadoUtilizado = certificadoUtilizado
                                            + (!string.IsNullOrEmpty(certificadoUtilizado) ? ", " : string.Empty)
                                            + zero.ToString();
                                        numMaxCertificadoUtilizados++;
                                    }

                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Runs on the worker thread; one failure ends only the current range.
                MessageBox.Show(ex.Message, "no se pudo eliminar los datos");
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Only reading the text boxes, checkbox and combo runs on the UI thread through the
            // dispatcher; the deletes run on the worker thread, so the loading panel is drawn.
            string[] rangos = null;
            // Dispatcher.Invoke blocks until the UI thread has copied the values, so rangos and
            // the scope fields are filled before they are used below.
            this.Dispatcher.Invoke(() =>
            {
                dentroAlcance = checkDentroAlcance.IsChecked.GetValueOrDefault();
                anioSeleccionado = comboAnio.SelectedValue;
                anioNombre = comboAnio.Text;
                rangos = new[] { txtDesde.Text, txtHasta.Text, txtDesde2.Text, txtHasta2.Text, txtDesde3.Text, txtHasta3.Text, txtDesde4.Text, txtHasta4.Text, txtDesde5.Text, txtHasta5.Text };
            });
            certificadoNoExistente = string.Empty;
            if (!deleteAll)
            {
                // The ranges run in order, and each has its own 500 limit and its own 20-entry
                // caps.
                deleteCertificate(rangos[0], rangos[1]);
                deleteCertificate(rangos[2], rangos[3]);
                deleteCertificate(rangos[4], rangos[5]);
                deleteCertificate(rangos[6], rangos[7]);
                deleteCertificate(rangos[8], rangos[9]);
            }
            else
            {
                //instanciamos el repositorio
                myRepository = new DigitationCertificadoRepository();
                if (dentroAlcance)
                {
                    string certificadoNro = anioNombre + "-";
                    // deleteCount is set to 1 before the call, so the completion shows success on
                    // this path without counting any rows.
                    deleteCount = 1;
                    // Passes the combo text and a dash, the same prefix that in-scope numbers
                    // carry.
                    myRepository.DeleteAllCertificados(certificadoNro);
                }
                else
                {
                    deleteCount = 1;
                    myRepository.DeleteAllCertificadosSinAlcance();
                }
            }
        }
        /// <summary>
        /// Raised after DoWork ends; the save and cancel buttons stay hidden and Finalizar is shown
        /// next to the result message.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            // One deletion in any range is enough for success, even when other numbers were
            // skipped.
            if (deleteCount > 0)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Eliminación de número(s) de certificado con éxito. ";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = string.Empty;
            }

            // The bulk path fills neither list, so the skip notes are added only after range
            // deletes, for example "Los números 000003, 000004 ...".
            if (!deleteAll)
            {
                Message.Text += certificadoNoExistente.Trim() != string.Empty ? "Los números " + certificadoNoExistente + " no se eliminaron debido a que no se encuentran registrados." : "";
                Message.Text += certificadoUtilizado.Trim() != string.Empty ? "Los números " + certificadoUtilizado + " no se eliminaron debido a que se encuentran vinculados a algún suministro." : "";
            }
        }

    }
}
