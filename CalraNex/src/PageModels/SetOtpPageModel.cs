/*
 * Backs a screen where the signed-in member chooses a four-digit PIN. InitializeAsync finds the
 * member id through the local member table, using the email saved in secure storage under
 * "auth_email". SetPinAsync repeats that lookup if the id is still zero. After local checks and a
 * check that no other member already uses the PIN, the PIN is saved in SQLite and a pending
 * SqliteEntityUpdate row is written. When online, the OTP record is then pushed to the server, and
 * the local record and its pending update rows are marked as synced. Error and success text are
 * exposed through paired string and bool properties.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.Services;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Models;

namespace CalraNex.PageModels
{
    public class SetOtpPageModel : INotifyPropertyChanged
    {
        private readonly ISqliteMemberOtpService _memberOtpService;
        private readonly ISqliteAllCurrentSeasonMemberService _allMemberService;
        private readonly IConnectivityService _connectivityService;
        private readonly WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberOtpService _sqlServerMemberOtpService;
        private readonly IDataSyncUpService _dataSyncUpService;
        private readonly ISqliteEntityUpdateService _entityUpdateService;

        private string _pin = string.Empty;
        private string _confirmPin = string.Empty;
        private string _errorMessage = string.Empty;
        private string _successMessage = string.Empty;
        private bool _hasError;
        private bool _hasSuccess;
        /// <summary>
        /// Zero means no member has been resolved, and SetPinAsync treats it as an expired session.
        /// </summary>
        private int _currentMemberId;

        public event PropertyChangedEventHandler? PropertyChanged;

        public string Pin
        {
            get => _pin;
            set
            {
                if (_pin != value)
                {
                    _pin = value;
                    OnPropertyChanged();
                    // Editing the PIN clears stale error or success text, so a shown message
                    // always refers to the latest submit.
                    ClearMessages();
                }
            }
        }

        public string ConfirmPin
        {
            get => _confirmPin;
            set
            {
                if (_confirmPin != value)
                {
                    _confirmPin = value;
                    OnPropertyChanged();
                    // Same clearing as Pin, so editing either field resets the messages.
                    ClearMessages();
                }
            }
        }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SuccessMessage
        {
            get => _successMessage;
            set
            {
                if (_successMessage != value)
                {
                    _successMessage = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasError
        {
            get => _hasError;
            set
            {
                if (_hasError != value)
                {
                    _hasError = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasSuccess
        {
            get => _hasSuccess;
            set
            {
                if (_hasSuccess != value)
                {
                    _hasSuccess = value;
                    OnPropertyChanged();
                }
            }
        }

        public ICommand SetPinCommand { get; }
        public ICommand CancelCommand { get; }

        public SetOtpPageModel(
            ISqliteMemberOtpService memberOtpService,
            ISqliteAllCurrentSeasonMemberService allMemberService,
            IConnectivityService connectivityService,
            WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberOtpService sqlServerMemberOtpService,
            IDataSyncUpService dataSyncUpService,
            ISqliteEntityUpdateService entityUpdateService)
        {
            _memberOtpService = memberOtpService;
            _allMemberService = allMemberService;
            _connectivityService = connectivityService;
            _sqlServerMemberOtpService = sqlServerMemberOtpService;
            _dataSyncUpService = dataSyncUpService;
            _entityUpdateService = entityUpdateService;

            SetPinCommand = new Command(async () => await SetPinAsync());
            CancelCommand = new Command(async () => await CancelAsync());
        }

        /// <summary>
        /// If no email is stored or no member matches it, _currentMemberId keeps its previous value
        /// rather than being reset to zero.
        /// </summary>
        public async Task InitializeAsync()
        {
            var storedEmail = await Microsoft.Maui.Storage.SecureStorage.Default.GetAsync("auth_email");
            if (!string.IsNullOrWhiteSpace(storedEmail))
            {
                var member = await _allMemberService.GetByEmailAsync(storedEmail);
                if (member != null)
                {
                    _currentMemberId = member.MemberId;
                }
            }
        }

        private async Task SetPinAsync()
        {
            // This lazy retry covers the case where InitializeAsync was never called, or ran
            // before the email was stored.
            if (_currentMemberId == 0)
            {
                await InitializeAsync();
                if (_currentMemberId == 0)
                {
                    ShowError("Session expired. Please log in again.");
                    return;
                }
            }

            // Clears messages from the previous submit before validating. The session error above
            // sets its own message, so it does not need this step.
            ClearMessages();

            if (string.IsNullOrWhiteSpace(Pin))
            {
                ShowError("Please enter a PIN");
                return;
            }

            // Length counts UTF-16 chars and is checked before the digit rule. So "123" gets the
            // length message and "12a4" gets the digits message.
            if (Pin.Length != 4)
            {
                ShowError("PIN must be exactly 4 digits");
                return;
            }

            // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
            if (!Pin.All(char.IsDigit))
            {
                ShowError("PIN must contain only numbers");
                return;
            }

            if (string.IsNullOrWhiteSpace(ConfirmPin))
            {
                ShowError("Please confirm your PIN");
                return;
            }

            if (Pin != ConfirmPin)
            {
                ShowError("PINs do not match");
                return;
            }

            // This check has its own try, so a failure while checking availability stops before
            // anything is saved and shows a distinct message.
            try
            {
                // Check if PIN is already in use by another member
                bool isPinInUse = await _memberOtpService.IsPinInUseByAnotherMemberAsync(_currentMemberId, Pin);
                if (isPinInUse)
                {
                    ShowError("This PIN is already in use by another member. Please choose a different PIN.");
                    return;
                }
            }
            catch (Exception ex)
            {
                ShowError("Error checking PIN availability: " + ex.Message);
                return;
            }

            try
            {
                // A false result is reported in the else branch as a PIN that is probably already
                // in use.
                var success = await _memberOtpService.SetPinAsync(_currentMemberId, Pin);
                if (success)
                {
                    // Reloads the saved record so the sync step has its SqliteMemberOtpId and
                    // current fields.
                    var otpRecord = await _memberOtpService.GetByMemberIdAsync(_currentMemberId);
                    if (otpRecord != null)
                    {
                        // The pending-change row is written before any sync attempt. When offline,
                        // or when the server sync fails, the row stays with
                        // IsSyncToSqlServerSuccess false.
                        await _entityUpdateService.AddAsync(new SqliteEntityUpdate
                        {
                            EntityUpdated = "SqliteMemberOtp",
                            EntityUpdateDateTime = DateTime.UtcNow,
                            IsSyncToSqlServerSuccess = false
                        });

                        // When offline, no server call is made, but the PIN is still saved locally
                        // and success is shown.
                        if (_connectivityService.IsOnline)
                        {
                            var synced = await _dataSyncUpService.SyncUpMemberOtpAsync(otpRecord);
                            if (synced)
                            {
                                Console.WriteLine("[SetPinAsync] OTP synced to server successfully.");
                                // Updates the in-memory flag and also persists the synced state
                                // for this record by its id.
                                otpRecord.SyncRequired = false;
                                await _memberOtpService.MarkAsSyncedAsync(otpRecord.SqliteMemberOtpId);

                                // Selects every SqliteMemberOtp update row whose flag is anything
                                // other than true, not only the row added above. Earlier unsynced
                                // PIN changes are therefore marked too.
                                var unsyncedUpdates = (await _entityUpdateService.GetSqliteEntityUpdatesAsync())
                                    .Where(u => u.EntityUpdated == "SqliteMemberOtp" && u.IsSyncToSqlServerSuccess != true)
                                    .ToList();

                                foreach (var update in unsyncedUpdates)
                                {
                                    update.IsSyncToSqlServerSuccess = true;
                                    await _entityUpdateService.UpdateAsync(update);
                                }
                            }
                        }
                    }

                    // Success is shown whenever the local save worked, whether or not the server
                    // sync ran or succeeded.
                    ShowSuccess("PIN set successfully!");
                    // The 1500 ms pause keeps the success message visible before navigating back
                    // with "..".
                    await Task.Delay(1500);
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    ShowError("Failed to set PIN. This PIN may already be in use. Please choose a different PIN.");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from saving, from update rows, from syncing or from navigation appear
                // as inline error text that includes the exception message.
                ShowError("An error occurred: " + ex.Message);
            }
        }

        private async Task CancelAsync()
        {
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// ShowError and ShowSuccess each set both flags, so at most one of HasError and HasSuccess
        /// is true after either call.
        /// </summary>
        private void ShowError(string message)
        {
            ErrorMessage = message;
            HasError = true;
            HasSuccess = false;
        }

        private void ShowSuccess(string message)
        {
            SuccessMessage = message;
            HasSuccess = true;
            HasError = false;
        }

        private void ClearMessages()
        {
            ErrorMessage = string.Empty;
            SuccessMessage = string.Empty;
            HasError = false;
            HasSuccess = false;
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
