/*
 * Exports pending records to a new Excel file from a modal window. The constructor stores the
 * filter values (an id, a date range and a search text) and copies the caller's permissions. The
 * save dialog puts the chosen path into both the shared datosRegistro and txtRutaArchivo, so it
 * must run before saving. The save button queries the repository into _listar and, when rows come
 * back, hands off to ExportarExcel, which writes one seventeen-column worksheet and switches the
 * window to its finished state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ClosedXML.Excel;
using SyteZo.Models;
using SyteZo.Repositories;
using Microsoft.Win32;

namespace SyteZo.Views.Digitation
{
    public partial class DigitationFormExport2FiltrarPendientesView : Window
    {
        /// <summary>
        /// Holds the shared modal overlay, fetched only when the window is cancelled; null until
        /// then.
        /// </summary>
        private _MainModalView _viewModal = null;

        /// <summary>
        /// Filter values from the caller: IdAcna goes into datosRegistro at construction, the dates
        /// are copied just before the query, and DataSearch is passed as the repository's search
        /// argument.
        /// </summary>
        private int IdAcna;
        private string FechaDesde;
        private string FechaHasta;
        private string DataSearch;

        private IDigitationFiltrarRepository myRepository;
        private PermissionModel myPermission = new PermissionModel();
        /// <summary>
        /// Result of the pending-records query, filled by btnGuardar_Click and read by
        /// ExportarExcel.
        /// </summary>
        private ObservableCollection<DigitationFiltrarModel> _listar;

        private BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Carries the query filters and the chosen output path between the dialog, the query and
        /// the save.
        /// </summary>
        private DigitationFiltrarModel datosRegistro = new DigitationFiltrarModel();

        /// <summary>
        /// Win32 SendMessage, used to forward a click on the control bar as if it were on the title
        /// bar.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        public DigitationFormExport2FiltrarPendientesView(int _idAcna, PermissionModel _myPermission, string _fechaDesde, string _fechaHasta, string _dataSearch)
        {
            InitializeComponent();
            myRepository = new DigitationFiltrarRepository();

            IdAcna = _idAcna;
            FechaDesde = _fechaDesde;
            FechaHasta = _fechaHasta;
            DataSearch = _dataSearch;

            datosRegistro.Acna = IdAcna;
            // Permissions are copied field by field; with a null argument all four keep the
            // defaults of a new PermissionModel.
            if (_myPermission != null)
            {
                myPermission.PermissionRegistrar = _myPermission.PermissionRegistrar;
                myPermission.PermissionEditar    = _myPermission.PermissionEditar;
                myPermission.PermissionEliminar  = _myPermission.PermissionEliminar;
                myPermission.PermissionLeer      = _myPermission.PermissionLeer;
            }

            // Progress, result and status parts stay hidden until an export runs.
            panelLoadingImage.Visibility = Visibility.Collapsed;
            panelLoadingText.Visibility  = Visibility.Collapsed;
            panelMessage.Visibility      = Visibility.Collapsed;
            imageMessageAlto.Visibility  = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        { var helper = new System.Windows.Interop.WindowInteropHelper(this); SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0); }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as the cancel button.
            if (e.Key == Key.Escape) { btnCancelar_Click(null, null); }
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // The shared modal overlay is closed before the window itself.
            _viewModal = _MainModalView.GetViewModal();
            _viewModal.close(null, null);
            Close();
        }

        private void SaveFileDialog_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*", DefaultExt = "xlsx", AddExtension = true, CheckFileExists = false };
            try
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    string rutaArchivo = saveFileDialog.FileName;
                    // An existing file is refused and any earlier path is kept; a cancelled dialog
                    // clears only the text box, not datosRegistro.RutaSaveFile.
                    if (File.Exists(rutaArchivo))
                    { MessageBox.Show("El archivo ya existe. Por favor, elija otro nombre o ubicación.", "Advertencia", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                    datosRegistro.RutaSaveFile = rutaArchivo;
                    txtRutaArchivo.Text = rutaArchivo;
                }
                else { txtRutaArchivo.Text = string.Empty; }
            }
            catch (Exception ex) { MessageBox.Show("Se ha producido un error al crear el archivo:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
        }

        private async void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty-path check runs on the UI thread through Dispatcher.Invoke, so the
                // message box is shown there; the task only hops to the pool thread and back.
                await Task.Run(() => { Dispatcher.Invoke(() => { if (txtRutaArchivo.Text.Length == 0) MessageBox.Show("Campo de Ruta De Archivo está vacío."); else System.Threading.Thread.Sleep(20); }); });
                // The delegate above cannot end this handler, so the empty path is checked again
                // here and the handler returns before any query.
                if (txtRutaArchivo.Text.Length == 0) return;

                await Task.Run(() =>
                {
                    Dispatcher.Invoke(() =>
                    {
                        // The query and the panel changes run inside Dispatcher.Invoke, so the
                        // repository call executes on the UI thread; the dates are set on
                        // datosRegistro just before it so the query uses the values given at
                        // construction.
                        myRepository = new DigitationFiltrarRepository();
                        datosRegistro.FechaDesde = FechaDesde;
                        datosRegistro.FechaHasta = FechaHasta;
                        _listar = myRepository.GetByPendientesAll(DataSearch, datosRegistro);
                        
                        int totalDocumentos = _listar.Count;
                        
                        // With rows found, the input, cancel and save controls are hidden and the
                        // loading image is shown, so the export cannot be started again from this
                        // window.
                        if (totalDocumentos > 0)
                        {
                            panelLoadingImage.Visibility = Visibility.Visible;
                            btnCancelar.Visibility = Visibility.Collapsed;
                            panelInput.Visibility = Visibility.Collapsed;
                            btnGuardar.Visibility = Visibility.Collapsed;
                        }
                        else { MessageBox.Show("No se encontraron datos para exportar."); }
                    });
                });
                // Stops here when the query found nothing, after the message shown above.
                if (_listar == null || _listar.Count == 0) return;

                // ExportarExcel is async void, so this await completes once it reaches its own
                // first await; the file is written afterwards and its errors are reported by its
                // own catch, not this one.
                await Task.Run(() => { Dispatcher.Invoke(() => { ExportarExcel(); }); });
            }
            catch (Exception ex) { MessageBox.Show("Ocurrió un error al guardar los datos en el archivo: " + ex.Message); }
        }

        private async void ExportarExcel()
        {
            await Task.Run(() =>
            {
                // Any exception while building or saving is shown in a message box, and the
                // success state below is then skipped.
                try
                {
                    // The workbook is disposed only after both UI updates finish, because the
                    // inner Invoke calls are synchronous.
                    using (var workbook = new XLWorkbook())
                    {
                        Dispatcher.Invoke(() =>
                        {
                            // Building the sheet and saving run inside Dispatcher.Invoke, so they
                            // execute on the UI thread even though the outer delegate runs on a
                            // pool thread.
                            var worksheet = workbook.Worksheets.Add("Pendientes");
                            int totalDocumentos = _listar.Count;
                            
                            if (totalDocumentos == 0) { MessageBox.Show("No hay datos para exportar.", "Aviso", MessageBoxButton.OK, MessageBoxImage.Information); return; }

                            progressBar.Minimum = 0;
                            progressBar.Maximum = totalDocumentos - 30;
                            progressBar.Value = 30;

                            // The DataTable is the source for InsertTable, which writes the column
                            // names as the first row; the names added here must match the keys
                            // used in the loop below.
                            DataTable dtExcel = new DataTable();
                            dtExcel.Columns.Add("SST");
                            dtExcel.Columns.Add("Importación");
                            dtExcel.Columns.Add("Suministro");
                            dtExcel.Columns.Add("Manser");
                            dtExcel.Columns.Add("Fecha Programada");
                            dtExcel.Columns.Add("Usuario");
                            dtExcel.Columns.Add("Dirección");
                            dtExcel.Columns.Add("Distrito");
                            dtExcel.Columns.Add("SE");
                            dtExcel.Columns.Add("Consumo");
                            dtExcel.Columns.Add("Lectura");
                            dtExcel.Columns.Add("Marca");
                            dtExcel.Columns.Add("Medidor");
                            dtExcel.Columns.Add("Fase");
                            dtExcel.Columns.Add("Observación");
                            dtExcel.Columns.Add("DNI Técnico");
                            dtExcel.Columns.Add("Nombre Técnico");

                            for (int i = 0; i < _listar.Count; i++)
                            {
                                var _row = _listar[i];
                                DataRow row_Data = dtExcel.NewRow();

                                row_Data["SST"] = _row.SST;
                                // The Importación column is filled from Semana, and Consumo
                                // further down from ConsumoPromedio.
                                row_Data["Importación"] = _row.Semana;
                                row_Data["Suministro"] = _row.Suministro;
                                row_Data["Manser"] = _row.Manser;
                                row_Data["Fecha Programada"] = _row.FechaProgramada;
                                row_Data["Usuario"] = _row.UsuarioNombre;
                                row_Data["Dirección"] = _row.UsuarioDireccion;
                                row_Data["Distrito"] = _row.UsuarioDistrito;
                                row_Data["SE"] = _row.Se;
                                row_Data["Consumo"] = _row.ConsumoPromedio;
                                row_Data["Lectura"] = _row.Lectura;
                                row_Data["Marca"] = _row.Marca;
                                row_Data["Medidor"] = _row.Medidor;
                                row_Data["Fase"] = _row.Fase;
                                row_Data["Observación"] = _row.Observacion;
                                row_Data["DNI Técnico"] = _row.InspectorDni;
                                row_Data["Nombre Técnico"] = _row.InspectorNombre;

                                dtExcel.Rows.Add(row_Data);
                            }

                            // Header goes in row 1 and records below it; for example, 50 records
                            // fill rows 2 to 51.
                            worksheet.Cell(1, 1).InsertTable(dtExcel);
                            
                            // On this new sheet the first table is the one InsertTable just
                            // created, and it is removed by name from the worksheet's table
                            // collection.
                            var table = worksheet.Tables.FirstOrDefault();
                            if (table != null)
                            {
                                worksheet.Tables.Remove(table.Name);
                            }

                            // Column widths are fitted to the written values before SaveAs writes
                            // to the path chosen in the dialog.
                            worksheet.Columns().AdjustToContents();
                            workbook.SaveAs(datosRegistro.RutaSaveFile);
                        });
                        
                        // Success state: the loading image gives way to the message panel with the
                        // Listo image and text, and only the finish button stays visible.
                        Dispatcher.Invoke(() =>
                        {
                            panelLoadingImage.Visibility  = Visibility.Collapsed;
                            panelMessage.Visibility       = Visibility.Visible;
                            btnGuardar.Visibility         = Visibility.Collapsed;
                            btnCancelar.Visibility        = Visibility.Collapsed;
                            btnFinalizar.Visibility       = Visibility.Visible;
                            State.Text = "Listo!";
                            imageMessageListo.Visibility = Visibility.Visible;
                            imageMessageAlto.Visibility  = Visibility.Collapsed;
                            Message.Text = "Datos exportados con éxito.";
                        });
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.Message, "-- Exception --"); }
            });
        }
    }
}
