/*
 * Maps one row of the SqliteRoleMenuGroupLinks table, flattening a member, a role, a menu group
 * and an optional menu link into one record. MemberId is the key, so the table holds at most one
 * row per member. Every other column is nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;


[Table("SqliteRoleMenuGroupLinks")]
public class SqliteRoleMenuGroupLink
{
    // Member
    [Key]
    public int MemberId { get; set; }

    public string? MemberCode { get; set; }
    public string? Name { get; set; }
    public string? Surname { get; set; }
    public string? Email { get; set; }
    public string? Cellphone { get; set; }
    public string? IdNumber { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public bool? IsActive { get; set; }
    public int? GenderId { get; set; }
    public string? GenderText { get; set; }
    public DateTime? DateUpsert { get; set; }
    public int? RaceId { get; set; }
    public string? RaceText { get; set; }
    public bool? IsAdministrator { get; set; }
    public int? MemberTypeId { get; set; }

    // Role
    public int? SqlServerRoleMenuGroupId { get; set; }

    /// <summary>
    /// RoleId is a string, like SqliteRole's key, while the SqlServer-prefixed ids are ints.
    /// </summary>
    public string? RoleId { get; set; }
    public int? SqlServerMenuGroupId { get; set; }
    public string? RoleName { get; set; }
    public string? RoleNormalized { get; set; }

    // Menu group
    public string? MenuGroupName { get; set; }

    public string? MenuGroupDisplayName { get; set; }
    public string? MenuDescription { get; set; }

    // Link (optional)
    public int? SqlServerMenuLinkId { get; set; }

    /// <summary>
    /// All link columns are nullable, so a row without a menu link leaves them null.
    /// </summary>
    public string? SqlServerMenuLinkName { get; set; }
    public string? SqlServerMenuLinkIcon { get; set; }
    public string? SqlServerMenuLinkPath { get; set; }
    public int? SqlServerMenuLinkSortOrder { get; set; }
}
