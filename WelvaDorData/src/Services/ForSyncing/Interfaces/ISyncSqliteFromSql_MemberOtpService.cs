/*
 * Declares one parameterless async loader that returns Sqlite member OTP rows.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.ForSyncing.Interfaces;

public interface ISyncSqliteFromSql_MemberOtpService
{
    Task<IEnumerable<SqliteMemberOtp>> RecreateAndLoadSqliteMemberOtpsAsync();
}
