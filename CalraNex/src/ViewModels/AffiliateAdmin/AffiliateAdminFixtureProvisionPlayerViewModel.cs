/*
 * Validates a provisional player's details, writes a new current-season member and a matching
 * fixture member row to local SQLite, and syncs each row. Shell query parameters supply the
 * fixture, side, affiliate, league and gender context before the save command runs. SaveAsync
 * checks the inputs in a fixed order and asks for confirmation, then holds IsBusy while it writes.
 * The fixture row is built after the member's sync, because it takes its member ids from the
 * synced member. On success it shows an alert and navigates back on the main thread.
 */
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CalraNex.Services.Sync;

namespace CalraNex.ViewModels.AffiliateAdmin
{
    [QueryProperty(nameof(FixtureId), "fixtureId")]
    [QueryProperty(nameof(IsHomeTeam), "isHomeTeam")]
    [QueryProperty(nameof(AffiliateId), "affiliateId")]
    [QueryProperty(nameof(LeagueId), "leagueId")]
    [QueryProperty(nameof(GenderId), "genderId")]
    public partial class AffiliateAdminFixtureProvisionPlayerViewModel : ObservableObject
    {
        private readonly ISqliteAffiliateMemberService _affiliateMemberService;
        private readonly ISqliteFixtureMemberService _fixtureMemberService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ISqliteEntityUpdateService _entityUpdateService;
        private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
        private readonly IAlertService _alertService;
        private readonly DataSyncFacade _dataSyncFacade;

        /// <summary>
        /// Values come from navigation query parameters. A zero AffiliateId or GenderId is stored
        /// as null on the new member, while FixtureId and LeagueId are copied as they are.
        /// </summary>
        [ObservableProperty] private int _fixtureId;
        [ObservableProperty] private bool _isHomeTeam;
        [ObservableProperty] private int _affiliateId;
        [ObservableProperty] private int _leagueId;
        [ObservableProperty] private int _genderId;
        [ObservableProperty] private bool _isBusy;

        /// <summary>
        /// IsNotBusy is a plain computed property, so SaveAsync raises its change notification by
        /// hand each time it sets IsBusy.
        /// </summary>
        public bool IsNotBusy => !IsBusy;
        public string PageTitle => "Provision Player";

        /// <summary>
        /// These fields start as empty strings, not null, so the Trim calls in SaveAsync have a
        /// value to work on when a field is left untouched.
        /// </summary>
        [ObservableProperty] private string _name = string.Empty;
        [ObservableProperty] private string _surname = string.Empty;
        [ObservableProperty] private string _email = string.Empty;
        [ObservableProperty] private string _idNumber = string.Empty;
        [ObservableProperty] private string _cellphone = string.Empty;

        public AffiliateAdminFixtureProvisionPlayerViewModel(
            ISqliteAffiliateMemberService affiliateMemberService,
            ISqliteFixtureMemberService fixtureMemberService,
            ICurrentSessionService currentSessionService,
            ISqliteEntityUpdateService entityUpdateService,
            ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
            IAlertService alertService,
            DataSyncFacade dataSyncFacade)
        {
            _affiliateMemberService = affiliateMemberService;
            _fixtureMemberService = fixtureMemberService;
            _currentSessionService = currentSessionService;
            _entityUpdateService = entityUpdateService;
            _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
            _alertService = alertService;
            _dataSyncFacade = dataSyncFacade;
        }

        [RelayCommand]
        private async Task SaveAsync()
        {
            // Each check returns as soon as it fails, so the user sees one validation message at a
            // time. Names made only of whitespace count as missing.
            if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Surname))
            {
                await _alertService.ShowAsync("Validation", "Name and Surname are required.", "OK");
                return;
            }

            // Validate ID number if provided — must be exactly 13 digits
            if (!string.IsNullOrWhiteSpace(IdNumber))
            {
                // The length is checked before trimming. "9001015009087" passes, while the same
                // digits with a leading space are 14 characters and are rejected.
                var idDigits = IdNumber.Length == 13 && IdNumber.All(char.IsDigit);
                if (!idDigits)
                {
                    await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
                    return;
                }
            }

            // Validate cellphone if provided — must be 10 digits
            if (!string.IsNullOrWhiteSpace(Cellphone))
            {
                // For example, "0821234567" passes. "082 123 4567" fails because of its spaces,
                // and "082123456" fails because it has only 9 characters.
                var phoneDigits = Cellphone.Length == 10 && Cellphone.All(char.IsDigit);
                if (!phoneDigits)
                {
                    await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
                    return;
                }
            }

            // Check for duplicate email in current season members
            if (!string.IsNullOrWhiteSpace(Email))
            {
                // Only a non-blank email is checked, using its trimmed form. Any number of players
                // can be saved with a blank email.
                var existingMember = await _allCurrentSeasonMemberService.GetByEmailAsync(Email.Trim());
                if (existingMember != null)
                {
                    await _alertService.ShowAsync("Duplicate Email",
                        $"A player with the email '{Email.Trim()}' already exists ({existingMember.FullName}).", "OK");
                    return;
                }
            }

