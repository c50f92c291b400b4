/*
 * Exports the material-settlement rows that match a filter passed in by the list window to a new
 * .xlsx file. The constructor copies the filter and permissions and hides the progress and message
 * panels, SaveFileDialog_Click stores the chosen path, and btnGuardar_Click checks the path, loads
 * the rows into _listar and calls ExportarExcel, which writes them with ClosedXML and then
 * switches the window to its finished layout. The rows must be loaded into _listar before
 * ExportarExcel runs, because it reads that field. Closing by Escape or Cancel also closes the
 * shared _MainModalView instance.
 */
using ClosedXML.Excel;
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;

namespace SyteZo.Views.Store
{
    /// <summary>
    /// Lógica de interacción para StoreFormExport2FiltrarLiquidacionView.xaml
    /// </summary>
    public partial class StoreFormExport2FiltrarLiquidacionView : Window
    {
        /// <summary>
        /// Native Win32 call used by pnlControlerBar_MouseLeftButtonDown to post a non-client
        /// mouse-down message to this window's handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);  
        private _MainModalView _viewModal = null;
        /// <summary>
        /// Holds copies of the caller's four permission flags; if null is passed, it keeps the
        /// defaults of a new PermissionModel.
        /// </summary>
        private PermissionModel myPermission = new PermissionModel();

        /// <summary>
        /// Filter criteria for the repository query plus RutaSaveFile, the target path that
        /// ExportarExcel hands to SaveAs.
        /// </summary>
        private StoreLiquidacionMaterialesModel datosRegistro = new StoreLiquidacionMaterialesModel();
        private IStoreLiquidacionMaterialesRepository myRepository;
        /// <summary>
        /// Rows loaded by btnGuardar_Click and read by ExportarExcel; it stays null until the first
        /// load.
        /// </summary>
        private ObservableCollection<StoreLiquidacionMaterialesModel> _listar;

        BackgroundWorker worker = new BackgroundWorker();

        public StoreFormExport2FiltrarLiquidacionView(StoreLiquidacionMaterialesModel _dataSearch, PermissionModel _myPermission)
        {
            InitializeComponent();
            myRepository = new StoreLiquidacionMaterialesRepository();

            // Only the client, the date range and the technician are carried over from the
            // caller's model; the save path is filled in later by SaveFileDialog_Click.
            datosRegistro.ClienteId = _dataSearch.ClienteId;
            datosRegistro.FechaDesde = _dataSearch.FechaDesde;
            datosRegistro.FechaHasta = _dataSearch.FechaHasta;
            datosRegistro.PersonalId = _dataSearch.PersonalId;

            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer = _myPermission.PermissionLeer;
            }

