/*
 * Pairs an affiliate name, which may be null, with its member count.
 */
namespace CalraNex.Models;

public class AffiliateMemberCount
{
    public string? Affiliate { get; set; }
    public int MemberCount { get; set; }
}
