/*
 * Logs a penalty shot taken by a fixture member in a fixture and season. It does not implement
 * ISyncableEntity, and its SyncRequired is a non-nullable bool with no Column attribute that
 * starts true.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite
{
    public class SqliteFixturePenaltyShotEvent
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int FixturePenaltyShotEventId { get; set; }

        public int FederationFixtureId { get; set; }

        public int CalendarSeasonId { get; set; }

        public int? AffiliateLeagueV1Id { get; set; }

        public int FixtureMemberId { get; set; }

        public int MemberId { get; set; }

        public bool? IsHomeTeam { get; set; }

        public TimeSpan? PenaltyShotTime { get; set; }

        public DateTime? CreatedDateTime { get; set; }
        
        public bool SyncRequired { get; set; } = true;
    }
}
