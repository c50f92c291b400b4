/*
 * Loads the current thread principal's account into CurrentUserAccount once, at construction,
 * using the same routing as DigitationHomeViewModel. A numeric name above 2000 goes to
 * GetByUsername; one at or below 2000 goes to GetByUsernameEntorno, which adds the environment
 * fields. Empty or unparsable names and lookup errors leave placeholder text in DisplayName and
 * Permission. There is no command, so the data is not reloaded after construction, and no Cliente
 * property is set.
 */
using SyteZo.Models;
using SyteZo.Repositories;
using System;
using System.ComponentModel;

namespace SyteZo.ViewModel
{
    public class PersonalHomeViewModel : ViewModelBase
    {
        // DECLARACIONES.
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

        private LoginAccountModel _currentUserAccount;
        private ILoginRepository userRepository;

        /// <summary>
        /// The repository and account object must exist before the load, which both calls the
        /// repository and writes into the account.
        /// </summary>
        public PersonalHomeViewModel()
        {
            userRepository = new LoginRepository();
            CurrentUserAccount = new LoginAccountModel();

            LoadCurrentUserData();
        }

        private void LoadCurrentUserData()
        {
            try
            {
                // An empty or null name returns before any parsing. Otherwise the name must parse
                // as an int, and 2000 decides which lookup runs: "2001" uses GetByUsername and
                // "2000" uses GetByUsernameEntorno.
                var username = System.Threading.Thread.CurrentPrincipal.Identity.Name;
                int val = 2000;

                if (username == null || username == string.Empty)
                {
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                    return;
                }

                // A FormatException or OverflowException from int.Parse, or a repository error, is
                // caught here and replaced by the placeholder text.
                try
                {
                    if (int.Parse(username) > val)
                    {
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

                // Parses the name a second time, so a non-numeric name fails in both blocks. For a
                // name above 2000 the condition is false and nothing changes.
                try
                {
                    if (int.Parse(username) <= val)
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
                            CurrentUserAccount.EntornoAcna = user.EntornoId;
                            CurrentUserAccount.EntornoAnio = user.EntornoAnio;
                            CurrentUserAccount.EntornoAnioNombre = user.EntornoAnioNombre;
                            CurrentUserAccount.EntornoCliente = user.EntornoCliente;
                            // Unlike the digitation view model, this branch does not copy the
                            // client value into a separate bindable property.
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
                    Console.WriteLine("Error al obtener usuario de entorno: " + e.Message);
                    CurrentUserAccount.DisplayName = "Usuario no válido.";
                    CurrentUserAccount.Permission = "No autorizado.";
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("PersonalHomeModelView: " + e.Message);
            }
        }
    }
}
