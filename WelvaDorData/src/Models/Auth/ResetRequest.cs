/*
 * Password reset input with a required email and password and an optional token.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class ResetRequest
    {
        public required string Email { get; set; }
        public required string Password { get; set; }
        public string? Token { get; set; }
    }
}
