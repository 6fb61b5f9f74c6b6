/*
 * Flat carrier joining an affiliate's identifier and name with one member's identifier, name,
 * surname and email; every field may be null.
 */
namespace WelvaDor.Data.Models
{
    public class AffiliateMemberInfo
    {
        public int? AffiliateId { get; set; }
        public string? AffiliateName { get; set; }
        public int? MemberId { get; set; }
        public string? MemberName { get; set; }
        public string? MemberSurname { get; set; }
        public string? MemberEmail { get; set; }
    }
}
