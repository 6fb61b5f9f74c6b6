/*
 * Maps the SqliteRoles table, keyed by string RoleId; both columns start empty, not null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;


[Table("SqliteRoles")]
public class SqliteRole
{
    [Key] public string RoleId { get; set; } = string.Empty;

    public string RoleName { get; set; } = string.Empty;
}
