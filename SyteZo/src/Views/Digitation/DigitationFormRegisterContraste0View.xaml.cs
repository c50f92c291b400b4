/*
 * Offers a choice between two follow-up forms for one contraste record: effective (F1) or not
 * effective (F3). The constructor copies the record's values and the caller's permissions into
 * fields. Each choice rebuilds a DigitationContrasteModel from those fields, closes this window
 * and opens its form modally. Escape or Cancel closes the shared modal view as well as this
 * window.
 */
using SyteZo.Models;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SyteZo.Views.Digitation
{
    /// <summary>
    /// Lógica de interacción para DigitationFormRegisterContraste0View.xaml
    /// </summary>
    public partial class DigitationFormRegisterContraste0View : Window
    {

        /// <summary>
        /// Values copied from the incoming DigitationContrasteModel; both choice handlers rebuild
        /// an equal model from them for the next form.
        /// </summary>
        private int IdUser;
        private int IdAcna;
        private int IdCliente;
        private int IdProyecto;
        private int IdAnio;
        /// <summary>
        /// Holds the model's Anio rather than an id, and is written back into Anio when the model
        /// is rebuilt.
        /// </summary>
        private int NombreAnio;
        private int IdRegistro;
        private string CodigoImport;
        private int IdRegistroProduccion;

        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        _MainModalView _viewModal = null;
        /// <summary>
        /// Own copy of the caller's permissions, left default when none are passed, and handed to
        /// whichever form opens next.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();
        public DigitationFormRegisterContraste0View(DigitationContrasteModel parametros, PermissionModel _myPermission)
        {
            InitializeComponent();

            IdUser = parametros.IdUser;
            IdAcna = parametros.IdAcna;
            IdCliente = parametros.IdCliente;
            IdProyecto = parametros.IdProyecto;
            IdAnio = parametros.IdAnio;
            NombreAnio = parametros.Anio;
            IdRegistro = parametros.Id;
            CodigoImport = parametros.PdCodigoImport;
            IdRegistroProduccion = parametros.IdProduccion;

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

        }


        #region control para mover la ventana y cerrar la ventana con el Exit Ventana
        //Metodo para mover la ventana-Inicio
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sends a caption hit-test mouse-down so Windows drags the window from the custom bar.
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        //Metodo para mover la ventana-Fin

        #endregion

        #region Metodos para controlar el CERRAR la VENTANA Y LA PANTALLA COMPLETA-Inicio
        //Metodo para los atajos de teclado de la ventana
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 and F3 run the two choices and Escape cancels; the handlers ignore their
            // arguments, so null is passed.
            if (e.Key == Key.F1)
            {
                btnEfectivo_Click(null, null);
            }

            if (e.Key == Key.F3)
            {
                btnNoEfectivo_Click(null, null);
            }

            if (e.Key == Key.Escape)
            {
                btnCancelar_Click(null, null);
            }
        }


        //Metodo para cerrar la ventana y el modal
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Cancel closes the modal view returned by _MainModalView.GetViewModal as well as this
            // window; the two choice handlers close only this window.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        /// <summary>
        /// Passes the same values on to the effective form. This window closes before ShowDialog,
        /// so the call returns only after that form closes; its Topmost is never reset here.
        /// </summary>
        private void btnEfectivo_Click(object sender, RoutedEventArgs e)
        {
            DigitationContrasteModel parametro = new DigitationContrasteModel()
            {
                IdUser = IdUser,
                IdAcna = IdAcna,
                IdCliente = IdCliente,
                IdProyecto = IdProyecto,
                Anio = NombreAnio,
                IdAnio = IdAnio,
                Id = IdRegistro,
                PdCodigoImport = CodigoImport,
                IdProduccion = IdRegistroProduccion
            };
            DigitationFormRegisterContrasteView RegisterContraste = new DigitationFormRegisterContrasteView(parametro, myPermission);
            RegisterContraste.Topmost = true;
            this.Close();
            RegisterContraste.ShowDialog();
        }

        /// <summary>
        /// Same as btnEfectivo_Click, except that the rebuilt parameters go to the non-effective
        /// form, which also stays Topmost.
        /// </summary>
        private void btnNoEfectivo_Click(object sender, RoutedEventArgs e)
        {
            DigitationContrasteModel parametro = new DigitationContrasteModel()
            {
                IdUser = IdUser,
                IdAcna = IdAcna,
                IdCliente = IdCliente,
                IdProyecto = IdProyecto,
                Anio = NombreAnio,
                IdAnio = IdAnio,
                Id= IdRegistro,
                PdCodigoImport = CodigoImport,
                IdProduccion = IdRegistroProduccion
            };

            DigitationFormRegisterContrasteNoEfectivoView noRegisterContraste = new DigitationFormRegisterContrasteNoEfectivoView(parametro, myPermission);
            noRegisterContraste.Topmost = true;
            this.Close();
            noRegisterContraste.ShowDialog();
        }
        #endregion
    }
}
