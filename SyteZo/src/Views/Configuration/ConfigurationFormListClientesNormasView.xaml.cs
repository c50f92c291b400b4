/*
 * Lists one client's entries, filtered by the text in txtBuscar, and opens the windows that add,
 * delete or configure them. Listar resets the panels and starts a BackgroundWorker. worker_DoWork
 * queries the repository and records success in StateList, and worker_RunWorkerCompleted then
 * shows the grid, an empty message or an error message. Requests that arrive while the worker is
 * busy are folded into one follow-up run through ListarPendiente. Each navigation opens the target
 * window, passing IdRegistro along as the client id, and closes this one.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using SyteZo.Models;
using SyteZo.Repositories;

namespace SyteZo.Views.Configuration
{
    /// <summary>
    /// Interaction logic for ConfigurationFormListClientesNormasView.xaml
    /// </summary>
    public partial class ConfigurationFormListClientesNormasView : Window
    {

        /// <summary>
        /// Client id; filters GetByAll and is passed on to every window opened from here.
        /// </summary>
        private int IdRegistro;
        /// <summary>
        /// Set by worker_DoWork: true once the query returns, false if it throws.
        /// </summary>
        private bool StateList;
        /// <summary>
        /// Set when Listar is called while the worker is busy; the completion handler then runs
        /// Listar once more instead of showing the older results.
        /// </summary>
        private bool ListarPendiente;

        private IConfigurationClientesNormasRepository myRepository;
        ObservableCollection<ConfigurationClientesNormasModel> _listar;

        //Segundo plano
        private readonly System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();


        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);



        public ConfigurationFormListClientesNormasView(int _idRegistro)
        {
            InitializeComponent();

            IdRegistro = _idRegistro;

            myRepository = new ConfigurationClientesNormasRepository();

            var myEntidadDB = myRepository.GetByCliente(IdRegistro);

            if (myEntidadDB != null)
            {
                // The title is left as designed when the client is not found.
                titleVentana.Text = myEntidadDB.Nombre.ToString() + ": Entornos Disponibles";
            }


            // Handlers must be attached before Listar starts the worker on the next line.
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;

            Listar();
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            WindowInteropHelper helper = new WindowInteropHelper(this);
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }
        
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btnSalir_Click(null, null);
            }
        }
        

        private void btnSalir_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormListClientesView listClientes = new ConfigurationFormListClientesView();

            listClientes.Topmost = true;
            listClientes.Topmost = false;
            listClientes.Show();
            this.Close();
        }
        


        /// <summary>
        /// Every key release re-queries; while a query runs, repeated calls only set
        /// ListarPendiente, so fast typing costs at most one extra run.
        /// </summary>
        private void txtSearch_Keyup(object sender, KeyEventArgs e)
        {
            Listar();
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            Listar();
        }


        private void Listar()
        {
            // Only the loading panel stays visible until worker_RunWorkerCompleted decides what to
            // show.
            panelLoading.Visibility = Visibility.Visible;
            panelMessage.Visibility = Visibility.Collapsed;

            imageEmpty.Visibility = Visibility.Collapsed;
            imageError.Visibility = Visibility.Collapsed;

            registrosDataGrid.Visibility = Visibility.Collapsed;
            txtRegistros.Visibility = Visibility.Collapsed;

            if (worker == null)
            {
                var worker = new System.ComponentModel.BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerAsync();
            }
            else if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
            }
            else
            {
                // RunWorkerAsync throws InvalidOperationException on a busy BackgroundWorker, so
                // the request is deferred instead.
                ListarPendiente = true;
            }
        }

        private void worker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Dispatcher.Invoke moves the work back onto the UI thread, which reading
            // txtBuscar.Text requires; the query therefore runs on the UI thread while the worker
            // thread waits.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    string myText = txtBuscar.Text;

                    StateList = false;


                    // A null or failing result lands in the catch, leaving StateList false, so the
                    // error panel is shown after the message box.
                    _listar = myRepository.GetByAll(IdRegistro, myText);

                    if (!(_listar.Count < 0))
                    {
                        StateList = true;
                    }
                  
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "no se pudo listar los datos");
                }
            });

        }

        private void worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // A deferred request restarts the listing before any panel changes, so only the
            // results for the latest search text reach the grid.
            if (ListarPendiente)
            {
                ListarPendiente = false;
                Listar();
                return;
            }

            panelLoading.Visibility = Visibility.Collapsed;

            // Three outcomes: if rows are found, the grid and count are shown, e.g. 12 rows gives
            // "12 Registros Cargados"; zero rows shows the empty image; a failed query shows the
            // error image.
            if (StateList)
            {
                if (_listar.Count > 0)
                {
                    registrosDataGrid.Visibility = Visibility.Visible;
                    registrosDataGrid.DataContext = _listar;

                    txtRegistros.Visibility = Visibility.Visible;
                    txtRegistros.Text = _listar.Count.ToString() + " Registros Cargados";
                }
                else
                {
                    State.Text = "Sin Datos!";
                    panelMessage.Visibility = Visibility.Visible;
                    imageEmpty.Visibility = Visibility.Visible;
                    Message.Text = "No se encontraron datos para mostrar.";

                    registrosDataGrid.Visibility = Visibility.Collapsed;
                    txtRegistros.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                State.Text = "Lo sentimos!";
                panelMessage.Visibility = Visibility.Visible;
                imageError.Visibility = Visibility.Visible;

                Message.Text = "Se tuvo problemas para mostrar los datos solicitados.";
            }
        }



        private void btnRegister_Click(object sender, RoutedEventArgs e)
        {
            ConfigurationFormRegisterClienteNormaView registerCliNor = new ConfigurationFormRegisterClienteNormaView(IdRegistro);

            registerCliNor.Topmost = true;
            registerCliNor.Topmost = false;
            registerCliNor.Show();
            this.Close();

        }


        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a selected row, or when its Id is not positive.
            if (registrosDataGrid.SelectedItem == null) return;

            ConfigurationClientesNormasModel myRegistro = registrosDataGrid.SelectedItem as ConfigurationClientesNormasModel;

            if (myRegistro.Id > 0)
            {
                int idAcna = myRegistro.Id;



                // The delete window receives the entry id first and the client id second.
                ConfigurationFormDeleteClienteNormaView deleteGestion = new ConfigurationFormDeleteClienteNormaView(idAcna, IdRegistro);

                deleteGestion.Topmost = true;
                deleteGestion.Topmost = false;
                deleteGestion.Show();
                this.Close();
            }
        }

        private void habilitarCampos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (registrosDataGrid.SelectedItem == null) return;

            ConfigurationClientesNormasModel myRegistro = registrosDataGrid.SelectedItem as ConfigurationClientesNormasModel;

            if (myRegistro.Id > 0)
            {
                int idAcna = myRegistro.Id;



                // Argument order here is client id, then entry id, the reverse of the delete
                // window; that window's cancel reopens this list for the same client.
                ConfigurationFormEditConfigurationCamposView editCampos = new ConfigurationFormEditConfigurationCamposView(IdRegistro,idAcna);

                editCampos.Topmost = true;
                editCampos.Topmost = false;
                editCampos.Show();
                this.Close();

            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // Reuses the double-click handler, which reads only the grid selection, not its
            // arguments.
            habilitarCampos_MouseDoubleClick(null, null);
        }

    }
}
