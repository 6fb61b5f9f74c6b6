/*
 * Selection result with member ID, role and full name, each set only at creation.
 */
namespace CalraNex.Models;

public class ManagerCoachSelectionResult
{
    public int MemberV1Id { get; init; }
    public string Role { get; init; } = string.Empty;
    public string MemberFullname { get; init; } = string.Empty;
}
