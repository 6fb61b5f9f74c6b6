// Stand-in for the SMTP server EmailService sends through (MailKit, SecureSocketOptions.SslOnConnect):
// TLS from the first byte on 127.0.0.1, EHLO, AUTH PLAIN/LOGIN (any credentials), MAIL, RCPT, DATA, QUIT.
// Each message is written as a .eml file to the mail folder. The certificate is made on first start,
// kept in a .pfx, and added to the current user's trusted root store so the default validation accepts it
// (a name of its own each time: OpenSSL finds a trusted root by its subject name).
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace CalraNex.Stubs.Backend;

public sealed class SmtpStandIn
{
    readonly TcpListener _listener;
    readonly string _mailFolder;
    readonly X509Certificate2 _certificate;

    public SmtpStandIn(int port, string mailFolder, string certificateFile)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _mailFolder = Directory.CreateDirectory(mailFolder).FullName;
        _certificate = LoadOrCreateCertificate(certificateFile);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => ServeAsync(client));
            }
        });
    }

    public void Stop() => _listener.Stop();

    static X509Certificate2 LoadOrCreateCertificate(string file)
    {
        X509Certificate2 certificate;
        if (File.Exists(file))
            certificate = X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable);
        else
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest($"CN=CalraNex SMTP stand-in {Guid.NewGuid():N}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension([new Oid("1.3.6.1.5.5.7.3.1")], false));
            using var made = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(2));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file))!);
            File.WriteAllBytes(file, made.Export(X509ContentType.Pfx));
            certificate = X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable);
        }
        using var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        root.Open(OpenFlags.ReadWrite);
        if (root.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count == 0)
            root.Add(X509CertificateLoader.LoadCertificate(certificate.RawData));
        return certificate;
    }

    async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        try
        {
            await using var tls = new SslStream(client.GetStream());
            await tls.AuthenticateAsServerAsync(_certificate);
            using var reader = new StreamReader(tls, Encoding.Latin1);
            await using var writer = new StreamWriter(tls, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
            await writer.WriteLineAsync("220 127.0.0.1 ESMTP CalraNex stand-in");
            string? from = null;
            var to = new List<string>();
            while (await reader.ReadLineAsync() is { } line)
            {
                var verb = line.Split(' ')[0].ToUpperInvariant();
                switch (verb)
                {
                    case "EHLO":
                        await writer.WriteAsync("250-127.0.0.1\r\n250-AUTH PLAIN LOGIN\r\n250 8BITMIME\r\n");
                        break;
                    case "HELO":
                    case "NOOP":
                        await writer.WriteLineAsync("250 OK");
                        break;
                    // Any mechanism other than LOGIN is handled as PLAIN: with no initial response
                    // it sends one empty 334 challenge and ignores the reply, and a bare AUTH gets
                    // 235 at once, where a real server answers 504 for a mechanism it does not
                    // support.
                    case "AUTH":
                        var parts = line.Split(' ');
                        if (parts.Length > 1 && parts[1].Equals("LOGIN", StringComparison.OrdinalIgnoreCase))
                        {
                            if (parts.Length < 3)
                            {
                                await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                                await reader.ReadLineAsync();
                            }
                            await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                            await reader.ReadLineAsync();
                        }
                        else if (parts.Length == 2)
                        {
                            await writer.WriteLineAsync("334 ");
                            await reader.ReadLineAsync();
                        }
                        await writer.WriteLineAsync("235 2.7.0 Authentication successful");
                        break;
                    case "MAIL":
                        (from, to) = (line[(line.IndexOf(':') + 1)..].Trim(), []);
                        await writer.WriteLineAsync("250 OK");
                        break;
                    // Every recipient is accepted, even with no MAIL before it, where a real
                    // server answers 503 for RCPT out of sequence.
                    case "RCPT":
                        to.Add(line[(line.IndexOf(':') + 1)..].Trim());
                        await writer.WriteLineAsync("250 OK");
                        break;
                    // DATA is taken even with no MAIL or RCPT before it, and the message is stored
                    // as received with only dot-stuffing undone, where a real server may refuse it
                    // with 503 or 554.
                    case "DATA":
                        await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                        var message = new StringBuilder();
                        while (await reader.ReadLineAsync() is { } data && data != ".")
                            message.Append(data.StartsWith('.') ? data[1..] : data).Append("\r\n");
                        var file = Path.Combine(_mailFolder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                        // Written aside and moved in, so a reader of the folder never sees half a message.
                        await File.WriteAllTextAsync(file + ".part", message.ToString(), Encoding.Latin1);
                        File.Move(file + ".part", file);
                        await writer.WriteLineAsync($"250 OK queued ({from} -> {string.Join(", ", to)})");
                        break;
                    case "RSET":
                        (from, to) = (null, []);
                        await writer.WriteLineAsync("250 OK");
                        break;
                    case "QUIT":
                        await writer.WriteLineAsync("221 Bye");
                        return;
                    default:
                        await writer.WriteLineAsync("502 Command not implemented");
                        break;
                }
            }
        }
        catch (Exception ex) when (ex is IOException or System.Security.Authentication.AuthenticationException)
        {
            // The client went away or refused the certificate; nothing to keep.
        }
    }
}
