/*
 * Carries selected current-season members. IsUmpire and IsTechTable default to false when omitted.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

public record FederationOfficialMemberSelectedMessage(
    IReadOnlyList<SqliteCurrentSeasonMember> SelectedMembers,
    bool IsUmpire = false,
    bool IsTechTable = false);
