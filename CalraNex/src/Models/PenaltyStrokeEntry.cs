using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

/// <summary>
/// Represents a single penalty stroke event shown in the
/// Add Match card tracking list.
/// </summary>
public class PenaltyStrokeEntry
{
    /// <summary>Set after the row is persisted; 0 until saved.</summary>
    public int FixturePenaltyStrokeEventId { get; set; }

    public bool IsHomeTeam { get; set; }

    /// <summary>Date/time the entry was recorded by the user.</summary>
    public DateTime RecordedAt { get; set; }

    public SqliteFixtureMember? Member { get; set; }

    /// <summary>
    /// True when the stroke was converted into a goal.
    /// </summary>
    public bool GoalScored { get; set; }
    public string TimeText { get; set; } = string.Empty;
    public string OfficialAwarded { get; set; } = string.Empty;

    public string? StoredMemberFullname { get; set; }
    public string? StoredMemberName { get; set; }
    public string? StoredMemberSurname { get; set; }

    public string Remark { get; set; } = string.Empty;

    /// <summary>
    /// Same order as for goals, but returns an empty string instead of a placeholder when no name
    /// is found.
    /// </summary>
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
            _ => string.Empty
        };
}
