/*
 * Extends a fixture row with result, status, official and statistics data, and derives display
 * flags, texts and colours from them. The private SetProperty raises change notifications for a
 * property and for the computed flags that read it. Only the seven name properties use it. Scores,
 * statuses and counts are auto-properties that raise nothing when set, so values derived from them
 * refresh only when a binding re-reads the item. Status checks accept either a numeric id or a
 * status name, and the row colour depends on status, theme and row index.
 */
using CalraNex.ViewModels.AffiliateAdmin;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace CalraNex.ViewModels.TechTableAdmin;

public class AdminFixtureItem : FixtureItem
{
    /// <summary>
    /// If the default comparer finds the value equal to the current one, nothing is stored or
    /// raised. Otherwise the field is updated, the property itself is notified, and then each
    /// dependent name is notified in the order given.
    /// </summary>
    private void SetProperty<T>(
        ref T field,
        T value,
        string propertyName,
        params string[] dependentProperties)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;

        field = value;

        OnPropertyChanged(propertyName);

        foreach (var prop in dependentProperties)
            OnPropertyChanged(prop);
    }

    public int HomeScore { get; set; }
    public int AwayScore { get; set; }
    public string FixtureStatus { get; set; } = string.Empty;
    public int? FixtureStatusId { get; set; }

    /// <summary>
    /// The id and the text are alternatives: a null id with FixtureStatus "signedoff" still counts
    /// as signed off, because the comparison ignores case.
    /// </summary>
    public bool IsSignedOff =>
        FixtureStatusId == 4 ||
        string.Equals(FixtureStatus, "SignedOff", StringComparison.OrdinalIgnoreCase);

    public bool IsNotSignedOff => !IsSignedOff;

    /// <summary>
    /// Only the text is checked here, so a row whose status is set by id alone is never pending.
    /// </summary>
    public bool IsPending =>
        string.Equals(FixtureStatus, "Pending", StringComparison.OrdinalIgnoreCase);

    public bool IsForfeit =>
        FixtureStatusId == 5 ||
        string.Equals(FixtureStatus, "WalkOver", StringComparison.OrdinalIgnoreCase);

    public bool IsInProgress =>
        FixtureStatusId == 3 ||
        string.Equals(FixtureStatus, "InProgress", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A pending row gets no badge, because only these three states count.
    /// </summary>
    public bool HasStatusBadge => IsInProgress || IsSignedOff || IsForfeit;

    public int? HomeUmpireMemberId { get; set; }
    public int? AwayUmpireMemberId { get; set; }

    private string _homeManagerMemberFullname = string.Empty;
    private string _homeCoachMemberFullname = string.Empty;
    private string _awayManagerMemberFullname = string.Empty;
    private string _awayCoachMemberFullname = string.Empty;
    private string _techTablePersonName = string.Empty;
    private string _homeUmpireName = string.Empty;
    private string _awayUmpireName = string.Empty;

    public string HomeManagerMemberFullname
    {
        get => _homeManagerMemberFullname;
        // The home setters also notify their own Has flag, while the away setters notify only
        // HasTeamManagement, because no separate away flag exists.
        set => SetProperty(ref _homeManagerMemberFullname, value,
            nameof(HomeManagerMemberFullname), nameof(HasHomeManager), nameof(HasTeamManagement));
    }

    public string HomeCoachMemberFullname
    {
        get => _homeCoachMemberFullname;
        set => SetProperty(ref _homeCoachMemberFullname, value,
            nameof(HomeCoachMemberFullname), nameof(HasHomeCoach), nameof(HasTeamManagement));
    }

    public string AwayManagerMemberFullname
    {
        get => _awayManagerMemberFullname;
        set => SetProperty(ref _awayManagerMemberFullname, value,
            nameof(AwayManagerMemberFullname), nameof(HasTeamManagement));
    }

    public string AwayCoachMemberFullname
    {
        get => _awayCoachMemberFullname;
        set => SetProperty(ref _awayCoachMemberFullname, value,
            nameof(AwayCoachMemberFullname), nameof(HasTeamManagement));
    }

    public int HomeNoPlayers { get; set; }
    public int AwayNoPlayers { get; set; }

    public string TechTablePersonName
    {
        get => _techTablePersonName;
        set => SetProperty(ref _techTablePersonName, value,
            nameof(TechTablePersonName), nameof(HasTechTablePerson), nameof(HasOfficials));
    }

    public string HomeUmpireName
    {
        get => _homeUmpireName;
        set => SetProperty(ref _homeUmpireName, value,
            nameof(HomeUmpireName), nameof(HasHomeUmpire), nameof(HasOfficials));
    }

    public string AwayUmpireName
    {
        get => _awayUmpireName;
        set => SetProperty(ref _awayUmpireName, value,
            nameof(AwayUmpireName), nameof(HasAwayUmpire), nameof(HasOfficials));
    }

    public int TotalYellowCards { get; set; }
    public int TotalGreenCards { get; set; }
    public int TotalRedCards { get; set; }

    public int HomeGreenCards { get; set; }
    public int AwayGreenCards { get; set; }
    public int HomeYellowCards { get; set; }
    public int AwayYellowCards { get; set; }
    public int HomeRedCards { get; set; }
    public int AwayRedCards { get; set; }

    public int HomePenaltyCorners { get; set; }
    public int AwayPenaltyCorners { get; set; }
    public int HomePenalties { get; set; }
    public int AwayPenalties { get; set; }

    /// <summary>
    /// A 0-0 fixture with no status has no result, so ResultText is empty rather than "0 - 0". Any
    /// started, signed-off or forfeit status shows a score, even 0 - 0.
    /// </summary>
    public bool HasResult => IsInProgress || IsSignedOff || IsForfeit || HomeScore > 0 || AwayScore > 0;

    public string ResultText => HasResult ? $"{HomeScore} - {AwayScore}" : string.Empty;

    /// <summary>
    /// These are static, so every item shares one instance of each colour and brush.
    /// </summary>
    private static readonly Color _colorWin = Color.FromArgb("#16A34A"); // green-600
    private static readonly Color _colorLose = Color.FromArgb("#DC2626"); // red-600
    private static readonly Color _colorDraw = Color.FromArgb("#1D4ED8"); // blue-700

    private static readonly Brush _brushWin = new SolidColorBrush(Color.FromArgb("#16A34A"));
    private static readonly Brush _brushLose = new SolidColorBrush(Color.FromArgb("#DC2626"));
    private static readonly Brush _brushDraw = new SolidColorBrush(Color.FromArgb("#1D4ED8"));

    /// <summary>
    /// Home and away mirror each other: at 3-1 home is green and away is red, and any tie,
    /// including 0-0 before play, uses the draw colour.
    /// </summary>
    public Color HomeScoreBadgeColor =>
        HomeScore > AwayScore ? _colorWin
            : HomeScore < AwayScore ? _colorLose
            : _colorDraw;

    public Color AwayScoreBadgeColor =>
        AwayScore > HomeScore ? _colorWin
            : AwayScore < HomeScore ? _colorLose
            : _colorDraw;

    public Brush HomeScoreBadgeBrush =>
        HomeScore > AwayScore ? _brushWin
            : HomeScore < AwayScore ? _brushLose
            : _brushDraw;

    public Brush AwayScoreBadgeBrush =>
        AwayScore > HomeScore ? _brushWin
            : AwayScore < HomeScore ? _brushLose
            : _brushDraw;

    public bool HasFixtureStatus => !string.IsNullOrWhiteSpace(FixtureStatus);
    public bool HasTechTablePerson => !string.IsNullOrWhiteSpace(TechTablePersonName);
    public bool HasHomeUmpire => !string.IsNullOrWhiteSpace(HomeUmpireName);
    public bool HasAwayUmpire => !string.IsNullOrWhiteSpace(AwayUmpireName);
    public bool HasHomeManager => !string.IsNullOrWhiteSpace(HomeManagerMemberFullname);
    public bool HasHomeCoach => !string.IsNullOrWhiteSpace(HomeCoachMemberFullname);
    /// <summary>
    /// Player counts above zero also count, but the count setters raise no notification, so
    /// changing a count alone does not refresh this flag.
    /// </summary>
    public bool HasTeamManagement =>
        HasHomeManager || HasHomeCoach ||
        !string.IsNullOrWhiteSpace(AwayManagerMemberFullname) ||
        !string.IsNullOrWhiteSpace(AwayCoachMemberFullname) ||
        HomeNoPlayers > 0 || AwayNoPlayers > 0;

    public bool HasOfficials => HasTechTablePerson || HasHomeUmpire || HasAwayUmpire;

    /// <summary>
    /// Only the totals are read here. For example, HomeRedCards 1 with TotalRedCards 0 gives false.
    /// </summary>
    public bool HasAnyCards => TotalYellowCards > 0 || TotalGreenCards > 0 || TotalRedCards > 0;
    public bool HasPenaltyCorners => HomePenaltyCorners > 0 || AwayPenaltyCorners > 0;
    public bool HasPenalties => HomePenalties > 0 || AwayPenalties > 0;

    public bool HasMatchSummary => true;

    /// <summary>
    /// Only the id is checked. Any other id, including null, falls back to the raw status text, so
    /// a row signed off by text alone shows "SignedOff" here.
    /// </summary>
    public string FixtureStatusBadgeText => FixtureStatusId switch
    {
        3 => "⏱ In Progress",
        4 => "🔒 Signed Off",
        5 => "🚫 Forfeit",
        _ => FixtureStatus
    };

    /// <summary>
    /// A status known only by its text has no id match, so it gets the slate colour.
    /// </summary>
    public Color FixtureStatusBadgeColor => FixtureStatusId switch
    {
        3 => Color.FromArgb("#D97706"), // amber
        4 => Color.FromArgb("#15803D"), // green
        5 => Color.FromArgb("#B91C1C"), // red
        _ => Color.FromArgb("#475569")  // slate
    };

    /// <summary>
    /// Status tints take priority over striping: signed off is checked first, then pending. Their
    /// eight-digit hex values carry a low alpha byte, so the tints are translucent.
    /// </summary>
    public Color RowBackgroundColor
    {
        get
        {
            if (IsSignedOff) return Color.FromArgb("#2215803D");  // green tint
            if (IsPending) return Color.FromArgb("#22FBBF24");  // amber tint

            // When there is no current application, the theme counts as not light and the dark
            // colours are used.
            var isLight = Application.Current?.RequestedTheme == AppTheme.Light;
            // Index comes from the base item. Odd rows take the first colour and even rows,
            // including 0, take the second, which produces alternating stripes.
            if (Index % 2 != 0)
                return isLight ? Color.FromArgb("#3B82F6") : Color.FromArgb("#2D2D2D");
            else
                return isLight ? Color.FromArgb("#2563EB") : Color.FromArgb("#1E1E1E");
        }
    }
}
