/*
 * Deletes one imported week-detail batch and, when it was the week's last batch, the week itself.
 * The constructor labels the batch in txtDatos; Guardar rejects IdRegistro below 1 and starts a
 * BackgroundWorker. DoWork checks that the week (IdSemana) and the detail (IdRegistro) exist and
 * refuses when ValidateSemanaDetalleProduccionDelete finds CodigoImport in use. It then deletes
 * programming rows, the detail and possibly the week, verifying each delete before the next step.
 * StateDelete carries the outcome to RunWorkerCompleted, which shows Listo or Alto. Cancel and
 * Escape only close the window.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormDeleteImportView : Window
    {
        /// <summary>
        /// Parent week of the batch. It is deleted only when no detail rows remain for it.
        /// </summary>
        private int IdSemana;
        /// <summary>
        /// Week-detail row to delete. Programming rows are removed by this same id.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// Used only to check whether digitized records are linked to this import.
        /// </summary>
        private string CodigoImport;
        /// <summary>
        /// Set in worker_DoWork and read in worker_RunWorkerCompleted. True means the detail is
        /// verified gone, whether or not the week was also removed.
        /// </summary>
        private Boolean StateDelete;

        private PermissionModel myPermission = new PermissionModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();
        private IDigitationImportRepository myRepository;
        #region "CONSTRUCTOR"
        public DigitationFormDeleteImportView(int _idSemana, int _idRegistro, string _codigoImport)
        {
            InitializeComponent();
            myRepository = new DigitationImportRepository();
            IdSemana = _idSemana;
            IdRegistro = _idRegistro;
            CodigoImport = _codigoImport;


            // Builds the label used in the later messages. For example, week 12 with 350 imported
            // rows gives "Semana 12  - " followed by FechaRegistro and " (350)".
            DigitationImportModel name = myRepository.GetBySemanaDetalleDelete(IdRegistro);
            if (name != null)
            {
                this.txtDatos.Text = "Semana " + name.Semana + "  - " + name.FechaRegistro + " (" + name.TotalRegistrosImportados.ToString() + ")";
            }

            
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            //Estado INicial
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility= Visibility.Visible;

            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;

        }
        #endregion

        #region "MOVER VENTANA"
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Sends Util.Util's WM_NCLBUTTONDOWN with HT_CAPTION to this window's handle, so pressing
        /// the control bar drags the window.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper move = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(move.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion

        #region "FUNCTIONS"
        /// <summary>
        /// Escape routes through the cancel handler, which ignores its arguments.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }
        #endregion

        #region "CLOSE FORM"

        /// <summary>
        /// Only closes the window; no list window is reopened here.
        /// </summary>
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            Close();

           
        }
        #endregion

        #region "SAVE DATA"


        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // For example, IdRegistro 0 shows the message and no repository call is made.
            if (IdRegistro<1)
            {
                MessageBox.Show("El id de registro no es válido");
                return;
            }
            else
            {
                // Guardar is hidden before RunWorkerAsync, since starting a busy worker again
                // throws.
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The body runs on the UI thread through Dispatcher.Invoke so it can read txtDatos and
            // set the message lines. The worker thread waits for it to finish.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    myRepository = new DigitationImportRepository();
                    StateDelete = false;

                    // The week must exist before the detail is considered. If it is not found,
                    // nothing is deleted.
                    Boolean isValidSemana = myRepository.ValidateSemanaDelete(IdSemana);
                    if (!isValidSemana)
                    {
                        StateDelete = false;

                        Message1.Text = "No se encontraron datos de la semana para eliminar.";
                        Message2.Text = string.Empty;
                        Message3.Text = string.Empty;
                    }
                    else
                    {

                        // The detail must exist. False skips every delete and reports that no
                        // detail data was found.
                        Boolean is_valid = myRepository.ValidateSemanaDetalleDelete(IdRegistro);
                        if (is_valid)
                        {
                            //CANCELAR PRIMERO BUSCAR REFENCIAS
                            Boolean isValidProduccion = myRepository.ValidateSemanaDetalleProduccionDelete(CodigoImport);
                            if (isValidProduccion)
                            {
                                // si isValidProduccion es true, no se eliminara
                                StateDelete = false;

                                // The refusal message names the batch using the txtDatos label.
                                Message1.Text = "Datos Importados de la";
                                Message2.Text = txtDatos.Text.ToString();
                                Message3.Text = "Están vinculados a algún suministro digitado.";
                            }
                            else
                            {
                                // FASE DE ELIMINAR PROGRAMACIÓN SEMANA AREA TECNICA/INGENIERIA
                                myRepository.DeleteProgramacion(IdRegistro);
                                // VALIDANDO LA FASE DE ELIMINAR PROGRMACION SEMANA AREA TECNICA/INGENIERIA
                                Boolean isValidProgramacionDel = myRepository.ValidateSemanaDetalleProgramacionDelete(IdRegistro);
                                // Rechecks programming rows by IdRegistro. If any remain, the
                                // detail and the week are left untouched.
                                if (!isValidProgramacionDel)
                                {

                                    //ELIMINAR PRIMERO SEMANA DETALLE
                                    myRepository.DeleteSemanaDetalle(IdRegistro);

                                    // Rechecks the detail row. False confirms it is gone and
                                    // allows the step that may delete the week.
                                    Boolean isValidSemanaDetDel = myRepository.ValidateSemanaDetalleDelete(IdRegistro);
                                    if (!isValidSemanaDetDel)
                                    {
                                        // SI LA CONSULTA POR IDSEMANA EN SEMANA DE TALLE ESTA VACIA, SE VA A ELIMINAR LA CONSULTA MASTER EN SEMANA
                                        Boolean isValidSemanaDetDelMaster = myRepository.ValidateSemanaDetalleBySemanaDelete(IdSemana);
                                        // Worked example: week 7 holds batches A and B. Deleting A
                                        // leaves B, so this check is true and the week is kept
                                        // with StateDelete true. Deleting B afterwards finds no
                                        // rows and removes week 7.
                                        if (!isValidSemanaDetDelMaster)
                                        {

                                            //ELIMINAR SEGUNDO SEMANA
                                            myRepository.DeleteSemana(IdSemana);
                                            // Confirms the week row is gone. If it is still found,
                                            // the delete is reported as failed even though the
                                            // detail was already removed.
                                            Boolean isValidSemanaDel = myRepository.ValidateSemanaDelete(IdSemana);
                                            if (!isValidSemanaDel)
                                            {
                                                StateDelete = true;

                                            }
                                            else
                                            {
                                                StateDelete = false;

                                                Message1.Text = "No se logró eliminar el registro de la semana.";
                                                Message2.Text = string.Empty;
                                                Message3.Text = "Vuelve a intentar.";
                                            }
                                        }
                                        else
                                        {
                                            // LA CONSULTA POR IDSEMANA EN SEMANA DE TALLE ESTA CON OTROS REGISTROS, POR ENDE, NO SE ELIMINARA LA CONSULTA MASTER EN SEMANA
                                            StateDelete = true;
                                        }

                                    }
                                    else
                                    {
                                        StateDelete = false;

                                        Message1.Text = "No se logró eliminar el registro de la semana detalle.";
                                        Message2.Text = string.Empty;
                                        Message3.Text = "Vuelve a intentar.";
                                    }
                                }
                                else
                                {
                                    StateDelete = false;

                                    Message1.Text = "No se logró eliminar total o parcialmente los datos en Programación de la semana detalle.";
                                    Message2.Text = string.Empty;
                                    Message3.Text = "Vuelve a intentar.";
                                }
                            }

                        }
                        else
                        {
                            StateDelete = false;

                            Message1.Text = "No se encontraron datos de la semana detalle para eliminar.";
                            Message2.Text = string.Empty;
                            Message3.Text = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Deletes that finished before the exception are not undone here. The worker
                    // still completes, and the result panel reads StateDelete as it was left.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");

                }
            }));
        }

        /// <summary>
        /// Runs after DoWork on the UI thread. The success text is built here, while failure text
        /// comes from DoWork.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;


            // The same success message covers both cases, whether the week was kept or also
            // deleted.
            if (StateDelete == true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                Message1.Text = "Datos Importados de la";
                Message2.Text = txtDatos.Text.ToString();
                Message3.Text = "Ha sido eliminada con éxito.";

            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;

            }

        }

        #endregion
    }
}
