/*
 * Holds one federation official for display: ids, umpire and tech-table flags, a type id with a
 * derived label, a position index, and name, email, code and affiliate text.
 */
namespace WelvaDor.Data.Models.Sqlite;
public class FederationOfficialItem
{
    public int FederationOfficialId { get; set; }
    public int FederationMemberV1Id { get; set; }
    public bool IsUmpire { get; set; }
    public bool IsTechTable { get; set; }
    public int OfficialTypeId { get; set; }
    /// <summary>
    /// Worked examples: 1 gives "Umpire" and 2 gives "Tech Table". Any other value, including an
    /// unset 0, gives "Official". IsUmpire and IsTechTable are not consulted here.
    /// </summary>
    public string OfficialTypeText => OfficialTypeId switch
    {
        1 => "Umpire",
        2 => "Tech Table",
        _ => "Official"
    };
    public int Index { get; set; }
    public string MemberEmail { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public string MemberCode { get; set; } = string.Empty;
    public string AffiliateName { get; set; } = string.Empty;
}
