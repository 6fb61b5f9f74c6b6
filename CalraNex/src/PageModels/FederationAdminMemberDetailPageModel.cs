/*
 * Shows one member's details, received through Shell navigation as a MemberItem, and saves edits
 * to the ID number and cellphone. Assigning Member copies its fields through LoadMember and then
 * starts LoadLeagueHistoryAsync, which depends on MemberId already being set.
 * SavePersonalInfoAsync validates the two fields, asks for confirmation, updates the SQLite
 * member, records a SqliteEntityUpdate and syncs the member up. The update record is marked
 * successful only when the sync reports success.
 */
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CalraNex.PageModels;

/// <summary>
/// Maps the navigation query parameter "Member" to the Member setter.
/// </summary>
[QueryProperty(nameof(Member), "Member")]
public class FederationAdminMemberDetailPageModel : INotifyPropertyChanged
{
	private readonly ISqliteCurrentSeasonMemberService _memberService;
	private readonly ISqliteAffiliateLeagueMemberService _leagueMemberService;
	private readonly ISqliteEntityUpdateService _entityUpdateService;
	private readonly IDataSyncUpService _dataSyncUpService;
	private readonly IAlertService _alertService;

	private string _fullName = string.Empty;
	private string _email = string.Empty;
	private string _affiliate = string.Empty;
	private string _memberNumber = string.Empty;
	private string _idNumber = string.Empty;
	private string _cellphone = string.Empty;

	public event PropertyChangedEventHandler? PropertyChanged;

	public string FullName { get => _fullName; set { _fullName = value; OnPropertyChanged(); OnPropertyChanged(nameof(Initials)); } }
	public string Email { get => _email; set { _email = value; OnPropertyChanged(); } }
	public string Affiliate { get => _affiliate; set { _affiliate = value; OnPropertyChanged(); } }
	public string MemberNumber { get => _memberNumber; set { _memberNumber = value; OnPropertyChanged(); OnPropertyChanged(nameof(Initials)); } }
	public string IdNumber { get => _idNumber; set { _idNumber = value; OnPropertyChanged(); } }
	public string Cellphone { get => _cellphone; set { _cellphone = value; OnPropertyChanged(); } }
	public int MemberId { get; private set; }

	public ObservableCollection<LeagueHistoryItem> LeagueHistory { get; } = new();
	public ObservableCollection<AchievementItem> Achievements { get; } = new();
	public ObservableCollection<SanctionItem> Penalties { get; } = new();
	public ObservableCollection<SanctionItem> Sanctions { get; } = new();

