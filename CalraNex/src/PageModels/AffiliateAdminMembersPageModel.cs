/*
 * Shows the current-season members of each affiliate the signed-in user administers, with a text
 * search over the loaded list. LoadMembersAsync reads the stored sign-in email, resolves it to
 * affiliate ids, fetches members for those ids and keeps them in _allMembers. ApplyFilter then
 * rebuilds FilteredMembers from that list. Appearing, Refresh and a member-provisioned message
 * reload through LoadMembersAsync, while search text changes only re-run ApplyFilter, and tapping
 * a member opens a details page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CalraNex.Pages.AffiliateAdmin;
using CalraNex.Services;
using CalraNex.Messages;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace CalraNex.PageModels
{
	public partial class AffiliateAdminMembersPageModel : ObservableObject
	{
		private readonly ModalErrorHandler _errorHandler;
		private readonly ISqliteCurrentSeasonMemberService _sqliteCurrentSeasonMemberService;
		private readonly ISqliteAffiliateAdminService _sqliteAffiliateAdminService;
		private readonly ISqliteAffiliateLeagueMemberService _sqliteAffiliateLeagueMemberService;
		private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
		private readonly IDataSyncUpService _dataSyncUpService;
		private readonly IAlertService _alertService;

		/// <summary>
		/// The full unfiltered list from the last load; ApplyFilter reads it and only
		/// LoadMembersAsync replaces it.
		/// </summary>
		private List<MemberItem> _allMembers = new();

		/// <summary>
		/// The bound list is cleared and refilled in place, never replaced, so the same instance
		/// stays bound to the page.
		/// </summary>
		public ObservableCollection<MemberItem> FilteredMembers { get; } = new();

		/// <summary>
		/// True while LoadMembersAsync runs; the finally block resets it even when loading throws.
		/// </summary>
		[ObservableProperty]
		private bool isChecking;

		[ObservableProperty]
		private string statusMessage = string.Empty;

		/// <summary>
		/// Each change re-runs ApplyFilter through the generated OnSearchTextChanged hook.
		/// </summary>
		[ObservableProperty]
		private string searchText = string.Empty;

		[ObservableProperty]
		private string memberCountText = string.Empty;

		public AffiliateAdminMembersPageModel(
			ModalErrorHandler errorHandler,
			ISqliteCurrentSeasonMemberService sqliteCurrentSeasonMemberService,
			ISqliteAffiliateAdminService sqliteAffiliateAdminService,
			ISqliteAffiliateLeagueMemberService sqliteAffiliateLeagueMemberService,
			ISqliteEntityUpdateService sqliteEntityUpdateService,
			IDataSyncUpService dataSyncUpService,
			IAlertService alertService)
		{
			_errorHandler = errorHandler;
			_sqliteCurrentSeasonMemberService = sqliteCurrentSeasonMemberService;
			_sqliteAffiliateAdminService = sqliteAffiliateAdminService;
			_sqliteAffiliateLeagueMemberService = sqliteAffiliateLeagueMemberService;
			_sqliteEntityUpdateService = sqliteEntityUpdateService;
			_dataSyncUpService = dataSyncUpService;
			_alertService = alertService;

			// Register for member provisioned messages to automatically refresh the member list
			WeakReferenceMessenger.Default.Register<MemberProvisionedMessage>(this, (r, m) =>
			{
				// The reload is moved to the main thread, so the bound collection and properties
				// change there whatever thread sent the message.
				MainThread.BeginInvokeOnMainThread(async () =>
				{
					await LoadMembersAsync();
				});
			});
		}

		[RelayCommand]
		private async Task Appearing()
		{
			await LoadMembersAsync();
		}

		[RelayCommand]
		private async Task Refresh()
		{
			await LoadMembersAsync();
		}

		[RelayCommand]
		private async Task MemberTapped(MemberItem? member)
		{
			if (member == null) return;

			// The details model gets five of this model's services, and both the member and its
			// league history are loaded before the push, so the page is populated when it appears.
			var detailsPage = new AffiliateMemberDetailsPage();
			var detailViewModel = new AffiliateMemberDetailsPageModel(
				_sqliteCurrentSeasonMemberService,
				_sqliteAffiliateLeagueMemberService,
				_sqliteEntityUpdateService,
				_dataSyncUpService,
				_alertService);
			detailViewModel.LoadMember(member);
			await detailViewModel.LoadLeagueHistoryAsync();
			detailsPage.BindingContext = detailViewModel;
			await Shell.Current.Navigation.PushAsync(detailsPage);
		}

		private async Task LoadMembersAsync()
		{
			try
			{
				IsChecking = true;

				// With no stored email, affiliateIds stays empty and no members are loaded.
				var userEmail = await Microsoft.Maui.Storage.SecureStorage.GetAsync("auth_email");
				var affiliateIds = new List<int>();

				if (!string.IsNullOrWhiteSpace(userEmail))
				{
					// The await resumes on the calling thread, so the property and collection
					// updates below stay on the UI thread.
					var adminAffiliates = await _sqliteAffiliateAdminService
						.GetSqliteAdminAffiliatesByUserAsync(userEmail);
					affiliateIds = adminAffiliates.Select(x => x.AssociationFederationAffiliateId).ToList();
				}

				// This covers both a missing email and a user who administers no affiliates: the
				// list is emptied, the count reads "0 members" and no member query is made.
				if (!affiliateIds.Any())
				{
					_allMembers = new List<MemberItem>();
					ApplyFilter();
					return;
				}

				var members = await _sqliteCurrentSeasonMemberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds);

				// Optional fields become empty strings so ApplyFilter can call Contains on them
				// without null checks; FullName is copied as is.
				_allMembers = members
					.OrderBy(x => x.FullName)
					.Select((m, i) => new MemberItem
					{
						MemberId = m.MemberId,
						FullName = m.FullName,
						Email = m.Email ?? string.Empty,
						Affiliate = m.AffiliateName ?? string.Empty,
						MemberNumber = m.MemberCode ?? string.Empty,
						IdNumber = m.IdNumber ?? string.Empty,
						Cellphone = m.Cellphone ?? string.Empty,
						Gender = m.Gender ?? string.Empty,
						Index = i
					}).ToList();

				ApplyFilter();
			}
			catch (Exception ex)
			{
				// The exception goes to the modal handler and a short status text is set; the
				// finally block still clears IsChecking.
				_errorHandler.HandleError(ex);
				StatusMessage = "Error.";
			}
			finally
			{
				IsChecking = false;
			}
		}

		/// <summary>
		/// With blank search text every member is kept; otherwise a member stays when its name,
		/// email, affiliate or member number contains the text, ignoring case.
		/// </summary>
		private void ApplyFilter()
		{
			FilteredMembers.Clear();

			var filtered = string.IsNullOrWhiteSpace(SearchText)
				? _allMembers
				: _allMembers.Where(m =>
					m.FullName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
					m.Email.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
					m.Affiliate.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
					m.MemberNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

			// Index is rewritten on the shared MemberItem objects to their position in the visible
			// rows, counting 0, 1, 2 within the filtered view.
			var ordered = filtered.OrderBy(m => m.FullName).ToList();
			int idx = 0;
			foreach (var m in ordered)
			{
				m.Index = idx++;
				FilteredMembers.Add(m);
			}

			// For example, 10 loaded members and a search matching 3 gives "3 of 10 members",
			// while a blank search gives "10 members".
			MemberCountText = string.IsNullOrWhiteSpace(SearchText)
				? $"{_allMembers.Count} members"
				: $"{ordered.Count} of {_allMembers.Count} members";
		}

		partial void OnSearchTextChanged(string value)
		{
			ApplyFilter();
		}
	}
}
