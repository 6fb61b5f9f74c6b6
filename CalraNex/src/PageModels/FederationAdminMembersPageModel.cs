/*
 * Backs a federation admin page that lists current-season members. LoadMembersAsync pulls rows
 * from the member service, flattens each into a MemberItem and caches them in _allMembers.
 * ApplyFilterAndSort rebuilds FilteredMembers from that cache whenever data loads or SearchText or
 * SelectedSortIndex changes, so the page binds only to the filtered view. Tapping a member
 * navigates to the detail page and passes that item along.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.PageModels
{
    public class FederationAdminMembersPageModel : INotifyPropertyChanged
    {
        private readonly ISqliteCurrentSeasonMemberService _memberService;
        private readonly IAlertService _alertService;

        private string _searchText = string.Empty;
        /// <summary>
        /// Unfiltered cache, replaced as a whole on each load and never bound directly, so every
        /// filter pass starts from the full list.
        /// </summary>
        private List<MemberItem> _allMembers = new();
        private bool _isLoading;

        // Single-selection sort: 0=Name A-Z, 1=Z-A, 2=Email A-Z, 3=Z-A,
        // 4=Club A-Z, 5=Z-A, 6=Member# A-Z, 7=# Z-A
        private int _selectedSortIndex;

        /// <summary>
        /// The list the page shows; it has no setter, so ApplyFilterAndSort clears and refills it
        /// on the UI thread instead of replacing it.
        /// </summary>
        public ObservableCollection<MemberItem> FilteredMembers { get; } = new();

        public string SearchText
        {
            get => _searchText;
            // Every assignment re-runs the filter, even when the text is unchanged.
            set { _searchText = value; OnPropertyChanged(); ApplyFilterAndSort(); }
        }

        public int SelectedSortIndex
        {
            get => _selectedSortIndex;
            set { _selectedSortIndex = value; OnPropertyChanged(); ApplyFilterAndSort(); }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); }
        }

        public ICommand RefreshCommand { get; }
        public ICommand MemberTappedCommand { get; }

        public FederationAdminMembersPageModel(
            ISqliteCurrentSeasonMemberService memberService,
            IAlertService alertService)
        {
            _memberService = memberService;
            _alertService = alertService;
            // Refresh clears the search and reloads from the service.
            RefreshCommand = new Command(async () => await LoadMembersAsync());
            MemberTappedCommand = new AsyncRelayCommand<MemberItem>(OnMemberTapped);
        }

        public async Task InitialiseAsync() => await LoadMembersAsync();

        private async Task LoadMembersAsync()
        {
            try
            {
                IsLoading = true;
                // Writes the backing field instead of the setter so no filter pass runs against
                // the old cache; the manual notification still clears the bound search box.
                _searchText = string.Empty;
                OnPropertyChanged(nameof(SearchText));

                // ConfigureAwait(false) lets the rest of the load resume off the UI thread, which
                // is why ApplyFilterAndSort sends its collection changes through the dispatcher.
                var members = await _memberService.GetSqliteCurrentSeasonMembersAsync()
                    .ConfigureAwait(false);

                // FullName falls back to name plus surname, trimmed, so a name of "Ann" with a
                // null surname gives "Ann". Email tries MemberEmail, then Email. The other text
                // fields default to empty.
                _allMembers = members.Select(m => new MemberItem
                {
                    MemberId = m.MemberId,
                    FullName = m.MemberFullname ?? (m.MemberName + " " + m.MemberSurname).Trim(),
                    Email = m.MemberEmail ?? m.Email ?? string.Empty,
                    Affiliate = m.AffiliateName ?? string.Empty,
                    League = m.LeagueName ?? string.Empty,
                    MemberNumber = m.MemberCode ?? string.Empty,
                    IdNumber = m.IdNumber ?? string.Empty,
                    Cellphone = m.Cellphone ?? string.Empty
                }).ToList();

                ApplyFilterAndSort();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error loading members: {ex.Message}");
                // If the fetch itself fails, the previous cache stays in place, and IsLoading is
                // still reset in finally.
                await _alertService.ShowAsync("Error", "Failed to load members.", "OK");
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void ApplyFilterAndSort()
        {
            // Case-insensitive substring match on name, member number, email or affiliate; league,
            // ID number and cellphone are not searched. For example, "smi" keeps "Jane Smith".
            // Blank or whitespace-only text keeps everyone.
            IEnumerable<MemberItem> filtered = string.IsNullOrWhiteSpace(SearchText)
                ? _allMembers
                : _allMembers.Where(m =>
                    (m.FullName?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (m.MemberNumber?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (m.Email?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (m.Affiliate?.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ?? false));

            // Any index outside 0 to 7 falls back to name ascending.
            IOrderedEnumerable<MemberItem> ordered = SelectedSortIndex switch
            {
                0 => filtered.OrderBy(m => m.FullName ?? string.Empty),
                1 => filtered.OrderByDescending(m => m.FullName ?? string.Empty),
                2 => filtered.OrderBy(m => m.Email ?? string.Empty),
                3 => filtered.OrderByDescending(m => m.Email ?? string.Empty),
                4 => filtered.OrderBy(m => m.Affiliate ?? string.Empty),
                5 => filtered.OrderByDescending(m => m.Affiliate ?? string.Empty),
                6 => filtered.OrderBy(m => m.MemberNumber ?? string.Empty),
                7 => filtered.OrderByDescending(m => m.MemberNumber ?? string.Empty),
                _ => filtered.OrderBy(m => m.FullName ?? string.Empty),
            };

            var sorted = ordered.ToList();
            // Sets each item's Index to its position in the current sorted view; these are the
            // same objects held in _allMembers, so the value changes on every re-sort.
            var newItems = sorted.Select((m, i) => { m.Index = i; return m; }).ToList();
            // The collection update is queued to the UI thread, so this method returns before it
            // is applied.
            Application.Current?.Dispatcher.Dispatch(() =>
            {
                FilteredMembers.Clear();
                foreach (var m in newItems) FilteredMembers.Add(m);
            });
        }

        private async Task OnMemberTapped(MemberItem? member)
        {
            if (member == null) return;
            try
            {
                // Passes the tapped MemberItem itself, under the key "Member", to the route named
                // after the detail page type.
                await Shell.Current.GoToAsync(nameof(Pages.FederationAdmin.FederationAdminMemberDetailPage),
                    new Dictionary<string, object> { ["Member"] = member });
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Navigation error: {ex.Message}");
                await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
