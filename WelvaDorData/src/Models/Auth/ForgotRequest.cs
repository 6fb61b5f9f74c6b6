/*
 * Request with an email and a password, both of which must be set when the object is created.
 */
namespace WelvaDor.Data.Models.Auth
{
    public class ForgotRequest
    {
        public required string Email { get; set; }
        public required string Password { get; set; }
    }
}
