/*
 * Display models for the league screens. LeagueItem holds one league with its member roster and
 * derives the date, status and count text the view binds to. LeagueMemberItem holds one roster
 * entry whose editable player number is tracked against a saved baseline. Only PlayerNumber and
 * its two derived properties raise PropertyChanged; no other property in either class does.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalraNex.PageModels;

public class LeagueItem
{
    public int Index { get; set; }
    public int LeagueId { get; set; }
    public int AffiliateLeagueV1Id { get; set; }
    public int GenderId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
    public string GenderName { get; set; } = string.Empty;
    public DateTime DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public bool IsActive { get; set; }
    public int CalendarSeasonId { get; set; }
    public int AssociationFederationAffiliateId { get; set; }
    public string ManagerName { get; set; } = string.Empty;
    public string CoachName { get; set; } = string.Empty;
    public ObservableCollection<LeagueMemberItem> Members { get; set; } = new();

    /// <summary>
    /// A missing DateTo reads as "Present". Both ends use the "MMM dd, yyyy" format, joined by a
    /// spaced hyphen.
    /// </summary>
    public string DateRange => $"{DateFrom:MMM dd, yyyy} - {DateTo?.ToString("MMM dd, yyyy") ?? "Present"}";
    public string StatusText => IsActive ? "Active" : "Inactive";
    public Color StatusColor => IsActive ? Colors.Green : Colors.Gray;
    /// <summary>
    /// Pluralises on any count but one: 0 gives "0 Members", 1 gives "1 Member" and 3 gives "3
    /// Members".
    /// </summary>
    public string MemberCountText => $"{Members.Count} Member{(Members.Count != 1 ? "s" : "")}";
    public bool HasNoMembers => Members == null || Members.Count == 0;
}

public class LeagueMemberItem : INotifyPropertyChanged
{
    /// <summary>
    /// These hold the current and the last-saved player numbers. Both start null, so
    /// HasPlayerNumberChanged stays false until the setter assigns a different value.
    /// </summary>
    private string _playerNumber;
    private string _savedPlayerNumber;

    public int AffiliateLeagueMemberV1Id { get; set; }
    public int AffiliateMemberV1Id { get; set; }
    public int MemberId { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string Surname { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string MemberFullname { get; set; } = string.Empty;
    public string MemberCode { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsCaptain { get; set; }
    public bool IsViceCaptain { get; set; }
    public bool IsActive { get; set; }

    public string PlayerNumber
    {
        get => _playerNumber;
        set
        {
            // An equal assignment is ignored and fires nothing. Otherwise the two derived
            // properties are announced as well, because their getters read _playerNumber.
            if (_playerNumber != value)
            {
                _playerNumber = value;
                OnPropertyChanged(nameof(PlayerNumber));
                OnPropertyChanged(nameof(PlayerNumberText));
                OnPropertyChanged(nameof(HasPlayerNumberChanged));
            }
        }
    }

    /// <summary>
    /// True whenever the current number differs from the baseline. This includes the first value
    /// assigned through the setter after construction, until MarkPlayerNumberSaved is called.
    /// </summary>
    public bool HasPlayerNumberChanged => _playerNumber != _savedPlayerNumber;

    /// <summary>
    /// Makes the current number the new baseline. It raises no PropertyChanged, so a view bound to
    /// HasPlayerNumberChanged is not notified of the reset.
    /// </summary>
    public void MarkPlayerNumberSaved()
    {
        _savedPlayerNumber = _playerNumber;
    }

    /// <summary>
    /// A null or empty number shows "-", and "7" shows "#7".
    /// </summary>
    public string PlayerNumberText => string.IsNullOrEmpty(PlayerNumber) ? "-" : $"#{PlayerNumber}";

    public string RoleText
    {
        get
        {
            // Captain is checked first, so a member flagged both ways reads "Captain". RoleColor
            // below follows the same precedence.
            if (IsCaptain) return "Captain";
            if (IsViceCaptain) return "Vice Captain";
            return "Player";
        }
    }

    public Color RoleColor
    {
        get
        {
            if (IsCaptain) return Color.FromArgb("#FFD700");
            if (IsViceCaptain) return Color.FromArgb("#C0C0C0");
            return Colors.White;
        }
    }

    public string StatusText => IsActive ? "Active" : "Inactive";
    public Color StatusColor => IsActive ? Colors.Green : Colors.Gray;

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
