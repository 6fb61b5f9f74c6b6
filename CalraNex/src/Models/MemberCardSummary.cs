/*
 * Per-member counts of each card colour. TotalCards sums them, so 2 yellow, 1 green and 0 red give
 * 3.
 */
namespace CalraNex.Models;

public class MemberCardSummary
{
    public int MemberId { get; set; }
    public string MemberName { get; set; } = string.Empty;
    public int YellowCards { get; set; }
    public int GreenCards { get; set; }
    public int RedCards { get; set; }

    public int TotalCards => YellowCards + GreenCards + RedCards;
}
