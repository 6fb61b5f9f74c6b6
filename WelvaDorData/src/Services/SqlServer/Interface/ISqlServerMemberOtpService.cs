/*
 * Declares an upsert of an already-hashed OTP pin per member id, and a parameterless single-record
 * read.
 */
using System.Threading.Tasks;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface;

public interface ISqlServerMemberOtpService
{
    Task<bool> UpsertMemberOtpAsync(int memberId, string hashedOtpPin);
    Task<SqlServerMemberOtp> GetMemberOtpAllAsync();
}
