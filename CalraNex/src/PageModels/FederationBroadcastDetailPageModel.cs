/*
 * Creates or edits a single federation broadcast. Shell navigation may pass a BroadcastItem under
 * the "broadcast" key. ApplyQueryAttributes copies its fields, and a positive Id switches the page
 * into edit mode, which changes the title and the save label. Saving validates the title and
 * message, maps the fields onto a SqliteFederationBroadcast, and calls update or add on the SQLite
 * service, navigating back only on success. Deletion works only in edit mode and asks for
 * confirmation. IsBusy disables all three commands through CanExecute while a save or delete is
 * running.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels
{
    public class FederationBroadcastDetailPageModel : INotifyPropertyChanged, IQueryAttributable
    {
        private readonly ISqliteFederationBroadcastService _sqliteFederationBroadcastService;
        private readonly IAlertService _alertService;

        public event PropertyChangedEventHandler? PropertyChanged;

        private int _broadcastId;
        private string _title = string.Empty;
        private string _message = string.Empty;
        /// <summary>
        /// "Normal" is one of the Priorities entries, so a new broadcast starts with a choice the
        /// picker can show.
        /// </summary>
        private string _priority = "Normal";
        /// <summary>
        /// Only used in edit mode. When a broadcast is created, the save uses DateTime.Now instead.
        /// </summary>
        private DateTime _createdDate = DateTime.Now;
        private bool _isEditMode;
        private bool _isBusy;

        public FederationBroadcastDetailPageModel(
            ISqliteFederationBroadcastService sqliteFederationBroadcastService,
            IAlertService alertService)
        {
            _sqliteFederationBroadcastService = sqliteFederationBroadcastService;
            _alertService = alertService;

            // Each command's CanExecute reads IsBusy. The IsBusy setter calls ChangeCanExecute so
            // the buttons re-evaluate.
            SaveCommand = new Command(async () => await SaveBroadcastAsync(), () => !IsBusy);
            DeleteCommand = new Command(async () => await DeleteBroadcastAsync(), () => !IsBusy);
            CancelCommand = new Command(async () => await CancelAsync(), () => !IsBusy);

            Priorities = new ObservableCollection<string>
            {
                "Low",
                "Normal",
                "Medium",
                "High"
            };
        }

        public ObservableCollection<string> Priorities { get; }

        public int BroadcastId
        {
            get => _broadcastId;
            set
            {
                // Assigning the same id again does nothing. Edit mode follows the sign of the id:
                // 12 gives edit mode, while 0 or below gives new mode. Because the field starts at
                // 0, assigning 0 to a fresh model leaves it in new mode.
                if (_broadcastId != value)
                {
                    _broadcastId = value;
                    OnPropertyChanged();
                    IsEditMode = value > 0;
                }
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Priority
        {
            get => _priority;
            set
            {
                if (_priority != value)
                {
                    _priority = value;
                    OnPropertyChanged();
                }
            }
        }

        public DateTime CreatedDate
        {
            get => _createdDate;
            set
            {
                if (_createdDate != value)
                {
                    _createdDate = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsEditMode
        {
            get => _isEditMode;
            // Private, so the mode can change only through BroadcastId.
            private set
            {
                if (_isEditMode != value)
                {
                    _isEditMode = value;
                    OnPropertyChanged();
                    // PageTitle and SaveButtonText are computed from IsEditMode, so they must be
                    // raised whenever the mode flips.
                    OnPropertyChanged(nameof(PageTitle));
                    OnPropertyChanged(nameof(SaveButtonText));
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged();
                    // Update commands' CanExecute when IsBusy changes
                    (SaveCommand as Command)?.ChangeCanExecute();
                    (DeleteCommand as Command)?.ChangeCanExecute();
                    (CancelCommand as Command)?.ChangeCanExecute();
                }
            }
        }

        public string PageTitle => IsEditMode ? "Edit Broadcast" : "New Broadcast";
        public string SaveButtonText => IsEditMode ? "Update Broadcast" : "Create Broadcast";

        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand CancelCommand { get; }

        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            // A missing key or a value of another type leaves every field at its default, so the
            // page opens as a new broadcast.
            if (query.ContainsKey("broadcast"))
            {
                var broadcastItem = query["broadcast"] as BroadcastItem;
                if (broadcastItem != null)
                {
                    // Set first so that IsEditMode, and with it the page title and button text, is
                    // settled before the other fields arrive.
                    BroadcastId = broadcastItem.Id;
                    Title = broadcastItem.Title;
                    Message = broadcastItem.Message;
                    Priority = broadcastItem.Priority;
                    CreatedDate = broadcastItem.CreatedDate;
                }
            }
        }

        private async Task SaveBroadcastAsync()
        {
            // Validation runs before IsBusy is set, so invalid input never disables the buttons.
            // Text made only of whitespace counts as empty.
            if (string.IsNullOrWhiteSpace(Title))
            {
                await AppShell.DisplaySnackbarAsync("Please enter a title.");
                return;
            }

            if (string.IsNullOrWhiteSpace(Message))
            {
                await AppShell.DisplaySnackbarAsync("Please enter a message.");
                return;
            }

            IsBusy = true;
            try
            {
                // Message maps to Body and Priority maps to Importance. In create mode the id
                // passed is 0 or below, and DateCreated is stamped now; an edit keeps the original
                // creation date.
                var broadcastItem = new SqliteFederationBroadcast
                {
                    SqliteFederationBroadcastId = BroadcastId,
                    Title = Title,
                    Body = Message,
                    Importance = Priority,
                    DateCreated = IsEditMode ? CreatedDate : DateTime.Now
                };

                bool success;

                if (IsEditMode)
                {
                    success = await _sqliteFederationBroadcastService.UpdateFederationBroadcastAsync(broadcastItem);
                    if (success)
                    {
                        await AppShell.DisplaySnackbarAsync("Broadcast updated successfully!");
                    }
                }
                else
                {
                    success = await _sqliteFederationBroadcastService.AddFederationBroadcastAsync(broadcastItem);
                    if (success)
                    {
                        await AppShell.DisplaySnackbarAsync("Broadcast created successfully!");
                    }
                }

                // On failure the page stays open with its inputs kept, so the user can retry.
                if (success)
                {
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    await AppShell.DisplaySnackbarAsync("Failed to save broadcast. Please try again.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error saving broadcast: {ex.Message}");
                await AppShell.DisplaySnackbarAsync("An error occurred while saving.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DeleteBroadcastAsync()
        {
            // Deleting needs an existing id, so it does nothing for a new broadcast.
            if (!IsEditMode) return;

            // The confirmation stays false unless a main page exists to host the dialog, so
            // without one nothing is deleted.
            bool confirm = false;
            var mainPageForDialog = Application.Current?.MainPage;
            if (mainPageForDialog is not null)
                confirm = await _alertService.ConfirmAsync(
                    "Delete Broadcast",
                    "Are you sure you want to delete this broadcast? This action cannot be undone.",
                    "Delete",
                    "Cancel");

            if (!confirm) return;

            // Set only after confirmation, so the buttons stay enabled while the dialog is open.
            IsBusy = true;
            try
            {
                var success = await _sqliteFederationBroadcastService.DeleteFederationBroadcastAsync(BroadcastId);

                if (success)
                {
                    await AppShell.DisplaySnackbarAsync("Broadcast deleted successfully!");
                    // The snackbar is awaited before navigating back, so the message appears
                    // before the page closes.
                    await Shell.Current.GoToAsync("..");
                }
                else
                {
                    await AppShell.DisplaySnackbarAsync("Failed to delete broadcast. Please try again.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error deleting broadcast: {ex.Message}");
                await AppShell.DisplaySnackbarAsync("An error occurred while deleting.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task CancelAsync()
        {
            // Leaves without saving, so all unsaved edits are lost.
            await Shell.Current.GoToAsync("..");
        }

        /// <summary>
        /// Virtual so a subclass can hook into property notifications.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
