namespace CalraNex.Models;

/// <summary>
/// Represents a single penalty (short) corner event shown in the
/// Add Match card tracking list.
/// </summary>
public class PenaltyCornerEntry
{
    /// <summary>Set after the row is persisted; 0 until saved.</summary>
    public int FixturePenaltyCornerEventId { get; set; }

    /// <summary>
    /// Only the team side and time are kept; no player is linked to a corner.
    /// </summary>
    public bool IsHomeTeam { get; set; }

    /// <summary>Date/time the entry was recorded by the user.</summary>
    public DateTime RecordedAt { get; set; }

    public string TimeText { get; set; } = string.Empty;
}
