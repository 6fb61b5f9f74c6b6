/*
 * Carries selected federation officials together with an affiliate's ID and name.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

public record FederationOfficialSelectedMessage(
    IReadOnlyList<SqliteFederationOfficial> SelectedOfficials,
    int AssociationFederationAffiliateId,
    string AffiliateName);
