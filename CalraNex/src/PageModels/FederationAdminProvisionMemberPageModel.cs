/*
 * Backs a Shell page that creates a provisional member from a form. The affiliate and gender
 * arrive as query parameters. Once both are positive, the league picker is filled from local
 * SQLite. Saving validates the form and asks for confirmation. It then creates the member through
 * the SQL Server service, caches a copy in SQLite marked as already synced, and optionally assigns
 * the chosen league. Finally it broadcasts a MemberProvisionedMessage and refills the form for the
 * next entry.
 */
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Messages;
using CalraNex.Services;
using WelvaDor.Data.Models.Sqlite;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;

namespace CalraNex.PageModels;

[QueryProperty(nameof(AffiliateId), "affiliateId")]
[QueryProperty(nameof(GenderId), "genderId")]
public partial class FederationAdminProvisionMemberPageModel : ObservableObject
{
    private readonly IDirectSqlServerMemberLeagueService _directSqlServerMemberLeagueService;
    private readonly ISqliteAffiliateLeagueService _sqliteAffiliateLeagueService;
    private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly IAlertService _alertService;

    /// <summary>
    /// Set from the "affiliateId" query parameter; each change runs OnAffiliateIdChanged.
    /// </summary>
    [ObservableProperty]
    private int _affiliateId;

    [ObservableProperty]
    private int _genderId;

    [ObservableProperty]
    private bool _isBusy;

    [ObservableProperty]
    private string _name = string.Empty;

    [ObservableProperty]
    private string _surname = string.Empty;

    [ObservableProperty]
    private string _email = string.Empty;

    [ObservableProperty]
    private string _idNumber = string.Empty;

    [ObservableProperty]
    private string _cellphone = string.Empty;

    /// <summary>
    /// Uses a hand-written property with SetProperty. LoadLeaguesAsync mutates this collection in
    /// place rather than replacing it.
    /// </summary>
    private ObservableCollection<ProvisionLeagueItem> _availableLeagues = new();

    private ProvisionLeagueItem? _selectedLeague;

    public ObservableCollection<ProvisionLeagueItem> AvailableLeagues
    {
        get => _availableLeagues;
        set => SetProperty(ref _availableLeagues, value);
    }

    public ProvisionLeagueItem? SelectedLeague
    {
        get => _selectedLeague;
        set => SetProperty(ref _selectedLeague, value);
    }

    /// <summary>
    /// Has no setter of its own, so OnIsBusyChanged raises its change notification.
    /// </summary>
    public bool IsNotBusy => !IsBusy;

    public string PageTitle => "Provision Member";

