/*
 * Immutable record carrying a read-only list of selected current-season members.
 */
using WelvaDor.Data.Models.Sqlite;

namespace CalraNex.Models;

public record MemberSelectedMessage(
    IReadOnlyList<SqliteCurrentSeasonMember> SelectedMembers);
