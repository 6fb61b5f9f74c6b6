using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

/// <summary>
/// Represents a single goal or missed-goal event shown in the
/// Add Match goal tracking list.
/// </summary>
public class GoalEventEntry
{
    /// <summary>DB primary key — set after the row is persisted; 0 until saved.</summary>
    public int FixtureGoalEventId  { get; set; }

    /// <summary>
    /// Drives EventLabel, so a missed goal shows a cross instead of the goal symbol.
    /// </summary>
    public bool IsIncrement { get; set; }                  // true = goal, false = missed

    public string GoalType { get; set; } = "Goal";

    public bool IsHomeTeam { get; set; }

    public SqliteFixtureMember? Member { get; set; }
    public string? StoredMemberFullname { get; set; }
    public string? StoredMemberName { get; set; }
    public string? StoredMemberSurname { get; set; }

    public int  GoalTypeId       { get; set; }
    public TimeSpan? GoalTime { get; set; }

    /// <summary>
    /// Formats the offset from midnight, so 1 hour 5 minutes shows as 01:05; no time shows nothing.
    /// </summary>
    public string GoalTimeText =>
        GoalTime.HasValue
            ? DateTime.Today.Add(GoalTime.Value).ToString("HH:mm")
            : string.Empty;
    public int? OfficialAwardedMemberId { get; set; }

    /// <summary>Display name derived from whichever member property is populated.</summary>
    public string PlayerDisplayName =>
        Member switch
        {
            not null when !string.IsNullOrWhiteSpace(Member.MemberFullname)
                => Member.MemberFullname,
            not null when !string.IsNullOrWhiteSpace((Member.Name + " " + Member.Surname).Trim())
                => (Member.Name + " " + Member.Surname).Trim(),
            _ when !string.IsNullOrWhiteSpace(StoredMemberFullname)
                => StoredMemberFullname,
            _ when !string.IsNullOrWhiteSpace((StoredMemberName + " " + StoredMemberSurname).Trim())
                => (StoredMemberName + " " + StoredMemberSurname).Trim(),
            _ => "Unknown player"
        };

    public string EventLabel => IsIncrement ? "⚽" : "✕";

    public string Remark     { get; set; } = string.Empty;
    public bool   HasRemark  => !string.IsNullOrWhiteSpace(Remark);

    public bool   SyncRequired { get; set; }
}
