/*
 * Loads one staff record by id into a form and deletes it when the save button is pressed. The
 * constructor fills the four combo boxes from repository lookups and selects the record's values.
 * The save handler checks that every required field is filled, swaps the input panel for a loading
 * panel and starts the background worker. The worker handler checks the record by document number,
 * refuses when inspector or assistant assignments exist, deletes by id and checks again, recording
 * the outcome in StateDelete. The completion handler reads that flag to show either a success or a
 * stop message.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SyteZo.Views.Personal
{
    /// <summary>
    /// Lógica de interacción para PersonalFormDeletePersonalView.xaml
    /// </summary>
    public partial class PersonalFormDeletePersonalView : Window
    {
        /// <summary>
        /// Id received by the constructor; it is used to load the record and as the key for Delete,
        /// while every existence check uses the document number instead.
        /// </summary>
        private int IdPersonal; 
        /// <summary>
        /// Win32 SendMessage import, used by the control bar handler to start a native window drag.
        /// </summary>
        [DllImport("user32.dll")] public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);
        private _MainModalView _viewModal = null;
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// StateDelete is written only by the worker handler and read by the completion handler; it
        /// ends true only when the record is gone after Delete.
        /// </summary>
        private IPersonalHomeRepository myRepository; private bool StateDelete;

        public PersonalFormDeletePersonalView(int _idPersonal)
        {
            InitializeComponent(); myRepository = new PersonalHomeRepository();
            IdPersonal = _idPersonal;
            //comboBox
            ObservableCollection<PersonalHomeModel> listarSexo = myRepository.GetBySexo(); if (listarSexo != null) { comboSexo.ItemsSource = listarSexo; }
            ObservableCollection<PersonalHomeModel> listarTipoDocumento = myRepository.GetByTipoDocumento(); if (listarTipoDocumento != null) { comboTipoDocumento.ItemsSource = listarTipoDocumento; }
            ObservableCollection<PersonalHomeModel> listarCargo = myRepository.GetByCargo(); if (listarCargo != null) { comboCargo.ItemsSource = listarCargo; }
            ObservableCollection<PersonalHomeModel> listarCliente = myRepository.GetByCliente(); if (listarCliente != null) { comboCliente.ItemsSource = listarCliente; }
            // If the record is not found the fields stay empty, and the save handler then stops at
            // the first empty field.
            PersonalHomeModel getPersonal = myRepository.GetByPersonal(IdPersonal);
            if (getPersonal != null)
            {
                txtNombre1.Text = getPersonal.Nombre.ToString();
                txtNombre2.Text = getPersonal.SegundoNombre.ToString();
                txtApellidoPaterno.Text = getPersonal.ApellidoPaterno.ToString();
                txtApellidoMaterno.Text = getPersonal.ApellidoMaterno.ToString();
                comboSexo.SelectedValue = getPersonal.SexoId;
                comboTipoDocumento.SelectedValue = getPersonal.TipoDocumentoId;
                txtNumeroDocumento.Text = getPersonal.Dni.ToString();
                comboCargo.SelectedValue = getPersonal.CargoId;
                comboCliente.SelectedValue = getPersonal.ClienteId;
            }
            // Handlers are attached once here, and each RunWorkerAsync call from the save handler
            // reuses them.
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
            // Initial state: loading and message panels hidden, only the save button shown.
            panelLoading.Visibility = Visibility.Hidden;
            btnGuardar.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sends a non-client left-button-down on the caption area so Windows moves the window as
        /// if its title bar were being dragged.
        /// </summary>
        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) { System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this); SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0); }
        /// <summary>
        /// Escape behaves exactly like the cancel button.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {if (e.Key == Key.Escape) {btnCancelar_Click(null, null);}}
        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal view is closed first, then this window.
            _viewModal = _MainModalView.GetViewModal(); _viewModal.close(null, null); Close();
        }
        private  void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in form order and only the first empty field is reported; the second name
            // is not checked, and a combo counts as empty when SelectedIndex is -1.
            if (txtNombre1.Text.Length == 0) { MessageBox.Show("Campo de Primer Nombre está vacío"); }
            else if (txtApellidoPaterno.Text.Length == 0) { MessageBox.Show("Campo de Apellido Paterno está vacío"); }
            else if (txtApellidoMaterno.Text.Length == 0) { MessageBox.Show("Campo de Apellido Materno está vacío"); }
            else if (comboSexo.SelectedIndex < 0) { MessageBox.Show("Campo Sexo está vacío"); }
            else if (comboTipoDocumento.SelectedIndex < 0) { MessageBox.Show("Campo Tipo De Documento está vacío"); }
            else if (txtNumeroDocumento.Text.Length == 0) { MessageBox.Show("Campo de Número De Documento está vacío"); }
            else if (comboCargo.SelectedIndex < 0) { MessageBox.Show("Campo Cargo está vacío"); }
            else if (comboCliente.SelectedIndex < 0) { MessageBox.Show("Campo Cliente está vacío"); }
            else
            {
                // Hiding the save button keeps a second click from calling RunWorkerAsync while
                // the worker is still busy, which BackgroundWorker rejects with an exception.
                panelInput.Visibility = Visibility.Hidden;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Hidden;
                worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// The whole body runs on the UI thread through Dispatcher.Invoke, because it reads the
        /// text boxes and writes Message.Text; the worker thread just waits for it.
        /// </summary>
        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {Dispatcher.Invoke(() =>{
            try
            {
                myRepository = new PersonalHomeRepository();
                PersonalHomeModel myvalidar = new PersonalHomeModel();
                myvalidar.Dni = txtNumeroDocumento.Text;
                // Reset on each attempt so every path other than a confirmed delete ends with the
                // stop message.
                StateDelete = false;
                bool VerificarAntes = myRepository.Validate(myvalidar);
                if (VerificarAntes == false) { StateDelete = false; Message.Text = "No se encontraron datos para eliminar."; }
                if (VerificarAntes == true)
                {
                    //una verificacion antes de eliminar
                    bool validacionInspector = myRepository.ValidateAsignacionInspector(myvalidar);
                    bool validacionAlmacenero= myRepository.ValidateAsignacionAsistente(myvalidar);
                    // Delete only when neither assignment check finds the person; if either
                    // returns true the record stays and the message points to disabling instead.
                    if (validacionInspector == false && validacionAlmacenero == false)
                    {
                        //eliminar de raiz
                        myRepository.Delete(IdPersonal);
                        // Re-checking by document number confirms the delete: false means no
                        // record remains, true means it still exists.
                        bool Verificar = myRepository.Validate(myvalidar);
                        if (Verificar == false) { StateDelete = true; }
                        else { Message.Text = "Se produjo un error al eliminar. Intente nuevamente."; }
                    }
                    else {
                        Message.Text = "El Personal indicado se encuentra registrado con materiales asignados. Solo puede deshabilitar al personal.";
                    }
                }
            }
            catch (Exception EX){MessageBox.Show(EX.Message, "no se pudo eliminar los datos"); }
            });}
        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Save and cancel are hidden so the finish button is the only way out after an
            // attempt.
            panelLoading.Visibility = Visibility.Hidden; btnGuardar.Visibility = Visibility.Hidden; btnCancelar.Visibility = Visibility.Hidden; panelMessage.Visibility = Visibility.Visible; btnFinalizar.Visibility = Visibility.Visible;
            // On success the message is built from the first name and paternal surname still in
            // the form; on failure Message keeps the text the worker set, or its earlier text if
            // an exception was shown.
            if (StateDelete) { State.Text = "Listo!"; imageMessageListo.Visibility = Visibility.Visible; imageMessageAlto.Visibility = Visibility.Hidden; Message.Text = "Datos Eliminados, Personal " + txtNombre1.Text + " " + txtApellidoPaterno.Text + "."; }
            else { State.Text = "Alto!"; imageMessageAlto.Visibility = Visibility.Visible; imageMessageListo.Visibility = Visibility.Hidden; }
        }
    }
}
