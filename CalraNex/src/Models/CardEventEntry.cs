/*
 * Holds one card event for the card tracking list. It combines stored fields such as colour, time,
 * official and offence with read-only display text derived from them.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

/// <summary>
/// Represents a single card event (yellow, green or red) shown in the
/// Add Match card tracking list.
/// </summary>
public class CardEventEntry
{
    /// <summary>Set after the row is persisted; 0 until saved.</summary>
    public int FixtureCardEventId     { get; set; }

    public CardColour          Colour     { get; set; }
    public bool                IsHomeTeam { get; set; }

    public SqliteFixtureMember? Member    { get; set; }

    /// <summary>
    /// Uses MemberFullname first, then falls back to name plus surname. The trim keeps a missing
    /// part from leaving a stray space. With no Member the text is "Unknown player", but a member
    /// with all name fields blank yields an empty string.
    /// </summary>
    public string PlayerDisplayName =>
        Member is null
            ? "Unknown player"
            : string.IsNullOrWhiteSpace(Member.MemberFullname)
                ? $"{Member.Name} {Member.Surname}".Trim()
                : Member.MemberFullname;

    public string CardTime        { get; set; } = string.Empty;
    /// <summary>
    /// Appends a minute mark, so "23" becomes "23'". A blank time gives empty text rather than a
    /// lone apostrophe.
    /// </summary>
    public string CardTimeText    => string.IsNullOrWhiteSpace(CardTime) ? string.Empty : $"{CardTime}'";
    public string Official        { get; set; } = string.Empty;
    public int    CardOffenceId   { get; set; }

    /// <summary>
    /// A Colour value outside the three named cases falls to a generic symbol here and to "Card" in
    /// ColourName.
    /// </summary>
    public string ColourLabel     => Colour switch
    {
        CardColour.Yellow => "🟨",
        CardColour.Green  => "🟢",
        CardColour.Red    => "🔴",
        _                 => "🃏",
    };

    public string ColourName      => Colour switch
    {
        CardColour.Yellow => "Yellow Card",
        CardColour.Green  => "Green Card",
        CardColour.Red    => "Red Card",
        _                 => "Card",
    };

    public string Description     { get; set; } = string.Empty;
    public bool   HasDescription  => !string.IsNullOrWhiteSpace(Description);

    /// <summary>
    /// Defaults to the local time when the object is constructed, not when the row is saved.
    /// </summary>
    public DateTime CreatedDateTime { get; set; } = DateTime.Now;

    public bool   SyncRequired    { get; set; }
}
