/*
 * Current-season view of a member, joining personal, contact, demographic, association,
 * federation, affiliate and league fields into one row keyed by MemberId. It implements
 * ISyncableEntity and carries SyncRequired and IsSyncToSqlServerSuccess flags. It holds two sets
 * of name fields, Name and Surname as well as MemberName, MemberSurname and MemberFullname, and
 * the computed FullName picks between them.
 */
using WelvaDor.Data.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite
{
    public class SqliteCurrentSeasonMember : ISyncableEntity
    {
        /// <summary>
        /// MemberId alone is the key, so the table holds at most one row per member whatever the
        /// CalendarSeasonId.
        /// </summary>
        [Key]
        [Column("MemberId")]
        public int MemberId { get; set; }

        [Column("Name")]
        public string? Name { get; set; }

        [Column("Surname")]
        public string? Surname { get; set; }

        /// <summary>
        /// The member's full name, utilising either the native
        /// MemberFullname column or falling back to constructing it
        /// from MemberName and MemberSurname.
        /// </summary>
        [NotMapped]
        public string FullName
        {
            // Checked in order: MemberFullname, then MemberName with MemberSurname, then Name with
            // Surname.
            get
            {
                // A non-blank MemberFullname is returned as stored, untrimmed, for example "  Ann
                // Lee " stays as it is.
                if (string.IsNullOrWhiteSpace(MemberFullname))
                {
                    // MemberName defaults to an empty string, so this branch runs both for unset
                    // and for blank values.
                    if (string.IsNullOrWhiteSpace(MemberName))
                    {
                        // Example: MemberName empty, Name "Ann", Surname null gives "Ann " and
                        // then "Ann"; with all name fields blank the result is an empty string.
                        return $"{Name} {Surname}".Trim();
                    }

                    // Example: MemberName "Ann", MemberSurname empty gives "Ann " and then "Ann".
                    return $"{MemberName} {MemberSurname}".Trim();
                }

                return MemberFullname ?? string.Empty;
            }
        }

        [Column("Email")]
        public string? Email { get; set; }

        [Column("Cellphone")]
        public string? Cellphone { get; set; }

        [Column("IdNumber")]
        public string? IdNumber { get; set; }

        [Column("IsActive")]
        public bool? IsActive { get; set; }

        [Column("GenderId")]
        public int? GenderId { get; set; }

        [Column("Gender")]
        public string? Gender { get; set; }

        [Column("Race")]
        public string? Race { get; set; }

        [Column("RaceId")]
        public int? RaceId { get; set; }

        [Column("AssociationName")] 
        public string? AssociationName { get; set; }

        [Column("AssociationMemberCode")] 
        public string? AssociationMemberCode { get; set; }

        [Column("FederationName")] 
        public string? FederationName { get; set; }

        [Column("AffiliateName")] 
        public string? AffiliateName { get; set; }

        /// <summary>
        /// The only date field in this model, and it is nullable.
        /// </summary>
        [Column("AffiliateDateJoined")]
        public DateTime? AffiliateDateJoined { get; set; }

        [Column("LeagueName")] 
        public string? LeagueName { get; set; }

        [Column("LeagueDescription")] 
        public string? LeagueDescription { get; set; }

        [Column("AssociationFederationAffiliateId")]
        public int? AssociationFederationAffiliateId { get; set; }

        [Column("MemberFullname")] 
        public string? MemberFullname { get; set; }

        [Column("FederationMemberV1Id")]
        public int? FederationMemberV1Id { get; set; }

        [Column("AffiliateMemberV1Id")]
        public int? AffiliateMemberV1Id { get; set; }

        [Column("AssociationFederationId")]
        public int? AssociationFederationId { get; set; }

        /// <summary>
        /// Non-nullable, unlike most links here, so an unset value reads as 0.
        /// </summary>
        [Column("CalendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        /// <summary>
        /// Both sync flags are nullable, so null is a third state separate from true and false.
        /// </summary>
        [Column("SyncRequired")] 
        public bool? SyncRequired { get; set; }

        [Column("IsSyncToSqlServerSuccess")]
        public bool? IsSyncToSqlServerSuccess { get; set; }

        /// <summary>
        /// Member Code
        /// </summary>
        [Column("MemberCode")]
        public string MemberCode { get; set; } = string.Empty;

        /// <summary>
        /// Member Name
        /// </summary>
        [Column("MemberName")]
        public string MemberName { get; set; } = string.Empty;

        /// <summary>
        /// Member Surname
        /// </summary>
        [Column("MemberSurname")]
        public string MemberSurname { get; set; } = string.Empty;

        /// <summary>
        /// Member Email
        /// </summary>
        [Column("MemberEmail")]
        public string MemberEmail { get; set; } = string.Empty;
    }

}
