/*
 * Imports a list of material serial numbers from an Excel sheet into a storage record (almacén)
 * for the current client and project. The user types an import name and picks category, then
 * subcategory, then material; each choice reloads the next combo from a repository, and
 * habilitarImport decides whether upload is allowed and copies the form values into
 * datosImportacion. Opening a workbook loads every sheet into result. The chosen sheet becomes
 * table, and LoadSheetPreviewAsync checks its SERIE and MARCA columns and fills the preview grid.
 * Saving runs on a background task that resolves the almacén and the import record, inserts each
 * non-empty serie not already registered, records a material entry with the count, exports
 * duplicates to a desktop workbook, and then UpdateResultUi shows the outcome held in StateAdd and
 * StateText.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using ClosedXML.Excel;
using ExcelDataReader;                    // Para leer Excel
using System.Collections.ObjectModel;

using SyteZo.Models;
using SyteZo.Repositories;
using System.Threading.Tasks;

namespace SyteZo.Views.Store
{
    public partial class StoreFormImportView : Window
    {
        // === Constantes para evitar "magic strings" ===
        private const string ColSerie = "SERIE";
        /// <summary>
        /// SERIE is the only required header: if it is missing, the preview stops with an error and
        /// Save stays hidden, while a missing MARCA only adds a warning and rows get a null Marca.
        /// </summary>
        private const string ColMarca = "MARCA";

        // === Campos generales ===
        private int IdUser, IdAcna, IdCliente, IdProyecto, IdModal;
        /// <summary>
        /// Set from ValidateAlmacen when a material is picked, and forced to true inside
        /// SaveImportAsync once an almacén id has been resolved, so later branches in that method
        /// read true.
        /// </summary>
        private bool ExisteAlmacen { get; set; }
        /// <summary>
        /// Written by the background save task and read by UpdateResultUi after the await; it
        /// becomes true only when the final ValidateIngreso call confirms the entry.
        /// </summary>
        private bool StateAdd { get; set; }
        /// <summary>
        /// Holds the failure text shown on the "Alto!" screen; the catch block appends to whatever
        /// an earlier step already wrote.
        /// </summary>
        private string StateText { get; set; }
        /// <summary>
        /// Kept as display text: the preview stores the row count with group separators, and the
        /// save replaces it with the repository count for the import code.
        /// </summary>
        private string totalRegistros = "0";
        /// <summary>
        /// Null or empty means "no warning"; LoadSheetPreviewAsync resets both column messages
        /// before each read so warnings from a previous sheet do not carry over.
        /// </summary>
        private string columnasVaciasOpcionales { get; set; }
        private string columnasVaciasRequeridas { get; set; }
        /// <summary>
        /// Set only when at least one serie was skipped because it already existed; shown as a
        /// second line on success.
        /// </summary>
        private string seriesRegistradasAnteriormente { get; set; }
        /// <summary>
        /// String permissions are compared against the literal "Visible" (see comboHoja_Change), so
        /// they hold visibility names rather than flags.
        /// </summary>
        private string PermissionRegistrar { get; set; }
        private string PermissionEditar { get; set; }
        private string PermissionEliminar { get; set; }

        // Repositorios
        private IStoreImportRepository myRepository;
        /// <summary>
        /// Replaced with a fresh instance in several handlers and in the constructor; the save task
        /// uses whichever instance is current.
        /// </summary>
        private IStoreMaterialRepository myRepositoryIngresoMaterial;

        // Colecciones
        private ObservableCollection<StoreImportModel> _listar = new ObservableCollection<StoreImportModel>();

        // Permisos
        private PermissionModel myPermission = new PermissionModel();

        // model principal
        private StoreImportModel datosImportacion = new StoreImportModel();

        // DataSet y Table para leer la Excel
        private DataSet result;
        /// <summary>
        /// result holds every sheet of the last workbook opened, in file order. table is the sheet
        /// picked in btnContinuar_Click, and SaveImportAsync reads it again row by row, so a
        /// preview must run before saving.
        /// </summary>
        private DataTable table;

        // Win32 - Mover la ventana
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int wMsg, int wParam, int lParam);

        // ================================
        //        CONSTRUCTOR
        // ================================
        public StoreFormImportView(MainModel parametro, PermissionModel _myPermission)
        {
                        
            // Must run before any named control below is touched, since the combos and panels are
            // created by it.
            InitializeComponent();

            // Creamos repositorios
            myRepository = new StoreImportRepository();
            myRepositoryIngresoMaterial = new StoreMaterialRepository();

            // These ids are reused to stamp each imported row, to filter materials, and to rebuild
            // the MainModel when the list view is reopened.
            IdUser = parametro.UserId;
            IdAcna = parametro.AcnaId;
            IdCliente = parametro.ClienteId;
            IdProyecto = parametro.ProyectoId;
            IdModal = parametro.Modal;

            // Each permission value is copied individually, so later changes to the caller's
            // object do not affect this window.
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

            // Cargar combo de categorías
            var categorias = myRepositoryIngresoMaterial.GetByCategorias();
            // With a null or empty result, the category combo keeps no items and the cascade can
            // never start.
            if (categorias != null && categorias.Any())
            {
                comboCategoria.ItemsSource = categorias;
                // No category is preselected, so subcategories load only after the user picks one.
                comboCategoria.SelectedIndex = -1;
            }

            // Hides every panel except the input one, so the window opens in its "fill the form"
            // state.
            InitializeVisibility();
        }

        // ============================================
        //  Ocultar/Mostrar Panels al inicio
        // ============================================
        private void InitializeVisibility()
        {
            panelContinuar.Visibility = Visibility.Collapsed;
            panelLoadingImage.Visibility = Visibility.Collapsed;
            panelLoadingText.Visibility = Visibility.Collapsed;
            btnGuardar.Visibility = Visibility.Collapsed;

            // The result panel and both result images stay hidden until UpdateResultUi picks which
            // one to show.
            panelMessage.Visibility = Visibility.Collapsed;
            imageMessageAlto.Visibility = Visibility.Collapsed;
            imageMessageListo.Visibility = Visibility.Collapsed;
        }

        // ================================
        //   Eventos de UI generales
        // ================================
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through the cancel handler, so the same Yes/No confirmation is asked;
            // the null sender and args are not used there.
            if (e.Key == Key.Escape)
                btnCancelar_Click(null, null);
        }

        private void pnlControlerBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var helper = new WindowInteropHelper(this);
            // Posting a non-client left-button-down with the caption hit-test makes Windows start
            // a normal window drag from this custom bar, as if it were the title bar.
            SendMessage(helper.Handle, Util.Util.WM_NCLBUTTONDOWN, Util.Util.HT_CAPTION, 0);
        }

        /// <summary>
        /// Para forzar la 1ra letra mayúscula en cada texto
        /// </summary>
        private string capitalizeText(string text)
        {
            // Null, empty or whitespace-only input yields an empty string instead of throwing on
            // the Split below.
            if (string.IsNullOrWhiteSpace(text))
                return string.Empty;

            // Splitting on single spaces creates empty pieces for repeated spaces; the Where drops
            // them, so "  hOLA   mundo " becomes "Hola Mundo" with single spacing.
            var words = text.Trim().Split(' ');
            var capitalizedWords = words
                .Where(w => w.Length > 0)
                .Select(w => char.ToUpper(w[0]) + w.Substring(1).ToLower());
            return string.Join(" ", capitalizedWords);
        }

        private void btnCancelar_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes continues; No leaves the window and any loaded data untouched.
            if (MessageBox.Show("¿Desea cancelar sin importar datos?",
                                "Confirmación",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            // The window closes first; its fields are still readable afterwards, so the new
            // MainModel below can use them.
            Close();
            // Modal is always set to 1 here, whatever value IdModal received in the constructor.
            MainModel parametro = new MainModel()
            {
                UserId = IdUser,
                AcnaId = IdAcna,
                ClienteId = IdCliente,
                ProyectoId = IdProyecto,
                Modal = 1
            };
            
            var form = new StoreFormListSerieImportView(parametro, myPermission);
            // Setting Topmost true and then false brings the list window to the front without
            // keeping it pinned above other windows.
            form.Topmost = true;
            form.Show();
            form.Topmost = false;
        }

        /// <summary>
        /// Same hand-off as cancel but with no confirmation; this button appears only after a save
        /// attempt has finished.
        /// </summary>
        private void btnFinalizar_Click(object sender, RoutedEventArgs e)
        {
            Close();                        
            MainModel parametro = new MainModel()
            {
                UserId = IdUser,
                AcnaId = IdAcna,
                ClienteId = IdCliente,
                ProyectoId = IdProyecto,
                Modal = 1
            };

            var form = new StoreFormListSerieImportView(parametro, myPermission);
            form.Topmost = true;
            form.Show();
            form.Topmost = false;
        }
               
        /// <summary>
        /// Typing the import name re-evaluates the gating, so the upload button tracks the field as
        /// it changes.
        /// </summary>
        private void txtImportacion_KeyUp(object sender, KeyEventArgs e) => habilitarImport();

        private void comboCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // Subcategory and material are cleared first, so a material from the previous category
            // cannot stay selected.
            ResetComboSubCategoriaMaterial();

            // Subcategories load only when the selected value parses as an int; otherwise the
            // subcategory combo stays empty.
            if (comboCategoria.SelectedIndex > -1 &&
                comboCategoria.SelectedValue != null &&
                int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId))
            {
                myRepositoryIngresoMaterial = new StoreMaterialRepository();
                var subcategorias = myRepositoryIngresoMaterial.GetBySubCategorias(categoriaId);
                if (subcategorias != null && subcategorias.Any())
                {
                    comboSubCategoria.ItemsSource = subcategorias;
                    comboSubCategoria.SelectedIndex = -1;
                }
            }
            // Re-gates upload, which is now disabled because the material selection was just
            // cleared.
            habilitarImport();

            btnGuardar.Visibility = Visibility.Collapsed;
        }

        private void comboSubCategoria_Change(object sender, SelectionChangedEventArgs e)
        {
            // ItemsSource is released before Items.Clear, because WPF throws if Items is modified
            // while an ItemsSource is bound.
            comboMaterial.ItemsSource = null;
            comboMaterial.Items.Clear();
            comboMaterial.SelectedIndex = -1;

            // Cargar Materiales 
            if (comboSubCategoria.SelectedIndex > -1 &&
                comboSubCategoria.SelectedValue != null &&
                int.TryParse(comboCategoria.SelectedValue.ToString(), out int categoriaId) &&
                int.TryParse(comboSubCategoria.SelectedValue.ToString(), out int subcategoriId))
            {
                // Materials are filtered by client and project as well as by category pair, so the
                // list is specific to this project.
                var storeMaterial = new StoreMaterialModel
                {
                    ClienteId = IdCliente,
                    ProyectoId = IdProyecto,
                    CategoriaId = categoriaId,
                    SubCategoriaId = subcategoriId
                };

                // Materials come from the import repository, not from the material repository used
                // for categories.
                var materiales = myRepository.GetByMaterial(storeMaterial);
                if (materiales != null && materiales.Any())
                    comboMaterial.ItemsSource = materiales;
            }
            habilitarImport();
            btnGuardar.Visibility = Visibility.Collapsed;
        }

        private void comboMaterial_change(object sender, SelectionChangedEventArgs e)
        {
            // Runs only when a material is actually selected; clearing the combo just re-gates
            // below.
            if (comboMaterial.SelectedIndex > -1)
            {
                myRepositoryIngresoMaterial = new StoreMaterialRepository();
                int materialId = (int)comboMaterial.SelectedValue;
                // If an almacén already exists for this project and material, the code box is
                // hidden. Otherwise it is shown and becomes mandatory for both habilitarImport and
                // ValidateBeforeSave.
                bool existe = myRepositoryIngresoMaterial.ValidateAlmacen(IdProyecto, materialId);
                txtCodigo.Visibility = existe ? Visibility.Collapsed : Visibility.Visible;
                ExisteAlmacen = existe;
            }
            // Called after the code box visibility is updated, because the gating reads that
            // visibility.
            habilitarImport();
        }

        private void comboHoja_Change(object sender, SelectionChangedEventArgs e)
        {
            btnContinuar.Visibility = Visibility.Collapsed;
            // Continue appears only when a file path is set, a sheet is chosen, and the register
            // permission equals "Visible".
            if (txtRutaArchivo.Text != "" && comboHoja.SelectedIndex >= 0)
            {
                btnContinuar.Visibility = myPermission.PermissionRegistrar == "Visible"
                                            ? Visibility.Visible
                                            : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Used on every category change so both dependent combos restart empty with nothing
        /// selected.
        /// </summary>
        private void ResetComboSubCategoriaMaterial()
        {
            comboSubCategoria.SelectedIndex = -1;
            comboSubCategoria.ItemsSource = null;
            comboSubCategoria.Items.Clear();

            comboMaterial.ItemsSource = null;
            comboMaterial.Items.Clear();
            comboMaterial.SelectedIndex = -1;
        }

        public void habilitarImport()
        {
            // cond is true when anything required is missing. Example: name "Lote 1", material id
            // 5 and a hidden code box give cond false, so upload is enabled; material id 0 or a
            // visible empty code box give cond true.
            bool cond = string.IsNullOrWhiteSpace(txtImportacion.Text) ||
                        comboMaterial.SelectedValue == null ||
                        !int.TryParse(comboMaterial.SelectedValue.ToString(), out int mid) ||
                        mid <= 0 ||
                        (txtCodigo.Visibility == Visibility.Visible && string.IsNullOrWhiteSpace(txtCodigo.Text));

            // Save is hidden on every re-evaluation, so any form edit after a preview forces a new
            // preview before saving.
            btnGuardar.Visibility = Visibility.Collapsed;

            if (cond)
            {
                btnUpload.IsEnabled = false;
                // Only the disable path touches the sheet combo; OpenFileDialog_Click enables it
                // after it lists the sheets.
                comboHoja.IsEnabled = false;
            }
            else
            {
                btnUpload.IsEnabled = true;

                // Snapshot of the form into the shared model that SaveImportAsync sends to the
                // repositories, so a save uses the values from the last passing evaluation.
                datosImportacion.ClienteId = IdCliente;
                datosImportacion.ProyectoId = IdProyecto;
                datosImportacion.Nombre = txtImportacion.Text.Trim();
                datosImportacion.CodigoMaterial = txtCodigo.Text.Trim();
                // The (int) cast unboxes SelectedValue, which relies on the material combo's
                // selected value being an int.
                datosImportacion.MaterialId = (comboMaterial.SelectedIndex > -1)
                                                ? (int)comboMaterial.SelectedValue
                                                : -1;
            }
        }

        // ====================================================
        //  Subir Archivo Excel 
        // ====================================================
        private void OpenFileDialog_Click(object sender, RoutedEventArgs e)
        {
            // The filter limits the dialog to legacy and Open XML workbooks, including
            // macro-enabled ones.
            var dialog = new OpenFileDialog { Filter = "Excel Files|*.xls;*.xlsx;*.xlsm" };
            try
            {
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    string filePath = dialog.FileName;
                    string extension = Path.GetExtension(filePath).ToLowerInvariant();
                    // A file picked with any other extension is ignored silently, leaving the
                    // previous path and sheets as they were.
                    if (extension != ".xls" && extension != ".xlsx" && extension != ".xlsm")
                        return; 

                    if (!File.Exists(filePath))
                    {
                        MessageBox.Show("Archivo no existe o está dañado.");
                        return;
                    }

                    // The path is shown before reading, so it stays filled even if the read below
                    // throws.
                    txtRutaArchivo.Text = filePath;

                    // Lectura con ExcelDataReader
                    using (var stream = File.Open(filePath, FileMode.Open, FileAccess.Read))
                    using (var reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        // UseHeaderRow turns the first sheet row into column names, which is what
                        // the SERIE and MARCA lookups match against; the whole workbook is loaded
                        // into memory.
                        result = reader.AsDataSet(new ExcelDataSetConfiguration
                        {
                            ConfigureDataTable = _ => new ExcelDataTableConfiguration { UseHeaderRow = true }
                        });

                        // The sheet list is rebuilt in result.Tables order, so a combo index maps
                        // directly to result.Tables[index] in btnContinuar_Click.
                        comboHoja.Items.Clear();
                        comboHoja.SelectedIndex = -1;

                        if (result.Tables.Count > 0)
                        {
                            foreach (DataTable t in result.Tables)
                                comboHoja.Items.Add(t.TableName);

                            comboHoja.IsEnabled = true;
                        }
                        else
                        {
                            MessageBox.Show("No se encontró ninguna hoja en el archivo Excel seleccionado.");
                        }
                    }
                }
                else
                {
                    // A cancelled dialog clears the path and sheet list; result still holds the
                    // previous workbook, but no sheet can be chosen.
                    txtRutaArchivo.Text = string.Empty;
                    comboHoja.Items.Clear();
                    comboHoja.IsEnabled = false;
                    comboHoja.SelectedIndex = -1;
                }
            }
            catch (Exception ex)
            {
                // Read errors such as a locked or corrupt file surface here; the path may already
                // be filled from above.
                MessageBox.Show("Se ha producido un error al procesar el archivo:\n" + ex.Message,
                                "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// async void is the required shape for a WPF click handler that awaits.
        /// </summary>
        private async void btnContinuar_Click(object sender, RoutedEventArgs e)
        {
            if (result == null)
            {
                MessageBox.Show("Primero debe cargar un archivo Excel.");
                return;
            }

            // Guards the index used on result.Tables below; -1 would throw.
            if (comboHoja.SelectedIndex < 0)
            {
                MessageBox.Show("Debe seleccionar una hoja del archivo Excel.");
                return;
            }

            // Mostrar mensaje de carga
            btnContinuar.Visibility = Visibility.Collapsed;
            // The input panel is hidden while reading and only the loading text shows.
            panelInput.Visibility = Visibility.Collapsed;
            panelLoadingText.Visibility = Visibility.Visible;

            // Cargar la tabla
            table = result.Tables[comboHoja.SelectedIndex];

            // After this returns, either Save or the missing-column message is visible.
            await LoadSheetPreviewAsync();
        }

        /// <summary>
        /// Lee la hoja, valida columnas requeridas/opcionales y llena _listar
        /// para mostrarlos en vista previa.
        /// </summary>
        private async Task LoadSheetPreviewAsync()
        {
            // Reset
            columnasVaciasRequeridas = null;
            // Both messages and the count are reset before each read so results from a previous
            // sheet do not linger.
            columnasVaciasOpcionales = null;
            totalRegistros = "0";
            // Cleared on the UI thread before the background read starts.
            _listar.Clear();

            // Rows are read off the UI thread to keep the window responsive; results are passed
            // back through fields that are read after the await.
            await Task.Run(() =>
            {
                // Listas internas
                var columnasVaciasRequerid = new List<string>();
                // Missing optional columns are only reported after all rows are read; missing
                // required ones stop the read at once.
                var columnasVaciasOpcional = new List<string>();

                // Revisar si existen las columnas requeridas
                if (!table.Columns.Contains(ColSerie)) columnasVaciasRequerid.Add(ColSerie);
                if (!table.Columns.Contains(ColMarca)) columnasVaciasOpcional.Add(ColMarca);

                if (columnasVaciasRequerid.Count > 0)
                {
                    // The return leaves only this lambda: the code after the await still runs,
                    // shows this message and leaves Save hidden.
                    columnasVaciasRequeridas =
                        $"[*] No se encontró la(s) columna(s) requerida(s): {string.Join(", ", columnasVaciasRequerid)}";
                    return; // Salir antes de procesar la hoja
                }
                else
                {
                    // fila is a zero-based row index and counts every row, including rows with an
                    // empty SERIE. The preview total can therefore be higher than the number later
                    // saved, because the save skips empty series.
                    int fila = 0;
                    foreach (DataRow row in table.Rows)
                    {
                        // A DBNull cell gives an empty string through ToString, so blank cells
                        // appear as empty series rather than nulls.
                        var line = new StoreImportModel()
                        {
                            Serie = table.Columns.Contains(ColSerie) ? row[ColSerie]?.ToString()?.Trim() : string.Empty,
                            Marca = table.Columns.Contains(ColMarca) ? row[ColMarca]?.ToString()?.Trim() : null,
                            Fila = fila++
                        };
                        _listar.Add(line);
                    }

                    // "#,0" adds group separators, so 1234 rows show as "1,234", or with the
                    // current culture's separator.
                    totalRegistros = fila.ToString("#,0");

                    if (columnasVaciasOpcional.Count > 0)
                        columnasVaciasOpcionales = $"[*] No se encontró la(s) columna(s) opcionales(s): {string.Join(", ", columnasVaciasOpcional)}";
                }
            });

            // -- Fin de carga --
            panelLoadingText.Visibility = Visibility.Collapsed;
            // Loading text gives way to the preview panel; the bar is set straight to 100 because
            // no incremental progress is reported.
            panelContinuar.Visibility = Visibility.Visible;
            txtTotalImport.Text = totalRegistros;
            // Vista previa: se enlaza al terminar la lectura, ya en el hilo de la interfaz.
            registrosDataGrid.ItemsSource = _listar;
            ProgressBarTotal.Value = 100;

            // Mensajes en UI
            if (!string.IsNullOrEmpty(columnasVaciasRequeridas))
            {
                columnasRequeridasFaltantes.Visibility = Visibility.Visible;
                columnasRequeridasFaltantes.Text = columnasVaciasRequeridas;
            }

            // Save becomes visible only when the required column was found; Continue is hidden so
            // the same sheet is not re-read by mistake.
            if (string.IsNullOrEmpty(columnasVaciasRequeridas))
            {
                btnContinuar.Visibility = Visibility.Collapsed;
                btnGuardar.Visibility = Visibility.Visible;
            }

            // Optional warnings are shown alongside a successful preview and do not block saving.
            if (!string.IsNullOrEmpty(columnasVaciasOpcionales))
            {
                columnasOpcionalesFaltantes.Visibility = Visibility.Visible;
                columnasOpcionalesFaltantes.Text = columnasVaciasOpcionales;
            }
        }

        // ====================================================
        //     Guardar Importación
        // ====================================================
        private void btnGuardar_Click(object sender, RoutedEventArgs e)
        {
            // The form is re-checked at click time, since fields may have changed after the
            // preview was shown.
            if (!ValidateBeforeSave()) return;

            PrepareUiForSave();
            // SaveImportAsync is async void, so this handler returns at once while the save keeps
            // running; it reports back only through UpdateResultUi.
            SaveImportAsync();
        }

        private bool ValidateBeforeSave()
        {
            // Checks run in form order and stop at the first failure, so only one message is shown
            // per click.
            if (string.IsNullOrWhiteSpace(txtImportacion.Text))
            {
                MessageBox.Show("Campo de Importación está vacío");
                return false;
            }
            if (comboMaterial.SelectedIndex < 0)
            {
                MessageBox.Show("Campo de Material está vacío");
                return false;
            }
            // The code is required only while its box is visible, meaning no almacén existed when
            // the material was picked.
            if (txtCodigo.Visibility == Visibility.Visible && string.IsNullOrWhiteSpace(txtCodigo.Text))
            {
                MessageBox.Show("Campo de Código está vacío");
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtRutaArchivo.Text))
            {
                MessageBox.Show("Campo de Ruta De Archivo está vacío");
                return false;
            }

            // Validar hoja
            if (comboHoja.SelectedIndex < 0)
            {
                MessageBox.Show("Debe seleccionar una hoja del archivo Excel.");
                return false;
            }
            return true;
        }

        private void PrepareUiForSave()
        {
            // Hides the inputs, preview and action buttons and shows the loading image until
            // UpdateResultUi takes over.
            btnCancelar.Visibility = Visibility.Collapsed;
            panelContinuar.Visibility = Visibility.Collapsed;
            panelInput.Visibility = Visibility.Collapsed;
            panelLoadingImage.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;
        }

        // ==============================================
        //  Guarda la Importación y luego su detalle
        // ==============================================
        private async void SaveImportAsync()
        {
            // Reset de variables
            StateAdd = false;
            StateText = string.Empty;
            seriesRegistradasAnteriormente = string.Empty;
            totalRegistros = "0";
            // Collects series that already exist so they can be reported and exported after all
            // rows are processed.
            var serieDuplicada = new List<(string serie, string marca)>();

            // Se ejecuta en background
            await Task.Run(() =>
            {
                try
                {
                    // A fresh repository instance is used for the whole save.
                    myRepository = new StoreImportRepository();

                    // Generar un código random
                    datosImportacion.Codigo = new Random().Next(10, 1000001).ToString();
                    // The Codigo assigned on the line above is a random number from 10 to
                    // 1,000,000 (Next's upper bound is exclusive); GetCountByCodigo later counts
                    // records by it.
                    datosImportacion.Compra = "Cliente";

                    // Lookup, create if absent, then look up again: any id of zero or less after
                    // the second lookup aborts the save.
                    int getId = myRepository.GetValidateAlmacen(datosImportacion);
                    if (getId <= 0)
                    {
                        // No existe, agregar
                        myRepository.AddAlmacen(datosImportacion);
                        getId = myRepository.GetValidateAlmacen(datosImportacion);
                        if (getId <= 0)
                        {
                            StateText = "Error: No existe un almacén para este material.";
                            StateAdd = false;
                            return;
                        }
                    }
                    // From here on, every import and detail row is tied to this almacén id.
                    datosImportacion.AlmacenId = getId;
                    // El almacén ya existe (hallado o recién creado): no se vuelve a crear abajo.
                    ExisteAlmacen = true;

                    // An import with the same name for this almacén aborts the save before
                    // anything else is written.
                    bool existeImport = myRepository.ValidateImportacion(datosImportacion);
                    if (!existeImport)
                        myRepository.AddImportacion(datosImportacion);
                    else
                    {
                        StateText = "Error: Ya existe una importación con el mismo nombre para este almacén del material .";
                        StateAdd = false;
                        return;
                    }

                    // Obtener la importación para su Id
                    var getImportId = myRepository.GetByImportacion(datosImportacion);
                    // The import is re-read to obtain its generated Id; a missing record, empty
                    // name or code, or a non-positive Id aborts, leaving the already-added import
                    // record in place.
                    if (getImportId == null
                        || string.IsNullOrEmpty(getImportId.Nombre)
                        || string.IsNullOrEmpty(getImportId.Codigo)
                        || getImportId.Id <= 0)
                    {
                        StateText = "Error: No se encontró la importación después de agregarla o contiene valores inválidos.";
                        StateAdd = false;
                        return;
                    }
                    datosImportacion.Id = getImportId.Id;

                    // Recorrer la DataTable y agregar cada fila
                    foreach (DataRow row in table.Rows)
                    {
                        // Same extraction as the preview, so the save follows the same column
                        // rules; table here is the field set in btnContinuar_Click.
                        string serie = table.Columns.Contains(ColSerie) ? row[ColSerie]?.ToString()?.Trim() : string.Empty;
                        string marca = table.Columns.Contains(ColMarca) ? row[ColMarca]?.ToString()?.Trim() : null;

                        // Si la serie está vacía, la omitimos
                        if (string.IsNullOrEmpty(serie))
                            continue;

                        // Each detail row carries the import Id and material, so rows are grouped
                        // under this import.
                        var lineImportacion = new StoreImportModel()
                        {
                            ClienteId = IdCliente,
                            ProyectoId = IdProyecto,
                            ImportId = datosImportacion.Id,
                            MaterialId = datosImportacion.MaterialId,
                            Serie = serie,
                            Marca = marca
                        };

                        // Existing series are not inserted; they are kept, with their marca, for
                        // the report and the duplicate workbook.
                        bool exist = myRepository.ExisteSerieMaterial(lineImportacion);
                        if (!exist)
                            myRepository.Add(lineImportacion);
                        else
                            serieDuplicada.Add((serie, marca));
                    }

                    // The flag text is set whenever any row was skipped; the actual list goes to
                    // the exported file.
                    if (serieDuplicada.Count > 0)
                        seriesRegistradasAnteriormente = "[*] Se encontraron series ya existentes. Revise archivo excel generado.";

                    // Contar total de registros
                    int count = myRepository.GetCountByCodigo(datosImportacion.Codigo);
                    // The total shown is the repository count for this import code, not the loop
                    // counter, and it becomes the entry quantity below.
                    totalRegistros = count.ToString();

                    // Guardar el ingreso de material
                    var obj = new StoreMaterialModel()
                    {
                        TransaccionId = new Random().Next(10, 10000001),
                        UsuarioId = IdUser,
                        ClienteId = IdCliente,
                        ProyectoId = IdProyecto,
                        MaterialId = datosImportacion.MaterialId
                    };

                    // ExisteAlmacen ya es true desde arriba: no se crea una segunda fila de almacén.
                    if (!ExisteAlmacen && string.IsNullOrEmpty(datosImportacion.CodigoMaterial))
                    {
                        StateText = "Ingrese un Código De Material válido.";
                        StateAdd = false;
                        return;
                    }

                    if (!ExisteAlmacen && !string.IsNullOrEmpty(datosImportacion.CodigoMaterial))
                    {
                        obj.CodigoMaterial = datosImportacion.CodigoMaterial;
                        myRepositoryIngresoMaterial.AddAlmacen(obj);
                    }

                    // The almacén id for the entry comes from the material repository; if
                    // ValidateAlmacen is false, AlmacenId keeps the new model's initial value and
                    // the check below decides whether to continue.
                    bool existeMaterial = myRepositoryIngresoMaterial.ValidateAlmacen(IdProyecto, obj.MaterialId);
                    if (existeMaterial)
                        obj.AlmacenId = myRepositoryIngresoMaterial.GetAlmacen(obj);

                    if (obj.AlmacenId <= 0)
                    {
                        StateText = "Almacén no válido.";
                        StateAdd = false;
                        return;
                    }

                    // The entry quantity equals the count read back for this import code.
                    obj.Cantidad = count;
                    obj.Observacion = "Importación de series de material.";
                    myRepositoryIngresoMaterial.AddIngreso(obj);

                    // Registrando series duplicadas en excel
                    if (serieDuplicada.Any())
                    {
                        // Runs on the background thread, so the workbook is written and its
                        // message box is shown from there, before the result screen appears.
                        ExportarFallidosAExcel(serieDuplicada);
                    }

                    // Confirmar registro
                    if (myRepositoryIngresoMaterial.ValidateIngreso(obj))
                        StateAdd = true;
                }
                catch (Exception ex)
                {
                    // Any earlier StateText is kept in front of the exception message, and
                    // StateAdd stays false.
                    StateText = StateText + "Error: " + ex.Message;
                    StateAdd = false;
                    return;
                }
            });

            // AL TERMINAR => actualizar la UI
            UpdateResultUi();
        }

        /// <summary>
        /// Runs on the UI thread after the await, reading the state fields the background task left
        /// behind.
        /// </summary>
        private void UpdateResultUi()
        {
            panelContinuar.Visibility = Visibility.Collapsed;
            panelLoadingImage.Visibility = Visibility.Collapsed;
            panelMessage.Visibility = Visibility.Visible;
            btnGuardar.Visibility = Visibility.Collapsed;
            btnCancelar.Visibility = Visibility.Collapsed;
            // Only Finalizar remains, so the user leaves through the hand-off to the list view.
            btnFinalizar.Visibility = Visibility.Visible;

            // StateAdd is true only when the final ingreso validation passed; every early return
            // or exception leaves it false.
            if (StateAdd)
            {
                State.Text = "Listo!";
                imageMessageListo.Visibility = Visibility.Visible;
                imageMessageAlto.Visibility = Visibility.Collapsed;
                Message.Text = "Series importadas con éxito. Total registrado: " + totalRegistros;
                // The second line is empty when there were no duplicates.
                Message2.Text = string.IsNullOrEmpty(seriesRegistradasAnteriormente)
                                ? string.Empty
                                : seriesRegistradasAnteriormente;
            }
            else
            {
                State.Text = "Alto!";
                imageMessageAlto.Visibility = Visibility.Visible;
                imageMessageListo.Visibility = Visibility.Collapsed;
                Message.Text = StateText;
                // On failure only the error text is shown; the duplicate note is hidden.
                Message2.Visibility = Visibility.Collapsed;
            }
        }

        // ==============================================
        //      Exportar a Excel - Registros Duplicados
        // ==============================================
        private void ExportarFallidosAExcel(List<(string serie, string marca)> fallidos)
        {
            // Disposed by the using block once the file is saved and the message is closed.
            using (var workbook = new XLWorkbook())
            {
                // This local DataTable shadows the field table, so the imported sheet is left
                // untouched.
                var table = new DataTable();
                table.Columns.Add("Serie", typeof(string));
                table.Columns.Add("Marca", typeof(string));

                foreach (var f in fallidos)
                    table.Rows.Add(f.serie, f.marca);

                var worksheet = workbook.Worksheets.Add("Duplicados");
                // InsertTable writes a header row, then one row per failed serie, starting at A1.
                worksheet.Cell(1, 1).InsertTable(table);

                // Limpia el Table
                var ixlTable = worksheet.Tables.FirstOrDefault();
                // Only the Excel table object is removed; the header and values stay in the cells
                // as plain data.
                if (ixlTable != null)
                    worksheet.Tables.Remove(ixlTable.Name);

                worksheet.Columns().AdjustToContents();

                // The file name is fixed, so each export overwrites the previous one on the
                // desktop.
                string filePath = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                    "SeriesDuplicadas.xlsx"
                );
                workbook.SaveAs(filePath);

                // The count reported is the number of skipped rows, repeats included.
                MessageBox.Show(
                    $"Se detectaron {fallidos.Count} registros duplicados.\n\n" +
                    $"Se ha generado un archivo Excel en el escritorio con los detalles de los registros duplicados:\n{filePath}",
                    "Registros Duplicados",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
            }
        }
        /// <summary>
        /// Editing the code re-gates upload, since a visible empty code box blocks it.
        /// </summary>
        private void txtCodigo_KeyUp(object sender, KeyEventArgs e) => habilitarImport();
    }
}
