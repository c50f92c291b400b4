/*
 * Takes the DNI and password typed in the login window and, through LoginCommand, checks them with
 * the login repository. On success it sets the thread's current principal to an identity built
 * from the trimmed user name and closes the window passed as the command parameter; on failure it
 * reports the reason in ErrorMessage. App's handler on that window reads IsAuthenticated from the
 * same principal to choose between opening MainView and shutting down.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Input;

namespace SyteZo.ViewModel
{
    public class LoginViewModel : ViewModelBase
    {
        private string _username;
        private SecureString _password;
        private string _errorMessage;
        private ILoginRepository userRepository;

        public string Username
        {
            get => _username;
            set { _username = value; OnPropertyChanged(nameof(Username)); }
        }

        public SecureString Password
        {
            get => _password;
            set { _password = value; OnPropertyChanged(nameof(Password)); }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(nameof(ErrorMessage)); }
        }

        // El parámetro es la ventana de login, que se cierra (se oculta) al validar al usuario.
        public ICommand LoginCommand { get; }

        public LoginViewModel()
        {
            userRepository = new LoginRepository();
            LoginCommand = new ViewModelCommand(ExecuteLoginCommand);
        }

        private void ExecuteLoginCommand(object obj)
        {
            // A blank user name or a missing or empty password stops here, and the repository is
            // never called.
            if (string.IsNullOrWhiteSpace(Username) || Password == null || Password.Length == 0)
            {
                ErrorMessage = "* Ingrese DNI y contraseña";
                return;
            }

            try
            {
                // The user name is trimmed before checking and again for the identity, so " 123 "
                // and "123" log in as the same user.
                bool isValidUser = userRepository.AuthenticateUser(new NetworkCredential(Username.Trim(), Password));
                if (isValidUser)
                {
                    // The principal must be set before Close, because App's handler runs as the
                    // window hides and checks IsAuthenticated, which a GenericIdentity reports as
                    // true whenever its name is non-empty.
                    System.Threading.Thread.CurrentPrincipal = new System.Security.Principal.GenericPrincipal(
                        new System.Security.Principal.GenericIdentity(Username.Trim()), null);
                    ErrorMessage = string.Empty;
                    (obj as Window)?.Close();
                }
                else
                {
                    ErrorMessage = "* DNI o contraseña inválidos";
                }
            }
            catch (Exception e)
            {
                // Any exception from the repository, such as a failed connection, is shown with
                // its message instead of leaving the command.
                ErrorMessage = "* No se pudo conectar: " + e.Message;
            }
        }
    }
}
