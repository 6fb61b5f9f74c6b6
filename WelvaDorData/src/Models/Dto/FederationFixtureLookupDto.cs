/*
 * Minimal key for a fixture: its date-time plus home and away league teams.
 */
namespace WelvaDor.Data.Models.Dto;

public class FederationFixtureLookupDto
{
    public DateTime FixtureDateTime { get; set; }
    public int AffiliateLeagueId_Home { get; set; }
    public int AffiliateLeagueId_Away { get; set; }
}
