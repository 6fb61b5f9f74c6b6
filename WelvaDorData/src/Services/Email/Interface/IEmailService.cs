/*
 * Contract for sending one HTML email; the recipient name is nullable.
 */
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Email.Interface
{
    public interface IEmailService
    {
        Task SendAsync(string toEmail, string? toName, string subject, string htmlBody);
    }
}
