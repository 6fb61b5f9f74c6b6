// Stands in for the platform head's MAUI Essentials: secure storage, preferences, file system, connectivity,
// main thread, app info, launcher, browser, share and e-mail. The plain net10.0 Essentials throw for these, so
// the head installs its own through their internal SetDefault/SetCurrent hooks. Device state lives as JSON in the data folder.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace CalraNex.Headless;

public static class HeadlessEssentials
{
    /// <summary>What the app asked the device to open, share or mail (also printed as it happens).</summary>
    public static List<string> Requests { get; } = new();

    internal static void Record(string request)
    {
        lock (Requests) Requests.Add(request);
        Console.WriteLine($"[device] {request}");
    }

    public static void Install(string dataFolder, HeadlessDispatcher dispatcher, Assembly appAssembly)
    {
        Directory.CreateDirectory(dataFolder);
        Hook(typeof(SecureStorage), "SetDefault", new JsonSecureStorage(Path.Combine(dataFolder, "securestorage.json")));
        Hook(typeof(Preferences), "SetDefault", new JsonPreferences(Path.Combine(dataFolder, "preferences.json")));
        Hook(typeof(FileSystem), "SetCurrent", new DataFileSystem(dataFolder));
        Hook(typeof(Connectivity), "SetCurrent", new OnlineConnectivity());
        Hook(typeof(AppInfo), "SetCurrent", new HeadlessAppInfo(appAssembly));
        Hook(typeof(Launcher), "SetDefault", new RecordingDevice());
        Hook(typeof(Browser), "SetDefault", new RecordingDevice());
        Hook(typeof(Share), "SetDefault", new RecordingDevice());
        Hook(typeof(Email), "SetDefault", new RecordingDevice());
        typeof(MainThread).GetMethod("SetCustomImplementation", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, [new Func<bool>(() => !dispatcher.IsDispatchRequired), new Action<Action>(a => dispatcher.Dispatch(a))]);
    }

    static void Hook(Type facade, string setter, object implementation) =>
        facade.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [implementation]);

    sealed class JsonStore(string file)
    {
        readonly Dictionary<string, string> _values = File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) ?? new() : new();
        public bool TryGet(string key, out string? value) { lock (_values) return _values.TryGetValue(key, out value); }
        public void Set(string key, string value) { lock (_values) { _values[key] = value; Save(); } }
        public bool Remove(string key) { lock (_values) { var removed = _values.Remove(key); Save(); return removed; } }
        public void RemoveWhere(Func<string, bool> match) { lock (_values) { foreach (var k in _values.Keys.Where(match).ToList()) _values.Remove(k); Save(); } }
        void Save() => File.WriteAllText(file, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
    }

    sealed class JsonSecureStorage(string file) : ISecureStorage
    {
        readonly JsonStore _store = new(file);
        public Task<string?> GetAsync(string key) => Task.FromResult(_store.TryGet(key, out var v) ? v : null);
        public Task SetAsync(string key, string value) { _store.Set(key, value); return Task.CompletedTask; }
        public bool Remove(string key) => _store.Remove(key);
        public void RemoveAll() => _store.RemoveWhere(_ => true);
    }

    sealed class JsonPreferences(string file) : IPreferences
    {
        readonly JsonStore _store = new(file);
        static string Key(string key, string? sharedName) => string.IsNullOrEmpty(sharedName) ? key : $"{sharedName}/{key}";
        public bool ContainsKey(string key, string? sharedName = null) => _store.TryGet(Key(key, sharedName), out _);
        public void Remove(string key, string? sharedName = null) => _store.Remove(Key(key, sharedName));
        public void Clear(string? sharedName = null) =>
            _store.RemoveWhere(k => string.IsNullOrEmpty(sharedName) ? !k.Contains('/') : k.StartsWith(sharedName + "/"));
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            if (value is null) Remove(key, sharedName);
            else _store.Set(Key(key, sharedName), JsonSerializer.Serialize(value));
        }
        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            _store.TryGet(Key(key, sharedName), out var json) && json != null ? JsonSerializer.Deserialize<T>(json)! : defaultValue;
    }

    sealed class DataFileSystem(string dataFolder) : IFileSystem
    {
        public string AppDataDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "AppData")).FullName;
        public string CacheDirectory { get; } = Directory.CreateDirectory(Path.Combine(dataFolder, "Cache")).FullName;
        static string Package(string name) => Path.Combine(AppContext.BaseDirectory, name);
        /// <summary>
        /// Package files are read from the app's output folder (AppContext.BaseDirectory), whereas
        /// MAUI reads them from the installed app package.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Package(filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Package(filename)));
    }

    /// <summary>
    /// This always reports internet access over Ethernet and never raises ConnectivityChanged,
    /// unlike MAUI's Connectivity, which follows the device's actual network.
    /// </summary>
    sealed class OnlineConnectivity : IConnectivity
    {
        public IEnumerable<ConnectionProfile> ConnectionProfiles => [ConnectionProfile.Ethernet];
        public NetworkAccess NetworkAccess => NetworkAccess.Internet;
        public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
    }

    sealed class HeadlessAppInfo(Assembly app) : IAppInfo
    {
        public string PackageName => app.GetName().Name!;
        public string Name => app.GetName().Name!;
        public Version Version => app.GetName().Version ?? new Version(1, 0);
        public string VersionString => Version.ToString(3);
        public string BuildString => Version.Build.ToString();
        public void ShowSettingsUI() => Record("open app settings");
        /// <summary>
        /// The theme is fixed at Light, unlike MAUI's AppInfo, which reports the system's current
        /// theme.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
    }

    /// <summary>
    /// Unlike MAUI's Launcher, Browser, Share and Email, nothing is opened, shown or sent here.
    /// Each request is only recorded, every Uri counts as openable, and each call reports success.
    /// </summary>
    sealed class RecordingDevice : ILauncher, IBrowser, IShare, IEmail
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) { Record($"open {uri}"); return Task.FromResult(true); }
        public Task<bool> OpenAsync(OpenFileRequest request) { Record($"open file {request.File?.FullPath} ({request.Title})"); return Task.FromResult(true); }
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => OpenAsync(uri);
        public Task RequestAsync(ShareTextRequest request) { Record($"share text \"{request.Title}\": {request.Text} {request.Uri}"); return Task.CompletedTask; }
        public Task RequestAsync(ShareFileRequest request) { Record($"share file {request.File?.FullPath} ({request.Title})"); return Task.CompletedTask; }
        public Task RequestAsync(ShareMultipleFilesRequest request) { Record($"share files {string.Join(", ", request.Files?.Select(f => f.FullPath) ?? [])} ({request.Title})"); return Task.CompletedTask; }
        public bool IsComposeSupported => true;
        public Task ComposeAsync(EmailMessage? message)
        {
            Record($"compose e-mail to {string.Join(", ", message?.To ?? [])}: {message?.Subject} [{string.Join(", ", message?.Attachments?.Select(a => a.FullPath) ?? [])}]");
            return Task.CompletedTask;
        }
    }
}
