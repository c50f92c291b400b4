/*
 * Registers a new material under a chosen category and subcategory. The constructor copies the
 * caller's parameters and permissions, hides the loading, message and save controls, fills the
 * category combo and wires the BackgroundWorker. Choosing a category reloads the subcategories,
 * and choosing a subcategory reveals the save button. Saving checks the three inputs, then runs
 * worker_DoWork, which looks for an existing material, adds it if absent and looks again, leaving
 * the outcome in StateAdd and message for worker_RunWorkerCompleted to display. Cancel and Escape
 * open the materials list with the same parameters and permissions.
 */
using SyteZo.Models;
using SyteZo.Properties;
using SyteZo.Repositories;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormRegisterMaterialView.xaml
    /// </summary>
    /// 
    public partial class StoreFormRegisterMaterialView : Window
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        /// <summary>
        /// Remains a new, empty MainModel when no parameters are passed; the list window receives
        /// it on cancel.
        /// </summary>
        private MainModel myParametros = new MainModel();
        private PermissionModel myPermission = new PermissionModel();

        private int TipoEquipo;
        /// <summary>
        /// Set true only when the material is found after being added, set false when it already
        /// existed; the completed handler shows message whenever it is false.
        /// </summary>
        private bool StateAdd;
        private string message;
        private string PermissionRegistrar;
        private string PermissionEditar;
        private string PermissionEliminar;

        /// <summary>
        /// One worker is reused for every save; the IsBusy check in btnGuardar_Click keeps a second
        /// click from starting it while it runs.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        IStoreMaterialRepository myRepository;

        public StoreFormRegisterMaterialView(MainModel _myParametros,PermissionModel _myPermission)
        {
            InitializeComponent();

            myRepository = new StoreMaterialRepository();

            //ASIGNAR LOS PARAMETROS
            if (_myParametros != null)
            {
                this.myParametros.UserId = _myParametros.UserId;
                this.myParametros.AcnaId = _myParametros.AcnaId;
                this.myParametros.ClienteId = _myParametros.ClienteId;
                this.myParametros.ProyectoId = _myParametros.ProyectoId;
            }

            //ASIGNAR LOS PERMISOS
            if (_myPermission != null)
            {
                this.myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                this.myPermission.PermissionEditar = _myPermission.PermissionEditar;
                this.myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                this.myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            this.PermissionRegistrar = this.myPermission.PermissionRegistrar;
            this.PermissionEditar = this.myPermission.PermissionEditar;
            this.PermissionEliminar = this.myPermission.PermissionEliminar;

            // Only the input panel starts visible; the save button appears once a subcategory is
            // chosen.
            panelLoading.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
            listarCategorias();

            // Handlers are attached once here because the same worker instance runs for each save.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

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
            // Opens a new materials list with the copied parameters; setting Topmost true then
            // false brings it to the front without keeping it above other windows.
            StoreFormListMaterialesView window = new StoreFormListMaterialesView(this.myParametros, this.myPermission);
            window.Topmost = true; window.Topmost = false;
            window.Show();
            Close();
        }

        /// <summary>
        /// Lower-cases each space-separated word and upper-cases its first letter, skipping empty
        /// pieces, so "  hOLA   mundo " becomes "Hola Mundo".
        /// </summary>
        private string capitalizeText(string text)
        {
            var textCap = "";
            var palabras = text.Split(' ');

            for (int i = 0; i < palabras.Length; i++)
            {
                palabras[i] = palabras[i].Trim().ToLower();
                if (palabras[i].Length == 0) continue;
                var c = char.ToUpper(palabras[i][0]) + palabras[i].Substring(1);
                textCap = textCap + c + " ";
            }

            return textCap.Trim();
        }

        private void listarCategorias()
        {
            // ItemsSource is cleared before Items.Clear because WPF throws when Items is modified
            // while ItemsSource is in use.
            comboCategoria.ItemsSource = null;
            comboCategoria.Items.Clear();
            comboCategoria.SelectedIndex = -1;
            ObservableCollection<StoreMaterialModel> response = myRepository.GetByCategorias();
            if (response != null)
            {
                comboCategoria.ItemsSource = response;
            }
        }

        private void listarSubCategorias(int categoria)
        {
            // Clearing first means a category with no subcategories leaves this combo empty, and
            // the save button stays hidden.
            comboSubCategoria.ItemsSource = null;
            comboSubCategoria.Items.Clear();
            comboSubCategoria.SelectedIndex = -1;
            if (comboCategoria.SelectedIndex > -1)
            {
                // The id is parsed from the string form of SelectedValue, so a non-numeric value
                // throws FormatException.
                ObservableCollection<StoreMaterialModel> response = myRepository.GetBySubCategorias(int.Parse(comboCategoria.SelectedValue.ToString()));
                if (response != null)
                {
                    comboSubCategoria.ItemsSource = response;
                    comboSubCategoria.SelectedIndex = -1;
                    btnGuardar.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void comboCategoria_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 while the list is being cleared, so reloading categories does
            // not trigger a subcategory lookup.
            if (comboCategoria.SelectedIndex > -1)
            {
                listarSubCategorias(int.Parse(comboCategoria.SelectedValue.ToString()));
                btnGuardar.Visibility = Visibility.Collapsed;
            }
        }

        private void comboSubCategoria_Change(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (comboSubCategoria.SelectedIndex > -1)
            {
                // Reached only with a real subcategory selected, so saving is offered only after
                // both combos have values.
                btnGuardar.Visibility = Visibility.Visible;
            }
        }

        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order name, category, subcategory and stop at the first empty
            // field; a name made only of spaces passes because only Length is tested.
            if (txtNombre.Text.Length==0)
            {
                MessageBox.Show("Campo de Nombre está vacío");
            }
            else if (comboCategoria.SelectedIndex<0)
            {
                MessageBox.Show("Campo de Categoria está vacío");
            }
            else if (comboSubCategoria.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de SubCategoria está vacío");
            }
            else
            {
                // Hiding the input panel and the save button during the save blocks further clicks
                // until the result view replaces them.
                panelInput.Visibility = Visibility.Collapsed;
                panelLoading.Visibility = Visibility.Visible;
                btnGuardar.Visibility = Visibility.Collapsed;

                if (worker==null)
                {
                    BackgroundWorker _worker = new BackgroundWorker();
                    _worker.DoWork += worker_DoWork;
                    _worker.RunWorkerAsync();
                }
                else
                {
                    // While the worker is still running, the click does nothing.
                    if (worker.IsBusy != true)
                    {
                        worker.RunWorkerAsync();
                    }
                }
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The whole body runs on the UI thread through Dispatcher.Invoke, since it reads the
            // text box and combos; the worker thread only waits for it.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // A new repository is created for each save, replacing the one made in the
                    // constructor.
                    myRepository = new StoreMaterialRepository();

                    StoreMaterialModel _material = new StoreMaterialModel() 
                    { 
                        Material = txtNombre.Text.ToString(),
                        CategoriaId = int.Parse(comboCategoria.SelectedValue.ToString()),
                        SubCategoriaId = int.Parse(comboSubCategoria.SelectedValue.ToString())
                    };

                    // The same lookup runs before and after the add. Found beforehand means a
                    // duplicate; found afterwards confirms the insert.
                    bool isYahay = myRepository.ValidateNuevoMaterial(_material);

                    if (isYahay)
                    {
                        StateAdd = false;
                        message = "Los datos han sido registrados anteriormente.";
                    }
                    else
                    {
                        myRepository.AddNuevoMaterial(_material);

                        bool isOk = myRepository.ValidateNuevoMaterial(_material);

                        if (isOk)
                        {
                            StateAdd = true;
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // On an exception, StateAdd keeps its previous value and message carries the
                    // error text for the completed handler.
                    message = "No se pudo registrar los datos. Intente nuevamente. +" + ex.Message;
                }
            });
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after DoWork; Cancel and Save are hidden, so the result view
            // offers only btnFinalizar.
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

                // Uses the category combo's displayed Text and the raw name; for example, category
                // "Cable" and name "UTP" give "Se registró el/la Cable - UTP.".
                Message.Text = "Se registró el/la " + comboCategoria.Text + " - "+ txtNombre.Text.ToString()+ ".";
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
