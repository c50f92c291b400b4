/*
 * Drives the store home screen. On construction it loads the user's permission row for this module
 * and fills the category filter, which cascades into the subcategory filter, then starts the first
 * listing. A listing reads the search text and both filter selections, queries the repository off
 * the UI thread, and sets the visibility flags so that only one of the loading indicator, data
 * grid or message is shown. Each command either reloads directly or opens a modal store dialog
 * with the current user context and permissions, then reloads and clears the search once the
 * dialog closes. Panel heights are recomputed from the screen work area before every listing.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using SyteZo.Views.Store;
using LiveCharts;
using LiveCharts.Definitions.Charts;
using LiveCharts.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.ViewModel
{
    public class StoreHomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Module key passed with the user's PermissionId to look up this screen's permission row
        /// in LoadInitialData.
        /// </summary>
        private const int _moduleId = 7;
        private string _search;
        private Visibility _visibleLoading;
        private Visibility _visibleHome;
        private Visibility _visibleMessage;
        private Visibility _visibleMessageImageEmpty;
        private Visibility _visibleMessageImageError;
        private string _messageState;
        private string _messageTexte;
        private Visibility _MenuIngresosVisibility;
        private Visibility _MenuSalidaVisibility;
        /// <summary>
        /// Holds the rows of the last listing; it is replaced as a whole on every query and never
        /// edited in place.
        /// </summary>
        private ObservableCollection<StoreHomeModel> _registros;
        private ObservableCollection<StoreMaterialModel> _categorias;
        private StoreMaterialModel _selectedCategoria;
        private ObservableCollection<StoreMaterialModel> _SubCategorias;
        private StoreMaterialModel _SelectedSubCategoria;
        private Visibility _visibleDataGrid;
        private double _contenidoModuloHeight;
        private double _registrosDataGridHeight;
        private double _contenidoLateralHeight;
        private readonly MainViewModel _mainViewModel;
        private readonly IStoreHomeRepository myRepository;
        private readonly IStoreMaterialRepository myRepositoryMaterial;
        private readonly IPermissionRepository _permissionRepository;
        /// <summary>
        /// Starts as an empty PermissionModel and is replaced only when a permission row exists, so
        /// the listing query and every dialog always receive a non-null object.
        /// </summary>
        private PermissionModel _userPermissions;
        /// <summary>
        /// Setting the text does not query by itself; the listing reads it only when SearchCommand,
        /// UpdateCommand or a post-dialog reload runs.
        /// </summary>
        public string Search
        {
            get { return _search; }
            set
            {
                _search = value;
                OnPropertyChanged(nameof(Search));
            }
        }
        public Visibility VisibleLoading
        {
            get { return _visibleLoading; }
            set
            {
                _visibleLoading = value;
                OnPropertyChanged(nameof(VisibleLoading));
            }
        }
        public Visibility VisibleHome
        {
            get { return _visibleHome; }
            set
            {
                _visibleHome = value;
                OnPropertyChanged(nameof(VisibleHome));
            }
        }
        public Visibility VisibleMessage
        {
            get { return _visibleMessage; }
            set
            {
                _visibleMessage = value;
                OnPropertyChanged(nameof(VisibleMessage));
            }
        }
        public Visibility VisibleMessageImageEmpty
        {
            get { return _visibleMessageImageEmpty; }
            set
            {
                _visibleMessageImageEmpty = value;
                OnPropertyChanged(nameof(VisibleMessageImageEmpty));
            }
        }
        public Visibility VisibleMessageImageError
        {
            get { return _visibleMessageImageError; }
            set
            {
                _visibleMessageImageError = value;
                OnPropertyChanged(nameof(VisibleMessageImageError));
            }
        }
        public string MessageState
        {
            get { return _messageState; }
            set
            {
                _messageState = value;
                OnPropertyChanged(nameof(MessageState));
            }
        }
        public string MessageText
        {
            get { return _messageTexte; }
            set
            {
                _messageTexte = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }
        public Visibility MenuIngresosVisibility
        {
            get { return _MenuIngresosVisibility; }
            set
            {
                _MenuIngresosVisibility = value;
                OnPropertyChanged(nameof(MenuIngresosVisibility));
            }
        }
        public Visibility MenuSalidaVisibility
        {
            get { return _MenuSalidaVisibility; }
            set
            {
                _MenuSalidaVisibility = value;
                OnPropertyChanged(nameof(MenuSalidaVisibility));
            }
        }
        public ObservableCollection<StoreHomeModel> Registros
        {
            get { return _registros; }
            set
            {
                _registros = value;
                OnPropertyChanged(nameof(Registros));
            }
        }
        public ObservableCollection<StoreMaterialModel> Categorias
        {
            get { return _categorias; }
            set
            {
                _categorias = value;
                OnPropertyChanged(nameof(Categorias));
            }
        }
        public StoreMaterialModel SelectedCategoria
        {
            get { return _selectedCategoria; }
            set
            {
                _selectedCategoria = value;
                OnPropertyChanged(nameof(SelectedCategoria));
                LoadSubCategoriasComboBox();
            }
        }
        public ObservableCollection<StoreMaterialModel> SubCategorias
        {
            get { return _SubCategorias; }
            set
            {
                _SubCategorias = value;
                OnPropertyChanged(nameof(SubCategorias));
            }
        }
        public StoreMaterialModel SelectedSubCategoria
        {
            get { return _SelectedSubCategoria; }
            set
            {
                _SelectedSubCategoria = value;
                OnPropertyChanged(nameof(SelectedSubCategoria));
            }
        }
        public Visibility VisibleDataGrid
        {
            get { return _visibleDataGrid; }
            set
            {
                _visibleDataGrid = value;
                OnPropertyChanged(nameof(VisibleDataGrid));
            }
        }
        public double ContenidoModuloHeight
        {
            get { return _contenidoModuloHeight; }
            set
            {
                _contenidoModuloHeight = value;
                OnPropertyChanged(nameof(ContenidoModuloHeight));
            }
        }
        public double RegistrosDataGridHeight
        {
            get { return _registrosDataGridHeight; }
            set
            {
                _registrosDataGridHeight = value;
                OnPropertyChanged(nameof(RegistrosDataGridHeight));
            }
        }
        public double ContenidoLateralHeight
        {
            get { return _contenidoLateralHeight; }
            set
            {
                _contenidoLateralHeight = value;
                OnPropertyChanged(nameof(ContenidoLateralHeight));
            }
        }
        public ICommand UpdateCommand { get; }
        public ICommand SearchCommand { get; }
        public ICommand IngresoAddCommand { get; }
        public ICommand SalidaAddCommand { get; }
        public ICommand LiquidacionMaterialesCommand { get; }
        public ICommand MaterialesListCommand { get; }
        public ICommand IngresoListSerieImportCommand { get; }
        public ICommand VerTransaccionCommand { get; }
        public ICommand SeriesMaterialesCommand { get; }
        /// <summary>
        /// Repositories are created here rather than passed in. LoadInitialData must stay last,
        /// because it reads _mainViewModel and the repositories assigned above it.
        /// </summary>
        public StoreHomeViewModel(MainViewModel mainViewModel)
        {
            myRepository = new StoreHomeRepository();
            myRepositoryMaterial = new StoreMaterialRepository();
            _permissionRepository = new PermissionRepository();
            _userPermissions = new PermissionModel();

            _mainViewModel = mainViewModel;
            // Both reload commands call ListarPrimary directly, skipping Listar's delay; the async
            // lambda runs fire-and-forget inside Execute, and ListarPrimary catches exceptions
            // raised inside its try block.
            UpdateCommand = new ViewModelCommand(async _ => await ListarPrimary());
            SearchCommand = new ViewModelCommand(async _ => await ListarPrimary());
            IngresoAddCommand = new ViewModelCommand(c => OpenIngresoAddDialog());
            SalidaAddCommand = new ViewModelCommand(c => OpenSalidaAddDialog());
            LiquidacionMaterialesCommand = new ViewModelCommand(c => OpenLiquidacionMaterialesDialog());
            MaterialesListCommand = new ViewModelCommand(c => OpenMaterialListDialog());
            IngresoListSerieImportCommand = new ViewModelCommand(c => OpenIngresoListSerieImportDialog());
            VerTransaccionCommand = new ViewModelCommand(c => OpenVerTransaccionDialog());
            SeriesMaterialesCommand = new ViewModelCommand(c => OpenSeriesMaterialesDialog());
            LoadInitialData();
        }
        /// <summary>
        /// Reads the current user and project from the main view model on each call, so dialogs and
        /// queries see the context as it is at that moment, not as it was at construction.
        /// </summary>
        private MainModel GetParametros()
        {
            var parameters = new MainModel
            {
                UserId = _mainViewModel.CurrentUserAccount.UserId,
                PermissionId = _mainViewModel.CurrentUserAccount.PermissionId,
                AcnaId = _mainViewModel.CurrentUserAccount.EntornoAcna,
                ClienteId = _mainViewModel.CurrentUserAccount.EntornoCliente,
                AnioId = _mainViewModel.CurrentUserAccount.EntornoAnio,
                Anio = _mainViewModel.CurrentUserAccount.EntornoAnioNombre,
                ProyectoId = _mainViewModel.MainModel.ProyectoId, //This properties is used for manage the active full Project, that means that cross all perspectives.
            };
            return parameters;
        }
        private void PostDialogActions()
        {
            // Listar is not awaited and first waits 100 ms, so Search is cleared below before
            // ListarPrimary reads it, and the reload runs without the previous text filter.
            Listar();
            Search = String.Empty;
        }
        /// <summary>
        /// Each of the four view-state methods sets every visibility flag, so only one of the
        /// loading indicator, grid or message is shown; VisibleHome stays collapsed in all of them.
        /// </summary>
        private void SetLoadingView()
        {
            VisibleLoading = Visibility.Visible;
            VisibleHome = Visibility.Collapsed;
            VisibleMessage = Visibility.Collapsed;
            VisibleMessageImageEmpty = Visibility.Collapsed;
            VisibleMessageImageError = Visibility.Collapsed;

            VisibleDataGrid = Visibility.Collapsed;

            MessageState = string.Empty;
            MessageText = string.Empty;
        }
        private void SetDataView()
        {
            VisibleLoading = Visibility.Collapsed;
            VisibleHome = Visibility.Collapsed;
            VisibleMessage = Visibility.Collapsed;
            VisibleMessageImageEmpty = Visibility.Collapsed;
            VisibleMessageImageError = Visibility.Collapsed;

            VisibleDataGrid = Visibility.Visible;

            MessageState = string.Empty;
            MessageText = string.Empty;
        }
        /// <summary>
        /// Reached when the query returns null or zero rows.
        /// </summary>
        private void SetEmptyView()
        {
            VisibleLoading = Visibility.Collapsed;
            VisibleHome = Visibility.Collapsed;
            VisibleMessage = Visibility.Visible;
            VisibleMessageImageEmpty = Visibility.Visible;
            VisibleMessageImageError = Visibility.Collapsed;

            VisibleDataGrid = Visibility.Collapsed;

            MessageState = "Sin Datos!";
            MessageText = $"No se encontraron datos para mostrar.";
        }
        /// <summary>
        /// Reached when anything inside ListarPrimary's try block throws, including the repository
        /// call and the parameter building.
        /// </summary>
        private void SetErrorView()
        {
            VisibleLoading = Visibility.Collapsed;
            VisibleHome = Visibility.Collapsed;
            VisibleMessage = Visibility.Visible;
            VisibleMessageImageEmpty = Visibility.Collapsed;
            VisibleMessageImageError = Visibility.Visible;

            VisibleDataGrid = Visibility.Collapsed;

            MessageState = "Lo sentimos!";
            MessageText = $"*Ocurrió un error. Volver a intentar.";
        }
        private void LoadInitialData()
        {
            var permisos = _permissionRepository.GetByPermission(_moduleId, _mainViewModel.CurrentUserAccount.PermissionId);
            // Sin fila de permisos para el módulo, las acciones quedan ocultas.
            MenuIngresosVisibility = Visibility.Collapsed;
            MenuSalidaVisibility = Visibility.Collapsed;
            // Both menus follow the same PermissionRegistrar value. The comparison is an exact,
            // case-sensitive match against "Visible", and any other text hides them.
            if (permisos != null)
            {
                _userPermissions = permisos;
                MenuIngresosVisibility = _userPermissions.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;
                MenuSalidaVisibility = _userPermissions.PermissionRegistrar == "Visible" ? Visibility.Visible : Visibility.Collapsed;
            }
            LoadCategoriasComboBox();
            // Not awaited, so the constructor returns while the listing continues after its delay.
            Listar();
        }
        private void LoadCategoriasComboBox()
        {
            var items = myRepositoryMaterial.GetByCategorias();
            if (items != null)
            {
                var fullItems = items.ToList();
                fullItems.Insert(0, new StoreMaterialModel { CategoriaId = 0, Categoria = "Mostrar Todo" });
                Categorias = new ObservableCollection<StoreMaterialModel>(fullItems);
                SelectedCategoria = Categorias.FirstOrDefault();
            }
            else
            {
                Categorias = new ObservableCollection<StoreMaterialModel> { new StoreMaterialModel { CategoriaId = 0, Categoria = "Mostrar Todo" } };
                SelectedCategoria = Categorias.FirstOrDefault();
            }
        }
        private void LoadSubCategoriasComboBox()
        {
            // Runs from the SelectedCategoria setter and reads the new selection's CategoriaId
            // directly.
            Console.WriteLine("Cargando SubCategorías para la Categoría ID: " + SelectedCategoria.CategoriaId.ToString());

            // "Mostrar Todo" no consulta subcategorías: queda solo "Mostrar Todo", sin filtro de subcategoría.
            var items = SelectedCategoria.CategoriaId < 1 ? null : myRepositoryMaterial.GetBySubCategorias(SelectedCategoria.CategoriaId);

            if (items != null)
            {
                Console.WriteLine("SubCategorías encontradas: " + items.Count().ToString());
                var fullItems = items.ToList();
                fullItems.Insert(0, new StoreMaterialModel { SubCategoriaId = 0, SubCategoria = "Mostrar Todo" });
                SubCategorias = new ObservableCollection<StoreMaterialModel>(fullItems);
                SelectedSubCategoria = SubCategorias.FirstOrDefault();
            }
            else
            {
                SubCategorias = new ObservableCollection<StoreMaterialModel> { new StoreMaterialModel { SubCategoriaId = 0, SubCategoria = "Mostrar Todo" } };
                SelectedSubCategoria = SubCategorias.FirstOrDefault();
            }
        }
        /// <summary>
        /// Used by the initial load and after dialogs; the 100 ms delay hands control back to a
        /// caller that does not await before any query work starts.
        /// </summary>
        public async Task Listar()
        {
            await Task.Delay(100);
            await ListarPrimary();
        }
        public async Task ListarPrimary()
        {
            // Heights are recomputed on every listing, outside the try block, so a changed work
            // area takes effect on the next reload.
            UpdateSizeContent();
            try
            {
                SetLoadingView();
                // The repository query runs on a thread-pool thread and Registros is assigned
                // there; the choice of view state below happens after the await.
                await Task.Run(() =>
                {
                    var parameters = new StoreHomeModel
                    {
                        ProyectoId = GetParametros().ProyectoId, //This properties is used for manage the active full Project, that means that cross all perspectives.
                        ClienteId = GetParametros().ClienteId,
                        Search = Search?.Trim() ?? string.Empty,
                        CategoriaId = SelectedCategoria?.CategoriaId ?? 0,
                        SubCategoriaId = SelectedSubCategoria?.SubCategoriaId ?? 0
                    };

                    Registros = myRepository.GetByAll(parameters, _userPermissions);
                });
                // A null result and an empty collection both lead to the empty view.
                if (Registros != null && Registros.Any())
                {
                    SetDataView();
                }
                else
                {
                    SetEmptyView();
                }
            }
            catch (Exception ex)
            {
                // The exception is only written to the console; the user sees the generic message
                // set by SetErrorView.
                Console.WriteLine($"No se pudo listar los datos " + ex.Message);
                SetErrorView();
            }
        }
        private void OpenIngresoAddDialog()
        {
            // ShowDialog blocks until the window closes, and only then does PostDialogActions
            // reload the list and clear the search. Each dialog gets a fresh parameter set and the
            // current permissions, and the other dialog openers follow the same sequence.
            var window = new StoreFormRegisterMaterialIngresoView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenSalidaAddDialog()
        {
            var window = new StoreFormRegisterMaterialSalidaView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenLiquidacionMaterialesDialog()
        {
            var window = new StoreFormListLiquidacionMaterialesView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenMaterialListDialog()
        {
            var window = new StoreFormListMaterialesView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenIngresoListSerieImportDialog()
        {
            var window = new StoreFormListSerieImportView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenVerTransaccionDialog()
        {
            // GetParametros is evaluated twice here, once for the log line and once for the
            // window, and each call reads the current project.
            Console.WriteLine("Proyecto de transacción: " + GetParametros().ProyectoId.ToString());
            var window = new StoreFormListTransaccionView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        private void OpenSeriesMaterialesDialog()
        {
            var window = new StoreFormListSeriesView(GetParametros(), _userPermissions)
            {
                Topmost = false
            };
            window.ShowDialog();
            PostDialogActions();
        }
        /// <summary>
        /// Example: with a 1040 px work area, the fixed bands sum to 35 + 80 + 78 + 78 + 10 = 281.
        /// The module content then gets 759, the grid 659 and the side panel 759 + 78 + 78 = 915.
        /// </summary>
        public void UpdateSizeContent()
        {
            double promHeight = 35;
            double promHeight1 = 80;
            double promHeight2 = 78;
            double promHeight3 = 78;

            double pageMargin = 10;

            double otherHeight = promHeight + promHeight1 + promHeight2 + promHeight3 + pageMargin;

            var screenHeight = SystemParameters.WorkArea.Height;
            var contenidoModuloHeight = screenHeight - otherHeight;
            ContenidoModuloHeight = contenidoModuloHeight;
            RegistrosDataGridHeight = contenidoModuloHeight - 100;
            ContenidoLateralHeight = contenidoModuloHeight + promHeight2 + promHeight3;
        }
    }
}
