/*
 * Plain data holder for one federation official row: the member's identifiers, the umpire and
 * tech-table role flags, and contact and display strings. Every string defaults to empty, so a
 * property left unset reads as "" rather than null.
 */
using WelvaDor.Data.Models;

namespace CalraNex.PageModels.FederationOfficial
{
    public class FederationOfficialItem
    {

        public int FederationOfficialId { get; set; }
        public int FederationMemberV1Id { get; set; }
        public int MemberId { get; set; }
        public bool IsUmpire { get; set; }
        public bool IsTechTable { get; set; }
        /// <summary>
        /// Nullable, unlike the other ids, so a row can exist with no official type.
        /// </summary>
        public int? OfficialTypeId { get; set; }
        public int Index { get; set; }

        public string Name { get; set; } =  string.Empty;
        public string Surname { get; set; } = string.Empty;
        public string MemberEmail { get; set; } = string.Empty;
        /// <summary>
        /// Stored on its own and not computed from Name and Surname, so it reads only what it was
        /// given.
        /// </summary>
        public string FullName { get; set; } = string.Empty;
        public string MemberCode { get; set; } = string.Empty;
        public string AffiliateName { get; set; } = string.Empty;
        public string IdNumber { get; set; } = string.Empty;
        public string Cellphone { get; set; } = string.Empty;
    }
}
