/*
 * Loads federation broadcasts from the local SQLite service into BroadcastItem rows for the list
 * screen, newest first. IsLoading is true for the whole of each load.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace CalraNex.PageModels;

public class BroadcastsPageModel : INotifyPropertyChanged
{
    private readonly ISqliteFederationBroadcastService _sqliteFederationBroadcastService;
    public event PropertyChangedEventHandler PropertyChanged;

    private ObservableCollection<BroadcastItem> _broadcasts = new();
    public ObservableCollection<BroadcastItem> Broadcasts
    {
        get => _broadcasts;
        set
        {
            // Compares references: assigning a new collection always notifies, and reassigning the
            // current one does nothing.
            if (_broadcasts != value)
            {
                _broadcasts = value;
                OnPropertyChanged(nameof(Broadcasts));
            }
        }
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }
    }

    public BroadcastsPageModel(ISqliteFederationBroadcastService sqliteFederationBroadcastService)
    {
        _sqliteFederationBroadcastService = sqliteFederationBroadcastService;
    }

    public async Task LoadBroadcastsAsync()
    {
        IsLoading = true;
        try
        {
            var broadcasts = await _sqliteFederationBroadcastService.GetSqliteFederationBroadcastsAsync();
            // Body maps to Message, a null Importance becomes "Normal", and every row is marked
            // "Active". The query is lazy, so the mapping and sort run when the collection below
            // is built, still inside the try.
            var items = broadcasts.Select(b => new BroadcastItem
            {
                Id = b.SqliteFederationBroadcastId,
                Title = b.Title,
                Message = b.Body,
                CreatedDate = b.DateCreated,
                Priority = b.Importance ?? "Normal",
                Status = "Active"
            }).OrderByDescending(b => b.CreatedDate);
            // A whole new collection replaces the old one rather than being edited in place.
            Broadcasts = new ObservableCollection<BroadcastItem>(items);
        }
        catch (Exception ex)
        {
            // On failure the previous Broadcasts stay in place, and the user sees a snackbar.
            Console.WriteLine("Error loading broadcasts: " + ex.Message);
            await AppShell.DisplaySnackbarAsync("Failed to load broadcasts. Please try again.");
        }
        finally
        {
            // Reset in finally, so a failed load still turns IsLoading off.
            IsLoading = false;
        }
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
