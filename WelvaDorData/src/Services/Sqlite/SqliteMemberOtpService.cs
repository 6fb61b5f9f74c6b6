/*
 * Stores and checks member PINs in a local SQLite table keyed by MemberId. PINs are hashed with
 * SHA-256 to lowercase hex before they are saved or compared. Methods that touch the database open
 * their own short-lived context from the factory. Local writes set SyncRequired,
 * GetAllSyncRequiredAsync lists those rows, and MarkAsSyncedAsync clears the flag. Rows loaded
 * from the server are written already unflagged. When a member has no PIN record, verification
 * falls back to the last four characters of the member's ID number.
 */
using Microsoft.EntityFrameworkCore;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Models.SqlServer;
using System.Security.Cryptography;
using System.Text;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteMemberOtpService : ISqliteMemberOtpService
    {
        private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;
        private readonly ISqlServerMemberOtpService _sqlServerMemberOtpService;

        public SqliteMemberOtpService(IDbContextFactory<SqliteDbContext> ctxFactory, ISqlServerMemberOtpService sqlServerMemberOtpService)
        {
            _ctxFactory = ctxFactory;
            _sqlServerMemberOtpService = sqlServerMemberOtpService;
        }

        /// <summary>
        /// Returns the first row for the member, or null when none exists.
        /// </summary>
        public async Task<SqliteMemberOtp?> GetByMemberIdAsync(int memberId)
        {
            using var context = _ctxFactory.CreateDbContext();
            return await context.SqliteMemberOtps
                .FirstOrDefaultAsync(o => o.MemberId == memberId);
        }

        public async Task<bool> SaveOtpAsync(int memberId, string plainOtpPin)
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                // Only blank input is rejected here; unlike SetPinAsync, this method applies no
                // four-digit rule and no uniqueness check.
                if (string.IsNullOrWhiteSpace(plainOtpPin))
                    return false;
                
                // Hash the OTP PIN with SHA256 for storage
                var hashedPin = HashPin(plainOtpPin);
                // The row is loaded through the same context, so changes to it are tracked and
                // saved by SaveChangesAsync without an explicit Update call.
                var existing = await context.SqliteMemberOtps.FirstOrDefaultAsync(o => o.MemberId == memberId);
                
                if (existing != null)
                {
                    existing.HashedOtpPin = hashedPin;
                    existing.ModifiedAt = DateTime.UtcNow;
                    // Setting this flag queues the row for GetAllSyncRequiredAsync.
                    existing.SyncRequired = true;
                    // context already tracks the entity
                }
                else
                {
                    // A new row gets CreatedAt but leaves ModifiedAt unset.
                    var otp = new SqliteMemberOtp
                    {
                        MemberId = memberId,
                        HashedOtpPin = hashedPin,
                        CreatedAt = DateTime.UtcNow,
                        SyncRequired = true
                    };
                    await context.SqliteMemberOtps.AddAsync(otp);
                }

                await context.SaveChangesAsync();
                return true;
            }
            catch
            {
                // Any failure, including a database error, is reported only as false.
                return false;
            }
        }

        public async Task<bool> VerifyOtpAsync(int memberId, string plainOtpPin)
        {
            // Once a record exists only the hash comparison decides the result; the ID-number
            // fallback is used only for members without a record.
            var record = await GetByMemberIdAsync(memberId);
            if (record != null)
            {
                // Compare SHA256 hash of the input PIN against stored hash
                var hashedInput = HashPin(plainOtpPin);
                // Both sides are lowercase hex from HashPin, so plain string equality works. A
                // null PIN makes HashPin throw, and this method does not catch that.
                return record.HashedOtpPin == hashedInput;
            }
            // Fallback: the last four digits of the member's ID number act as the OTP.
            return await VerifyIdNumberFallbackAsync(memberId, plainOtpPin);
        }

        /// <summary>
        /// Accepts the last four digits of the member's ID number as the OTP when no OTP record exists.
        /// </summary>
        private async Task<bool> VerifyIdNumberFallbackAsync(int memberId, string pin)
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                // A read-only lookup, so the entity is not tracked.
                var member = await context.SqliteCurrentSeasonMembers
                    .AsNoTracking()
                    .FirstOrDefaultAsync(m => m.MemberId == memberId);
                var idNumber = member?.IdNumber;
                // For example, an IdNumber of "ABC12345" gives "2345", which must equal the PIN
                // exactly. An ID shorter than four characters, or a missing member, gives false.
                if (idNumber != null && idNumber.Length >= 4)
                {
                    var last4 = idNumber.Substring(idNumber.Length - 4);
                    return last4 == pin;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the method falls through to false.
                Console.WriteLine("[SqliteMemberOtpService.VerifyIdNumberFallbackAsync] ERROR: " + ex.Message);
            }
            return false;
        }

        public async Task<bool> DeleteByMemberIdAsync(int memberId)
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                var record = await context.SqliteMemberOtps.FirstOrDefaultAsync(o => o.MemberId == memberId);
                // The same false covers both "no record" and any error caught below.
                if (record == null)
                    return false;

                context.SqliteMemberOtps.Remove(record);
                await context.SaveChangesAsync();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// SHA256 hash of the PIN as lowercase hex
        /// </summary>
        private static string HashPin(string pin)
        {
            // The PIN is encoded as UTF-8, giving a 32-byte digest and 64 hex characters. The hex
            // is lowercased so it matches stored hashes and the input to
            // GetMemberIdByPinHashAsync.
            var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(pin));
            return Convert.ToHexString(bytes).ToLowerInvariant();
        }

        /// <summary>
        /// Get memberId by hashed PIN (reverse lookup)
        /// </summary>
        public async Task<int?> GetMemberIdByPinHashAsync(string pinHash)
        {
            using var context = _ctxFactory.CreateDbContext();
            // This is an exact string match, so pinHash must be in HashPin's lowercase form. If
            // several rows share the hash, the first match is returned.
            var otp = await context.SqliteMemberOtps
                .FirstOrDefaultAsync(o => o.HashedOtpPin == pinHash);
            return otp?.MemberId;
        }

        /// <summary>
        /// Check if a plain PIN would result in a collision with an existing different member
        /// </summary>
        public async Task<bool> IsPinInUseByAnotherMemberAsync(int currentMemberId, string plainPin)
        {
            var pinHash = HashPin(plainPin);
            var existingMemberId = await GetMemberIdByPinHashAsync(pinHash);
            // Returns true only when a different member holds the same hash; the member's own
            // current PIN and an unused PIN both give false.
            return existingMemberId != null && existingMemberId != currentMemberId;
        }

        /// <summary>
        /// Set PIN from input, validating it's unique
        /// </summary>
        public async Task<bool> SetPinAsync(int currentMemberId, string pin)
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                // A valid PIN is exactly four characters that are all digits; char.IsDigit accepts
                // any Unicode decimal digit, not only 0 to 9.
                if (string.IsNullOrWhiteSpace(pin) || pin.Length != 4 || !pin.All(char.IsDigit))
                    return false;

                // Check for collision with OTHER members
                if (await IsPinInUseByAnotherMemberAsync(currentMemberId, pin))
                    return false;

                // Hash and store the PIN
                var pinHash = HashPin(pin);
                // This uses a context separate from the one used for the collision check above.
                var existing = await context.SqliteMemberOtps
                    .FirstOrDefaultAsync(o => o.MemberId == currentMemberId);

                if (existing != null)
                {
                    existing.HashedOtpPin = pinHash;
                    existing.ModifiedAt = DateTime.UtcNow;
                    existing.SyncRequired = true;
                    // context already tracks the entity
                }
                else
                {
                    // Unlike SaveOtpAsync, this sets both CreatedAt and ModifiedAt on a new row.
                    var otp = new SqliteMemberOtp
                    {
                        MemberId = currentMemberId,
                        HashedOtpPin = pinHash,
                        CreatedAt = DateTime.UtcNow,
                        ModifiedAt = DateTime.UtcNow,
                        SyncRequired = true
                    };
                    await context.SqliteMemberOtps.AddAsync(otp);
                }

                await context.SaveChangesAsync();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns every row flagged for sync; the entities come from a context that is disposed
        /// when the method returns.
        /// </summary>
        public async Task<IEnumerable<SqliteMemberOtp>> GetAllSyncRequiredAsync()
        {
            using var context = _ctxFactory.CreateDbContext();
            // Use single context for query
            var syncRequiredList = await context.SqliteMemberOtps
                .Where(o => o.SyncRequired == true)
                .ToListAsync()
                .ConfigureAwait(false);

            return syncRequiredList;
        }

        /// <summary>
        /// Looks the row up by primary key, not by MemberId, and returns false when no row is found
        /// or on any error.
        /// </summary>
        public async Task<bool> MarkAsSyncedAsync(int sqliteMemberOtpId)
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                // Use single context for update operations
                var sqliteMemberOtp = await context.SqliteMemberOtps
                    .FindAsync(sqliteMemberOtpId)
                    .ConfigureAwait(false);

                if (sqliteMemberOtp == null)
                {
                    return false;
                }

                sqliteMemberOtp.SyncRequired = false;
                sqliteMemberOtp.ModifiedAt = DateTime.UtcNow;

                await context.SaveChangesAsync().ConfigureAwait(false);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The server call returns one record, whose MemberId and hash are read directly. That
        /// record is inserted or updated locally with SyncRequired false, so it is not queued for
        /// upload again.
        /// </summary>
        public async Task<IEnumerable<SqliteMemberOtp>> LoadSqliteMemberOtpsFromSqlServerAsync()
        {
            using var context = _ctxFactory.CreateDbContext();
            try
            {
                var serverOtp = await _sqlServerMemberOtpService.GetMemberOtpAllAsync().ConfigureAwait(false);
                if (serverOtp == null)
                    return Enumerable.Empty<SqliteMemberOtp>();

                var existing = await context.SqliteMemberOtps.FirstOrDefaultAsync(o => o.MemberId == serverOtp.MemberId).ConfigureAwait(false);
                if (existing != null)
                {
                    existing.HashedOtpPin = serverOtp.HashedOtpPin;
                    // When the server sends no ModifiedAt, the current UTC time is used.
                    existing.ModifiedAt = serverOtp.ModifiedAt ?? DateTime.UtcNow;
                    existing.SyncRequired = false;
                }
                else
                {
                    var otp = new SqliteMemberOtp
                    {
                        MemberId = serverOtp.MemberId,
                        HashedOtpPin = serverOtp.HashedOtpPin,
                        CreatedAt = serverOtp.CreatedAt,
                        ModifiedAt = serverOtp.ModifiedAt,
                        SyncRequired = false
                    };
                    await context.SqliteMemberOtps.AddAsync(otp).ConfigureAwait(false);
                }

                await context.SaveChangesAsync().ConfigureAwait(false);
                // Reads the member's rows back after saving, so the result reflects what is stored
                // in the database.
                return await context.SqliteMemberOtps
                    .Where(o => o.MemberId == serverOtp.MemberId)
                    .ToListAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are logged and an empty result is returned, the same as when the server
                // returns nothing.
                Console.WriteLine("[SqliteMemberOtpService] LoadSqliteMemberOtpsFromSqlServerAsync error: " + ex.Message);
                return Enumerable.Empty<SqliteMemberOtp>();
            }
        }
    }
}
