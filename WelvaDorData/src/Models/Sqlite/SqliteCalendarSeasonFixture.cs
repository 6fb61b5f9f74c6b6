/*
 * Denormalised fixture row with the season, venue, officials and both home and away affiliate
 * leagues flattened into one record, keyed by CalendarSeasonFixtureId.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite
{
    /// <summary>
    /// No Table attribute is declared, so the table name comes from mapping conventions, unlike
    /// most sibling models.
    /// </summary>
    public class SqliteCalendarSeasonFixture
    {
        [Key]
        public int CalendarSeasonFixtureId { get; set; }

        [Column("CalendarSeasonName")]
        public string CalendarSeasonName { get; set; }

        [Column("CalendarSeasonDescription")]
        public string CalendarSeasonDescription { get; set; }

        /// <summary>
        /// Copied from the season, so it reflects whether the season was current when this row was
        /// written.
        /// </summary>
        [Column("CalendarSeasonCurrent")]
        public bool CalendarSeasonCurrent { get; set; }

        [Column("CalendarSeasonCcyy")]
        public int CalendarSeasonCcyy { get; set; }

        [Column("FederationVenueId")]
        public int FederationVenueId { get; set; }

        /// <summary>
        /// The three official ids are non-nullable ints, so an unset official reads as 0 rather
        /// than null.
        /// </summary>
        [Column("TechTableAssociationMemberId")]
        public int TechTableAssociationMemberId { get; set; }

        [Column("AwayUmpireAssociationMemberId")]
        public int AwayUmpireAssociationMemberId { get; set; }

        [Column("HomeUmpireAssociationMemberId")]
        public int HomeUmpireAssociationMemberId { get; set; }

        [Column("FederationVenueName")]
        public string FederationVenueName { get; set; }

        /// <summary>
        /// The only nullable flag in this model; null means the venue's state was not supplied.
        /// </summary>
        [Column("VenueActive")]
        public bool? VenueActive { get; set; }

        /// <summary>
        /// Away and home sides share the same four-field layout: league id, affiliate name, league
        /// name and league description.
        /// </summary>
        [Column("AwayAffiliateLeagueV1Id")]
        public int AwayAffiliateLeagueV1Id { get; set; }

        [Column("AwayAffiliateName")]
        public string AwayAffiliateName { get; set; }

        [Column("AwayAffiliateLeagueName")]
        public string AwayAffiliateLeagueName { get; set; }

        [Column("AwayAffiliateLeagueDescription")]
        public string AwayAffiliateLeagueDescription { get; set; }

        [Column("HomeAffiliateLeagueV1Id")]
        public int HomeAffiliateLeagueV1Id { get; set; }

        [Column("HomeAffiliateName")]
        public string HomeAffiliateName { get; set; }

        [Column("HomeAffiliateLeagueName")]
        public string HomeAffiliateLeagueName { get; set; }

        [Column("HomeAffiliateLeagueDescription")]
        public string HomeAffiliateLeagueDescription { get; set; }

        /// <summary>
        /// Held as a string, not a DateTime, so callers must parse it, and text ordering need not
        /// match time order.
        /// </summary>
        [Column("FixtureDateTime")]
        public string FixtureDateTime { get; set; }
    }
}
