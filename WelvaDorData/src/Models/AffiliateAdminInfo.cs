/*
 * Plain holder pairing an optional affiliate admin identifier with that admin's display name.
 */
namespace WelvaDor.Data.Models
{
    public class AffiliateAdminInfo
    {
        public int? AffiliateAdminId { get; set; }
        public string? AdminAffiliateName { get; set; }
    }
}
