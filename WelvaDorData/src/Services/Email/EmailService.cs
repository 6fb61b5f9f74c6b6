/*
 * Sends HTML email over SMTP using settings read once from the "Smtp" configuration section. The
 * constructor stops with an exception if Host, User or Password is missing. Each SendAsync call
 * builds one MIME message and then opens, authenticates, uses and closes its own SMTP connection.
 * The configured FromEmail value becomes only the Reply-To address, and an optional Bcc copy is
 * added to every message.
 */
using WelvaDor.Data.Services.Email.Interface;
using Microsoft.Extensions.Configuration;
using MimeKit;
using MailKit.Net.Smtp;
using MailKit.Security;

namespace WelvaDor.Data.Services.Email
{
    public class EmailService : IEmailService
    {
        private readonly string _host;
        private readonly int _port;
        private readonly string _user;
        private readonly string _password;
        private readonly string _fromEmail;
        private readonly string _fromName;
        private readonly string _replyTo;
        private readonly string? _bcc;

        public EmailService(IConfiguration config)
        {
            var section = config.GetSection("Smtp");
            _host = section["Host"] ?? throw new InvalidOperationException("Smtp:Host is not configured.");
            // A missing Port falls back to 587, but a present non-numeric value makes int.Parse
            // throw, so the service cannot be constructed.
            _port = int.Parse(section["Port"] ?? "587");
            _user = section["User"] ?? throw new InvalidOperationException("Smtp:User is not configured.");
            _password = section["Password"] ?? throw new InvalidOperationException("Smtp:Password is not configured.");
            _fromEmail = _user; // SMTP auth user is always the sender address
            _fromName = section["FromName"] ?? "Almetor";
            // When FromEmail is absent or blank, no Reply-To header is added (see the check in
            // SendAsync).
            _replyTo = section["FromEmail"];
            _bcc = section["Bcc"];
        }

        public async Task SendAsync(string toEmail, string toName, string subject, string htmlBody)
        {
            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(_fromName, _fromEmail));
            if (!string.IsNullOrWhiteSpace(_replyTo))
                message.ReplyTo.Add(new MailboxAddress(_fromName, _replyTo));
            message.To.Add(new MailboxAddress(toName, toEmail));
            // The Bcc address also serves as its own display name.
            if (!string.IsNullOrWhiteSpace(_bcc))
                message.Bcc.Add(new MailboxAddress(_bcc, _bcc));
            message.Subject = subject;
            message.Body = new TextPart(MimeKit.Text.TextFormat.Html) { Text = htmlBody };

            // A new client is created and disposed for each message, so no connection is reused
            // between sends.
            using var client = new SmtpClient();
            // The default port 587 upgrades the connection with STARTTLS; other ports, such as
            // the configured one, expect TLS from the first byte.
            await client.ConnectAsync(_host, _port, _port == 587 ? SecureSocketOptions.StartTls : SecureSocketOptions.SslOnConnect).ConfigureAwait(false);
            await client.AuthenticateAsync(_user, _password).ConfigureAwait(false);
            await client.SendAsync(message).ConfigureAwait(false);
            // Passing true sends QUIT before closing. If an earlier step throws, this is skipped
            // and the using declaration still disposes the client.
            await client.DisconnectAsync(true).ConfigureAwait(false);
        }
    }
} // namespace WelvaDor.Data.Services.Email
