/*
 * Validates a provisional official's details from the bound properties and, once the user
 * confirms, creates a local current-season member and a federation official record linked to it.
 * SaveAsync checks the fields first, then sets IsBusy and runs the writes in order: insert the
 * member, insert the official, sync the member, update the official if the sync left the member
 * with a different FederationMemberV1Id, then sync the official. Success feedback and navigation
 * happen on the main thread after IsBusy is cleared, and any exception during the writes is
 * reported without leaving the page.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using CalraNex.Services.Sync;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace CalraNex.PageModels.FederationOfficial;

public partial class FederationProvisionOfficialPageModel : ObservableObject
{
    private readonly ISqliteAllCurrentSeasonMemberService _allCurrentSeasonMemberService;
    private readonly ISqliteFederationOfficialService _federationOfficialService;
    private readonly ICurrentSessionService _currentSessionService;
    private readonly DataSyncFacade _dataSyncFacade;
    private readonly IAlertService _alertService;

    [ObservableProperty]
    private bool _isBusy;

    /// <summary>
    /// IsNotBusy is computed rather than stored, so bindings see it change only because
    /// OnIsBusyChanged raises its notification.
    /// </summary>
    public bool IsNotBusy => !IsBusy;

    public string PageTitle => "Provision Official";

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

    public FederationProvisionOfficialPageModel(
        ISqliteAllCurrentSeasonMemberService allCurrentSeasonMemberService,
        ISqliteFederationOfficialService federationOfficialService,
        ICurrentSessionService currentSessionService,
        DataSyncFacade dataSyncFacade,
        IAlertService alertService)
    {
        _allCurrentSeasonMemberService = allCurrentSeasonMemberService;
        _federationOfficialService = federationOfficialService;
        _currentSessionService = currentSessionService;
        _dataSyncFacade = dataSyncFacade;
        _alertService = alertService;
    }

    /// <summary>
    /// The toolkit calls this hook whenever IsBusy changes. Without it, controls bound to IsNotBusy
    /// would keep a stale value.
    /// </summary>
    partial void OnIsBusyChanged(bool value)
    {
        OnPropertyChanged(nameof(IsNotBusy));
    }

    [RelayCommand]
    private async Task SaveAsync()
    {
        if (string.IsNullOrWhiteSpace(Name) || string.IsNullOrWhiteSpace(Surname))
        {
            await _alertService.ShowAsync("Validation", "Name and Surname are required.", "OK");
            return;
        }

        // Optional fields are checked only when they are not blank. The length is measured before
        // trimming, so a value such as " 1234567890123" (14 characters) is rejected.
        if (!string.IsNullOrWhiteSpace(IdNumber))
        {
            if (IdNumber.Length != 13 || !System.Linq.Enumerable.All(IdNumber, char.IsDigit))
            {
                await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
                return;
            }
        }

        // Uses the same rule with 10 digits: "0821234567" passes, while "082 123 4567" (12
        // characters) fails the length test.
        if (!string.IsNullOrWhiteSpace(Cellphone))
        {
            if (Cellphone.Length != 10 || !System.Linq.Enumerable.All(Cellphone, char.IsDigit))
            {
                await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
                return;
            }
        }

        // Checks the trimmed address against current-season members only. A blank email skips the
        // check and is saved as an empty string.
        if (!string.IsNullOrWhiteSpace(Email))
        {
            var emailExists = await _allCurrentSeasonMemberService.GetByEmailAsync(Email.Trim());
            if (emailExists != null)
            {
                await _alertService.ShowAsync("Duplicate Email", $"A member with the email '{Email.Trim()}' already exists ({emailExists.MemberFullname}).", "OK");
                return;
            }
        }

        var confirm = await _alertService.ConfirmAsync("Confirm", "Create this provisional official?", "Create", "Cancel");
        if (!confirm)
            return;

        IsBusy = true;
        string? provisionedName = null;
        try
        {
            // A season id of 0 is read as not loaded yet, so the session is loaded before the id
            // is used.
            if (_currentSessionService.CurrentCalendarSeasonId == 0)
            {
                await _currentSessionService.LoadAsync().ConfigureAwait(false);
            }

            int seasonId = _currentSessionService.CurrentCalendarSeasonId;
            // The new local id is the current maximum plus one, so a maximum of 250 gives 251. The
            // official below uses this id for both MemberId and FederationMemberV1Id until the
            // sync result replaces it.
            int newMemberId = await _allCurrentSeasonMemberService.GetMaxMemberIdAsync().ConfigureAwait(false) + 1;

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

            // The member is written before the official, so the official is saved against a member
            // that already exists locally.
            await _allCurrentSeasonMemberService.AddAsync(newMember).ConfigureAwait(false);

            var official = new SqliteFederationOfficial
            {
                AssociationFederationId = 1,
                MemberId = newMemberId,
                FederationMemberV1Id = newMemberId,
                CalendarSeasonId = seasonId,
                OfficialTypeId = 1,
                MemberEmail = newMember.Email,
                MemberName = newMember.Name,
                MemberSurname = newMember.Surname,
                MemberFullname = newMember.MemberFullname,
                IsUmpire = false,
                IsTechTable = false,
                LastChangeDateTime = System.DateTime.UtcNow,
                SyncRequired = true
            };

            await _federationOfficialService.AddSqliteFederationOfficialAsync(official).ConfigureAwait(false);

            // The official is re-pointed only if the member sync succeeded and left a
            // FederationMemberV1Id that differs from the local id. For example, local 251 and
            // synced 9034 rewrites the official to 9034 before the official is synced.
            var memberSyncResult = await _dataSyncFacade.SyncEntityAsync(newMember).ConfigureAwait(false);
            if (memberSyncResult.Success && newMember.FederationMemberV1Id.HasValue
                 && newMember.FederationMemberV1Id.Value != official.MemberId)
            {
                var realMemberId = newMember.FederationMemberV1Id.Value;
                official.MemberId = realMemberId;
                official.FederationMemberV1Id = realMemberId;
                await _federationOfficialService.UpdateSqliteFederationOfficialAsync(official).ConfigureAwait(false);
            }

            // If the member sync failed, the official is not synced and keeps SyncRequired set to
            // true.
            var officialSyncResult = memberSyncResult.Success
                ? await _dataSyncFacade.SyncEntityAsync(official).ConfigureAwait(false)
                : memberSyncResult;

            // This is set only after every step above has finished without throwing, and it gates
            // the success path below.
            provisionedName = newMember.MemberFullname;
        }
        catch (System.Exception ex)
        {
            await _alertService.ShowAsync("Error", "Failed to create official: " + ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }

        if (provisionedName != null)
        {
            // Earlier awaits used ConfigureAwait(false), so this code may not be on the UI thread,
            // and the alert and Shell navigation are marshalled back to it. Each call has its own
            // try, so a failing alert does not stop navigation.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    await _alertService.ShowAsync("Success", $"{provisionedName} has been provisioned and added as an official.", "OK");
                }
                catch (System.Exception) { }
                try
                {
                    // "../.." pops two pages off the Shell navigation stack.
                    await Shell.Current.GoToAsync("../..");
                }
                catch (System.Exception) { }
            });
        }
    }

    /// <summary>
    /// Cancel pops only one page, whereas a successful save pops two.
    /// </summary>
    [RelayCommand]
    private static async Task CancelAsync()
    {
        await Shell.Current.GoToAsync("..");
    }
}
