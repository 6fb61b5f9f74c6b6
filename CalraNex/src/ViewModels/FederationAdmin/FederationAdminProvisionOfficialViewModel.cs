/*
 * Backs a form that creates a provisional official from a typed name, surname, email, ID number
 * and cellphone. SaveAsync checks the inputs and rejects an email that a member already holds. It
 * then asks for confirmation and, under IsBusy, writes three linked records that share one new
 * member id: an all-season member, a current-season member and a federation official. After that
 * it passes the season member to the sync-up service, reports success and navigates back two
 * levels, and any exception is shown as an error alert. CancelAsync only navigates back one level.
 */
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.ViewModels.FederationAdmin;

public partial class FederationAdminProvisionOfficialViewModel : ObservableObject
{
    /// <summary>
    /// Injected services: the two member services and the official service each store one of the
    /// three records, and the session service supplies the calendar season id.
    /// </summary>
    private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
    private readonly ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
    private readonly ISqliteFederationOfficialService _federationOfficialService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly IDataSyncUpService _dataSyncUpService;
    private readonly IAlertService _alertService;

    /// <summary>
    /// The toolkit generates the IsBusy property from this field, and SaveAsync sets it while the
    /// writes run.
    /// </summary>
    [ObservableProperty]
    private bool _isBusy;
    public bool IsNotBusy => !IsBusy;

