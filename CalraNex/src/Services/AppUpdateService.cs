/*
 * Checks a configured version endpoint for a newer app version and, if the user agrees, downloads
 * an .appinstaller file to the temp folder and opens it through the shell. The steps run in order:
 * fetch the version text, parse it as System.Version, compare it with the running app's version,
 * then prompt, download and launch, returning early when a step fails. In silent mode, failures
 * and the up-to-date result only go to the console; otherwise they are also shown as dialogs on
 * the main thread. Exceptions from the check are caught and written to the console, so the
 * returned task does not fault from them.
 */
using WelvaDor.Data.Services.Interfaces;
using CalraNex.Helpers;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
namespace CalraNex.Services;

public class AppUpdateService : IAppUpdateService
{
    private readonly HttpClient _http;
    private readonly IAlertService _alertService;
    private readonly string _versionUrl;
    private readonly string _installerUrl;

    public AppUpdateService(HttpClient http, IAlertService alertService, Microsoft.Extensions.Configuration.IConfiguration config)
    {
        _http = http;
        _alertService = alertService;
        // Both URLs are required when the service is built; a missing key throws
        // InvalidOperationException, so the service cannot be created without them.
        _versionUrl = config["Update:VersionUrl"] ?? throw new InvalidOperationException("Update:VersionUrl is not configured.");
        _installerUrl = config["Update:InstallerUrl"] ?? throw new InvalidOperationException("Update:InstallerUrl is not configured.");
    }

    /// <summary>
    /// The parameterless overload runs in silent mode, so a background check shows no dialog unless
    /// an update is found.
    /// </summary>
    public Task CheckForUpdatesAsync() => CheckForUpdatesAsync(silent: true);

    public async Task CheckForUpdatesAsync(bool silent)
    {
        try
        {
            // 1) Fetch latest version string
            string availableVersionText;
            try
            {
                // Trimming removes surrounding whitespace such as a trailing newline in a text
                // file before the value is parsed.
                availableVersionText = (await _http.GetStringAsync(_versionUrl)).Trim();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[Update] Could not reach version endpoint: {ex.Message}");
                if (!silent)
                    await ShowAlertOnMainThreadAsync("Update Check Failed", $"Could not reach the update server.\n\n{ex.Message}");
                return;
            }

            // Version.TryParse accepts two to four numeric parts, e.g. "1.4.2" parses while
            // "v1.4.2" fails and ends the check.
            if (!Version.TryParse(availableVersionText, out var availableVersion))
            {
                Console.WriteLine($"[Update] Could not parse version: {availableVersionText}");
                if (!silent)
                    await ShowAlertOnMainThreadAsync("Update Check Failed", $"Server returned an invalid version: '{availableVersionText}'");
                return;
            }

            var currentVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.Version;
            Console.WriteLine($"[Update] Current: {currentVersion}, Available: {availableVersion}");

            // Versions compare part by part, so 1.10.0 counts as newer than 1.9.0, unlike a string
            // comparison; an equal or older server version ends the check.
            if (availableVersion <= currentVersion)
            {
                Console.WriteLine("[Update] App is up to date.");
                if (!silent)
                    await ShowAlertOnMainThreadAsync("Up to Date", $"You are already on the latest version ({currentVersion}).");
                return;
            }

            // 2) Ask user to update
            await Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    bool yes = await WinUIDialogHelper.ShowAlertAsync(
                        "Update Available",
                        $"Version {availableVersion} is available (you have {currentVersion}).\n\nInstall update now?",
                        "Install", "Later");

                    if (!yes) return;

                    // 3) Download the installer file
                    string tempPath = Path.Combine(Path.GetTempPath(), "CalraNex.appinstaller");
                    try
                    {
                        var bytes = await _http.GetByteArrayAsync(_installerUrl);
                        // The whole installer is held in memory and then written out; a failure in
                        // either step shows a dialog and returns before anything is launched.
                        await File.WriteAllBytesAsync(tempPath, bytes);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[Update] Download failed: {ex.Message}");
                        await WinUIDialogHelper.ShowAlertAsync("Download Failed",
                            $"Could not download the installer.\n\n{ex.Message}", "OK", null);
                        return;
                    }

                    // 4) Launch the .appinstaller — Windows handles install/upgrade/install-fresh natively
                    try
                    {
                        // UseShellExecute set to true makes Windows open the file with the handler
                        // registered for its extension, instead of running it as an executable.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = tempPath,
                            UseShellExecute = true
                        });
                        // This message appears once the launch has been requested; Process.Start
                        // does not wait for the installation to finish.
                        await WinUIDialogHelper.ShowAlertAsync(
                            "Installing Update",
                            "If Windows shows a conflict error (0x80073cfb), please uninstall the current version from Windows Settings → Apps first, then run the installer again.",
                            "OK", null);
                    }
                    catch (Exception ex)
                    {
                        // If launching fails, the downloaded file stays in the temp folder, and
                        // the dialog gives the user its path.
                        Console.WriteLine($"[Update] Launcher failed: {ex.Message}");
                        await WinUIDialogHelper.ShowAlertAsync("Launch Failed",
                            $"Could not open the installer automatically.\n\nFile saved to:\n{tempPath}\n\nPlease open it manually.", "OK", null);
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures of the dialogs themselves, so no exception leaves the
                    // main-thread callback.
                    Console.WriteLine($"[Update] Failed to show update dialog: {ex.Message}");
                    await ShowAlertOnMainThreadAsync("Update Error", $"{ex.Message}");
                }
            });
        }
        catch (Exception ex)
        {
            // Errors that reach this catch are only written to the console, even when silent is
            // false.
            Console.WriteLine($"[Update] Error checking for updates: {ex.Message}");
        }
    }

    /// <summary>
    /// Sends every alert to the main thread, so it can be called from continuations that run on
    /// background threads.
    /// </summary>
    private static Task ShowAlertOnMainThreadAsync(string title, string message) =>
        Microsoft.Maui.ApplicationModel.MainThread.InvokeOnMainThreadAsync(async () =>
            await WinUIDialogHelper.ShowAlertAsync(title, message, "OK", null));
}
