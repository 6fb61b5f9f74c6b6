/*
 * Holds one email address, defaulting to empty rather than null.
 */
namespace WelvaDor.Data.Models
{
    public class EmailRequest
    {
        public string Email { get; set; } = string.Empty;
    }
}
