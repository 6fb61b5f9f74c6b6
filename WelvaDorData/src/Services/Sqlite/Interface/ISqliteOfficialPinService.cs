/*
 * Declares PIN operations per member id: reading the stored record, setting, verifying, checking
 * for one and deleting, each returning asynchronously.
 */
using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteOfficialPinService
    {
        Task<OfficialPin?> GetPinByMemberIdAsync(int memberId);
        Task<bool> SetPinAsync(int memberId, string pin);
        Task<bool> VerifyPinAsync(int memberId, string pin);
        Task<bool> HasPinAsync(int memberId);
        Task<bool> DeletePinAsync(int memberId);
    }
}
