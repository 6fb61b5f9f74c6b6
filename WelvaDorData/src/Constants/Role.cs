/*
 * Enumeration with a single member, AffiliateAdmin, whose underlying value is zero.
 */
namespace WelvaDor.Data.Constants
{
    public enum Role
    {
        AffiliateAdmin
    }
}
