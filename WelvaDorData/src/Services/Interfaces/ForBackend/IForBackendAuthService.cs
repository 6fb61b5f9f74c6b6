/*
 * Declares one async check that takes a username and password and returns an AuthUser.
 */
using WelvaDor.Data.Models.Auth;

namespace WelvaDor.Data.Services.Interfaces.ForBackend;

public interface IForBackendAuthService
{
    Task<AuthUser> ValidateCredentialsAsync(string username, string password);
}
