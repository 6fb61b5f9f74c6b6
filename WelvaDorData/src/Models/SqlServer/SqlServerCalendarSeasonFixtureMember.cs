/*
 * Links a member to a fixture for one affiliate league, with its own id as primary key, so each
 * member, fixture and league link is a row of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCalendarSeasonFixtureMember
    {
        [JsonPropertyName("calendarSeasonFixtureMemberId")]
        [Key]        
        public int CalendarSeasonFixtureMemberId { get; set; }
        
        [JsonPropertyName("calendarSeasonFixtureId")]
        public int CalendarSeasonFixtureId { get; set; }

        [JsonPropertyName("affiliateLeagueId")]
        public int AffiliateLeagueId { get; set; }
        
        [JsonPropertyName("memberId")]
        public int MemberId { get; set; }
    }
}
