/*
 * Edits the four permission flags (register, edit, delete, read) for one permiso/módulo pair. The
 * constructor loads both names and the current flags from the repository into the form. Guardar
 * hides the inputs and starts the BackgroundWorker. Its DoWork runs on the UI thread through the
 * Dispatcher: it copies the checkboxes into datos, adds or edits the row, and sets StateEdit and
 * the message texts. RunWorkerCompleted then shows the result panel based on StateEdit, while
 * Cancel or Escape reopens the module list for the same permiso.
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
    /// Lógica de interacción para ConfigurationFormEditPermisoDetalleView.xaml
    /// </summary>
    public partial class ConfigurationFormEditPermisoDetalleView : Window
    {
        #region "EDITAR IMPORTAR DLL"  
        /// <summary>
        /// Native SendMessage, used only by the control bar handler so that the borderless window
        /// can be moved.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, Int32 wMsg, int wParam, int lParam);
        #endregion

        /// <summary>
        /// Keys of the row being edited. They are set once in the constructor and used for loading,
        /// saving and reopening the module list.
        /// </summary>
        private int IdPermiso;
        private int IdModulo;

        /// <summary>
        /// Becomes true only when a second Validate confirms the write; RunWorkerCompleted reads it
        /// to choose the Listo! or Alto! display.
        /// </summary>
        private bool StateEdit;
        /// <summary>
        /// One model instance, overwritten by capturarDatos on every save.
        /// </summary>
        private ConfigurationPermisosDetalleModel datos = new ConfigurationPermisosDetalleModel();
        private readonly BackgroundWorker worker = new BackgroundWorker();

        IConfigurationPermisosDetalleRepository myRepository;
        public ConfigurationFormEditPermisoDetalleView( int _idPermiso, int _idModulo)
        {
            InitializeComponent();

            myRepository = new ConfigurationPermisosDetalleRepository();

            IdPermiso = _idPermiso;
            IdModulo = _idModulo;

            var permiso = myRepository.GetByPermiso(IdPermiso);
            if (permiso != null)
            {
                txtPermiso.Text = permiso.NombrePermiso.ToString();
            }

            var modulo = myRepository.GetByModulo(IdModulo);
            if (modulo != null)
            {
                txtModulo.Text = modulo.NombreModulo.ToString();
            }

            var data = myRepository.GetByPermisoDetalle(IdPermiso, IdModulo);

            if (data != null)
            {
                // Flags are stored as text, and only an exact "1" checks a box, so "0", an empty
                // value or anything else leaves it unchecked.
                checkRegistrar.IsChecked = (data.PermisoRegistrar.ToString() == "1") ? true : false;
                checkEditar.IsChecked = (data.PermisoEditar.ToString() == "1") ? true : false;
                checkEliminar.IsChecked = (data.PermisoEliminar.ToString() == "1") ? true : false;
                checkLeer.IsChecked = (data.PermisoLeer.ToString() == "1") ? true : false;
            }

            // The handlers are attached once; the worker is started only from btnGuardar_Click.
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

            // Sends the click to this window's handle with the message and hit-test codes held in
            // Util.Util, so Windows moves the window as if its title bar had been dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape reuses the cancel path, which ignores the null sender and args.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListModulosView frm = new ConfigurationFormListModulosView(IdPermiso);
            // Switching Topmost on and then off brings the new list window to the front without
            // leaving it always on top.
            frm.Topmost = true;
            frm.Topmost = false;
            frm.Show();

            Close();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            //GUARDAR
            panelInput.Visibility = Visibility.Hidden;
            panelLoading.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Hidden;
            worker.RunWorkerAsync();
        }

        void capturarDatos()
        {
            datos.PermisoId = IdPermiso;
            datos.ModuloId = IdModulo;
            // IsChecked is a nullable bool, so comparing it with true saves "0" for both unchecked
            // and indeterminate (null).
            datos.PermisoRegistrar = (checkRegistrar.IsChecked == true) ? "1" : "0";
            datos.PermisoEditar = (checkEditar.IsChecked == true) ? "1" : "0";
            datos.PermisoEliminar = (checkEliminar.IsChecked == true) ? "1" : "0";
            datos.PermisoLeer = (checkLeer.IsChecked == true) ? "1" : "0";
        }

        #region "enviar datos"
        //enviar datos a la base de datos
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body is marshalled to the UI thread because capturarDatos and the message
            // fields read and write controls; the worker thread only waits for it.
            Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new ConfigurationPermisosDetalleRepository();

                    capturarDatos();

                    // The failure texts are set first, so any path that does not reach a confirmed
                    // write, including an exception after this point, ends in the Alto! state.
                    StateEdit = false;
                    Message1.Text = $"Los datos no se actualizaron correctamente";
                    Message2.Text = $"Verifique que los datos no sean legibles.";
                    Message3.Text = $"";

                    // Validate chooses between insert and update, and it is called again after
                    // each write to check that the row is now found.
                    bool existe = myRepository.Validate(datos);
                    if (!existe)
                    {
                        myRepository.Add(datos);

                        bool passAdd = myRepository.Validate(datos);
                        if (passAdd)
                        {
                            StateEdit = true;
                            Message1.Text = $"Se añadieron nuevos permisos al usuario.";
                            Message2.Text = $"Esto afectará a las vistas y funciones en la plataforma.";
                            Message3.Text = $"Permisos actualizados con éxito.";
                        }
                    }

                    // existe is not reassigned, so exactly one of the two branches runs on each
                    // save.
                    if (existe)
                    {
                        myRepository.Edit(datos);

                        bool passEdit = myRepository.Validate(datos);
                        if (passEdit)
                        {
                            StateEdit = true;
                            Message1.Text = $"Se actualizaron los permisos al usuario.";
                            Message2.Text = $"Esto afectará a las vistas y funciones en la plataforma.";
                            Message3.Text = $"Permisos actualizados con éxito.";
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is only shown here, and the completion handler still runs
                    // afterwards with whatever StateEdit holds.
                    MessageBox.Show(ex.Message, "no se pudo actualizar los datos");
                }
            });
        }
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            panelLoading.Visibility = Visibility.Hidden;
            // Both save and cancel are hidden, so btnFinalizar is the only remaining action and
            // the worker cannot be started again from this form.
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
