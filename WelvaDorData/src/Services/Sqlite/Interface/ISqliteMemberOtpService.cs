/*
 * Declares the member OTP and pin operations on the local store. It also covers the sync-required
 * query, marking rows as synced and a full SQL Server load.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteMemberOtpService
    {
        Task<SqliteMemberOtp?> GetByMemberIdAsync(int memberId);
        /// <summary>
        /// Takes the plain pin, while GetMemberIdByPinHashAsync expects a hash.
        /// </summary>
        Task<bool> SaveOtpAsync(int memberId, string plainOtpPin);
        Task<bool> VerifyOtpAsync(int memberId, string plainOtpPin);
        Task<bool> DeleteByMemberIdAsync(int memberId);
        Task<bool> SetPinAsync(int currentMemberId, string pin);
        /// <summary>
        /// The nullable return allows for a hash that matches no member.
        /// </summary>
        Task<int?> GetMemberIdByPinHashAsync(string pinHash);
        Task<bool> IsPinInUseByAnotherMemberAsync(int currentMemberId, string plainPin);
        Task<IEnumerable<SqliteMemberOtp>> GetAllSyncRequiredAsync();
        Task<bool> MarkAsSyncedAsync(int sqliteMemberOtpId);
        Task<IEnumerable<WelvaDor.Data.Models.Sqlite.SqliteMemberOtp>> LoadSqliteMemberOtpsFromSqlServerAsync();
    }
}
