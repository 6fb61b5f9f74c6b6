/*
 * Tracks whether a server is reachable and raises ConnectivityChanged when that state flips. The
 * constructor subscribes to platform network changes and starts a background loop that waits 5
 * seconds, then probes the server every 10 seconds on Windows or every 30 seconds elsewhere. Both
 * paths go through IsServerOnlineAsync, which lets concurrent callers share one probe.
 * ExecuteCheckAsync sets IsOnline based on whether a GET completes. ForceOffline makes every check
 * report offline until it is cleared.
 */
using Microsoft.Maui.Networking;

namespace CalraNex.Services
{
    public class ConnectivityService : IConnectivityService
    {
        private readonly HttpClient _httpClient;
        private readonly string _serverUrl;

        private bool _isOnline;
        /// <summary>
        /// While true, checks return false without a request; clearing it leaves IsOnline offline
        /// until the next check.
        /// </summary>
        private bool _isOfflineForced; // Pruebas manuales (independiente de red real)
        private CancellationTokenSource? _monitoringCts;
        private Task? _monitoringTask;
        /// <summary>
        /// The running check, read without the lock so concurrent callers await the same task; null
        /// when idle.
        /// </summary>
        private Task<bool>? _pendingCheck;
        public bool IsOfflineForced => _isOfflineForced;

        //Control de pruebas, simula la no disponibilidad del servidor
        public void ForceOffline(bool forced) 
        {
            _isOfflineForced = forced;
            if (forced)
            {
                // Writes the field directly, bypassing the setter, so the event fires even if
                // already offline.
                _isOnline = false;
                // Disparar en background para no bloquear al llamador
                _ = Task.Run(() =>
                {
                    try { ConnectivityChanged?.Invoke(this, false); }
                    catch (Exception) { }
                });
            }
        }

        public event EventHandler<bool>? ConnectivityChanged;

        public bool IsOnline
        {
            get => _isOnline;
            private set
            {
                if (_isOnline != value)
                {
                    _isOnline = value;
                    // Handlers run on the thread pool, so a handler exception never reaches the
                    // setter, and rapid changes may arrive out of order.
                    _ = Task.Run(() =>
                    {
                        try { ConnectivityChanged?.Invoke(this, value); }
                        catch (Exception) { }
                    });
                }
            }
        }

        private readonly SemaphoreSlim _pendingCheckLock = new(1, 1);

        public ConnectivityService(HttpClient httpClient, string pingUrl)
        {
            _httpClient = httpClient;
            _serverUrl = pingUrl;

            Connectivity.Current.ConnectivityChanged += OnConnectivityChanged;

            StartMonitoring();
        }

        private void OnConnectivityChanged(object? sender, ConnectivityChangedEventArgs e)
        {
            // On Windows, platform events are ignored and only the polling loop updates the state.
            if (OperatingSystem.IsWindows())
                return;

            // Losing internet marks the service offline at once; regaining it starts a probe
            // instead of assuming the server is up.
            if (e.NetworkAccess != NetworkAccess.Internet)
            {
                IsOnline = false;
                return;
            }

            // fire-and-forget seguro
            _ = IsServerOnlineAsync();
        }

        private void StartMonitoring()
        {
            _monitoringCts = new CancellationTokenSource();

            _monitoringTask = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(5), _monitoringCts.Token);

                while (!_monitoringCts.Token.IsCancellationRequested)
                {
                    try
                    {
                        await IsServerOnlineAsync();
                        await Task.Delay(OperatingSystem.IsWindows()
                            ? TimeSpan.FromSeconds(10)
                            : TimeSpan.FromSeconds(30), _monitoringCts.Token);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancelling the delay ends the loop; any other exception is swallowed and
                        // polling continues.
                        break; // Salida limpia
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            });
        }

        public async Task<bool> IsServerOnlineAsync()
        {
            // Si ya hay un check en curso, reutilizarlo
            var pending = _pendingCheck;
            if (pending != null)
                return await pending;

            // Lock para crear y esperar el task
            await _pendingCheckLock.WaitAsync();
            try
            {
                // Double-check después de lock
                if (_pendingCheck != null)
                    return await _pendingCheck;

                // The task is stored before it is awaited, so callers on the lock-free fast path
                // join this probe.
                _pendingCheck = ExecuteCheckAsync();
                return await _pendingCheck;
            }
            finally
            {
                // Cleared after the check finishes, so the next call sends a fresh probe instead
                // of reusing an old result.
                _pendingCheck = null;
                _pendingCheckLock.Release();
            }
        }

        private async Task<bool> ExecuteCheckAsync()
        {
            if (_isOfflineForced)
            {
                IsOnline = false;
                return false;
            }

            try
            {
                if (!OperatingSystem.IsWindows() &&
                    Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
                {
                    IsOnline = false;
                    return false;
                }

                // After 10 seconds the request is cancelled, which lands in the
                // OperationCanceledException branch.
                using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                using var request = new HttpRequestMessage(HttpMethod.Get, _serverUrl);

                // Any response counts as online, including error statuses, because the status code
                // is never inspected.
                await _httpClient.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead,
                    cts.Token);

                IsOnline = true;
                return true;
            }
            catch (OperationCanceledException)
            {
                IsOnline = false;
                return false;
            }
            catch (Exception)
            {
                IsOnline = false;
                return false;
            }
        }

    }
}
