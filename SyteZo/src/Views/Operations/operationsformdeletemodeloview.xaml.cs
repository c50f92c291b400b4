/*
 * Deletes one modelo record after the user confirms it in a window prefilled from the repository.
 * The constructor loads the record by id, copies the caller's permissions and wires the
 * BackgroundWorker. btnGuardar checks the text boxes and starts the worker. worker_DoWork removes
 * detail rows before the modelo row and records the outcome in StateDelete, which
 * worker_RunWorkerCompleted turns into the Listo or Alto panel. Cancel and Escape both reopen the
 * modelo list with the same type, marca, caller string and permissions, then close this window.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.Views.Operations
{
    /// <summary>
    /// Lógica de interacción para OperationsFormDeleteModeloView.xaml
    /// </summary>
    public partial class OperationsFormDeleteModeloView : Window
    {
        /// <summary>
        /// Win32 SendMessage, used here only to hand a drag of the window to Windows when the
        /// custom control bar is pressed.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// IdTipoEquipo and IdMarca are read only when rebuilding the list view on cancel;
        /// IdRegistro is the modelo row that is loaded and deleted.
        /// </summary>
        private int IdTipoEquipo;
        private int IdMarca;
        private int IdRegistro;
        /// <summary>
        /// Outcome of the worker run, set to true only when ValidateDelete returns false after
        /// Delete for this id.
        /// </summary>
        private bool StateDelete;
        private string LlamadoDesdeModuloDigitacion;

        /// <summary>
        /// Starts as a default PermissionModel, so a null argument leaves its defaults in place;
        /// otherwise the constructor copies the four values into it one by one.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IOperationsModeloRepository myRepository;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public OperationsFormDeleteModeloView(int _idTipoEquipo, int _idMarca, int _idRegistro, string llamadoDesdeModuloDigitacion, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new OperationsModeloRepository();

            IdTipoEquipo = _idTipoEquipo;
            IdMarca = _idMarca;
            IdRegistro = _idRegistro;
            LlamadoDesdeModuloDigitacion = llamadoDesdeModuloDigitacion;
            // If GetByModelo returns null the text boxes stay empty, and btnGuardar then refuses
            // to start the delete with an empty-field message.
            var GetData = myRepository.GetByModelo(IdRegistro);
            if (GetData != null)
            {
                txtModelo.Text = GetData.Modelo.ToString();
                txtMarca.Text = GetData.Marca.ToString();
                txtMarcaId.Text = GetData.MarcaId.ToString();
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

            // Handlers are attached once here, so every RunWorkerAsync call uses the same worker
            // and handlers.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            // Loading and result panels start hidden and Guardar shown; btnGuardar_Click and
            // worker_RunWorkerCompleted switch these as the run progresses.
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
            imageMessageAlto.Visibility = Visibility.Hidden;
            imageMessageListo.Visibility = Visibility.Hidden;

        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //para mover la ventana
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Passes the Util.Util WM_NCLBUTTONDOWN and HT_CAPTION values to this window's own
            // handle; with the Win32 meanings of those names, Windows treats the press as a
            // title-bar drag.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // The cancel handler reads neither argument, so passing null lets Escape reuse it.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The new list window receives the same ids, caller string and permission copy this
            // window was given, so returning keeps the caller's context.
            OperationsFormListModelosView formListModelo = new OperationsFormListModelosView(IdTipoEquipo, IdMarca, LlamadoDesdeModuloDigitacion, myPermission);
            formListModelo.Topmost = true;
            formListModelo.Topmost = false;
            formListModelo.Show();
            this.Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Only zero-length text is rejected; a value made of spaces passes on to the worker.
            if (txtModelo.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre de Modelo está vacío");
            }
            else if (txtMarca.Text.Length == 0 || txtMarcaId.Text.Length == 0)
            {
                MessageBox.Show("Campo Marca está vacío");
            }
            else
            {
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;
                // Guardar is hidden here and stays hidden in worker_RunWorkerCompleted, so the
                // worker can be started from this window only once.
                btnGuardar.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }

        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Reading the text boxes needs the UI thread; because the whole body runs inside
            // Invoke, the repository calls also run there while the worker thread only waits for
            // them.
            this.Dispatcher.Invoke(() => { 

                try
                {
                    myRepository = new OperationsModeloRepository();

                    var model = new OperationsModeloModel();
                    model.Id = IdRegistro;
                    model.Modelo = txtModelo.Text.ToString();
                    // int.Parse throws FormatException on non-numeric text; the catch below shows
                    // it and the result panel then reports Alto.
                    model.MarcaId = int.Parse( txtMarcaId.Text );

                    StateDelete = false;

                    // Validar Si existe el Registro en la Data Model
                    var ValidateModeloDetalle = myRepository.ValidateModeloDetalle(IdRegistro);
                    // The code treats true as meaning detail rows exist. With none, only the
                    // modelo row is deleted.
                    if (!ValidateModeloDetalle)
                    {
                        // Eliminar los datos Registrados en la tabla Modelo
                        myRepository.Delete(IdRegistro);
                        // Delete alone does not count as success; only a false ValidateDelete for
                        // the same id sets StateDelete.
                        if (!myRepository.ValidateDelete(IdRegistro))
                        {
                            StateDelete = true;
                        }
                    }
                    else if (ValidateModeloDetalle)
                    {
                        // Eliminar los datos Registrados en la tabla Detalle Modelo
                        myRepository.DeleteModeloDetalle(IdRegistro);

                        //Validar Si existe dicho registro
                        var ValidateModeloDetalle2 = myRepository.ValidateModeloDetalle(IdRegistro);


                        // Detail rows are re-checked after DeleteModeloDetalle; if any remain, the
                        // modelo row is left in place and StateDelete stays false, giving Alto.
                        if (!ValidateModeloDetalle2)
                        {
                            // Eliminar los datos Registrados en la tabla Modelo
                            myRepository.Delete(IdRegistro);
                            //Validar Si existe dicho registro
                            var ValidateDelete = myRepository.ValidateDelete(IdRegistro);
                            if (!ValidateDelete)
                            {
                                StateDelete = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is shown and swallowed here, so RunWorkerCompleted gets no
                    // error and shows Alto because StateDelete is still false.
                    MessageBox.Show(ex.Message, "no se pudo eliminar los datos");
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Muestra el aviso Listo o Alto en pantalla, indicando si el proceso se realizo satisfactoriamente
            panelLoading.Visibility = Visibility.Hidden;
            // Guardar and Cancelar are both hidden, leaving Finalizar to close out the result
            // panel.
            btnGuardar.Visibility = Visibility.Hidden;
            btnCancelar.Visibility = Visibility.Hidden;
            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;

            if (StateDelete)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Hidden;
                // Built from the values loaded in the constructor, e.g. modelo X of marca Y gives
                // "Datos Eliminados, Modelo X de la Marca Y.".
                Message.Text = "Datos Eliminados, Modelo " + txtModelo.Text.ToString() + " de la Marca " + txtMarca.Text.ToString() + ".";
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Hidden;
                // Reached for every non-success, including caught exceptions and detail rows that
                // survived deletion, although the text speaks only of missing data.
                Message.Text = "No se encontraron datos para eliminar.";
            }
        }
    }
}
