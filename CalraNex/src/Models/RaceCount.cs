/*
 * Pairs a Race value, which may be null, with an integer Count.
 */
namespace CalraNex.Models;

public class RaceCount
{
    public string? Race { get; set; }
    public int Count { get; set; }
}