    /// <summary>
    /// IsNotBusy is computed, so without this hook the bindings to it would not refresh when IsBusy
    /// changes.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        OnPropertyChanged(nameof(IsNotBusy));
    }

    public string PageTitle => "Provision Official";

    /// <summary>
    /// Form fields bound to the page. Each starts empty and is trimmed before it is stored, so an
    /// optional entry of only whitespace ends up as an empty string.
    /// </summary>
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

    public FederationAdminProvisionOfficialViewModel(
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        ISqliteFederationOfficialService federationOfficialService,
        ICurrentSessionService currentSessionService,
        IDataSyncUpService dataSyncUpService,
        IAlertService alertService)
    {
        _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
        _currentSeasonMemberService = currentSeasonMemberService;
        _federationOfficialService = federationOfficialService;
        _currentSessionService = currentSessionService;
        _dataSyncUpService = dataSyncUpService;
        _alertService = alertService;
    }

    /// <summary>
    /// The toolkit exposes this as SaveCommand. Each validation failure shows an alert and returns
    /// before anything is written.
    /// </summary>
    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validate
        if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Surname))
        {
            await _alertService.ShowAsync("Validation", "Name and Surname are required.", "OK");
            return;
        }

        // The ID number is optional, but when given it must be exactly 13 digits, checked before
        // trimming. "8001015009087" passes, while the same digits with a trailing space (14
        // characters) fail.
        if (!string.IsNullOrWhiteSpace(IdNumber) &&
            (IdNumber.Length != 13 || !IdNumber.All(char.IsDigit)))
        {
            await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
            return;
        }

        // The same rule applies to the optional cellphone with 10 digits: "0821234567" passes, and
        // "082 123 4567" fails on length.
        if (!string.IsNullOrWhiteSpace(Cellphone) &&
            (Cellphone.Length != 10 || !Cellphone.All(char.IsDigit)))
        {
            await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
            return;
        }

        // The duplicate lookup uses the trimmed email, the same value stored later, and a blank
        // email skips the check.
        if (!string.IsNullOrWhiteSpace(Email))
        {
            var existingByEmail = await _allCurrentSeasonMemberService.GetByEmailAsync(Email.Trim());
            if (existingByEmail is not null)
            {
                await _alertService.ShowAsync("Duplicate Email",
                    $"A member with the email '{Email.Trim()}' already exists ({existingByEmail.MemberFullname}).", "OK");
                return;
            }
        }

        // Confirmation comes after validation, so cancelling here leaves nothing written and
        // IsBusy untouched.
        var confirmed = await _alertService.ConfirmAsync("Confirm", "Create this provisional official?", "Create", "Cancel");
        if (!confirmed) return;

        IsBusy = true;
        try
        {
            // A season id of zero is treated as not yet loaded. After LoadAsync the id is read
            // again and used as it is.
            if (_currentSessionService.CurrentCalendarSeasonId == 0)
            {
                await _currentSessionService.LoadAsync();
            }
            var seasonId = _currentSessionService.CurrentCalendarSeasonId;
            // The new id is one past the highest stored member id, so a maximum of 250 gives 251.
            // It becomes MemberId on both member rows and FederationMemberV1Id on the season
            // member and the official, which ties the three records together.
            var newMemberId = await _allCurrentSeasonMemberService.GetMaxMemberIdAsync() + 1;

            // 1. AllCurrentSeasonMember (provisional — mirrors v1 no-auth row)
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
                CalendarSeasonId = seasonId,
                IsActive = true,
                SyncRequired = true
            };
            // This is added before the season member and the official, which copy its
            // already-trimmed values instead of reading the form again.
            await _allCurrentSeasonMemberService.AddAsync(newMember);

            // 2. CurrentSeasonMember — activates them in the app's member pool
            var seasonMember = new SqliteCurrentSeasonMember
            {
                MemberId = newMemberId,
                Name = newMember.Name,
                Surname = newMember.Surname,
                MemberName = newMember.Name,
                MemberSurname = newMember.Surname,
                MemberFullname = newMember.MemberFullname,
                Email = newMember.Email,
                MemberEmail = newMember.Email,
                IdNumber = newMember.IdNumber,
                Cellphone = newMember.Cellphone,
                FederationMemberV1Id = newMemberId,
                CalendarSeasonId = seasonId,
                IsActive = true,
                SyncRequired = true
            };
            await _currentSeasonMemberService.AddAsync(seasonMember);

            // 3. FederationOfficial — basic official right, no specialisation flags
            var f = new SqliteFederationOfficial
            {
                AssociationFederationId = 1,
                FederationMemberV1Id = newMemberId,
                CalendarSeasonId = seasonId,
                OfficialTypeId = 1, // AssociationOfficialTypeId 1 = basic official right
                MemberEmail = seasonMember.Email,
                MemberName = seasonMember.Name,
                MemberSurname = seasonMember.Surname,
                MemberFullname = seasonMember.MemberFullname,
                IsUmpire = false,
                IsTechTable = false,
                LastChangeDateTime = DateTime.UtcNow,
                SyncRequired = true
            };
            // The official keeps IsUmpire and IsTechTable false, takes its names and email from
            // seasonMember, and has LastChangeDateTime stamped in UTC.
            await _federationOfficialService.AddSqliteFederationOfficialAsync(f);

            // Only the season member is passed to sync-up, after all three local writes have
            // finished.
            await _dataSyncUpService.SyncUpMembersAsync(seasonMember);

            await _alertService.ShowAsync("Success",
                $"{newMember.MemberFullname} has been provisioned and added as an official.", "OK");

            // "../.." pops two pages off the Shell navigation stack, whereas Cancel pops one.
            await Shell.Current.GoToAsync("../..");
        }
        catch (Exception ex)
        {
            // Any exception from loading, writing, syncing or navigating ends up here and shows
            // its message, and no navigation follows this alert.
            await _alertService.ShowAsync("Error", $"Failed to create official: {ex.Message}", "OK");
        }
        finally
        {
            // This is cleared in finally so the form is enabled again after both success and
            // failure.
            IsBusy = false;
        }
    }

    /// <summary>
    /// It is static because it uses no instance state. The toolkit exposes it as CancelCommand, and
    /// it goes back one page without saving.
    /// </summary>
    [RelayCommand]
    private static async Task CancelAsync()
    {
        await Shell.Current.GoToAsync("..");
    }
}
