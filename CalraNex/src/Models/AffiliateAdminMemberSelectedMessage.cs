/*
 * Immutable record carrying a read-only list of selected members together with an affiliate ID and
 * name.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

public record AffiliateAdminMemberSelectedMessage(
    IReadOnlyList<SqliteAllCurrentSeasonMember> SelectedMembers,
    int AssociationFederationAffiliateId,
    string AffiliateName);
