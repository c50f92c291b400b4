/*
 * Confirmation window that deletes one record, identified by IdRegistro, along with its related
 * permission, field and export rows. The constructor loads the record's name into txtDatos and
 * wires a BackgroundWorker. Guardar checks the id and starts the worker. DoWork refuses the delete
 * while linked client environments or crew assignments exist; otherwise it removes the related
 * rows, then the record, and confirms the record is gone. DoWork leaves its verdict in StateDelete
 * and writes the message lines, and RunWorkerCompleted swaps the loading panel for a Listo or Alto
 * result panel. Cancel and Escape reopen the list window for IdCliente.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace SyteZo.Views.Configuration
{
    public partial class ConfigurationFormDeleteClienteNormaView : Window
    {
        /// <summary>
        /// Key of the record to delete. Values below 1 are rejected by btnGuardar_Click before any
        /// repository call.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// Used only to reopen this client's list window when the form is cancelled.
        /// </summary>
        private int IdCliente;
        /// <summary>
        /// Written by worker_DoWork and read by worker_RunWorkerCompleted. It becomes true only
        /// when a recheck after the deletes finds the record gone.
        /// </summary>
        private bool StateDelete;

        private IConfigurationClientesNormasRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        #region "CONSTRUCTOR"
        public ConfigurationFormDeleteClienteNormaView(int _idRegistro, int _idCliente)
        {
            InitializeComponent();
            myRepository = new ConfigurationClientesNormasRepository();
            IdRegistro = _idRegistro;
            IdCliente = _idCliente;

            // When the lookup returns null, txtDatos keeps its XAML text, and the success message
            // later repeats whatever txtDatos holds.
            ConfigurationClientesNormasModel name = myRepository.GetByClienteNorma(IdRegistro);
            if (name != null)
            {
                this.txtDatos.Text = name.Nombre.ToString();
            }

            // Handlers are attached once here. Guardar is hidden after its first start, so the
            // worker runs at most once per window.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            //Estado INicial
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;

        }
        #endregion

        #region "MOVER VENTANA"
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Sends Util.Util's WM_NCLBUTTONDOWN with HT_CAPTION to this window's handle, so a press
        /// on the control bar is treated as a press on the caption and the window can be dragged.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper move = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(move.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        #endregion

        #region "FUNCTIONS"
        /// <summary>
        /// Escape behaves like Cancel. The cancel handler ignores both arguments, so passing nulls
        /// is fine.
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

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fresh list for IdCliente before closing this window. Setting Topmost true
            // and then false brings it to the front without keeping it above other windows.
            ConfigurationFormListClientesNormasView configurationClientesNormaView = new ConfigurationFormListClientesNormasView(IdCliente);
            configurationClientesNormaView.Topmost = true;
            configurationClientesNormaView.Topmost = false;
            configurationClientesNormaView.Show();
            Close();
        }
        #endregion

        #region "SAVE DATA"


        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // For example, an IdRegistro of 0 shows the message and nothing is started.
            if (IdRegistro<1)
            {
                MessageBox.Show("El id de registro no es válido");
                return;
            }
            else
            {
                // The input panel and Guardar are hidden before RunWorkerAsync, which throws if it
                // is called again while the worker is still busy.
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke because it sets
            // Message1 to Message3 and reads txtDatos. The worker thread waits for it, so
            // RunWorkerCompleted sees the final StateDelete.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {

                    // A new repository is created for each run instead of reusing the one from the
                    // constructor.
                    myRepository = new ConfigurationClientesNormasRepository();
                    StateDelete = false;

                    //Verificar VINCULO CON OTRAS DEPENDENCIA 
                    //1 Consultar Cliente Entornos - Filtrar por Cliente & Norma
                    Boolean isValidClienteDep = myRepository.ValidateClienteEntorno(IdRegistro);
                    //2 Consultar Asignación de cuadrillas
                    Boolean isValidAsignacionCuadrilla = myRepository.ValidateAsignacionCuadrilla(IdRegistro);


                    // The delete proceeds only if both checks report no links. For example,
                    // ValidateClienteEntorno true with ValidateAsignacionCuadrilla false takes the
                    // else branch and deletes nothing.
                    if (!isValidClienteDep && !isValidAsignacionCuadrilla)
                    {

                        // Existence check: false means there is no record to delete, so none of
                        // the deletes run.
                        Boolean is_valid = myRepository.ValidateDelete(IdRegistro);
                        if (!is_valid)
                        {
                            StateDelete = false;

                            Message1.Text = "No se encontraron datos para eliminar.";
                            Message2.Text = string.Empty;
                            Message3.Text = string.Empty;

                        }
                        else
                        {
                            // ELIMINAR PRIMERO en Entorno Permisos
                            myRepository.DeleteEntornoPermiso(IdRegistro);

                            // ELIMINAR SEGUNDO en Configuration Campos
                            myRepository.DeleteConfigurationCampos(IdRegistro);


                            // ELIMINAR TERCERO en Configuration Exportacion
                            myRepository.DeleteConfigurationExportacion(IdRegistro);


                            // ELIMINAR CUARTO el registro
                            myRepository.Delete(IdRegistro);

                            // ValidateDelete is asked again after Delete. False now means the
                            // record is gone, which is the only path that sets StateDelete to
                            // true.
                            Boolean isValid = myRepository.ValidateDelete(IdRegistro);
                            if (!isValid)
                            {
                                StateDelete = true;
                                Message1.Text = "Entorno";
                                Message2.Text = txtDatos.Text.ToString();
                                Message3.Text = "Ha sido eliminado con éxito.";
                            }
                        }

                    }
                    else
                    {
                        StateDelete = false;

                        Message1.Text = "Hay Semanas y/o Asignación de cuadrillas ligados a este Entorno.";
                        Message2.Text = string.Empty;
                        Message3.Text = string.Empty;
                    }


                }
                catch (Exception ex)
                {
                    // The exception is swallowed, so the worker still completes normally.
                    // RunWorkerCompleted then runs and shows whatever StateDelete holds at that
                    // point.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");

                }
            }));
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns. It hides the loading, Guardar and Cancel
        /// controls, shows the message panel with Finalizar, and picks the icon from StateDelete,
        /// while the message text comes from DoWork.
        /// </summary>
        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;


            if (StateDelete == true)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;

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
