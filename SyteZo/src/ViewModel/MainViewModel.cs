/*
 * Drives the main shell of a WPF app. It works out who is signed in from the thread's current
 * principal and fills a LoginAccountModel through the login repository. It then decides which
 * store-project submenus to show by asking the main repository whether the account's environment
 * client has projects 1 to 4. Navigation commands swap CurrentChildView and set the header Caption
 * and Icon; the four store commands first copy the chosen project into the shared MainModel and
 * then hand this instance to the store view model. The environment command re-authenticates with a
 * typed environment code, replaces the thread principal with it, and reruns user loading and menu
 * setup in that order.
 */
using FontAwesome.Sharp;
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Net;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.ViewModel
{
    /// <summary>
    /// Every bound property stores the value and then raises OnPropertyChanged with its own name.
    /// No setter compares the old and new values, so assigning an equal value still notifies the
    /// view.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        // Propiedades de Visibilidad
        public Visibility VisibleSubmenuStore
        {
            get => _visibleSubmenuStore;
            set
            {
                _visibleSubmenuStore = value;
                OnPropertyChanged(nameof(VisibleSubmenuStore));
            }
        }

        public Visibility VisibleSubmenuStoreReemplazo
        {
            get => _visibleSubmenuStoreReemplazo;
            set
            {
                _visibleSubmenuStoreReemplazo = value;
                OnPropertyChanged(nameof(VisibleSubmenuStoreReemplazo));
            }
        }

        public Visibility VisibleSubmenuStoreConcentrado
        {
            get => _visibleSubmenuStoreConcentrado;
            set
            {
                _visibleSubmenuStoreConcentrado = value;
                OnPropertyChanged(nameof(VisibleSubmenuStoreConcentrado));
            }
        }

        public Visibility VisibleSubmenuStoreChosica
        {
            get => _visibleSubmenuStoreChosica;
            set
            {
                _visibleSubmenuStoreChosica = value;
                OnPropertyChanged(nameof(VisibleSubmenuStoreChosica));
            }
        }

        public Visibility VisibleSubmenuStoreCañete
        {
            get => _visibleSubmenuStoreCañete;
            set
            {
                _visibleSubmenuStoreCañete = value;
                OnPropertyChanged(nameof(VisibleSubmenuStoreCañete));
            }
        }

        /// <summary>
        /// These backing fields start at default(Visibility), which is Visible. The constructor's
        /// init pass sets all of them: the four project fields from repository lookups, and the
        /// store field through the dashboard command, which collapses it.
        /// </summary>
        private Visibility _visibleSubmenuStore;
        private Visibility _visibleSubmenuStoreReemplazo;
        private Visibility _visibleSubmenuStoreConcentrado;
        private Visibility _visibleSubmenuStoreChosica;
        private Visibility _visibleSubmenuStoreCañete;

        /// <summary>
        /// Shared with StoreHomeViewModel through the reference to this instance. The store
        /// commands overwrite Proyecto and ProyectoId on this same object rather than assigning a
        /// new MainModel.
        /// </summary>
        public MainModel MainModel
        {
            get
            {
                return _mainModel;
            }
            set
            {
                _mainModel = value;
                OnPropertyChanged(nameof(MainModel));
            }
        }

        // Propiedad de Cuenta de Usuario
        private LoginAccountModel _currentUserAccount;
        /// <summary>
        /// Created empty in the constructor and then changed in place by LoadCurrentUserData. The
        /// setter's notification fires only when the whole object is replaced, not when its members
        /// are assigned here.
        /// </summary>
        public LoginAccountModel CurrentUserAccount
        {
            get
            {
                return _currentUserAccount;
            }
            set
            {
                _currentUserAccount = value;
                OnPropertyChanged(nameof(CurrentUserAccount));
            }
        }

        // Propiedad de Vista Actual
        private ViewModelBase _currentChildView;
        /// <summary>
        /// Holds the view model for the content area. Each navigation creates a fresh instance, so
        /// a child's state is not kept between visits.
        /// </summary>
        public ViewModelBase CurrentChildView
        {
            get
            {
                return _currentChildView;
            }
            set
            {
                _currentChildView = value;
                OnPropertyChanged(nameof(CurrentChildView));
            }
        }

        // Propiedad de entorno/permiso
        private string _entornoPermiso;
        /// <summary>
        /// Bound to the environment code the user types. ExecuteEntornoCommand uses it as both the
        /// credential user name and the new principal's identity name, and CanExecuteEntornoCommand
        /// uses it to enable or disable EntornoCommand.
        /// </summary>
        public string EntornoPermiso
        {
            get
            {
                return _entornoPermiso;
            }
            set
            {
                _entornoPermiso = value;
                OnPropertyChanged(nameof(EntornoPermiso));
            }
        }

        // Datos del inicio de sesión (ACNA).
        private Int32 _acnaAcna;

        /// <summary>
        /// Set only after a successful environment change, from the reloaded account. Until then
        /// these three stay at their defaults: 0 for this one and null for the two strings.
        /// </summary>
        public Int32 AcnaAcna
        {
            get
            {
                return _acnaAcna;
            }
            set
            {
                _acnaAcna = value;
                OnPropertyChanged(nameof(AcnaAcna));
            }
        }

        private String _acnaAnio;

        public String AcnaAnio
        {
            get
            {
                return _acnaAnio;
            }
            set
            {
                _acnaAnio = value;
                OnPropertyChanged(nameof(AcnaAnio));
            }
        }

        private String _acnaCliente;

        public String AcnaCliente
        {
            get
            {
                return _acnaCliente;
            }
            set
            {
                _acnaCliente = value;
                OnPropertyChanged(nameof(AcnaCliente));
            }
        }

        // Propiedades de Caption e icon
        private String _caption;
        public string Caption
        {
            get
            {
                return _caption;
            }

            set
            {
                _caption = value;
                OnPropertyChanged(nameof(Caption));
            }
        }

        private IconChar _icon;
        public IconChar Icon
        {
            get
            {
                return _icon;
            }

            set
            {
                _icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        // Propiedad de mensaje de error
        private String _errorMessage;
        /// <summary>
        /// Assigned only when AuthenticateEntorno returns false.
        /// </summary>
        public String ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        // Comandos de navegación
        public ICommand ShowDashboardHomeViewCommand { get; }
        public ICommand ShowDigitationHomeViewCommand { get; }
        public ICommand ShowPersonalHomeViewCommand { get; }
        /// <summary>
        /// Only opens the store submenu. The content area changes when one of the four project
        /// commands runs.
        /// </summary>
        public ICommand ShowStoreHomeViewCommand { get; }
        public ICommand ShowReemplazoStoreHomeViewCommand { get; }
        public ICommand ShowConcentradoStoreHomeViewCommand { get; }
        public ICommand ShowChosicaStoreHomeViewCommand { get; }
        public ICommand ShowCañeteStoreHomeViewCommand { get; }
        public ICommand ShowProfileHomeViewCommand { get; }
        public ICommand ShowConfigurationHomeViewCommand { get; }

        // Comando de entorno/permiso
        public ICommand EntornoCommand { get; }

        /// <summary>
        /// Both repositories are created by the constructor and used for every lookup here.
        /// userRepository serves identity and environment checks, and myRepository serves the
        /// per-project lookups.
        /// </summary>
        private ILoginRepository userRepository;
        private IMainRepository myRepository;
        private MainModel _mainModel;

        public MainViewModel()
        {
            // The repositories and the account object must exist before the constructor's last two
            // calls run. LoadCurrentUserData and ExecuteInitViewCommand both read
            // CurrentUserAccount and call the repositories.
            userRepository = new LoginRepository();
            CurrentUserAccount = new LoginAccountModel();
            MainModel = new MainModel();
            myRepository = new MainRepository();

            // Inicialización de comandos de navegación
            ShowDashboardHomeViewCommand = new ViewModelCommand(ExecuteShowDashboardHomeViewCommand);
            // Each command wraps one Execute method, and only EntornoCommand is also given a
            // can-execute predicate.
            ShowDigitationHomeViewCommand = new ViewModelCommand(ExecuteShowDigitationHomeViewCommand);
            ShowPersonalHomeViewCommand = new ViewModelCommand(ExecuteShowPersonalHomeViewCommand);
            ShowStoreHomeViewCommand = new ViewModelCommand(ExecuteShowStoreHomeViewCommand);
            ShowReemplazoStoreHomeViewCommand = new ViewModelCommand(ExecuteShowReemplazoStoreHomeViewCommand);
            ShowConcentradoStoreHomeViewCommand = new ViewModelCommand(ExecuteShowConcentradoStoreHomeViewCommand);
            ShowChosicaStoreHomeViewCommand = new ViewModelCommand(ExecuteShowChosicaStoreHomeViewCommand);
            ShowCañeteStoreHomeViewCommand = new ViewModelCommand(ExecuteShowCañeteStoreHomeViewCommand);
            ShowConfigurationHomeViewCommand = new ViewModelCommand(ExecuteShowConfigurationHomeViewCommand);
            ShowProfileHomeViewCommand = new ViewModelCommand(ExecuteShowProfileHomeViewCommand);

            // Inicialización de comando de entorno
            EntornoCommand = new ViewModelCommand(ExecuteEntornoCommand, CanExecuteEntornoCommand);

            // Cargar datos del usuario actual
            LoadCurrentUserData();

            // Inicialización de la vista principal
            ExecuteInitViewCommand(null);
        }

        /// <summary>
        /// Runs one repository query per project number, so it has to come after the account's
        /// EntornoCliente is loaded. It ends by showing the dashboard, which also collapses the
        /// store submenu. Example: if the client has only projects 1 and 3, the Reemplazo and
        /// Chosica entries become Visible while Concentrado and Cañete become Collapsed.
        /// </summary>
        private void ExecuteInitViewCommand(object obj)
        {
            // Configuración de visibilidad del menú de almacén
            VisibleSubmenuStoreReemplazo = IsValidProyecto(1) ? Visibility.Visible : Visibility.Collapsed;
            VisibleSubmenuStoreConcentrado = IsValidProyecto(2) ? Visibility.Visible : Visibility.Collapsed;
            VisibleSubmenuStoreChosica = IsValidProyecto(3) ? Visibility.Visible : Visibility.Collapsed;
            VisibleSubmenuStoreCañete = IsValidProyecto(4) ? Visibility.Visible : Visibility.Collapsed;

            // Activar menú principal por defecto (Dashboard)
            ExecuteShowDashboardHomeViewCommand(null);
        }

        // Verificar si el cliente del entorno tiene el proyecto indicado
        private bool IsValidProyecto(int proyecto)
        {
            // A project counts as present whenever GetByProyecto returns any non-null model; the
            // model's contents are not checked here.
            var myModel = myRepository.GetByProyecto(CurrentUserAccount.EntornoCliente, proyecto);
            if (myModel == null)
                return false;

            return true;
        }

        // Navegación a vista Inicio
        private void ExecuteShowDashboardHomeViewCommand(object obj)
        {
            // This is the shared pattern for non-store pages: a new child view, a fixed caption
            // and icon, and a collapsed store submenu.
            CurrentChildView = new DashboardHomeViewModel();
            Caption = "Bienvenid@";
            Icon = IconChar.HouseUser;
            VisibleSubmenuStore = Visibility.Collapsed;            
        }

        // Navegación a vista Digitación
        private void ExecuteShowDigitationHomeViewCommand(object obj)
        {
            CurrentChildView = new DigitationHomeViewModel();
            Caption = "Módulo Digitación";
            Icon = IconChar.Keyboard;
            VisibleSubmenuStore = Visibility.Collapsed;
        }

        // Navegación a vista Personal
        private void ExecuteShowPersonalHomeViewCommand(object obj)
        {
            CurrentChildView = new PersonalHomeViewModel();
            Caption = "Módulo Personal";
            Icon = IconChar.PeopleGroup;
            VisibleSubmenuStore = Visibility.Collapsed;
        }

        // Navegación a vista Store
        private void ExecuteShowStoreHomeViewCommand(object obj)
        {
            // Mostrar submenú
            VisibleSubmenuStore = Visibility.Visible;
        }

        // Navegación a vista Store- Proyecto Reemplazo
        private void ExecuteShowReemplazoStoreHomeViewCommand(object obj)
        {
            // Looks up the client's project number 1. If the result is null, the method returns
            // before touching MainModel, the view, the caption or the icon, so the previous page
            // stays on screen.
            var myModel = myRepository.GetByProyecto(CurrentUserAccount.EntornoCliente, 1);
            if(myModel == null)
                return;

            // MainModel is filled before StoreHomeViewModel is constructed with this instance. The
            // shared model therefore already names the chosen project when the child is created.
            MainModel.Proyecto = myModel.Proyecto;
            MainModel.ProyectoId = myModel.Id;

            Console.WriteLine("Proyecto ID: " + MainModel.ProyectoId.ToString());
            Console.WriteLine("Proyecto Nombre: " + MainModel.Proyecto);

            CurrentChildView = new StoreHomeViewModel(this);
            // The caption appends the repository's project name; for example, a project named
            // Norte gives "Módulo Almacén - Norte". Unlike the other pages, this one leaves the
            // store submenu open.
            Caption = "Módulo Almacén - " + myModel.Proyecto;
            Icon = IconChar.BoxesPacking;
        }

        // Navegación a vista Store - Proyecto Concentrado
        private void ExecuteShowConcentradoStoreHomeViewCommand(object obj)
        {
            // Same flow as the Reemplazo handler, using project number 2.
            var myModel = myRepository.GetByProyecto(CurrentUserAccount.EntornoCliente, 2);
            if (myModel == null)
                return;

            MainModel.Proyecto = myModel.Proyecto;
            MainModel.ProyectoId = myModel.Id;

            Console.WriteLine("Proyecto ID: " + MainModel.ProyectoId.ToString());
            Console.WriteLine("Proyecto Nombre: " + MainModel.Proyecto);

            CurrentChildView= new StoreHomeViewModel(this);
            Caption = "Módulo Almacén - " + myModel.Proyecto;
            Icon = IconChar.BoxesPacking;
        }

        // Navegación a vista Store - Proyecto Chosica
        private void ExecuteShowChosicaStoreHomeViewCommand(object obj)
        {
            // Same flow as the Reemplazo handler, using project number 3.
            var myModel = myRepository.GetByProyecto(CurrentUserAccount.EntornoCliente, 3);
            if (myModel == null)
                return;

            MainModel.Proyecto = myModel.Proyecto;
            MainModel.ProyectoId = myModel.Id;

            Console.WriteLine("Proyecto ID: " + MainModel.ProyectoId.ToString());
            Console.WriteLine("Proyecto Nombre: " + MainModel.Proyecto);

            CurrentChildView = new StoreHomeViewModel(this);
            Caption = "Módulo Almacén - " + myModel.Proyecto;
            Icon = IconChar.BoxesPacking;
        }

        // Navegación a vista Store - Proyecto Cañete
        private void ExecuteShowCañeteStoreHomeViewCommand(object obj)
        {
            // Same flow as the Reemplazo handler, using project number 4.
            var myModel = myRepository.GetByProyecto(CurrentUserAccount.EntornoCliente, 4);
            if (myModel == null)
                return;

            MainModel.Proyecto = myModel.Proyecto;
            MainModel.ProyectoId = myModel.Id;

            Console.WriteLine("Proyecto ID: " + MainModel.ProyectoId.ToString());
            Console.WriteLine("Proyecto Nombre: " + MainModel.Proyecto);

            CurrentChildView = new StoreHomeViewModel(this);
            Caption = "Módulo Almacén - " + myModel.Proyecto;
            Icon = IconChar.BoxesPacking;
        }

        // Navegación a vista Configuration
        private void ExecuteShowConfigurationHomeViewCommand(object obj)
        {
            CurrentChildView = new ConfigurationHomeViewModel();
            Caption = "Configuración";
            Icon = IconChar.Gear;
            VisibleSubmenuStore = Visibility.Collapsed;
        }

        // Navegación a vista Profile
        private void ExecuteShowProfileHomeViewCommand(object obj)
        {
            CurrentChildView = new ProfileHomeViewModel();
            Caption = "Perfil";
            Icon = IconChar.User;
            VisibleSubmenuStore = Visibility.Collapsed;
        }

        // Verificar si se puede ejecutar entorno/permiso
        private bool CanExecuteEntornoCommand(object obj)
        {
            // Enables the command only when the typed code contains at least one non-whitespace
            // character. A null, empty or all-space value disables it.
            return !string.IsNullOrWhiteSpace(EntornoPermiso) && EntornoPermiso.Length >= 1;
        }

        // Ejecución de cambio de entorno/permiso
        private void ExecuteEntornoCommand(object obj)
        {
            try
            {
                // The environment code is sent as the credential user name, and the current
                // account's UserId, converted to text, as the password. The result is a plain yes
                // or no.
                bool validEnv = userRepository.AuthenticateEntorno(new NetworkCredential(EntornoPermiso, CurrentUserAccount.UserId.ToString()));
                if (validEnv)
                {
                    // LoadCurrentUserData reads this replaced thread principal next, so the
                    // account is reloaded under the environment code's name; the role list is
                    // null. Example: the code "25" parses to 25, which is at most 10000000, so the
                    // reload takes the GetByUsernameEntorno branch and fills the Entorno fields.
                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.GenericPrincipal(new System.Security.Principal.GenericIdentity(EntornoPermiso), null);
                    LoadCurrentUserData();

                    // These values are copied from the account after the reload, so they reflect
                    // the new environment. ExecuteInitViewCommand then recomputes submenu
                    // visibility for the new client and returns to the dashboard.
                    AcnaAcna = CurrentUserAccount.EntornoAcna;
                    AcnaAnio = CurrentUserAccount.EntornoAnioNombre;
                    AcnaCliente = CurrentUserAccount.EntornoClienteNombre;

                    // Recargar la vista principal con nuevos permisos
                    ExecuteInitViewCommand(null);
                }
                else
                {
                    // An invalid code leaves the principal, the account and the current view
                    // unchanged.
                    ErrorMessage = "* Entorno incorrecto";
                }
            }
            catch (Exception e)
            {
                // Any exception from authentication, reloading or menu setup is written to the
                // console and not rethrown. Whatever state was set before the exception remains.
                Console.WriteLine("MainViewModel " + e.Message);
            }
        }

        // Cargar datos del usuario actual
        private void LoadCurrentUserData()
        {
            try
            {
                // The user name is the thread principal's identity name, as set before the
                // constructor runs or by ExecuteEntornoCommand.
                var username = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                // This threshold splits numeric names between two lookups: names above it go to
                // GetByUsername, and names at or below it go to GetByUsernameEntorno. Example:
                // 10000001 takes the first lookup, while 10000000 itself takes the environment
                // lookup.
                int val = 10000000;

                // A null or empty name marks the account invalid and returns before any parsing.
                // UserId and the Entorno fields keep their previous values.
                if (username == null || username == "")
                {
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                    return;
                }

                // int.Parse throws for a name that is not a whole number or lies outside the Int32
                // range. The catch at the end then only logs the error, and the account stays as
                // it was.
                if (int.Parse(username) > val)
                {
                    var user = userRepository.GetByUsername(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                    if (user != null)
                    {
                        CurrentUserAccount.UserId = user.Id;
                        CurrentUserAccount.Username = user.Username;
                        CurrentUserAccount.DisplayName = user.Name + " " + user.Lastname;
                        CurrentUserAccount.Permission = user.Permission;
                        CurrentUserAccount.PermissionId = user.PermissionId;
                        CurrentUserAccount.ProfilePicture = null;
                    }
                    else
                    {
                        CurrentUserAccount.DisplayName = "Usuario no válido.";
                        // An unknown user only receives the two display texts; UserId and the
                        // other fields keep whatever they held.
                        CurrentUserAccount.Permission = "No autorizado.";
                    }
                }

                // This condition complements the one above, so exactly one lookup runs for any
                // name that parses. Only this branch fills the Entorno fields that IsValidProyecto
                // and the store commands rely on.
                if (int.Parse(username) <= 10000000)
                {
                    var user = userRepository.GetByUsernameEntorno(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                    if (user != null)
                    {
                        CurrentUserAccount.UserId = user.Id;
                        CurrentUserAccount.Username = user.Username;
                        CurrentUserAccount.DisplayName = user.Name + " " + user.Lastname;
                        CurrentUserAccount.Permission = user.Permission;
                        CurrentUserAccount.PermissionId = user.PermissionId;
                        CurrentUserAccount.ProfilePicture = null;
                        // The environment id, year and client, with their display names, come from
                        // the environment lookup. EntornoCliente is the key later passed to
                        // GetByProyecto.
                        CurrentUserAccount.EntornoAcna = user.EntornoId;
                        CurrentUserAccount.EntornoAnio = user.EntornoAnio;
                        CurrentUserAccount.EntornoAnioNombre = user.EntornoAnioNombre;
                        CurrentUserAccount.EntornoCliente = user.EntornoCliente;
                        CurrentUserAccount.EntornoClienteNombre = user.EntornoClienteNombre;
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
                // Parse failures and repository failures both end here and are only written to the
                // console.
                Console.WriteLine("MainViewModel " + e.Message);
            }
        }
    }
}
