namespace WelvaDor.Data.Models.Dto;

/// <summary>
/// The member fields a current-season member update sends to the server.
/// </summary>
public class MemberDto
{
    public int MemberId { get; set; }
    public string? IdNumber { get; set; }
    public string? Cellphone { get; set; }
}
