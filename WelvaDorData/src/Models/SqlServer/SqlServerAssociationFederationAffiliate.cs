/*
 * Describes one affiliate within an association federation, carrying the association's and the
 * federation's names and descriptions beside its own.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAssociationFederationAffiliate
    {
        [JsonPropertyName("associationFederationAffiliateId")]
        public int AssociationFederationAffiliateId { get; set; }

        [JsonPropertyName("associationFederationId")]
        public int AssociationFederationId { get; set; }

        /// <summary>
        /// Being required, this and the other string properties must be set in every object
        /// initializer, which the compiler enforces; the int ids have no such rule and default to
        /// 0.
        /// </summary>
        [JsonPropertyName("name")]
        public required string Name { get; set; }

        [JsonPropertyName("description")]
        public required string Description { get; set; }

        [JsonPropertyName("logoDocumentDetailsId")]
        public int LogoDocumentDetailsId { get; set; }

        [JsonPropertyName("associationName")]
        public required string AssociationName { get; set; }

        [JsonPropertyName("associationDescription")]
        public required string AssociationDescription { get; set; }

        [JsonPropertyName("federationName")]
        public required string FederationName { get; set; }

        [JsonPropertyName("federationDescription")]
        public required string FederationDescription { get; set; }
    }
}
