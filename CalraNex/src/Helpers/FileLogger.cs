/*
 * Appends timestamped lines to a single log file in the app data directory, and can read it back
 * or delete it. LogAsync and Log share one single-slot SemaphoreSlim, so async and sync writers
 * never append at the same moment. ReadLogsAsync and Clear do not take that lock. Writing, reading
 * and clearing catch their I/O errors, so logging does not throw into callers.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace CalraNex.Helpers
{
    public static class FileLogger
    {
        /// <summary>
        /// Computed once when the type is first used and reused by every method.
        /// </summary>
        private static readonly string LogPath = System.IO.Path.Combine(
            Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "chakka_sync.log");

        private static readonly SemaphoreSlim _lock = new(1, 1);

        public static async Task LogAsync(string message)
        {
            await _lock.WaitAsync();
            try
            {
                // Local time to the second, followed by the platform newline, so each call adds
                // exactly one line.
                string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}";
                await File.AppendAllTextAsync(LogPath, entry);
            }
            catch
            {
                // If logging fails, don't crash the app
            }
            finally
            {
                _lock.Release();
            }
        }

        /// <summary>
        /// Synchronous variant for callers that can't reasonably await.
        /// Same file, same lock — safe to mix with LogAsync.
        /// </summary>
        public static void Log(string message)
        {
            try
            {
                // Blocks the calling thread until any in-flight LogAsync or Log write releases the
                // shared lock.
                _lock.Wait();
                string entry = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}";
                File.AppendAllText(LogPath, entry);
            }
            catch
            {
                // If logging fails, don't crash the app
            }
            finally
            {
                _lock.Release();
            }
        }

        public static string GetLogPath() => LogPath;

        public static async Task<string> ReadLogsAsync()
        {
            try
            {
                if (File.Exists(LogPath))
                {
                    return await File.ReadAllTextAsync(LogPath);
                }
                // Returns readable text instead of an empty string, so callers can show the result
                // as is.
                return "No log file found.";
            }
            catch (Exception ex)
            {
                return $"Error reading log: {ex.Message}";
            }
        }

        public static void Clear()
        {
            try
            {
                // Runs without the lock, so it can overlap a write in progress.
                if (File.Exists(LogPath))
                {
                    File.Delete(LogPath);
                }
            }
            catch { }
        }
    }
}