    public FederationAdminProvisionMemberPageModel(
        IDirectSqlServerMemberLeagueService directSqlServerMemberLeagueService,
        ISqliteAffiliateLeagueService sqliteAffiliateLeagueService,
        ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
        ICurrentSessionService currentSessionService,
        IAlertService alertService)
    {
        _directSqlServerMemberLeagueService = directSqlServerMemberLeagueService;
        _sqliteAffiliateLeagueService = sqliteAffiliateLeagueService;
        _sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
        _currentSessionService = currentSessionService;
        _alertService = alertService;
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validate
        if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Surname))
        {
            await _alertService.ShowAsync("Validation", "Name and Surname are required.", "OK");
            return;
        }

        // Optional fields pass when blank; otherwise the untrimmed text must be exactly 13 digits.
        // For example "9001015009087" passes, a 12-digit value fails, and a value with a trailing
        // space fails.
        if (!string.IsNullOrWhiteSpace(IdNumber) && (IdNumber.Length != 13 || !IdNumber.All(char.IsDigit)))
        {
            await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
            return;
        }

        if (!string.IsNullOrWhiteSpace(Cellphone) && (Cellphone.Length != 10 || !Cellphone.All(char.IsDigit)))
        {
            await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
            return;
        }

        var confirmed = await _alertService.ConfirmAsync("Confirm", "Create this provisional member?", "Create", "Cancel");
        if (!confirmed) return;

        IsBusy = true;

        try
        {
            // A season id of 0 is treated as not yet loaded, so the session is loaded once before
            // the id is read.
            if (_currentSessionService.CurrentCalendarSeasonId == 0)
                await _currentSessionService.LoadAsync();

            var calendarSeasonId = _currentSessionService.CurrentCalendarSeasonId;

            // Blank optional text becomes null and other text is trimmed, while Name and Surname
            // go through unchanged. A non-positive affiliate or gender becomes null. The fourth
            // result element is discarded.
            var (success, memberId, error, _) = await _directSqlServerMemberLeagueService
                .CreateMemberAsync(
                    Name,
                    Surname,
                    string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                    string.IsNullOrWhiteSpace(IdNumber) ? null : IdNumber.Trim(),
                    string.IsNullOrWhiteSpace(Cellphone) ? null : Cellphone.Trim(),
                    AffiliateId > 0 ? AffiliateId : null,
                    GenderId > 0 ? GenderId : null,
                    registrationTypeId: 3,
                    calendarSeasonId);

            if (!success || !memberId.HasValue)
            {
                await _alertService.ShowAsync("Error", error ?? "Failed to create member.", "OK");
                return;
            }

            // The server row already exists here, so any exception from the local cache write is
            // swallowed. League assignment and the success message still follow.
            try
            {
                // Marked SyncRequired false and IsSyncToSqlServerSuccess true because the server
                // already holds this member; MemberId and FederationMemberV1Id both take the
                // server id.
                var cachedMember = new SqliteCurrentSeasonMember
                {
                    MemberId = memberId.Value,
                    Name = Name,
                    Surname = Surname,
                    MemberName = Name,
                    MemberSurname = Surname,
                    Email = string.IsNullOrWhiteSpace(Email) ? null : Email.Trim(),
                    IdNumber = string.IsNullOrWhiteSpace(IdNumber) ? null : IdNumber.Trim(),
                    Cellphone = string.IsNullOrWhiteSpace(Cellphone) ? null : Cellphone.Trim(),
                    AssociationFederationAffiliateId = AffiliateId > 0 ? AffiliateId : null,
                    GenderId = GenderId > 0 ? GenderId : null,
                    CalendarSeasonId = calendarSeasonId,
                    IsActive = true,
                    SyncRequired = false,
                    IsSyncToSqlServerSuccess = true,
                    FederationMemberV1Id = memberId.Value
                };
                await _sqliteCurrentSeasonMemberService.AddAsync(cachedMember);
            }
            catch { }

            // Assign the league if one was selected
            var leagueAssigned = false;
            // No selection, or the "-- None --" entry with its null id, skips assignment entirely.
            if (SelectedLeague?.AffiliateLeagueV1Id != null)
            {
                // A failed assignment is reported to the user; the member itself stays created. Passing
                // a null current league makes this a first assignment.
                var (leagueSuccess, _) = await _directSqlServerMemberLeagueService.UpdateMemberLeagueAssignmentAsync(
                    memberId: memberId.Value,
                    affiliateLeagueMemberV1Id: null,
                    newAffiliateLeagueV1Id: SelectedLeague.AffiliateLeagueV1Id,
                    associationFederationAffiliateId: AffiliateId,
                    genderId: GenderId,
                    calendarSeasonId: calendarSeasonId);

                // Chooses which success message is shown below.
                leagueAssigned = leagueSuccess;
                if (!leagueSuccess)
                {
                    await _alertService.ShowAsync("Warning",
                        $"{Name} {Surname} was created, but the league could not be assigned.", "OK");
                }
            }

            // Carries the new member id and is sent even when league assignment failed.
            WeakReferenceMessenger.Default.Send(new MemberProvisionedMessage { MemberId = memberId.Value });
            var msg = leagueAssigned
                ? $"{Name} {Surname} has been provisioned and assigned to {SelectedLeague.LeagueName}."
                : $"{Name} {Surname} has been provisioned successfully.";
            await _alertService.ShowAsync("Success", msg, "OK");

            // Affiliate, gender and the league list are kept, so several members can be entered in
            // a row.
            ResetForm();
        }
        catch (Exception ex)
        {
            // Catches failures from session loading, member creation and league assignment.
            await _alertService.ShowAsync("Error", $"Failed to create member: {ex.Message}", "OK");
        }
        finally
        {
            // Runs on every path out of the try block, including the early return after a failed
            // create, so the form is never left busy.
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task ReturnAsync()
    {
        // Sends the message with MemberId at its default before going back one page.
        WeakReferenceMessenger.Default.Send(new MemberProvisionedMessage());
        await Shell.Current.GoToAsync("..");
    }

    partial void OnAffiliateIdChanged(int value)
    {
        // Fills placeholder ID and contact values only when no ID has been entered yet.
        if (value > 0 && string.IsNullOrEmpty(IdNumber))
            GenerateUniqueIds();

        // Whichever of affiliate or gender is set second triggers the load. This is
        // fire-and-forget; LoadLeaguesAsync catches its own exceptions.
        if (value > 0 && GenderId > 0)
            _ = LoadLeaguesAsync();
    }

    partial void OnGenderIdChanged(int value)
    {
        if (value > 0 && AffiliateId > 0)
            _ = LoadLeaguesAsync();
    }

    partial void OnIsBusyChanged(bool value)
    {
        OnPropertyChanged(nameof(IsNotBusy));
    }

    private void GenerateUniqueIds()
    {
        // Takes the last 13 digits of the Unix millisecond clock. For example 1700000000123 is
        // already 13 long, so IdNumber becomes the whole string, which passes SaveAsync's 13-digit
        // check.
        var timestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        IdNumber = timestamp.Substring(timestamp.Length - 13);

        // Reads the clock a second time, so the two values may differ by a millisecond. From
        // 1700000000123 the last 9 digits "000000123" give Cellphone "0000000123", which is 10
        // digits.
        var phoneTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds().ToString();
        Cellphone = "0" + phoneTimestamp.Substring(phoneTimestamp.Length - 9);
    }

    private async Task LoadLeaguesAsync()
    {
        try
        {
            // Keeps only active leagues of the current gender, sorted by name.
            var leagues = (await _sqliteAffiliateLeagueService.GetSqliteAffiliateLeaguesFromSqliteAsync(AffiliateId))
                .Where(l => l.GenderId == GenderId && l.IsActive)
                .OrderBy(l => l.AffiliateLeagueName)
                .ToList();

            // Clearing in place lets bound views see the change without replacing the collection.
            AvailableLeagues.Clear();
            // The entry with a null id always comes first and is selected by default, so no league
            // is assigned unless the user picks one.
            AvailableLeagues.Add(new ProvisionLeagueItem
            {
                AffiliateLeagueV1Id = null,
                LeagueName = "-- None --"
            });

            foreach (var league in leagues)
            {
                AvailableLeagues.Add(new ProvisionLeagueItem
                {
                    AffiliateLeagueV1Id = league.AffiliateLeagueV1Id,
                    LeagueName = league.AffiliateLeagueName ?? "Unnamed League"
                });
            }

            // Resets the selection after every reload, discarding any earlier choice.
            SelectedLeague = AvailableLeagues.FirstOrDefault();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Name, Surname and Email are cleared, while IdNumber and Cellphone receive fresh generated
    /// values instead of being emptied.
    /// </summary>
    private void ResetForm()
    {
        Name = string.Empty;
        Surname = string.Empty;
        Email = string.Empty;
        SelectedLeague = AvailableLeagues.FirstOrDefault();
        GenerateUniqueIds();
    }
}
