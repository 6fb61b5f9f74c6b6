using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.PageModels.Shared;

/// <summary>
/// Wraps a <see cref="SqliteLeagueStandings"/> row for display in the League Standings page,
/// adding computed presentation properties (zebra-stripe flag, fixture-status badge colour).
/// </summary>
public sealed class LeagueStandingRow
{
    /// <summary>
    /// Every display property reads through to this row, so changes made to the source object after
    /// construction show up on the next read.
    /// </summary>
    private readonly SqliteLeagueStandings _src;

    /// <summary>
    /// The caller decides striping; the row does not know its own index, so re-sorting the list
    /// without rebuilding rows leaves stripes out of step.
    /// </summary>
    public LeagueStandingRow(SqliteLeagueStandings src, bool isEvenRow)
    {
        _src       = src;
        IsEvenRow  = isEvenRow;
    }

    /// <summary>True for alternate rows — drives zebra stripe colour in the view.</summary>
    public bool IsEvenRow { get; }

    // ── Pass-through properties ───────────────────────────────────────────

    public int     AffiliateLeagueV1Id    => _src.AffiliateLeagueV1Id;
    /// <summary>
    /// The remaining values are copied straight from the source row with no formatting or
    /// recalculation.
    /// </summary>
    public int     CalendarSeasonId       => _src.CalendarSeasonId;
    public int?    LeagueGenderId         => _src.LeagueGenderId;
    public int     LeagueId               => _src.LeagueId;
    public string? LeagueName             => _src.LeagueName;
    public string? AffiliateLeagueName    => _src.AffiliateLeagueName;
    public int?    AffiliateId            => _src.AffiliateId;
    public string? AffiliateName          => _src.AffiliateName;
    public int     Position               => _src.Position;
    public int     Ranking                => _src.Ranking;
    public int     Played                 => _src.Played;
    public int     Won                    => _src.Won;
    public int     Drawn                  => _src.Drawn;
    public int     Lost                   => _src.Lost;
    public int     GoalsFor               => _src.GoalsFor;
    public int     GoalsAgainst           => _src.GoalsAgainst;
    public int     GoalDifference         => _src.GoalDifference;
    public int     Points                 => _src.Points;
    public int?    FixtureStatusId        => _src.FixtureStatusId;

    /// <summary>
    /// Raw status text; the badge colour is chosen from FixtureStatusId, so text and colour can
    /// disagree if the two fields do.
    /// </summary>
    public string? FixtureStatus          => _src.FixtureStatus;

    /// <summary>True when there is a non-empty fixture status badge.</summary>
    public bool HasFixtureStatus => !string.IsNullOrWhiteSpace(_src.FixtureStatus);

    /// <summary>Colour of the fixture-status badge pill in the UI row.</summary>
    public Color FixtureStatusBadgeColor => _src.FixtureStatusId switch
    {
        3  => Color.FromArgb("#D97706"), // amber
        4  => Color.FromArgb("#15803D"), // green
        5  => Color.FromArgb("#B91C1C"), // red
        _  => Color.FromArgb("#475569"), // grey   — default
    };
}