            // Starts in input mode with the loading and result panels hidden; btnGuardar_Click and
            // ExportarExcel reveal them in turn.
            panelLoadingImage.Visibility = Visibility.Collapsed;
            panelLoadingText.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Sends WM_NCLBUTTONDOWN with HT_CAPTION, so Windows treats the press on the bar as a
            // press on the title bar and the window can be dragged.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Escape goes through the cancel handler with null arguments, so it closes the
                // window the same way the button does.
                btnCancelar_Click(null, null);
            }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Closes the instance returned by _MainModalView.GetViewModal before closing this
            // window itself.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            this.Close();
        }

        // Evento común para abrir el SaveFileDialog
        private void SaveFileDialog_Click(object sender, RoutedEventArgs e)
        {
            // AddExtension with DefaultExt appends .xlsx when the user types a bare name, and
            // CheckFileExists false lets the user enter a name that does not exist yet.
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                DefaultExt = "xlsx",
                AddExtension = true,
                CheckFileExists = false
            };

            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    string filePath = saveFileDialog.FileName;

                    // An existing file is refused and the handler returns, so the path chosen
                    // earlier stays in both the text box and datosRegistro.
                    if (System.IO.File.Exists(filePath))
                    {
                        MessageBox.Show("El archivo ya existe. Por favor, elija otro nombre o ubicación.", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The path is kept in two places: btnGuardar_Click tests the text box, while
                    // ExportarExcel saves to datosRegistro.RutaSaveFile.
                    datosRegistro.RutaSaveFile = filePath;
                    txtRutaArchivo.Text = filePath;
                }
                else
                {
                    // Cancelling clears only the text box, which is enough to stop
                    // btnGuardar_Click at its empty-path check.
                    txtRutaArchivo.Text = string.Empty;
                }              
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Se ha producido un error al crear el archivo:\n{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Runs three stages in order: check the path, load the rows, then export. Each stage is a
        /// Task.Run whose body is sent back through Dispatcher.Invoke, so the work itself happens
        /// on the UI thread, where the controls can be touched.
        /// </summary>
        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                await Task.Run(() => { this.Dispatcher.Invoke(() =>
                     {
                         if (txtRutaArchivo.Text.Length == 0)
                         {
                             MessageBox.Show("Campo de Ruta De Archivo está vacío.");
                         }
                         else
                             System.Threading.Thread.Sleep(20);

                     });
                 });

                // Checked again after the await because the message box shown inside the lambda
                // does not end this handler.
                if (txtRutaArchivo.Text.Length == 0)
                    return;

                await Task.Run(() => { this.Dispatcher.Invoke(() =>
                     {
                         myRepository = new StoreLiquidacionMaterialesRepository();
                         // Queries with the filter received from the list window; the result
                         // replaces any earlier _listar.
                         _listar = myRepository.LiquidacionMaterial(datosRegistro);

                         // When rows are found, the input panel and both buttons are hidden and
                         // the loading image is shown until ExportarExcel swaps in the result
                         // message.
                         if (_listar.Count > 0)
                         {
                             panelLoadingImage.Visibility = Visibility.Visible;
                             btnCancelar.Visibility = Visibility.Collapsed;
                             panelInput.Visibility = Visibility.Collapsed;
                             btnGuardar.Visibility = Visibility.Collapsed;
                         }
                         else
                         {
                             MessageBox.Show("No se encontraron datos para exportar.");
                         }
                     });
                 });

                // When the query returns no rows, the export stage is skipped and the input layout
                // stays as it was.
                if (_listar.Count == 0)
                    return;

                await Task.Run(() => { this.Dispatcher.Invoke(() =>
                     {
                         ExportarExcel();
                     });
                 });
            }
            catch (Exception ex)
            {
                // Dispatcher.Invoke passes exceptions from its body on to the awaited task, so a
                // repository failure is reported here.
                MessageBox.Show("Ocurrió un error al guardar los datos en el archivo: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a single sheet named LiqMateriales from _listar, sizes its columns and saves it
        /// to datosRegistro.RutaSaveFile. A second Invoke then shows the success panel and the
        /// Finalizar button.
        /// </summary>
        private async void ExportarExcel()
        {
            await Task.Run(() => { 
                try
                {
                    using (var workbook = new XLWorkbook())
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            var worksheet = workbook.Worksheets.Add("LiqMateriales");

                            int rowCount = _listar.Count;
                            // btnGuardar_Click already stops when there are no rows, so this
                            // branch only matters when ExportarExcel is called from somewhere
                            // else.
                            if (rowCount == 0)
                            {
                                MessageBox.Show("No hay datos para exportar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information);
                                return;
                            }

                            progressBar.Minimum = 0;
                            progressBar.Maximum = rowCount - 30;
                            progressBar.Value = 30;

                            // Columns added by name only default to the string type, so each value
                            // is stored in the DataTable as text.
                            var dataTable = new DataTable();
                            dataTable.Columns.Add("Item");
                            dataTable.Columns.Add("Nombre Técnico");
                            dataTable.Columns.Add("Material");
                            dataTable.Columns.Add("Total Asignado");
                            dataTable.Columns.Add("Total Utilizado");
                            dataTable.Columns.Add("Total Disponible");

                            for (int i = 0; i < _listar.Count; i++) 
                            { 
                                StoreLiquidacionMaterialesModel list = _listar[i];
                                var row = dataTable.NewRow();
                                // Item is the one-based position in _listar: index 0 is written as
                                // 1, index 4 as 5.
                                row["Item"] = i + 1;
                                row["Nombre Técnico"] = list.NombrePersonal; 
                                row["Material"] = list.Material; 
                                row["Total Asignado"] = list.CantidadAsignado; 
                                row["Total Utilizado"] = list.CantidadUtilizado; 
                                row["Total Disponible"] = list.CantidadDisponible;
                                dataTable.Rows.Add(row); 
                            }
                            // Inserting at A1 puts the header row on row 1 and the data from row 2
                            // down.
                            worksheet.Cell(1, 1).InsertTable(dataTable);

                            var table = worksheet.Tables.FirstOrDefault(); //si ClosedXML agrega un formato predeterminado, eliminamos la tabla
                            if (table != null)
                            {
                                worksheet.Tables.Remove(table.Name);
                            }

                            // Sets each column's width to fit its contents, including the header
                            // text.
                            worksheet.Columns().AdjustToContents();
                            // SaveAs writes to the path checked in SaveFileDialog_Click; the
                            // file's existence is not checked again here.
                            workbook.SaveAs(datosRegistro.RutaSaveFile);
                        });

                        // Switches to the finished layout: the loading image and the Save and
                        // Cancel buttons are hidden, and the success state, image, text and
                        // Finalizar button are shown.
                        this.Dispatcher.Invoke(() =>
                        {
                            panelLoadingImage.Visibility = Visibility.Collapsed;
                            panelMessage.Visibility = Visibility.Visible;
                            btnGuardar.Visibility = Visibility.Collapsed;
                            btnCancelar.Visibility = Visibility.Collapsed;

                            btnFinalizar.Visibility = Visibility.Visible;
                            State.Text = "Listo!";
                            imageMessageListo.Visibility = Visibility.Visible;
                            imageMessageAlto.Visibility = Visibility.Collapsed;
                            Message.Text = "Datos exportados con éxito.";
                        });
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the workbook build or the save are shown here, inside the
                    // background task, and are not passed back to btnGuardar_Click.
                    System.Windows.MessageBox.Show(ex.Message, "-- Exception --");
                }
            });
        }
    }
}
