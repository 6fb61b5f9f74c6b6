// Stand-in for CalraNex's HTTP API backend (not in this code), with the SMTP stand-in beside it.
// Arguments: --urls http://127.0.0.1:5080 --store <file.json> [--seed <file.json>]
//            [--mail <folder> [--smtp-port 2465] [--smtp-cert <file.pfx>, default beside the store]]
using CalraNex.Stubs.Backend;

var app = BackendApp.Build(args);
SmtpStandIn? smtp = null;
if (app.Configuration["mail"] is { } mail)
{
    smtp = new SmtpStandIn(int.Parse(app.Configuration["smtp-port"] ?? "2465"), mail,
        app.Configuration["smtp-cert"] ?? Path.Combine(Path.GetDirectoryName(Path.GetFullPath(app.Configuration["store"] ?? "backend-store.json"))!, "smtp-cert.pfx"));
    smtp.Start();
    Console.WriteLine($"SMTP stand-in on 127.0.0.1:{smtp.Port}, mail to {Path.GetFullPath(mail)}");
}
await app.StartAsync();
Console.WriteLine($"API stand-in on {string.Join(", ", app.Urls)}, store {app.Configuration["store"]}");
await app.WaitForShutdownAsync();
smtp?.Stop();
