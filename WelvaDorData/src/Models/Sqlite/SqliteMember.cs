using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.Sqlite;

/// <summary>
/// Local copy of a member (see SqlServerMember).
/// </summary>
public class SqliteMember
{
    /// <summary>
    /// MemberId is the key. Every other field is nullable, so a partial row can be stored.
    /// </summary>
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
    /// <summary>
    /// IsActive and IsAdministrator have three states: true, false or null.
    /// </summary>
    public bool? IsActive { get; set; }
    public int? GenderId { get; set; }
    public string? GenderText { get; set; }
    public DateTime? DateUpsert { get; set; }
    public int? RaceId { get; set; }
    public string? RaceText { get; set; }
    public bool? IsAdministrator { get; set; }
    public int? MemberTypeId { get; set; }
}
