/*
 * Login record mapped by its Table, Column and Key attributes to the SqliteAspNetUser table,
 * pairing an identity key, user name, email and password hash with optional member fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

[Table("SqliteAspNetUser")]
public class SqliteAspNetUser
{
    /// <summary>
    /// The key defaults to an empty string rather than null, so each new instance needs a real Id
    /// set before it is saved.
    /// </summary>
    [Key]
    [Column("Id")]
    public string Id { get; set; } = string.Empty;

    [Column("MemberId")]
    public int? MemberId { get; set; }

    [Column("MemberCode"), MaxLength(50)]
    public string? MemberCode { get; set; }

    [Column("MemberName"), MaxLength(100)]
    public string? MemberName { get; set; }

    [Column("MemberSurname"), MaxLength(100)]
    public string? MemberSurname { get; set; }

    [Column("UserName"), MaxLength(256)]
    public string? UserName { get; set; }

    [Column("MemberEmail"), MaxLength(256)]
    public string? MemberEmail { get; set; }

    [Column("PasswordHash")]
    public string? PasswordHash { get; set; }

    /// <summary>
    /// Roles are held as one string of at most 512 characters, not as separate rows.
    /// </summary>
    [Column("CachedRoles"), MaxLength(512)]
    public string? CachedRoles { get; set; }
}
