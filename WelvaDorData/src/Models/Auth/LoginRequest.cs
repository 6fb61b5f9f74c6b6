/*
 * Login credentials, both nullable, so callers must check them for null.
 */
namespace WelvaDor.Data.Models.Auth
{
    public sealed class LoginRequest
    {
        public string? Username { get; set; }

        public string? Password { get; set; }
    }
}
