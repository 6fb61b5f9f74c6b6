/*
 * Backs a form that creates an affiliate league. Navigation query values supply the affiliate name
 * and id, and LoadLeaguesAsync fills the league picker, reads the current calendar season id from
 * SQLite and resolves the signed-in member's id from the stored email. SaveAsync checks the form
 * and writes the record plus an entity-update row to SQLite. When online and a member id is known,
 * it also posts the same record to SQL Server and marks that update row as synced. The season,
 * affiliate and member ids are private fields shared by these methods, so ApplyQueryAttributes and
 * LoadLeaguesAsync must run before a save can pass its zero-id checks.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Services;
using Microsoft.Maui.Controls;

namespace CalraNex.ViewModels.FederationAdmin;

public partial class FederationAffiliateLeagueDetailViewModel : ObservableObject, IQueryAttributable
{
    private readonly ISqliteLeagueService _sqliteLeagueService;
    private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
    private readonly ISqlServerAffiliateLeagueService _sqlServerAffiliateLeagueService;
    private readonly IConnectivityService _connectivityService;
    private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
    private readonly ISqliteCalendarSeasonService _sqliteCalendarSeasonService;
    private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
    private readonly ISqlServerCurrentSeasonMemberService _sqlServerCurrentSeasonMemberService;
    private readonly IAlertService _alertService;

    /// <summary>
    /// Replaced as a whole by LoadLeaguesAsync rather than changed item by item.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<LeagueOption> _leagues = new();

    [ObservableProperty]
    private LeagueOption? _selectedLeague;

    [ObservableProperty]
    private GenderOption? _selectedGender;

    [ObservableProperty]
    private bool _isActive = true;

    /// <summary>
    /// The notify attribute makes the error flag re-evaluate on every keystroke once a save has
    /// been attempted.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AffiliateLeagueNameHasError))]
    private string _affiliateLeagueName = string.Empty;

    [ObservableProperty]
    private string _affiliateName = string.Empty;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// Keeps the name error hidden until the first save attempt, and is never reset afterwards.
    /// </summary>
    private bool _saveAttempted;

    /// <summary>
    /// True only after a save attempt with an empty or whitespace name, so "   " shows the error
    /// but an untouched new form does not.
    /// </summary>
    public bool AffiliateLeagueNameHasError => _saveAttempted && string.IsNullOrWhiteSpace(AffiliateLeagueName);

    /// <summary>
    /// Zero means not yet known. SaveAsync refuses to save when the season or affiliate id is 0,
    /// and skips the SQL Server upload when the member id is 0.
    /// </summary>
    private int _calendarSeasonId;
    private int _associationFederationAffiliateId;
    private int _byMemberId;

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("affiliateName", out var aff))
        {
            // The value is URL-unescaped, so "North%20Region" becomes "North Region", and a null
            // value becomes an empty string.
            AffiliateName = Uri.UnescapeDataString(aff?.ToString() ?? string.Empty);
        }

        if (query.TryGetValue("associationFederationAffiliateId", out var afId))
        {
            // A missing or non-numeric id leaves the field at 0, which later stops SaveAsync with
            // an alert.
            if (int.TryParse(afId?.ToString(), out int afIdParsed))
            {
                _associationFederationAffiliateId = afIdParsed;
            }
        }
    }

    /// <summary>
    /// These are fixed choices, and the chosen GenderId is copied into both the SQLite and SQL
    /// Server records.
    /// </summary>
    public IReadOnlyList<GenderOption> Genders { get; } = new List<GenderOption>
    {
        new() { GenderId = 1, GenderName = "Female" },
        new() { GenderId = 2, GenderName = "Male" }
    };

    public FederationAffiliateLeagueDetailViewModel(
        ISqliteLeagueService sqliteLeagueService,
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
        ISqlServerAffiliateLeagueService sqlServerAffiliateLeagueService,
        IConnectivityService connectivityService,
        ISqliteEntityUpdateService sqliteEntityUpdateService,
        ISqliteCalendarSeasonService sqliteCalendarSeasonService,
        ISqliteAffiliateAdminService sqliteAffiliateAdminService,
        ISqlServerCurrentSeasonMemberService sqlServerCurrentSeasonMemberService,
        IAlertService alertService)
    {
        _sqliteLeagueService = sqliteLeagueService;
        _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
        _sqlServerAffiliateLeagueService = sqlServerAffiliateLeagueService;
        _connectivityService = connectivityService;
        _sqliteEntityUpdateService = sqliteEntityUpdateService;
        _sqliteCalendarSeasonService = sqliteCalendarSeasonService;
        _sqliteAffiliateAdminService = sqliteAffiliateAdminService;
        _sqlServerCurrentSeasonMemberService = sqlServerCurrentSeasonMemberService;
        _alertService = alertService;
    }

    public async Task LoadLeaguesAsync()
    {
        // IsBusy is shared with SaveAsync, so a load requested while a save runs returns without
        // loading anything.
        if (IsBusy)
            return;

        IsBusy = true;
        try
        {
            // Both SQLite reads start before either is awaited so they run concurrently, and
            // reading Result after WhenAll does not block.
            var leaguesTask = _sqliteLeagueService.GetSqliteLeaguesFromSqliteAsync();
            var seasonTask = _sqliteCalendarSeasonService.GetCurrentCalendarSeasonFromSqliteAsync();

            await Task.WhenAll(leaguesTask, seasonTask);

            var leagues = leaguesTask.Result.Select(l => new LeagueOption
            {
                LeagueId = l.LeagueId,
                LeagueName = l.LeagueName
            });

            Leagues = new ObservableCollection<LeagueOption>(leagues);
            // A missing season gives 0, which SaveAsync reports as no active calendar season.
            _calendarSeasonId = seasonTask.Result?.CalendarSeasonId ?? 0;

            // Resolve the current member's ID for the SQL Server upload audit trail
            var userEmail = await SecureStorage.GetAsync("auth_email");
            if (!string.IsNullOrEmpty(userEmail))
            {
                var member = await _sqlServerCurrentSeasonMemberService.GetSqlServerMemberFromApiAsync(userEmail);
                if (member != null)
                    _byMemberId = member.MemberId;
            }
        }
        catch (Exception ex)
        {
            // Errors are only logged, and fields set before the failure keep their values; for
            // example, a failed member lookup still leaves leagues and season loaded.
            Console.WriteLine($"Error loading data: {ex.Message}");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Set before validation so the name error appears on the very first click of Save.
        _saveAttempted = true;
        OnPropertyChanged(nameof(AffiliateLeagueNameHasError));

        if (SelectedLeague == null || SelectedGender == null ||
            string.IsNullOrWhiteSpace(AffiliateLeagueName))
        {
            // Missing league or gender returns silently with no alert, because only the name has
            // an error flag.
            return;
        }

        if (_associationFederationAffiliateId == 0)
        {
            await _alertService.ShowAsync("Error", "No association Federation Affiliate Id found. Please sync seasons and try again.", "OK");
            return;
        }

        if (_calendarSeasonId == 0)
        {
            await _alertService.ShowAsync("Error", "No active calendar season found. Please sync seasons and try again.", "OK");
            return;
        }

        IsBusy = true;
        try
        {
            var dateFrom = DateTime.Now;
            // The record runs from now until the last day of the current year.
            var dateTo = new DateTime(dateFrom.Year, 12, 31);

            // Save to SQLite first (source of truth)
            await _sqliteAffiliateLeagueService.AddSqliteAffiliateLeagueAsync(new SqliteAffiliateLeague
            {
                AffiliateLeagueName = AffiliateLeagueName,
                AssociationFederationAffiliateId = _associationFederationAffiliateId,
                LeagueId = SelectedLeague.LeagueId,
                GenderId = SelectedGender.GenderId,
                IsActive = IsActive,
                CalendarSeasonId = _calendarSeasonId,
                AffiliateLeagueDateFrom = dateFrom,
                AffiliatLeagueDateTo = dateTo
            });

            // Logs that an AffiliateLeague changed. Its sync flag is set true only after a
            // successful upload, so an unflagged row marks a change not yet on SQL Server.
            var entityUpdate = new SqliteEntityUpdate
            {
                EntityUpdated = "AffiliateLeague"
            };
            await _sqliteEntityUpdateService.AddAsync(entityUpdate);

            // Attempt SQL Server sync if online
            if (_connectivityService.IsOnline)
            {
                // This inner catch keeps an upload failure from reaching the outer alert, because
                // the local save has already happened and the page still closes.
                try
                {
                    // Fall back to resolving member ID if LoadLeaguesAsync hasn't run yet
                    if (_byMemberId == 0)
                    {
                        var userEmail = await SecureStorage.GetAsync("auth_email");
                        if (!string.IsNullOrEmpty(userEmail))
                        {
                            var member = await _sqlServerCurrentSeasonMemberService.GetSqlServerMemberFromApiAsync(userEmail);
                            if (member != null)
                                _byMemberId = member.MemberId;
                        }
                    }

                    // Without a member id nothing is uploaded, and the update row stays unflagged.
                    if (_byMemberId == 0)
                    {
                        Console.WriteLine("SQL Server sync skipped: audit member ID could not be resolved.");
                    }
                    else if (await _sqlServerAffiliateLeagueService.AddSqlServerAffiliateLeagueAsync(new SqlServerAffiliateLeague
                    {
                        AffiliateLeagueName = AffiliateLeagueName,
                        AssociationFederationAffiliateId = _associationFederationAffiliateId,
                        LeagueId = SelectedLeague.LeagueId,
                        GenderId = SelectedGender.GenderId,
                        IsActive = IsActive,
                        AffiliateLeagueDateFrom = dateFrom,
                        AffiliatLeagueDateTo = dateTo,
                        CalendarSeasonId = _calendarSeasonId,
                        ByMemberId = _byMemberId
                    }))
                    {
                        // Marks the entity-update row created above as synced, and only after the
                        // SQL Server add reports success.
                        entityUpdate.IsSyncToSqlServerSuccess = true;
                        await _sqliteEntityUpdateService.UpdateAsync(entityUpdate);
                    }
                }
                catch (Exception sqlEx)
                {
                    // SQL Server sync failed, but SQLite save succeeded - entity stays not synced
                    Console.WriteLine($"SQL Server sync failed (will retry later): {sqlEx.Message}");
                }
            }

            // Reached after the local save whatever the upload outcome, so the user leaves the
            // page even when offline.
            await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex)
        {
             Console.WriteLine($"Error saving league: {ex.Message}");
            // Failures in the SQLite writes or in navigation end here, and the page stays open for
            // another try.
            await _alertService.ShowAsync("Error", "Failed to save league. Please try again.", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task CancelAsync()
    {
        // Leaves the page without saving or validating anything.
        await Shell.Current.GoToAsync("..");
    }
}