            // Confirmation comes after every check, so cancelling here leaves nothing written.
            var confirm = await _alertService.ConfirmAsync("Confirm", "Create this provisional player?", "Create", "Cancel");
            if (!confirm) return;

            IsBusy = true;
            OnPropertyChanged(nameof(IsNotBusy));
            string? provisionedName = null;
            try
            {
                // A season id of zero is taken to mean the session has not loaded yet, so it is
                // loaded once before the id is read.
                if (_currentSessionService.CurrentCalendarSeasonId == 0)
                {
                    await _currentSessionService.LoadAsync().ConfigureAwait(false);
                }
                var seasonId = _currentSessionService.CurrentCalendarSeasonId;

                // Get next member id: max + 1
                var maxMemberId = await _allCurrentSeasonMemberService.GetMaxMemberIdAsync().ConfigureAwait(false);
                // The local id is one more than the highest stored id. For example, a maximum of
                // 418 gives the new member 419.
                var newMemberId = maxMemberId + 1;

                var newMember = new SqliteAllCurrentSeasonMember
                {
                    MemberId = newMemberId,
                    Name = Name.Trim(),
                    Surname = Surname.Trim(),
                    MemberName = Name.Trim(),
                    MemberSurname = Surname.Trim(),
                    MemberFullname = $"{Name.Trim()} {Surname.Trim()}",
                    Email = Email.Trim(),
                    MemberEmail = Email.Trim(),
                    IdNumber = IdNumber.Trim(),
                    Cellphone = Cellphone.Trim(),
                    GenderId = GenderId > 0 ? GenderId : null,
                    AssociationFederationAffiliateId = AffiliateId > 0 ? AffiliateId : null,
                    CalendarSeasonId = seasonId,
                    IsActive = true,
                    SyncRequired = true,
                };

                await _allCurrentSeasonMemberService.AddAsync(newMember).ConfigureAwait(false);
                // The sync result is discarded, so the save goes on to the fixture row whether or
                // not this sync succeeded.
                _ = (await _dataSyncFacade.SyncEntityAsync(newMember).ConfigureAwait(false)).Success;

                // Syncing fills in the server's FederationMemberV1Id and AffiliateMemberV1Id; when the
                // member id stays null, the fixture row links to the locally assigned id instead.
                var actualMemberId = newMember.FederationMemberV1Id ?? newMemberId;

                // NEW MEMBER: Create fixture member row ONLY (no affiliate row — member is new)
                var fixtureMember = new WelvaDor.Data.Models.Sqlite.SqliteFixtureMember
                {
                    FederationFixtureId = FixtureId,
                    IsHomeTeam = IsHomeTeam,
                    AffiliateLeagueV1Id = LeagueId,
                    AffiliateMemberV1Id = newMember.AffiliateMemberV1Id ?? 0,
                    MemberId = actualMemberId,
                    CalendarSeasonId = seasonId,
                    Name = newMember.Name,
                    Surname = newMember.Surname,
                    MemberFullname = newMember.MemberFullname,
                    IsActive = true,
                    SyncRequired = true,
                };

                // AffiliateMemberV1Id becomes 0 when the member sync left it null. MemberId is the
                // federation id when sync supplied one and the local id otherwise.
                await _fixtureMemberService.AddAsync(fixtureMember).ConfigureAwait(false);
                _ = (await _dataSyncFacade.SyncEntityAsync(fixtureMember).ConfigureAwait(false)).Success;

                // This is set only after both rows are written. The block after finally uses it as
                // the success signal.
                provisionedName = newMember.MemberFullname;
            }
            catch (System.Exception ex)
            {
                // Any exception from loading the session, writing or syncing lands here. Rows
                // already written are not removed, so a member row can exist without its fixture
                // row.
                await _alertService.ShowAsync("Error", $"Failed to create player: {ex.Message}", "OK");
            }
            finally
            {
                // The busy flag is cleared on both success and failure, so the UI is re-enabled
                // either way.
                IsBusy = false;
                OnPropertyChanged(nameof(IsNotBusy));
            }

            if (provisionedName is not null)
            {
                // Earlier awaits used ConfigureAwait(false), so this code may be running off the
                // UI thread. The alert and navigation are therefore sent to the main thread.
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    // Each UI step swallows its own exception, so a failed alert still lets the
                    // page navigate back.
                    try
                    {
                        await _alertService.ShowAsync("Success", $"{provisionedName} has been created and added to the fixture.", "OK");
                    }
                    catch (System.Exception)
                    {
                    }
                    try
                    {
                        // ".." pops back to the page that opened this one.
                        await Microsoft.Maui.Controls.Shell.Current.GoToAsync("..");
                    }
                    catch (System.Exception)
                    {
                    }
                });
            }
        }

        [RelayCommand]
        private static async Task CancelAsync()
        {
            // Navigates back without writing anything. The values entered on the page are not
            // saved.
            await Microsoft.Maui.Controls.Shell.Current.GoToAsync("..");
        }
    }
}
