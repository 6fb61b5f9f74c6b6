/*
 * Backs the member detail screen. LoadMember copies a MemberItem into bindable properties and sets
 * MemberId, which LoadLeagueHistoryAsync then uses to fill LeagueHistory from league-member
 * records, newest first. SavePersonalInfoAsync validates the edited ID and contact numbers and
 * asks for confirmation. It then writes them to the local member record flagged for sync, adds an
 * entity update entry and tries a sync-up, clearing the flag only when that returns true. The item
 * classes at the top are plain display rows with no change notification.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Services;

namespace CalraNex.PageModels;

public class LeagueHistoryItem
{
    public string LeagueName { get; set; } = string.Empty;
    public string DateRange { get; set; } = string.Empty;
    public string Role { get; set; } = string.Empty;
    public string PlayerNumber { get; set; }
    /// <summary>
    /// An empty role, which LoadLeagueHistoryAsync gives to ordinary players, reads false. A null
    /// or empty player number also reads false.
    /// </summary>
    public bool HasRole => !string.IsNullOrEmpty(Role);
    public bool HasPlayerNumber => !string.IsNullOrEmpty(PlayerNumber);
}

public class AchievementItem
{
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime Date { get; set; }
}

public class SanctionItem
{
    public string SanctionType { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime Date { get; set; }
}

public class AffiliateMemberDetailsPageModel : INotifyPropertyChanged
{
    private readonly ISqliteCurrentSeasonMemberService _memberService;
    private readonly ISqliteAffiliateLeagueMemberService _leagueMemberService;
    private readonly ISqliteEntityUpdateService _entityUpdateService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IAlertService _alertService;
    public event PropertyChangedEventHandler PropertyChanged;

    private string _fullName = string.Empty;
    public string FullName
    {
        get => _fullName;
        // Also announces Initials, because its getter is derived from FullName.
        set { _fullName = value; OnPropertyChanged(); OnPropertyChanged(nameof(Initials)); }
    }

    private string _email = string.Empty;
    public string Email
    {
        get => _email;
        set { _email = value; OnPropertyChanged(); }
    }

    private string _affiliate = string.Empty;
    public string Affiliate
    {
        get => _affiliate;
        set { _affiliate = value; OnPropertyChanged(); }
    }

    private string _memberNumber = string.Empty;
    public string MemberNumber
    {
        get => _memberNumber;
        set { _memberNumber = value; OnPropertyChanged(); OnPropertyChanged(nameof(Initials)); }
    }

    private string _idNumber = string.Empty;
    public string IdNumber
    {
        get => _idNumber;
        set { _idNumber = value; OnPropertyChanged(); }
    }

    private string _cellphone = string.Empty;
    public string Cellphone
    {
        get => _cellphone;
        set { _cellphone = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Set only by LoadMember. LoadLeagueHistoryAsync and SavePersonalInfoAsync both key their
    /// lookups on it, so LoadMember must run before either of them.
    /// </summary>
    public int MemberId { get; private set; }
    public string Initials
    {
        get
        {
            // Takes the first letters of the first and last words, upper-cased. "ab cd ef" gives
            // "AE", a single word "ab" gives "A", and a blank name gives "?".
            var parts = FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2)
                return $"{parts[0][0]}{parts[parts.Length - 1][0]}".ToUpper();
            if (parts.Length == 1 && parts[0].Length > 0)
                return parts[0][0].ToString().ToUpper();
            return "?";
        }
    }

    public ObservableCollection<LeagueHistoryItem> LeagueHistory { get; } = new();
    public ObservableCollection<AchievementItem> Achievements { get; } = new();
    public ObservableCollection<SanctionItem> Penalties { get; } = new();
    public ObservableCollection<SanctionItem> Sanctions { get; } = new();

    public ICommand BackCommand { get; }
    public ICommand SavePersonalInfoCommand { get; }

    public AffiliateMemberDetailsPageModel(
        ISqliteCurrentSeasonMemberService memberService,
        ISqliteAffiliateLeagueMemberService leagueMemberService,
        ISqliteEntityUpdateService entityUpdateService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _memberService = memberService;
        _leagueMemberService = leagueMemberService;
        _entityUpdateService = entityUpdateService;
        _dataSyncUpService = dataSyncUpService;
        _alertService = alertService;
        // Both commands start the async methods without a caller awaiting them.
        // SavePersonalInfoAsync reports its own outcomes through alerts.
        BackCommand = new Command(async () => await GoBack());
        SavePersonalInfoCommand = new Command(async () => await SavePersonalInfoAsync());
    }

    private async Task GoBack()
    {
        await Shell.Current.GoToAsync("..");
    }

    public async Task LoadLeagueHistoryAsync()
    {
        try
        {
            // The list is cleared only after the fetch returns, so a fetch that throws leaves the
            // previous history in place.
            var leagues = await _leagueMemberService.GetByMemberIdAsync(MemberId);
            LeagueHistory.Clear();
            // Rows are ordered newest first by start date. Months are shown as "MMM yyyy" and
            // joined by an en dash, and an open-ended membership shows "Present".
            foreach (var league in leagues.OrderByDescending(r => r.AffiliateLeagueMemberDateFrom))
            {
                var dateTo = league.AffiliateLeagueMemberDateTo.HasValue
                    ? league.AffiliateLeagueMemberDateTo.Value.ToString("MMM yyyy")
                    : "Present";
                var dateRange = $"{league.AffiliateLeagueMemberDateFrom:MMM yyyy} – {dateTo}";
                // Captain takes precedence over vice-captain, and anyone else gets an empty role
                // so that HasRole is false. A null league name becomes "Unknown League".
                LeagueHistory.Add(new LeagueHistoryItem
                {
                    LeagueName = league.AffiliateLeagueName ?? "Unknown League",
                    DateRange = dateRange,
                    Role = league.IsCaptain ? "Captain" : league.IsViceCaptain ? "Vice-Captain" : string.Empty,
                    PlayerNumber = league.PlayerNumber
                });
            }
        }
        catch (Exception ex)
        {
            // Failures are only written to the console; no alert is shown.
            Console.WriteLine("Error loading league history: " + ex.Message);
        }
    }

    private async Task SavePersonalInfoAsync()
    {
        // Each field is optional, and a blank or whitespace value skips its check. Otherwise the
        // ID must be exactly 13 digits and the contact number exactly 10 digits. For example, a
        // 9-digit contact number stops the save with an alert before anything is written.
        if (!string.IsNullOrWhiteSpace(IdNumber))
        {
            if (IdNumber.Length != 13 || !IdNumber.All(char.IsDigit))
            {
                await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
                return;
            }
        }

        if (!string.IsNullOrWhiteSpace(Cellphone))
        {
            if (Cellphone.Length != 10 || !Cellphone.All(char.IsDigit))
            {
                await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
                return;
            }
        }

        // Cancelling leaves the entered values in the properties but writes nothing.
        var confirmed = await _alertService.ConfirmAsync("Confirm", "Save changes to personal information?", "Save", "Cancel");
        if (!confirmed)
            return;

        try
        {
            // The stored record is reloaded by MemberId, and only IdNumber, Cellphone and the sync
            // flag are changed on it. All other stored columns keep their values.
            var entity = await _memberService.GetByIdAsync(MemberId);
            if (entity == null)
            {
                await _alertService.ShowAsync("Error", "Member record not found.", "OK");
                return;
            }

            entity.IdNumber = IdNumber;
            entity.Cellphone = Cellphone;
            // The local write happens with SyncRequired set, before any sync-up. If the sync-up
            // returns false or throws, the record stays flagged.
            entity.SyncRequired = true;

            await _memberService.UpdateMemberAsync(entity);

            var memberUpdateEntry = new SqliteEntityUpdate
            {
                EntityUpdated = "Member"
            };
            // Records that a Member entity changed. The same instance is updated below if the
            // sync-up succeeds.
            await _entityUpdateService.AddAsync(memberUpdateEntry);

            // The sync-up receives a new member object carrying only MemberId, IdNumber and
            // Cellphone, not the stored entity.
            var syncSuccess = await _dataSyncUpService.SyncUpMembersAsync(new SqliteCurrentSeasonMember
            {
                MemberId = MemberId,
                IdNumber = IdNumber,
                Cellphone = Cellphone
            });

            if (syncSuccess)
            {
                memberUpdateEntry.IsSyncToSqlServerSuccess = true;
                await _entityUpdateService.UpdateAsync(memberUpdateEntry);
                entity.SyncRequired = false;
                await _memberService.UpdateMemberAsync(entity);
            }

            // Shown whenever no exception occurred, whether the sync-up returned true or false.
            await _alertService.ShowAsync("Saved", "Personal information updated successfully.", "OK");
        }
        catch (Exception ex)
        {
            // Steps finished before the exception, such as the local update, stay in place.
            await _alertService.ShowAsync("Error", "Failed to save: " + ex.Message, "OK");
        }
    }

    public void LoadMember(MemberItem member)
    {
        // Only the values are copied and the MemberItem itself is not kept, so edits made here do
        // not change the list row.
        MemberId = member.MemberId;
        FullName = member.FullName;
        Email = member.Email;
        Affiliate = member.Affiliate;
        MemberNumber = member.MemberNumber;
        IdNumber = member.IdNumber;
        Cellphone = member.Cellphone;
    }

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
