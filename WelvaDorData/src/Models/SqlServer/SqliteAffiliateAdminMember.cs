/*
 * Local SQLite row for one affiliate admin and member pairing, mapped to the
 * SqliteAffiliateAdminMembers table and holding the same fields as
 * SqlServerAffiliateAdminMemberView, without JSON attributes.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.SqlServer
{
    [Table("SqliteAffiliateAdminMembers")]
    public class SqliteAffiliateAdminMember
    {
        public int AffiliateAdminMemberMemberId { get; set; }

        public int AffiliateAdminId { get; set; }

        public bool AffiliateAdminMemberIsActive { get; set; }

        /// <summary>
        /// Required strings use default! and nothing here checks them, so they can still be null in
        /// memory; AffiliateAdminEmail alone is declared as allowed to be null.
        /// </summary>
        public string AffiliateAdminMemberMemberCode { get; set; } = default!;

        public string AffiliateAdminMemberMemberName { get; set; } = default!;

        public string AffiliateAdminMemberSurname { get; set; } = default!;

        public int AffiliateAdminMemberAssociationFederationAffiliateId { get; set; }

        public string AffiliateAdminMemberAffiliateName { get; set; } = default!;

        public string AffiliateAdminMemberAffiliateDescription { get; set; } = default!;

        public int AffiliateAdminMemberFederationAffiliateId { get; set; }

        public int CalendarSeasonId { get; set; }

        public int AffiliateAdminMemberId { get; set; }

        public string AffiliateAdminCode { get; set; } = default!;

        public string AffiliateAdminName { get; set; } = default!;

        public string AffiliateAdminSurname { get; set; } = default!;

        public string? AffiliateAdminEmail { get; set; }
    }
}
