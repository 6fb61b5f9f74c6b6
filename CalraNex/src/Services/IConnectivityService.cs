using System;

namespace CalraNex.Services
{
    public interface IConnectivityService
    {
        Task<bool> IsServerOnlineAsync();
        event EventHandler<bool> ConnectivityChanged;
        bool IsOnline { get; }

        // Manual network toggle — when true, the app treats the network as
        // down regardless of the real interface state.
        bool IsOfflineForced { get; }
        /// <summary>
        /// When true, the app treats the network as down whatever the real interface state.
        /// </summary>
        void ForceOffline(bool forced);
    }
}
