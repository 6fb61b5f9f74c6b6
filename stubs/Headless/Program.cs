// Stands in for the platform head's entry point: starts the app without a screen and runs its text screen on standard input.
using System.Collections.Concurrent;
using CalraNex.Headless;

var data = args.FirstOrDefault() ?? Environment.GetEnvironmentVariable("CALRANEX_DATA") ?? Path.Combine(Environment.CurrentDirectory, "data");
var app = HeadlessApp.Start(Path.GetFullPath(data), CalraNex.MauiProgram.CreateMauiApp);
var screen = new TextScreen(app);
var lines = new BlockingCollection<string?>();
new Thread(() => { string? l; while ((l = Console.ReadLine()) != null) lines.Add(l); lines.Add(null); }) { IsBackground = true }.Start();
Console.WriteLine(TextScreen.Help);
Console.Write(screen.Render());
while (true)
{
    string? line;
    while (!lines.TryTake(out line)) app.Dispatcher.RunOne(50);
    if (line == null || !screen.Execute(line)) break;
    app.Settle();
    Console.Write(screen.Render());
}
