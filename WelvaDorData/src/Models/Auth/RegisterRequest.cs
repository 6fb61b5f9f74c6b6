/*
 * Registration input. Email and password are required, and Roles defaults to an empty list.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class RegisterRequest
    {
        public string? Username { get; set; }
        public required string Email { get; set; }
        public required string Password { get; set; }
        public List<string> Roles { get; set; } = new();
    }
}
