using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;

namespace CalraNex;

/// <summary>
/// Represents the main application shell and manages top-level navigation.
/// </summary>
public partial class AppShell : Shell
{
    /// <summary>
    /// This completes at most once, and code awaiting its task waits until secure storage is marked
    /// ready.
    /// </summary>
    private static readonly TaskCompletionSource _secureStorageReady = new();

    /// <summary>
    /// Calls after the first do nothing. The awaiting continuations may run synchronously on the
    /// caller's thread.
    /// </summary>
    public static void MarkSecureStorageReady()
    {
        if (!_secureStorageReady.Task.IsCompleted)
            _secureStorageReady.TrySetResult();
    }
}