	public string Initials
	{
		get
		{
			// Uses the first letter of the first and last words, for example "mary ann smith"
			// gives "MS", a single word "lee" gives "L", and an empty or blank name gives "?".
			var parts = FullName.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length >= 2) return $"{parts[0][0]}{parts[^1][0]}".ToUpper();
			if (parts.Length == 1 && parts[0].Length > 0) return parts[0][0].ToString().ToUpper();
			return "?";
		}
	}

	/// <summary>
	/// Write-only and used as the navigation entry point; null is ignored. LoadMember must run
	/// first because the history query reads MemberId; the history load is not awaited.
	/// </summary>
	public MemberItem Member
	{
		set
		{
			if (value is null) return;
			LoadMember(value);
			LoadLeagueHistoryAsync();
		}
	}

	public ICommand BackCommand { get; }
	public ICommand SavePersonalInfoCommand { get; }

	public FederationAdminMemberDetailPageModel(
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

		// ".." pops back one level in Shell navigation.
		BackCommand = new Command(async () => await Shell.Current.GoToAsync(".."));
		SavePersonalInfoCommand = new Command(async () => await SavePersonalInfoAsync());
	}

	public async Task LoadLeagueHistoryAsync()
	{
		try
		{
			var records = await _leagueMemberService.GetByMemberIdAsync(MemberId);
			LeagueHistory.Clear();
			// Most recent membership first; a missing end date shows as "Present", for example
			// "Mar 2023 – Present". Captain takes precedence over Vice-Captain, and neither gives
			// an empty role.
			foreach (var r in records.OrderByDescending(r => r.AffiliateLeagueMemberDateFrom))
			{
				var dateTo = r.AffiliateLeagueMemberDateTo.HasValue
					? r.AffiliateLeagueMemberDateTo.Value.ToString("MMM yyyy") : "Present";
				LeagueHistory.Add(new LeagueHistoryItem
				{
					LeagueName = r.AffiliateLeagueName ?? "Unknown League",
					DateRange = $"{r.AffiliateLeagueMemberDateFrom:MMM yyyy} – {dateTo}",
					Role = r.IsCaptain ? "Captain" : r.IsViceCaptain ? "Vice-Captain" : string.Empty,
					PlayerNumber = r.PlayerNumber
				});
			}
		}
		catch (Exception ex) { Console.WriteLine($"Error loading league history: {ex.Message}"); }
	}

	private async Task SavePersonalInfoAsync()
	{
		// Validate ID number
		if (!string.IsNullOrWhiteSpace(IdNumber))
		{
			// An empty ID number is allowed; otherwise it must be exactly 13 digits, so "12345" or
			// a value with spaces is rejected.
			if (IdNumber.Length != 13 || !IdNumber.All(char.IsDigit))
			{
				await _alertService.ShowAsync("Validation", "ID number must be 13 digits.", "OK");
				return;
			}
		}

		// Validate contact number
		if (!string.IsNullOrWhiteSpace(Cellphone))
		{
			// Same rule as the ID number, with 10 digits; empty is accepted.
			if (Cellphone.Length != 10 || !Cellphone.All(char.IsDigit))
			{
				await _alertService.ShowAsync("Validation", "Contact number must be 10 digits.", "OK");
				return;
			}
		}

		var confirmed = await _alertService.ConfirmAsync(
			"Confirm", "Save changes to personal information?", "Save", "Cancel");
		if (!confirmed) return;

		try
		{
			// Reloads the stored record so only IdNumber and Cellphone are written; other
			// displayed fields are not saved.
			var member = await _memberService.GetByIdAsync(MemberId);
			if (member is null)
			{
				await _alertService.ShowAsync("Error", "Member record not found.", "OK");
				return;
			}

			member.IdNumber = IdNumber;
			member.Cellphone = Cellphone;
			await _memberService.UpdateMemberAsync(member);

			// Track the update
			var sqliteEntityUpdate = new WelvaDor.Data.Models.Sqlite.SqliteEntityUpdate
			{
				EntityUpdated = "Member"
			};
			// The tracking record is added before syncing, so a failed sync leaves it without a
			// success flag.
			await _entityUpdateService.AddAsync(sqliteEntityUpdate);

			// Sync to SQL Server
			var success = await _dataSyncUpService.SyncUpMembersAsync(member);

			// When the sync returns false, the record stays unmarked and the success message is
			// still shown.
			if (success)
			{
				sqliteEntityUpdate.IsSyncToSqlServerSuccess = true;
				await _entityUpdateService.UpdateAsync(sqliteEntityUpdate);
			}

			await _alertService.ShowAsync("Saved", "Personal information updated successfully.", "OK");
		}
		catch (Exception ex)
		{
			// Any exception, including one from the sync, is reported here; the local member
			// update may already have been saved by then.
			await _alertService.ShowAsync("Error", $"Failed to save: {ex.Message}", "OK");
		}
	}

	public void LoadMember(MemberItem member)
	{
		// MemberId is set first so a history load started after this call queries the right
		// member.
		MemberId = member.MemberId;
		FullName = member.FullName;
		Email = member.Email;
		Affiliate = member.Affiliate;
		MemberNumber = member.MemberNumber;
		IdNumber = member.IdNumber;
		Cellphone = member.Cellphone;
	}

	protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
		=> PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
