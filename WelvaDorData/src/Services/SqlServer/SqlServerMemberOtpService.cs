/*
 * Wraps two MemberOtp API endpoints through the inherited SendAsync and GetAsync: one posts a
 * member's already hashed OTP pin, the other fetches a single OTP record.
 */
using Microsoft.Extensions.Configuration;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;

namespace WelvaDor.Data.Services.SqlServer;

public class SqlServerMemberOtpService : SqlServerApiServiceBase, ISqlServerMemberOtpService
{
    public SqlServerMemberOtpService(HttpClient http, IConfiguration config) : base(http, config) { }

    public Task<bool> UpsertMemberOtpAsync(int memberId, string hashedOtpPin) =>
        SendAsync(HttpMethod.Post, "MemberOtp/UpsertMemberOtp", new { memberId, hashedOtpPin });

    /// <summary>
    /// Sends no member id or filter, and reads the reply as one record rather than a list.
    /// </summary>
    public Task<SqlServerMemberOtp> GetMemberOtpAllAsync() =>
        GetAsync<SqlServerMemberOtp>("MemberOtp/GetMemberOtp");
}
