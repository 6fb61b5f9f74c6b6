/*
 * Declares async SqlServer member reads: all members, one member by email, and two bool-returning
 * email checks.
 */
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Interfaces;

public interface ISqlServerMemberService
{
    Task<IEnumerable<SqlServerMember>> GetSqlServerMembersFromApiAsync();
    Task<SqlServerMember> GetMemberByEmailFromApiAsync(string email);
    Task<bool> CheckSqlServerValidEmailAsync(string email);
    Task<bool> CheckSqlServerValidEmailQueryAsync(string email);
}
