/*
 * Loads the signed-in user's account and a filtered list of home-configuration records, and
 * exposes both through change-notifying properties that a WPF view can bind to. The constructor
 * builds both repositories, wires UpdateCommand to ExecuteUpdateCommand, fills CurrentUserAccount
 * through LoadCurrentUserData and then runs one load at once. ExecuteUpdateCommand turns Search
 * and the two filter flags into a repository query. It then switches a set of string properties
 * holding WPF Visibility names between the loading, grid and empty-message states.
 * LoadCurrentUserData picks one of two user lookups by reading the principal's name as an integer
 * and comparing it with 2000.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.ViewModel
{
    public class ConfigurationHomeViewModel : ViewModelBase
    {
        #region Propiedades
        private LoginAccountModel _currentUserAccount;
        /// <summary>
        /// Each of these holds a WPF Visibility name, "Visible" or "Collapsed", and is exposed
        /// through a property of the same stem, so a bound panel can be shown or hidden from here.
        /// </summary>
        private string _visibleDatagrid;
        private string _visibleTxtRegistros;
        private string _visiblePanelInicio;
        private string _visiblePanelLoading;
        private string _visiblePanelMessage;
        private string _visibleImageEmpty;
        private string _visibleImageError;

        /// <summary>
        /// Filter flags read by ExecuteUpdateCommand; when both are set, the second one decides.
        /// </summary>
        private Boolean _filterEstadoActivo;
        private Boolean _filterEstadoDesactivado;
        private string _search;
        private string _totalRegistros;
        private string _stateMessage;
        private string _txtMessage;

        /// <summary>
        /// Created in the constructor and kept for the object's life. userRepository serves
        /// LoadCurrentUserData and myRepository serves ExecuteUpdateCommand.
        /// </summary>
        private ILoginRepository userRepository;
        private IConfigurationHomeRepository myRepository;

        /// <summary>
        /// Backing field for Listar. Each load replaces it as a whole rather than editing it in
        /// place.
        /// </summary>
        private ObservableCollection<ConfigurationHomeModel> _listar;
        public ConfigurationHomeViewModel()
        {
            userRepository = new LoginRepository();
            myRepository = new ConfigurationHomeRepository();

            // Must exist before LoadCurrentUserData runs, because that method writes into this
            // object's properties instead of assigning a new one.
            CurrentUserAccount = new LoginAccountModel();

            UpdateCommand = new ViewModelCommand(ExecuteUpdateCommand);

            LoadCurrentUserData();

            // Start-up layout with the welcome panel shown. The load that follows at once
            // collapses it again and picks the grid or the empty message.
            VisiblePanelInicio = "Visible";
            VisiblePanelLoading = "Collapsed";
            VisibleDatagrid = "Collapsed";
            VisibleTxtRegistros = "Collapsed";
            VisiblePanelMessage = "Visible";
            VisibleImageEmpty = "Collapsed";
            VisibleImageError = "Collapsed";

            // First load during construction. The command parameter is ignored, so null is passed.
            ExecuteUpdateCommand(null);
        }
        /// <summary>
        /// Every property in this region stores into its backing field and raises OnPropertyChanged
        /// with its own name, with no equality check, so assigning the same value again still
        /// notifies bound controls.
        /// </summary>
        public LoginAccountModel CurrentUserAccount
        {
            get { return _currentUserAccount; }
            set { _currentUserAccount = value; OnPropertyChanged(nameof(CurrentUserAccount)); }
        }
        public ObservableCollection<ConfigurationHomeModel> Listar
        {
            get { return _listar; }
            set { _listar = value; OnPropertyChanged(nameof(Listar)); }
        }
        public Boolean FilterEstadoActivo
        {
            get { return _filterEstadoActivo; }
            set { _filterEstadoActivo = value; OnPropertyChanged(nameof(FilterEstadoActivo)); }
        }
        public Boolean FilterEstadoDesactivado
        {
            get { return _filterEstadoDesactivado; }
            set { _filterEstadoDesactivado = value; OnPropertyChanged(nameof(FilterEstadoDesactivado)); }
        }
        public string Search
        {
            get { return _search; }
            set { _search = value; OnPropertyChanged(nameof(Search)); }
        }
        public string TotalRegistros
        {
            get { return _totalRegistros; }
            set { _totalRegistros = value; OnPropertyChanged(nameof(TotalRegistros)); }
        }
        public string StateMessage
        {
            get { return _stateMessage; }
            set { _stateMessage = value; OnPropertyChanged(nameof(StateMessage)); }
        }
        public string TxtMessage
        {
            get { return _txtMessage; }
            set { _txtMessage = value; OnPropertyChanged(nameof(TxtMessage)); }
        }
        public string VisibleDatagrid
        {
            get { return _visibleDatagrid; }
            set { _visibleDatagrid = value; OnPropertyChanged(nameof(VisibleDatagrid)); }
        }
        public string VisibleTxtRegistros
        {
            get { return _visibleTxtRegistros; }
            set { _visibleTxtRegistros = value; OnPropertyChanged(nameof(VisibleTxtRegistros)); }
        }
        public string VisiblePanelInicio
        {
            get { return _visiblePanelInicio; }
            set { _visiblePanelInicio = value; OnPropertyChanged(nameof(VisiblePanelInicio)); }
        }
        public string VisiblePanelLoading
        {
            get { return _visiblePanelLoading; }
            set { _visiblePanelLoading = value; OnPropertyChanged(nameof(VisiblePanelLoading)); }
        }
        public string VisiblePanelMessage
        {
            get { return _visiblePanelMessage; }
            set { _visiblePanelMessage = value; OnPropertyChanged(nameof(VisiblePanelMessage)); }
        }
        public string VisibleImageEmpty
        {
            get { return _visibleImageEmpty; }
            set { _visibleImageEmpty = value; OnPropertyChanged(nameof(VisibleImageEmpty)); }
        }
        public string VisibleImageError
        {
            get { return _visibleImageError; }
            set { _visibleImageError = value; OnPropertyChanged(nameof(VisibleImageError)); }
        }
        #endregion

        #region "Commands"
        /// <summary>
        /// Reloads the list with the current Search text and filter flags. It is created once in
        /// the constructor and never replaced.
        /// </summary>
        public ICommand UpdateCommand { get; }        
        #endregion

        #region Metodos Privados
        /// <summary>
        /// Runs synchronously on the calling thread. It first clears the list and shows only the
        /// loading panel, then queries, and ends with either the grid and its count or the empty
        /// message visible.
        /// </summary>
        private void ExecuteUpdateCommand(object obj)
        {
            // Clearing Listar first empties the bound grid, so rows from the previous load are not
            // shown while the query runs.
            Listar = null;
            VisiblePanelInicio = "Collapsed";
            VisiblePanelLoading = "Visible";
            VisibleDatagrid = "Collapsed";
            VisiblePanelMessage = "Collapsed";
            VisibleImageEmpty = "Collapsed";
            VisibleImageError = "Collapsed";
            VisibleTxtRegistros = "Collapsed";

            // "all" means no state filter. Example: FilterEstadoActivo true alone gives "1" and
            // FilterEstadoDesactivado true alone gives "0". Both true also gives "0", because that
            // check runs last.
            String _filter = "all";
            if (FilterEstadoActivo)
                _filter = "1";
            if (FilterEstadoDesactivado)
                _filter = "0";

            // Search is null until the view sets it and is passed as it is. The returned
            // collection replaces Listar and raises one change notification.
            Listar = myRepository.GetByAll(Search, _filter);
            if (Listar.Count > 0)
            {
                VisiblePanelLoading = "Collapsed";
                VisibleDatagrid = "Visible";
                VisibleTxtRegistros = "Visible";
                // With 12 rows this reads "12 - Registros Cargados".
                TotalRegistros = Listar.Count.ToString() + " - Registros Cargados";
            }
            else
            {
                // Zero rows leave the grid and the record counter collapsed, and show the empty
                // image with the fixed title and text below.
                VisiblePanelLoading = "Collapsed";
                VisiblePanelMessage = "Visible";
                VisibleImageEmpty = "Visible";
                StateMessage = "Sin Datos!";
                TxtMessage = "No se encontraron datos para mostrar.";
            }
        }

        /// <summary>
        /// Fills CurrentUserAccount from the name of Thread.CurrentPrincipal's identity, and a null
        /// or empty name marks the account as invalid. Otherwise the name is parsed as an integer.
        /// Above 2000 it is looked up with GetByUsername; at or below 2000 it goes to
        /// GetByUsernameEntorno, which also supplies the Entorno fields. Example: "2500" takes only
        /// the first path and "150" only the second.
        /// </summary>
        private void LoadCurrentUserData()
        {
            try
            {
                var user = Thread.CurrentPrincipal.Identity.Name;
                // Threshold that splits the two lookups; a name equal to it goes to the
                // environment lookup.
                Int32 CantidadOrigen = 2000; 

                if (user == null || user == String.Empty)
                {
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                }
                else
                {
                    // Each block parses the name on its own, so a name that is not a number, such
                    // as "abc", throws in both. Each catch logs to the console and writes the same
                    // invalid-user texts, and neither lookup runs.
                    try
                    {
                        // Name above the threshold: ordinary user lookup, which fills no Entorno
                        // fields.
                        if (Int32.Parse(user) > CantidadOrigen)
                        {
                            var result = userRepository.GetByUsername(Thread.CurrentPrincipal.Identity.Name);
                            if (result != null)
                            {
                                CurrentUserAccount.UserId = result.Id;
                                CurrentUserAccount.Username = result.Username;
                                CurrentUserAccount.DisplayName = result.Name + " " + result.Lastname;
                                CurrentUserAccount.PermissionId = result.PermissionId;
                                CurrentUserAccount.Permission = result.Permission;
                                CurrentUserAccount.ProfilePicture = null;
                            }
                            else
                            {
                                CurrentUserAccount.DisplayName = "Usuario no válido.";
                                CurrentUserAccount.Permission = "No autorizado.";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error al obtener usuario: " + e.Message);
                        CurrentUserAccount.DisplayName = "Usuario no válido.";
                        CurrentUserAccount.Permission = "No autorizado.";
                    }                    

                    try
                    {                        
                        // Name at or below the threshold: environment lookup, which alone fills
                        // the Entorno, year and client fields.
                        if (Int32.Parse(user) <= CantidadOrigen)
                        {
                            var results = userRepository.GetByUsernameEntorno(Thread.CurrentPrincipal.Identity.Name);
                            if (results != null)
                            {
                                CurrentUserAccount.UserId = results.Id;
                                CurrentUserAccount.Username = results.Username;
                                CurrentUserAccount.DisplayName = results.Name + " " + results.Lastname;
                                CurrentUserAccount.Permission = results.Permission;
                                CurrentUserAccount.PermissionId = results.PermissionId;
                                CurrentUserAccount.ProfilePicture = null;
                                CurrentUserAccount.EntornoAcna = results.EntornoId;
                                CurrentUserAccount.EntornoAnio = results.EntornoAnio;
                                CurrentUserAccount.EntornoAnioNombre = results.EntornoAnioNombre;
                                CurrentUserAccount.EntornoCliente = results.EntornoCliente;
                                CurrentUserAccount.EntornoClienteNombre = results.EntornoClienteNombre;
                              
                            }
                            else
                            {
                                CurrentUserAccount.DisplayName = "Usuario no válido.";
                                CurrentUserAccount.Permission = "No autorizado.";
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error al obtener usuario de entorno: " + e.Message);
                        CurrentUserAccount.DisplayName = "Usuario no válido.";
                        CurrentUserAccount.Permission = "No autorizado.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the two inner blocks, such as while reading the
                // principal's name, is only written to the console, and CurrentUserAccount keeps
                // whatever it already held.
                Console.WriteLine("ConfigurationHomeModelView: " + ex.Message);
            }
        }

        #endregion
    }
}
