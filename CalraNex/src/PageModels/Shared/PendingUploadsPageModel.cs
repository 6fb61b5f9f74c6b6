/*
 * Loads entity-update records from a service off the UI thread, then on the main thread stores
 * them as a master list and rebuilds a filtered, sorted copy that the page binds to. Changing the
 * search text, sort choice or status choice rebuilds that copy. Delete and clear-all remove
 * records from storage first, then from the master list, then rebuild the view. If loading or
 * deleting throws, the error is written to the console and the in-memory lists are not updated.
 */
using WelvaDor.Data.Models.Sqlite;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace CalraNex.PageModels.Shared;

/// <summary>
/// PageModel for the Pending Uploads diagnostic page.
/// Loads all <see cref="SqliteEntityUpdate"/> records from SQLite and exposes filter/sort state.
/// </summary>
public class PendingUploadsPageModel : INotifyPropertyChanged
{
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;

    private string _searchText = string.Empty;
    private int    _selectedSortIndex;
    private int    _selectedStatusIndex;
    /// <summary>
    /// Unfiltered master list; FilteredItems is always a new collection built from it, so the view
    /// gets a replaced collection rather than per-item change events.
    /// </summary>
    private ObservableCollection<SqliteEntityUpdate> _allItems      = [];
    private ObservableCollection<SqliteEntityUpdate> _filteredItems = [];

    public event PropertyChangedEventHandler? PropertyChanged;

    // ── Bindable properties ─────────────────────────────────────────────────

    public string SearchText
    {
        get => _searchText;
        // The view is rebuilt only when the value actually changes, so re-setting the same text
        // does no work.
        set { if (_searchText != value) { _searchText = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    public int SelectedSortIndex
    {
        get => _selectedSortIndex;
        set { if (_selectedSortIndex != value) { _selectedSortIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    public int SelectedStatusIndex
    {
        get => _selectedStatusIndex;
        set { if (_selectedStatusIndex != value) { _selectedStatusIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); } }
    }

    public ObservableCollection<SqliteEntityUpdate> FilteredItems
    {
        get => _filteredItems;
        // No equality check here, so every assignment raises PropertyChanged.
        set { _filteredItems = value; OnPropertyChanged(); }
    }

    // ── Commands ────────────────────────────────────────────────────────────

    public ICommand LoadDataCommand   { get; }
    public ICommand DeleteItemCommand { get; }
    public ICommand ClearAllPendingCommand { get; }

    // ── Construction ────────────────────────────────────────────────────────

    public PendingUploadsPageModel(ISqliteEntityUpdateService sqliteEntityUpdateService)
    {
        _sqliteEntityUpdateService = sqliteEntityUpdateService;

        LoadDataCommand        = new Command(async () => await LoadAsync());
        DeleteItemCommand      = new Command<SqliteEntityUpdate?>(async (item) => await DeleteItemAsync(item));
        ClearAllPendingCommand = new Command(async () => await ClearAllPendingAsync());
    }

    // ── Public initialisation ───────────────────────────────────────────────

    public async Task InitialiseAsync()
    {
        await LoadAsync();
    }

    // ── Private methods ────────────────────────────────────────────────────

    private async Task LoadAsync()
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run off the UI thread, which is why the
            // collection updates below are marshalled back to the main thread.
            var items = (await _sqliteEntityUpdateService.GetSqliteEntityUpdatesAsync().ConfigureAwait(false)).ToList();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _allItems = new ObservableCollection<SqliteEntityUpdate>(items);
                ApplyFilterAndSort();
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[PendingUploadsPageModel] Error loading: {ex.Message}");
        }
    }

    private void ApplyFilterAndSort()
    {
        // Each step wraps the previous query lazily; nothing is enumerated until the new
        // collection is built at the end.
        IEnumerable<SqliteEntityUpdate> result = _allItems;

        // Status filter
        result = SelectedStatusIndex switch
        {
            1 => result.Where(u => !u.IsSyncToSqlServerSuccess.GetValueOrDefault()),
            2 => result.Where(u =>  u.IsSyncToSqlServerSuccess.GetValueOrDefault()),
            _ => result
        };

        // Search
        if (!string.IsNullOrWhiteSpace(SearchText))
        {
            // Case-insensitive substring match on EntityUpdated, with null treated as empty; for
            // example "fix" matches "Fixture". Text that is only whitespace applies no search
            // filter.
            var lower = SearchText.ToLower();
            result = result.Where(u =>
                (u.EntityUpdated ?? string.Empty).ToLower().Contains(lower));
        }

        // Sort
        result = SelectedSortIndex switch
        {
            0 => result.OrderByDescending(u => u.EntityUpdateDateTime),
            1 => result.OrderBy(u => u.EntityUpdateDateTime),
            2 => result.OrderBy(u => u.EntityUpdated),
            3 => result.OrderByDescending(u => u.EntityUpdated),
            _ => result.OrderByDescending(u => u.EntityUpdateDateTime)
        };

        FilteredItems = new ObservableCollection<SqliteEntityUpdate>(result);
    }

    private async Task DeleteItemAsync(SqliteEntityUpdate? item)
    {
        if (item is null) return;
        try
        {
            // Storage is deleted before the in-memory removal, so if this throws the item stays
            // visible.
            await _sqliteEntityUpdateService.DeleteAsync(item.SqliteEntityUpdateId).ConfigureAwait(false);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                _allItems.Remove(item);
                ApplyFilterAndSort();
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[PendingUploadsPageModel] Error deleting item: {ex.Message}");
        }
    }

    private async Task ClearAllPendingAsync()
    {
        try
        {
            // Uses the same rule as status filter 1, so null-flag records are deleted too. ToList
            // takes a snapshot so _allItems can be modified in the loop below. If one delete fails
            // partway, the earlier ones are already gone from storage but the list is not
            // refreshed.
            var pending = _allItems.Where(u => !u.IsSyncToSqlServerSuccess.GetValueOrDefault()).ToList();
            foreach (var item in pending)
                await _sqliteEntityUpdateService.DeleteAsync(item.SqliteEntityUpdateId).ConfigureAwait(false);

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                foreach (var item in pending) _allItems.Remove(item);
                ApplyFilterAndSort();
            });
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[PendingUploadsPageModel] Error clearing pending: {ex.Message}");
        }
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters call this with no
    /// argument.
    /// </summary>
    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
