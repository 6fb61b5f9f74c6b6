/*
 * Holds the state behind a fixture chat screen: an ordered message list, the text being typed, a
 * busy flag and the current season id. InitialiseAsync reads the current calendar season once and
 * posts a greeting. The send command appends the trimmed input as a user message and empties the
 * input. The clear command resets the list to a single notice.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using CalraNex.Models;
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;

namespace CalraNex.ViewModels.FederationAdmin;

public partial class FederationAdminFixtureViewModel : ObservableObject
{
    private readonly ISqliteCalendarSeasonService _calendarSeasonService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;

    public ObservableCollection<FederationAdminFixtureMessage> Messages { get; } = new();

    [ObservableProperty] private string _userInput = string.Empty;
    [ObservableProperty] private bool _isBusy;
    [ObservableProperty] private int _calendarSeasonId;

    public FederationAdminFixtureViewModel(
        ISqliteCalendarSeasonService calendarSeasonService,
        ISqliteEntityUpdateService sqliteEntityUpdateService)
    {
        _calendarSeasonService = calendarSeasonService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
    }

    public async Task InitialiseAsync()
    {
        var currentSeason = await _calendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();
        // When no current season is found, the id is left at 0.
        CalendarSeasonId = currentSeason?.CalendarSeasonId ?? 0;

        // The greeting is added on every call, so calling InitialiseAsync twice shows two
        // greetings.
        Messages.Add(new FederationAdminFixtureMessage
        {
            Text = "👋 Hi! Ask me anything about fixtures — dates, teams, venues, or officials.",
            IsUser = false
        });
    }

    /// <summary>
    /// Ignores blank input and any send made while busy. IsBusy is set for the send and cleared
    /// when it ends, so the next message is taken.
    /// </summary>
    [RelayCommand]
    private async Task SendAsync()
    {
        // Trimming first makes input of spaces alone count as blank, and the stored message holds
        // the trimmed text.
        var text = UserInput.Trim();
        if (string.IsNullOrWhiteSpace(text) || IsBusy) return;

        IsBusy = true;
        try
        {
            Messages.Add(new FederationAdminFixtureMessage { Text = text, IsUser = true });
            // Resetting through the generated property raises a change notification, so a bound
            // entry box empties too.
            UserInput = string.Empty;
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand] private void ClearHistory()
    {
        // Clearing and then adding leaves exactly one non-user message, so the list is not empty
        // after this command.
        Messages.Clear();
        Messages.Add(new FederationAdminFixtureMessage
        {
            Text = "🔄 Conversation cleared. How can I help you with fixtures?",
            IsUser = false
        });
    }
}

/// <summary>
/// IsUser is true for typed entries and false for the greeting and cleared notices the view model
/// posts itself.
/// </summary>
public class FederationAdminFixtureMessage
{
    public string Text { get; set; } = string.Empty;
    public bool IsUser { get; set; }
}
