/*
 * Request body carrying a single email address, which may be null.
 */
namespace WelvaDor.Data.Models.Auth
{
    public sealed class EmailRequest
    {
        public string? Email { get; set; }
    }
}
