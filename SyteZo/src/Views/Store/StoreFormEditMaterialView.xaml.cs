/*
 * Edits the name of one store material in a borderless dialog and keeps its category and
 * subcategory. The constructor checks the material id, copies the caller's parameters and
 * permissions, loads the current name, category and subcategory, and wires the BackgroundWorker.
 * Saving goes from btnGuardar_Click to worker_DoWork, which checks for a duplicate, edits, and
 * checks again. It leaves the outcome in StateAdd and message for worker_RunWorkerCompleted to
 * display. Cancel and Escape both reopen the material list with the copied parameters and
 * permissions, then close this window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using SyteZo.Models;
using System.ComponentModel;
using SyteZo.Repositories;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormEditMaterialView.xaml
    /// </summary>
    public partial class StoreFormEditMaterialView : Window
    {
        /// <summary>
        /// Set from the constructor argument. It is sent at save time together with IdCategoria and
        /// IdSubCategoria, which are loaded from the record.
        /// </summary>
        private int IdMaterial;
        private int IdCategoria;
        private int IdSubCategoria;

        /// <summary>
        /// Decides between the success and stop messages, and is set true only when the validation
        /// after the edit finds the material.
        /// </summary>
        private bool StateAdd;
        /// <summary>
        /// Text shown with the stop image, set for a duplicate name or from a caught exception.
        /// </summary>
        private string message;

        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        private IStoreMaterialRepository myRepository;

        /// <summary>
        /// Separate instances filled from the constructor arguments and handed to the list view on
        /// cancel, so the list reopens with the same user, client, project and permissions.
        /// </summary>
        MainModel myParametros = new MainModel();
        PermissionModel myPermission = new PermissionModel();

        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Win32 SendMessage, used to post a non-client mouse message to this window.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public StoreFormEditMaterialView(int _materialId, MainModel _myParametros, PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new StoreMaterialRepository();

            // An id below 1 shows a message, reopens the list and returns, which skips the load
            // and the worker wiring.
            if (_materialId < 1)
            {
                MessageBox.Show("No se recibió el ID del material. Intente nuevamente.");
                btnCancelar_Click(null!, null!);
                return;
            }

            IdMaterial = _materialId;

            // A null argument leaves the defaults of a new MainModel or PermissionModel.
            if (_myParametros != null)
            {
                myParametros.UserId = _myParametros.UserId;
                myParametros.AcnaId = _myParametros.AcnaId;
                myParametros.ClienteId = _myParametros.ClienteId;
                myParametros.ProyectoId = _myParametros.ProyectoId;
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

            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Visible;

            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;

            // Fills the three text boxes from the stored record and keeps its category and
            // subcategory ids for the save.
            StoreMaterialModel myTemp = myRepository.GetByMaterialId(_materialId)!;
            if(myTemp != null)
            {
                txtNombre.Text = myTemp!.Material!.ToString();
                txtCategoria.Text = myTemp!.Categoria!.ToString();
                txtSubCategoria.Text = myTemp!.SubCategoria!.ToString();

                IdCategoria = myTemp.CategoriaId;
                IdSubCategoria = myTemp.SubCategoriaId;

            }
            else
            {
                // A missing record shows a message and reopens the list, and the constructor then
                // goes on to wire the worker.
                MessageBox.Show("No se encontraron los datos del material. Intente nuevamente.");
                btnCancelar_Click(null!, null!);
            }

            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sends WM_NCLBUTTONDOWN with the caption hit-test code so Windows drags the window as
            // if its title bar were pressed.
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape takes the same path as the cancel button.
                btnCancelar_Click(null!, null!);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Topmost true then false brings the list window forward without keeping it on top,
            // and then this window closes.
            StoreFormListMaterialesView FormListMaterialesView = new StoreFormListMaterialesView(myParametros, myPermission);
            FormListMaterialesView.Topmost = true;
            FormListMaterialesView.Topmost = false;
            FormListMaterialesView.Show();
            Close();
        }

        /// <summary>
        /// Lowercases each space-separated word and uppercases its first letter, so "hola MUNDO"
        /// becomes "Hola Mundo". A word that is empty, as between two adjacent spaces, has no first
        /// character and makes the indexing throw.
        /// </summary>
        string capitalizeText(string text)
        {
            string[] part = text.Split(' ');
            string result = "";
            for (int i = 0; i < part.Length; i++)
            {
                part[i] = part[i].Trim().ToLower();
                string partTemp = char.ToUpper(part[i][0]) + part[i].Substring(1); // Uppercase the first letter
                result += partTemp + " ";
            }
            return result.Trim();
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty name is rejected. For any other text, the input panel is replaced by
            // the loading panel and the save starts.
            if (txtNombre.Text.Length == 0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
            }
            else
            {
                panelInput.Visibility = Visibility.Collapsed;

                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                if (worker == null)
                {
                    BackgroundWorker worker = new BackgroundWorker();
                    worker.DoWork += worker_DoWork;
                    worker.RunWorkerAsync();
                }
                else
                {
                    // A save that is already in progress is not started a second time.
                    if (!worker.IsBusy)
                    {
                        worker.RunWorkerAsync();
                    }
                }

            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the UI thread through Dispatcher.Invoke because it reads txtNombre, so the
            // repository calls run there as well.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    myRepository = new StoreMaterialRepository();


                    StoreMaterialModel myMaterial = new StoreMaterialModel {
                        Material = txtNombre.Text.ToString(),
                        MaterialId = IdMaterial,
                        CategoriaId = IdCategoria,
                        SubCategoriaId = IdSubCategoria
                    };
                    // A true result means a material with this name, category and subcategory
                    // already exists, so nothing is edited.
                    bool existeMaterial = myRepository.ValidateNuevoMaterial(myMaterial);

                    if (existeMaterial)
                    {
                        StateAdd = false;
                        message = "Ya existe un Item (Material, EPP, Herramienta con el mismo nombre, misma categoria y subcategoria).";
                    }
                    else
                    {
                        myRepository.EditMaterial(myMaterial);

                        // After the edit, the same check confirms the new name is stored, and only
                        // then is StateAdd set. If it returns false, StateAdd and message keep
                        // their earlier values.
                        existeMaterial = myRepository.ValidateNuevoMaterial(myMaterial);
                        if (existeMaterial)
                        {
                            StateAdd = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // StateAdd is left unchanged, and the stop message carries the exception text.
                    message = "No se pudo registrar los datos. Intente nuevamente. +" + ex.Message;
                }
            });
        }

        private void worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
        {
            // Every outcome hides the save and cancel buttons and shows the finish button, so the
            // same window cannot save again.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;

            panelMessage.Visibility = Visibility.Visible;
            btnFinalizar.Visibility = Visibility.Visible;
            if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                // For name Cemento, category Materiales and subcategory Obra, the text ends "del
                // item Cemento de Materiales -> Obra.".
                Message.Text = "Se actualizó el nombre satisfactoriamente del item " + txtNombre.Text.ToString() + " de " + txtCategoria.Text.ToString() + " -> " + txtSubCategoria.Text.ToString() + ".";

            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = message;
            }
        }
    }
}
