/*
 * Keeps at most one hashed four-digit PIN per member in the SQLite context and lets callers set,
 * check, test for or remove it. SetPinAsync validates the PIN, hashes it with a fresh random salt
 * and either updates the member's row or adds a new one. VerifyPinAsync loads that row and hashes
 * the candidate again with the salt stored in it, so both paths depend on HashPin producing the
 * same "salt:hash" layout. Apart from the lookups, errors are turned into a false result instead
 * of being thrown.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.EntityFrameworkCore;
using System.Security.Cryptography;
using System.Text;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SqliteOfficialPinService : ISqliteOfficialPinService
    {
        private readonly SqliteDbContext _context;

        public SqliteOfficialPinService(SqliteDbContext context)
        {
            _context = context;
        }

        public async Task<OfficialPin?> GetPinByMemberIdAsync(int memberId)
        {
            return await _context.OfficialPins
                .FirstOrDefaultAsync(p => p.MemberId == memberId);
        }

        /// <summary>
        /// The check accepts only exactly four digits, so "0042" passes as text and keeps its
        /// leading zeros, while "12a4" or "123" returns false before the database is touched.
        /// </summary>
        public async Task<bool> SetPinAsync(int memberId, string pin)
        {
            try
            {
                // Validate PIN (4 digits)
                if (string.IsNullOrWhiteSpace(pin) || pin.Length != 4 || !pin.All(char.IsDigit))
                {
                    return false;
                }

                // Each call draws a new salt, so setting the same PIN twice stores two different
                // strings.
                var pinHash = HashPin(pin);

                var existingPin = await GetPinByMemberIdAsync(memberId);
                if (existingPin != null)
                {
                    // Update existing PIN
                    existingPin.PinHash = pinHash;
                    existingPin.ModifiedAt = DateTime.UtcNow;
                }
                else
                {
                    // Create new PIN
                    var newPin = new OfficialPin
                    {
                        MemberId = memberId,
                        PinHash = pinHash,
                        CreatedAt = DateTime.UtcNow
                    };
                    await _context.OfficialPins.AddAsync(newPin);
                }

                // One save commits either the changed tracked row or the added row.
                await _context.SaveChangesAsync();
                return true;
            }
            catch
            {
                // Any failure, including a failed save, is reported only as false.
                return false;
            }
        }

        public async Task<bool> VerifyPinAsync(int memberId, string pin)
        {
            try
            {
                var storedPin = await GetPinByMemberIdAsync(memberId);
                if (storedPin == null)
                {
                    return false;
                }

                // Passing the stored value makes HashPin reuse its salt, so a correct PIN yields
                // the identical string. A stored value that is not valid Base64 throws here and
                // ends as false.
                var pinHash = HashPin(pin, storedPin.PinHash);
                return storedPin.PinHash == pinHash;
            }
            catch
            {
                return false;
            }
        }

        public async Task<bool> HasPinAsync(int memberId)
        {
            return await _context.OfficialPins
                .AnyAsync(p => p.MemberId == memberId);
        }

        public async Task<bool> DeletePinAsync(int memberId)
        {
            try
            {
                var pin = await GetPinByMemberIdAsync(memberId);
                if (pin != null)
                {
                    _context.OfficialPins.Remove(pin);
                    await _context.SaveChangesAsync();
                    return true;
                }
                // False here means no PIN existed, which callers cannot tell apart from a failed
                // delete.
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// PBKDF2 over the PIN with a random salt, stored as "salt:hash". A PIN is checked by hashing
        /// it again with the salt of the stored value.
        /// </summary>
        private static string HashPin(string pin, string? storedHash = null)
        {
            // Base64 never contains ':', so the text before the first colon is exactly the salt.
            var salt = storedHash == null ? RandomNumberGenerator.GetBytes(16) : Convert.FromBase64String(storedHash.Split(':')[0]);
            // 100,000 SHA-256 rounds give 32 bytes. With the 16-byte salt the stored string is 24
            // + 1 + 44 = 69 characters.
            var hash = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(pin), salt, 100_000, HashAlgorithmName.SHA256, 32);
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }
    }
}
