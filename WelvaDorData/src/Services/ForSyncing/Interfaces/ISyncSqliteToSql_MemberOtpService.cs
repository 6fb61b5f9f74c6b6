/*
 * Declares one bool-returning async operation that takes a single Sqlite member OTP.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteToSql_MemberOtpService
{
    Task<bool> SyncUpMemberOtpAsync(SqliteMemberOtp memberOtp);
}
