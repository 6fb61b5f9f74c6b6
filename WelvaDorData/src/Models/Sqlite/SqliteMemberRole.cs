using System.ComponentModel.DataAnnotations;
using WelvaDor.Data.Interfaces;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Local copy of a member-to-role row (see SqlServerMemberRoleView); local changes are flagged
/// SyncRequired and uploaded later.
/// </summary>
public class SqliteMemberRole : ISyncableEntity
{
    [Key]
    public int SqliteMemberRoleId { get; set; }
    public int MemberId { get; set; }
    [MaxLength(450)]
    public string RoleId { get; set; } = string.Empty;
    public string? RoleName { get; set; }
    public string? MemberCode { get; set; }
    public string? MemberName { get; set; }
    public string? MemberSurname { get; set; }
    public string? MemberEmail { get; set; }
    public bool? IsDelete { get; set; } = false;
    public bool? SyncRequired { get; set; } = false;
    public bool? IsSyncToSqlServerSuccess { get; set; }
}
