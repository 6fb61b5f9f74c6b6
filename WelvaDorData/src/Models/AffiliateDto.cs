/*
 * Holds one nullable affiliate id, which stays null unless assigned.
 */
namespace WelvaDor.Data.Models;

public sealed class AffiliateDto
{
    public int?       AssociationFederationAffiliateId     { get; set; }
}
