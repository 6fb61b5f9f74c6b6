/*
 * Plain data holders for federation-level pages: genders, league choices and per-member league
 * assignments. Only MemberLeagueItem raises change notifications, and only for PlayerNumber and
 * SelectedLeague, the two values a bound row editor can change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CalraNex.PageModels
{
    // ─── DTOs ─────────────────────────────────────────────────────────────────
    public class GenderItem
    {
        public int    GenderId   { get; set; }
        public string GenderName { get; set; } = string.Empty;
    }

    public class LeagueSelectionItem
    {
        public int?   AffiliateLeagueV1Id { get; set; }
        public string LeagueName          { get; set; } = string.Empty;
    }

    /// <summary>
    /// One member row whose league can be reassigned; the Current fields describe the existing
    /// assignment, while SelectedLeague holds the new choice.
    /// </summary>
    public class MemberLeagueItem : INotifyPropertyChanged
    {
        public int     MemberId                  { get; set; }
        public string  MemberCode                { get; set; } = string.Empty;
        public string  MemberFullName            { get; set; } = string.Empty;
        public string  MemberEmail               { get; set; } = string.Empty;
        public string  Cellphone                 { get; set; } = string.Empty;

        public int?    CurrentLeagueId           { get; set; }
        public string  CurrentLeagueName         { get; set; } = string.Empty;
        public int?    AffiliateLeagueMemberV1Id { get; set; }

        private string _playerNumber = string.Empty;
        public  string PlayerNumber
        {
            get => _playerNumber;
            // Notifies only on an actual change, so assigning the same value again raises nothing.
            set { if (_playerNumber != value) { _playerNumber = value; OnPropertyChanged(); } }
        }

        /// <summary>
        /// Choices for this row's picker; assigning a new collection raises no notification.
        /// </summary>
        public ObservableCollection<LeagueSelectionItem> AvailableLeagues { get; set; } = new();

        private LeagueSelectionItem? _selectedLeague;
        public  LeagueSelectionItem? SelectedLeague
        {
            get => _selectedLeague;
            // Compared by reference, so a different item with the same league id still counts as a
            // change.
            set { if (_selectedLeague != value) { _selectedLeague = value; OnPropertyChanged(); } }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class ProvisionLeagueItem
    {
        public int?   AffiliateLeagueV1Id { get; set; }
        public string LeagueName          { get; set; } = string.Empty;
    }
}
