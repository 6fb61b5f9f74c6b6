/*
 * Backs a registration screen. The view binds to four text properties, and each setter raises
 * PropertyChanged only when the value actually changes. RegisterCommand runs RegisterAsync, which
 * checks the email, password and confirmation locally, builds a RegisterRequest and sends it to
 * the auth service. On success it shows a snackbar and navigates to the "login" route. A failed
 * result is shown as a snackbar, and a thrown exception goes to the modal error handler.
 */
using WelvaDor.Data.Services.AuthService.Interface;
using CalraNex.Services;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using WelvaDor.Data.Models.Auth;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CalraNex.PageModels
{
    public class RegisterPageModel : INotifyPropertyChanged
    {
        private readonly IAuthService _authService;
        private readonly ModalErrorHandler _errorHandler;
        private string _name = string.Empty;
        private string _email = string.Empty;
        private string _password = string.Empty;
        private string _confirmPassword = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (_email != value)
                {
                    _email = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (_password != value)
                {
                    _password = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set
            {
                if (_confirmPassword != value)
                {
                    _confirmPassword = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICommand RegisterCommand { get; }
        public ICommand NavigateToLoginCommand { get; }

        public RegisterPageModel(IAuthService authService, ModalErrorHandler errorHandler)
        {
            _authService = authService;
            _errorHandler = errorHandler;
            
            // The async lambda becomes async void inside Command, so Execute returns without
            // waiting for RegisterAsync to finish.
            RegisterCommand = new Command(async () => await RegisterAsync());
            NavigateToLoginCommand = new Command(async () => await Shell.Current.GoToAsync("login"));
        }

        private async Task RegisterAsync()
        {
            // Basic validation
            if (string.IsNullOrWhiteSpace(Email))
            {
                await AppShell.DisplaySnackbarAsync("Please enter a valid email address.");
                return;
            }

            if (string.IsNullOrWhiteSpace(Password))
            {
                await AppShell.DisplaySnackbarAsync("Please enter a password.");
                return;
            }

            // The comparison is ordinal and case-sensitive. A blank confirmation cannot pass here,
            // because Password was already checked as non-blank.
            if (Password != ConfirmPassword)
            {
                await AppShell.DisplaySnackbarAsync("Passwords do not match.");
                return;
            }

            try
            {
                var registerRequest = new RegisterRequest
                {
                    Username = string.IsNullOrWhiteSpace(Name) ? Email : Name,
                    Email = Email,
                    Password = Password
                };

                var result = await _authService.RegisterAsync(registerRequest);

                if (result.Succeeded)
                {
                    await AppShell.DisplaySnackbarAsync("Account created successfully. Please sign in.");
                    await Shell.Current.GoToAsync("login");
                }
                else
                {
                    // A null ErrorMessage is replaced by a generic message, so the user always
                    // sees some text.
                    await AppShell.DisplaySnackbarAsync(result.ErrorMessage ?? "Registration failed. Please try again.");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions from building the request, calling the service, showing a
                // snackbar or navigating land here. The validation snackbars above run outside the
                // try.
                _errorHandler.HandleError(ex);
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter calls this without
        /// an argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
