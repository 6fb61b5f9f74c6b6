/*
 * Handles sign-up, sign-in and password reset against a SQL Server Identity user table, with an
 * on-device fallback for signing in offline. Each database call opens its own DI scope to get a
 * fresh DbContext, so the only state kept between calls is the signed-in user. Online sign-in
 * checks the password hash, loads the user's roles and issues an HMAC-SHA256 JWT. It also writes
 * the email, token, expiry and password hash to SecureStorage. GetTokenAsync,
 * GetCurrentUserEmailAsync and the offline check read those entries back. Offline sign-in checks
 * the password against a local SQLite record or the cached hash, then takes roles from the first
 * of three sources that has any.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Identity;  // For PasswordHasher
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Threading.Tasks;
using WelvaDor.Data.DbContext;
using WelvaDor.Data.Models.Auth;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Models;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.Maui.Storage;

namespace WelvaDor.Data.Services.AuthService
{
    public class AuthService : IAuthService
    {
        private readonly IServiceScopeFactory _scopeFactory;
        /// <summary>
        /// Set by both credential checks and through CurrentUser; IsLoggedIn only tests it for null
        /// and does not look at the token expiry.
        /// </summary>
        private AuthUser? _currentUser;
        private readonly IConfiguration _configuration;      
        /// <summary>
        /// One shared hasher both creates hashes (register, reset) and verifies them (online and
        /// offline sign-in), so every stored hash is in the format it reads.
        /// </summary>
        private readonly PasswordHasher<AspNetUser> _passwordHasher = new PasswordHasher<AspNetUser>();
        public AuthService(IServiceScopeFactory scopeFactory, IConfiguration configuration)
        {
            _scopeFactory = scopeFactory;
            _configuration = configuration;
        }

        public AuthUser? CurrentUser
        {
            get => _currentUser;
            set => _currentUser = value;
        }

        public bool IsLoggedIn => CurrentUser != null;
        /// <summary>
        /// Returns Failed with messages for bad input, duplicates and database exceptions instead
        /// of throwing; it succeeds only after the user row and any matched role rows are saved.
        /// </summary>
        public async Task<RegisterResult> RegisterAsync(RegisterRequest registerRequest)
        {
            List<string> errors = new();

            if (string.IsNullOrWhiteSpace(registerRequest.Email))
                errors.Add("A valid email is required.");

            // The username falls back to the email when left blank. If the email is also blank,
            // the error is already recorded and the method returns before either value is trimmed.
            registerRequest.Username = string.IsNullOrWhiteSpace(registerRequest.Username) ? registerRequest.Email : registerRequest.Username;

            if (string.IsNullOrWhiteSpace(registerRequest.Password) || registerRequest.Password.Length < 6)
                errors.Add("Password must be at least 6 characters.");

            // Both input checks run before returning, so the caller gets every input error at
            // once.
            if (errors.Count > 0)
                return RegisterResult.Failed(errors.ToArray());

            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<SqlServerDbContext>();

            // **Check if user already exists**
            var userName = registerRequest.Username.Trim();
            var emailAddr = registerRequest.Email.Trim();
            var normalizedUser = userName.ToUpperInvariant();
            var normalizedEmail = emailAddr.ToUpperInvariant();

            try
            {
                // A match on either column rejects the request: a new username with an email that
                // is already registered still fails.
                var exists = await db.AspNetUsers.AnyAsync(u =>
                    u.NormalizedUserName == normalizedUser || u.NormalizedEmail == normalizedEmail);
                if (exists)
                    return RegisterResult.Failed("Username or email already exists.");
            }
            catch (Exception ex)
            {
                errors.Add("Error checking user existence: " + ex.Message);
                return RegisterResult.Failed(errors.ToArray());
            }

            // New GUIDs give a unique Id plus fresh security and concurrency stamps; the account
            // starts unconfirmed, with lockout enabled and no failed attempts.
            var user = new AspNetUser
            {
                Id = Guid.NewGuid().ToString(),
                UserName = userName,
                NormalizedUserName = normalizedUser,
                Email = emailAddr,
                NormalizedEmail = normalizedEmail,
                EmailConfirmed = false,
                SecurityStamp = Guid.NewGuid().ToString("N"),
                ConcurrencyStamp = Guid.NewGuid().ToString("N"),
                LockoutEnabled = true,
                AccessFailedCount = 0
            };

            // **Hash password using ASP.NET Core**
            user.PasswordHash = _passwordHasher.HashPassword(user, registerRequest.Password);

            // The user is saved before its roles so the AspNetUserRoles rows point at an existing
            // Id. As a result, a later role failure leaves the user in place, which is why its
            // message says so.
            try
            {
                db.AspNetUsers.Add(user);
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                errors.Add("User creation failed: " + ex.Message);
                return RegisterResult.Failed(errors.ToArray());
            }

            if (registerRequest.Roles != null && registerRequest.Roles.Count > 0)
            {
                try
                {
                    // Only exact Name matches are linked; requested names with no matching role
                    // row are skipped without an error.
                    var roles = await db.AspNetRoles
                        .Where(r => r.Name != null && registerRequest.Roles.Contains(r.Name))
                        .ToListAsync();
                    foreach (var role in roles)
                    {
                        db.AspNetUserRoles.Add(new AspNetUserRole
                        {
                            UserId = user.Id,
                            RoleId = role.Id
                        });
                    }
                    await db.SaveChangesAsync();
                }
                catch (Exception ex)
                {
                    errors.Add("User created, but role assignment failed: " + ex.Message);
                    return RegisterResult.Failed(errors.ToArray());
                }
            }

            return RegisterResult.Success();
        }


        /// <summary>
        /// Returns null for blank input, an unknown email, a user with no hash or a wrong password.
        /// On success it builds the JWT, stores the result in _currentUser and persists data for
        /// later offline use.
        /// </summary>
        public async Task<AuthUser?> ValidateCredentialsAsync(string email, string password)
        {
            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<SqlServerDbContext>();

            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            var normalizedEmail = email.Trim().ToUpperInvariant();

            var user = await db.AspNetUsers.FirstOrDefaultAsync(u => u.NormalizedEmail == normalizedEmail);
            if (user == null || string.IsNullOrEmpty(user.PasswordHash))
                return null;

            var verifyResult = _passwordHasher.VerifyHashedPassword(user, user.PasswordHash, password);
            // Only Failed is rejected, so a SuccessRehashNeeded result still signs the user in.
            if (verifyResult == PasswordVerificationResult.Failed)
                return null;

            // Load the user's role names from the database
            var roleNames = await db.AspNetUserRoles
                .Where(ur => ur.UserId == user.Id)
                .Join(db.AspNetRoles, ur => ur.RoleId, r => r.Id, (ur, r) => r.Name)
                .ToListAsync();

            var jwtKeyBase64 = _configuration["Jwt:Key"]; // stored as "base64:..."
            var jwtIssuer = _configuration["Jwt:Issuer"]!;
            var jwtAudience = _configuration["Jwt:Audience"]!;
            // A missing or non-numeric setting gives 1440 minutes (24 hours).
            var expiryMinutes = int.TryParse(_configuration["Jwt:AccessTokenMinutes"], out var mins) ? mins : 1440;

            // Any "base64:" prefix is removed before decoding. A missing key or invalid base64
            // throws here instead of returning null.
            var signingKey = new SymmetricSecurityKey(Convert.FromBase64String(jwtKeyBase64!.Replace("base64:", "")));
            var credentials = new SigningCredentials(signingKey, SecurityAlgorithms.HmacSha256);
            var claims = new List<Claim>
            {
                new Claim(JwtRegisteredClaimNames.Sub, user.UserName ?? email),
                new Claim(JwtRegisteredClaimNames.Email, user.Email ?? ""),
                new Claim(JwtRegisteredClaimNames.Jti, Guid.NewGuid().ToString())
            };

            // Roles use the standard role claim type so role-based authorization can read them.
            // Empty names are left out of the claims but stay in the list passed to AuthUser.
            var roleClaimType = ClaimTypes.Role;
            foreach (var roleName in roleNames)
            {
                if (!string.IsNullOrEmpty(roleName))
                {
                    claims.Add(new Claim(roleClaimType, roleName));
                }
            }
            
            var jwtToken = new JwtSecurityToken(
                issuer: jwtIssuer,
                audience: jwtAudience,
                claims: claims,
                expires: DateTime.UtcNow.AddMinutes(expiryMinutes),
                signingCredentials: credentials
            );

            var tokenString = new JwtSecurityTokenHandler().WriteToken(jwtToken);

            // Each expiry is computed from its own UtcNow call, so the token, AuthUser and stored
            // expiry can differ by a few milliseconds.
            _currentUser = new AuthUser(
                user.Id,
                user.UserName ?? email,
                tokenString,
                roleNames,
                user.Email,
                DateTime.UtcNow.AddMinutes(expiryMinutes)
            );

            // Persist token and expiry for offline startup access
            if (!string.IsNullOrEmpty(_currentUser.Email))
                await SecureStorage.SetAsync("auth_user_email", _currentUser.Email);
            // The expiry is written in round-trip "O" format so GetTokenAsync can parse it back
            // with RoundtripKind as UTC.
            await SecureStorage.SetAsync("auth_token", tokenString);
            await SecureStorage.SetAsync("auth_token_expiry", DateTime.UtcNow.AddMinutes(expiryMinutes).ToString("O"));

            // Cache password hash for offline validation
            if (!string.IsNullOrEmpty(user.PasswordHash) && !string.IsNullOrEmpty(user.Email))
                await SecureStorage.SetAsync("offline_pw_hash_" + user.Email.ToLowerInvariant(), user.PasswordHash);

            return _currentUser;
        }

        /// <summary>
        /// Uses the same input rules as registration, finds the user by normalized email, then
        /// replaces the hash on the tracked entity and saves it.
        /// </summary>
        public async Task<ResetResult> ResetPasswordAsync(ResetRequest resetRequest)
        {
            List<string> errors = new();

            if (string.IsNullOrWhiteSpace(resetRequest.Email))
                errors.Add("Email is required.");

            if (string.IsNullOrWhiteSpace(resetRequest.Password) || resetRequest.Password.Length < 6)
                errors.Add("Password must be at least 6 characters.");

            if (errors.Count > 0)
            {
                return ResetResult.Failed(errors.ToArray());
            }
            using var scope = _scopeFactory.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<SqlServerDbContext>(); 

            var email = resetRequest.Email.Trim();
            var normalizedEmail = email.ToUpperInvariant();

            var user = await db.AspNetUsers.FirstOrDefaultAsync(u => u.NormalizedEmail == normalizedEmail);

            if (user == null)
            {
                return ResetResult.Failed("No user found with the provide       d email.");
            }

            // Hash the new password using ASP.NET Core Identity
            user.PasswordHash = _passwordHasher.HashPassword(user, resetRequest.Password);

            try
            {
                await db.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                errors.Add("Password reset failed: " + ex.Message);
                return ResetResult.Failed(errors.ToArray());
            }

            return ResetResult.Success();
        }

        /// <summary>
        /// Prefers the in-memory user and otherwise returns the email saved by the last online
        /// sign-in, or null if none was saved.
        /// </summary>
        public async Task<string?> GetCurrentUserEmailAsync()
        {
            if (!string.IsNullOrEmpty(CurrentUser?.Email))
                return CurrentUser.Email;
            return await SecureStorage.GetAsync("auth_user_email");
        }

        /// <summary>
        /// An in-memory token is returned without checking its expiry. A stored token is returned
        /// only while its stored expiry is still ahead of UtcNow, e.g. an expiry one minute in the
        /// past gives null.
        /// </summary>
        public async Task<string?> GetTokenAsync()
        {
            if (!string.IsNullOrEmpty(CurrentUser?.Token))
                return CurrentUser.Token;

            var storedToken = await SecureStorage.GetAsync("auth_token");
            var expiryString = await SecureStorage.GetAsync("auth_token_expiry");
            if (!string.IsNullOrEmpty(storedToken) &&
                DateTime.TryParse(expiryString, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expiry) &&
                expiry > DateTime.UtcNow)
                return storedToken;

            return null;
        }

        /// <summary>
        /// Validates credentials against locally stored data (fully offline).
        /// Returns an AuthUser on success or null on failure.
        /// </summary>
        public async Task<AuthUser?> ValidateCredentialsOfflineAsync(string email, string password)
        {
            if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(password))
                return null;

            // Lowercased so the cached-hash key matches the one written at sign-in.
            var normalizedEmail = email.Trim().ToLowerInvariant();

            using var scope = _scopeFactory.CreateScope();
             var sqliteUserService = scope.ServiceProvider.GetRequiredService<ISqliteAspNetUserService>();
 
            var user = await sqliteUserService.GetByEmailFromLocalAsync(email).ConfigureAwait(false);

            var storedHash = user?.PasswordHash;
            if (string.IsNullOrEmpty(storedHash))
            {
                // Fall back to the password hash cached in SecureStorage
                storedHash = await SecureStorage.GetAsync("offline_pw_hash_" + normalizedEmail).ConfigureAwait(false);
            }
            if (string.IsNullOrEmpty(storedHash))
                return null;

            // Verification needs an AspNetUser instance, so a stub with the local Id (or an empty
            // Id when no local row exists) is used.
            var stubUser = new AspNetUser { Id = user?.Id ?? string.Empty };
            var result = _passwordHasher.VerifyHashedPassword(stubUser, storedHash, password);
            if (result == PasswordVerificationResult.Failed)
                return null;
            var roleService = scope.ServiceProvider.GetRequiredService<ISqliteMemberRoleService>();
            var roleNames = (await roleService.GetRolesByEmailAsync(email).ConfigureAwait(false)).ToList();

            // Fallback: use CachedRoles stored on the SqliteAspNetUser
            if (roleNames.Count == 0)
            {
                if (user?.CachedRoles != null)
                {
                    roleNames = user.CachedRoles
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .ToList();
                }
            }

            // Final fallback: roles persisted to SecureStorage
            if (roleNames.Count == 0)
            {
                var storedRoles = await SecureStorage.GetAsync("user_roles").ConfigureAwait(false);
                if (!string.IsNullOrEmpty(storedRoles))
                    roleNames = storedRoles.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            // The token is the literal "OFFLINE" with an 8-hour expiry. While this user is
            // current, GetTokenAsync returns "OFFLINE" rather than a JWT.
            var authUser = new AuthUser(
                user?.Id ?? string.Empty,
                user?.UserName ?? email,
                "OFFLINE",
                roleNames,
                user?.MemberEmail ?? email,
                DateTime.UtcNow.AddHours(8));

            _currentUser = authUser;
            return authUser;
        }
    }
}
