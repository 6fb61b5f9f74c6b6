/*
 * Loads broadcast records from the SQLite service, maps them into BroadcastItem display objects,
 * and exposes a searched, sorted and indexed copy for data binding. _allBroadcasts holds the full
 * mapped set, and FilteredBroadcasts is rebuilt from it after each load and whenever SearchText or
 * SelectedSortIndex changes. Nothing shows until LoadBroadcastsAsync has run, because
 * _allBroadcasts starts empty. A failed load keeps the previous data, logs the error and shows a
 * snackbar.
 */
using WelvaDor.Data.Services.Sqlite.Interface;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CalraNex.PageModels
{
    public class FederationBroadcastsPageModel : INotifyPropertyChanged
    {
        private readonly ISqliteFederationBroadcastService _sqliteFederationBroadcastService;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Unfiltered source for ApplyFilterAndSort; each load replaces it with a new collection
        /// rather than changing it in place.
        /// </summary>
        private ObservableCollection<BroadcastItem> _allBroadcasts = new();
        private ObservableCollection<BroadcastItem> _filteredBroadcasts = new();
        private string _searchText = string.Empty;
        private bool _isLoading;
        /// <summary>
        /// -1 means no option is chosen yet; it falls to the switch default, which sorts newest
        /// first just like index 0.
        /// </summary>
        private int _selectedSortIndex = -1;

        /// <summary>
        /// The positions here must match cases 0–3 in ApplyFilterAndSort's switch, so reordering
        /// the labels needs the same change there.
        /// </summary>
        public string[] SortOptions { get; } = new[]
        {
            "Date (Newest)",
            "Date (Oldest)",
            "Priority",
            "Title (A-Z)"
        };

        public FederationBroadcastsPageModel(ISqliteFederationBroadcastService sqliteFederationBroadcastService)
        {
            _sqliteFederationBroadcastService = sqliteFederationBroadcastService;
        }

        public ObservableCollection<BroadcastItem> FilteredBroadcasts
        {
            get => _filteredBroadcasts;
            // Each filter pass assigns a new collection, so raising PropertyChanged here is what
            // makes bindings show the result.
            private set
            {
                _filteredBroadcasts = value;
                OnPropertyChanged();
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading != value)
                {
                    _isLoading = value;
                    OnPropertyChanged();
                }
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                if (_searchText != value)
                {
                    _searchText = value;
                    OnPropertyChanged();
                    // Filtering reruns on every change, so each keystroke triggers a full search
                    // and sort.
                    ApplyFilterAndSort();
                }
            }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            set
            {
                if (_selectedSortIndex != value)
                {
                    _selectedSortIndex = value;
                    OnPropertyChanged();
                    ApplyFilterAndSort();
                }
            }
        }

        public async Task LoadBroadcastsAsync()
        {
            IsLoading = true;
            try
            {
                var broadcasts = await _sqliteFederationBroadcastService.GetSqliteFederationBroadcastsAsync();

                // A null Importance becomes "Normal", and Status is set to "Active" for every
                // record.
                _allBroadcasts = new ObservableCollection<BroadcastItem>(
                    broadcasts.Select(b => new BroadcastItem
                    {
                        Id = b.SqliteFederationBroadcastId,
                        Title = b.Title,
                        Message = b.Body,
                        CreatedDate = b.DateCreated,
                        Priority = b.Importance ?? "Normal",
                        Status = "Active"
                    })
                );

                // Reapplies the current search text and sort to the newly loaded set.
                ApplyFilterAndSort();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading broadcasts: {ex.Message}");
                await AppShell.DisplaySnackbarAsync("Failed to load broadcasts. Please try again.");
            }
            finally
            {
                IsLoading = false;
            }
        }


        /// <summary>
        /// Priority is sorted as plain text, so for example "High", "Low" and "Normal" come out in
        /// alphabetical order rather than by rank.
        /// </summary>
        private void ApplyFilterAndSort()
        {
            IEnumerable<BroadcastItem> filtered = _allBroadcasts;

            // Apply search filter
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                // Search checks MessagePreview, not Message, so only the first 50 characters of a
                // message can match; a word at position 60 is not found.
                var searchLower = SearchText.ToLower();
                filtered = filtered.Where(b =>
                    b.Title.ToLower().Contains(searchLower) ||
                    b.MessagePreview.ToLower().Contains(searchLower) ||
                    b.Priority.ToLower().Contains(searchLower));
            }

            // Apply sorting
            filtered = SelectedSortIndex switch
            {
                0 => filtered.OrderByDescending(b => b.CreatedDate), // Date Newest
                1 => filtered.OrderBy(b => b.CreatedDate),           // Date Oldest
                2 => filtered.OrderBy(b => b.Priority),              // Priority
                3 => filtered.OrderBy(b => b.Title),                 // Title A-Z
                _ => filtered.OrderByDescending(b => b.CreatedDate)  // Default
            };

            // Add index
            var indexedBroadcasts = filtered.Select((item, index) =>
            {
                // The same BroadcastItem objects are shared with _allBroadcasts, so Index is
                // overwritten on each pass and gives the zero-based position in the current view.
                // The lazy Select only runs when the ObservableCollection constructor enumerates
                // it.
                item.Index = index;
                return item;
            });

            FilteredBroadcasts = new ObservableCollection<BroadcastItem>(indexedBroadcasts);
        }

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class BroadcastItem
    {
        public int Id { get; set; }
        public int Index { get; set; }
        public string Title { get; set; } = string.Empty;
        public string Message { get; set; } = string.Empty;
        public DateTime CreatedDate { get; set; }
        public string Priority { get; set; } = "Normal";
        public string Status { get; set; } = "Draft";

        public string MessagePreview
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Message))
                    return string.Empty;
                // An 80-character message gives its first 50 characters plus "..." (53
                // characters); a message of exactly 50 is returned unchanged.
                return Message.Length > 50 ? Message.Substring(0, 50) + "..." : Message;
            }
        }
    }
}
