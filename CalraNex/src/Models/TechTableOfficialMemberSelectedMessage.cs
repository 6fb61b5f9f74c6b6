/*
 * Record message that carries a read-only list of selected current-season members.
 */
using WelvaDor.Data.Models.Sqlite;
using System.Collections.Generic;

namespace CalraNex.Models;

public record TechTableOfficialMemberSelectedMessage(
    IReadOnlyList<SqliteCurrentSeasonMember> SelectedMembers);
