using WelvaDor.Data.Models.Auth;

namespace WelvaDor.Data.Services.AuthService.Interface
{
    /// <summary>
    /// Signs users in online through the API or offline against local members, and holds the
    /// current user.
    /// </summary>
    public interface IAuthService
    {
        Task<AuthUser> ValidateCredentialsAsync(string email, string password);
        bool IsLoggedIn { get; }
        AuthUser CurrentUser { get; set; }
        Task<RegisterResult> RegisterAsync(RegisterRequest registerRequest);
        Task<ResetResult> ResetPasswordAsync(ResetRequest resetRequest);
        Task<string> GetCurrentUserEmailAsync();
        Task<string> GetTokenAsync();
        /// <summary>
        /// Validates user credentials against the local SQLite Member database.
        /// Returns AuthUser with Role for offline use. Used when API is unreachable.
        /// </summary>
        Task<AuthUser?> ValidateCredentialsOfflineAsync(string email, string password);
    }
}
