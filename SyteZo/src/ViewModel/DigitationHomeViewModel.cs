/*
 * Loads the account of the thread's current principal into CurrentUserAccount at construction and
 * again each time UpdateCommand runs, and exposes string visibility flags for the home, result,
 * loading and message panels. The principal's name is parsed as an integer: values above 2000 are
 * looked up with GetByUsername, and values at or below 2000 with GetByUsernameEntorno, which also
 * fills the environment fields and Cliente. Empty or unparsable names and lookup failures do not
 * throw; they leave placeholder text in DisplayName and Permission. Every property setter raises
 * PropertyChanged so bound views refresh.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.ViewModel
{
    public class DigitationHomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Only the constructor replaces this object; LoadCurrentUserData writes into the existing
        /// instance field by field, so a reload keeps any field the new lookup does not overwrite.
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

        /// <summary>
        /// Set only by the environment branch of LoadCurrentUserData; it stays at the int default
        /// of 0 until that branch finds a user, and a later reload that takes another path leaves
        /// the old value in place.
        /// </summary>
        public int Cliente
        {
            get
            {
                return _cliente;
            }
            set
            {
                _cliente = value;
                OnPropertyChanged(nameof(Cliente));
            }
        }

        /// <summary>
        /// The Visible* and MessageImage* properties hold visibility names as strings ("Visible" or
        /// "Collapsed"); the constructor starts with only the home panel visible.
        /// </summary>
        public String VisibleHome
        {
            get
            {
                return _visibleHome;
            }
            set
            {
                _visibleHome = value;
                OnPropertyChanged(nameof(VisibleHome));
            }
        }

        public String VisibleResult
        {
            get
            {
                return _visibleResult;
            }
            set
            {
                _visibleResult = value;
                OnPropertyChanged(nameof(VisibleResult));
            }
        }

        public String VisibleLoading
        {
            get
            {
                return _visibleLoading;
            }
            set
            {
                _visibleLoading = value;
                OnPropertyChanged(nameof(VisibleLoading));
            }
        }

        public String VisibleMessage
        {
            get
            {
                return _visibleMessage;
            }
            set
            {
                _visibleMessage = value;
                OnPropertyChanged(nameof(VisibleMessage));
            }
        }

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

        public String MessageState
        {
            get
            {
                return _messageState;
            }
            set
            {
                _messageState = value;
                OnPropertyChanged(nameof(MessageState));
            }
        }

        public String MessageText
        {
            get
            {
                return _messageText;
            }
            set
            {
                _messageText = value;
                OnPropertyChanged(nameof(MessageText));
            }
        }

        public String MessageImageEmpty
        {
            get
            {
                return _messageImageEmpty;
            }
            set
            {
                _messageImageEmpty = value;
                OnPropertyChanged(nameof(MessageImageEmpty));
            }
        }

        public String MessageImageError
        {
            get
            {
                return _messageImageError;
            }
            set
            {
                _messageImageError = value;
                OnPropertyChanged(nameof(MessageImageError));
            }
        }

        // Declaraciones de variables.
        private LoginAccountModel _currentUserAccount;
        private ILoginRepository userRepository;
        private int _cliente;
        private String _visibleHome;
        private String _visibleResult;
        private String _visibleLoading;
        private String _visibleMessage;
        private String _errorMessage;
        private String _messageState;
        private String _messageText;
        private String _messageImageEmpty;
        private String _messageImageError;

        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// The repository and account must be created before LoadCurrentUserData runs, because that
        /// method calls the repository and writes into CurrentUserAccount.
        /// </summary>
        public DigitationHomeViewModel()
        {
            userRepository = new LoginRepository();
            CurrentUserAccount = new LoginAccountModel();
            VisibleHome = "Visible";
            VisibleLoading = "Collapsed";
            VisibleResult = "Collapsed";
            VisibleMessage = "Collapsed";
            MessageImageEmpty = "Collapsed";
            MessageImageError = "Collapsed";

            UpdateCommand = new ViewModelCommand(ExecuteUpdateCommand);

            LoadCurrentUserData();
        }

        public ICommand UpdateCommand { get; }

        /// <summary>
        /// Re-runs the same lookup on the same CurrentUserAccount instance, so environment fields
        /// from an earlier load survive if the name now takes the GetByUsername path.
        /// </summary>
        private void ExecuteUpdateCommand(object obj)
        {
            LoadCurrentUserData();
        }

        private void LoadCurrentUserData()
        {
            try
            {
                // The name is read from the thread's principal, so the result depends on the
                // principal set for the calling thread.
                var username = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                // Routing threshold: a name of "2500" parses above it and goes to GetByUsername,
                // and "1500" is at or below it and goes to GetByUsernameEntorno.
                int val = 2000;

                // An empty or null name never reaches int.Parse; the placeholders are set and
                // neither lookup runs.
                if (username == null || username == string.Empty)
                {
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                    return;
                }

                // int.Parse throws for a non-numeric name such as "abc" or one beyond int range,
                // and the catch below turns that, or any repository exception, into the
                // placeholder text.
                try
                {
                    if (int.Parse(username) > val)
                    {
                        // The lookup re-reads the principal's name instead of using the local
                        // copy, so both come from the same source.
                        var user = userRepository.GetByUsername(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                        if (user != null)
                        {
                            CurrentUserAccount.UserId = user.Id;
                            CurrentUserAccount.Username = user.Username;
                            CurrentUserAccount.DisplayName = user.Name + " " + user.Lastname;                            
                            CurrentUserAccount.PermissionId = user.PermissionId;
                            CurrentUserAccount.Permission = user.Permission;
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

                // The name is parsed again here. For a name above 2000 this block does nothing.
                // For a non-numeric name it throws again, so both catch blocks run and write the
                // same placeholders twice.
                try
                {
                    if (int.Parse(username) <= val)
                    {
                        // Besides the basic account fields, this lookup supplies the environment
                        // id, year and client, with their display names.
                        var user = userRepository.GetByUsernameEntorno(System.Threading.Thread.CurrentPrincipal.Identity.Name);
                        if (user != null)
                        {
                            CurrentUserAccount.UserId = user.Id;
                            CurrentUserAccount.Username = user.Username;
                            CurrentUserAccount.DisplayName = user.Name + " " + user.Lastname;
                            CurrentUserAccount.Permission = user.Permission;
                            CurrentUserAccount.PermissionId = user.PermissionId;
                            CurrentUserAccount.ProfilePicture = null;
                            CurrentUserAccount.EntornoAcna = user.EntornoId;
                            CurrentUserAccount.EntornoAnio = user.EntornoAnio;
                            CurrentUserAccount.EntornoAnioNombre = user.EntornoAnioNombre;
                            CurrentUserAccount.EntornoCliente = user.EntornoCliente;
                            CurrentUserAccount.EntornoClienteNombre = user.EntornoClienteNombre;

                            // Copied into the bindable Cliente property so that views bound to it
                            // are notified, which does not happen when only the nested model field
                            // changes.
                            Cliente = CurrentUserAccount.EntornoCliente;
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
            catch (Exception e)
            {
                // Reached only by failures outside the two inner blocks, such as reading the
                // principal's identity. The account is left as it was.
                Console.WriteLine("DigitationHomeViewModel: " + e.Message);
            }
        }
    }
}
