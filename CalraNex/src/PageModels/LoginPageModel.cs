using System.ComponentModel;
using System.Windows.Input;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.Sqlite.Interface;
using CalraNex.Services;

namespace CalraNex.PageModels;

public class LoginPageModel : INotifyPropertyChanged
{
    private readonly IAuthService _authService;
    private readonly ModalErrorHandler _errorHandler;
    private readonly IDataSyncDownService _dataSyncDownService;
    private readonly IConnectivityService _connectivityService;
    private readonly ISqliteAspNetUserService _sqliteAspNetUserService;

    public event PropertyChangedEventHandler? PropertyChanged;

    private bool _isLoggingIn;
    private string _email = string.Empty;
    private string _password = string.Empty;
    private const string DefaultRole = "Member";

    public string Email
    {
        get => _email;
        set { if (_email == value) return; _email = value; OnPropertyChanged(); }
    }

    public string Password
    {
        get => _password;
        set { if (_password == value) return; _password = value; OnPropertyChanged(); }
    }

    public ICommand LoginCommand { get; }

    public LoginPageModel(
        IAuthService authService,
        ModalErrorHandler errorHandler,
        IDataSyncDownService dataSyncDownService,
        IConnectivityService connectivityService,
        ISqliteAspNetUserService sqliteAspNetUserService)
    {
        _authService = authService;
        _errorHandler = errorHandler;
        _dataSyncDownService = dataSyncDownService;
        _connectivityService = connectivityService;
        _sqliteAspNetUserService = sqliteAspNetUserService;
        LoginCommand = new Command(async () => await LoginAsync());
    }

    /// <summary>
    /// The flag drops repeated taps while a login is running; it is not thread-safe but commands
    /// run on the UI thread.
    /// </summary>
    private async Task LoginAsync()
    {
        if (_isLoggingIn) return;

        if (string.IsNullOrWhiteSpace(Email) || string.IsNullOrWhiteSpace(Password))
        {
            await AppShell.DisplaySnackbarAsync("Please enter an email and password.");
            return;
        }

        _isLoggingIn = true;

        try
        {
            // The pre-check picks the path; LoginOnlineAsync still falls back to offline if the
            // server drops mid-request.
            var serverOnline = await _connectivityService.IsServerOnlineAsync();

            if (!serverOnline)
            {
                // ── Offline path ──────────────────────────────────────────────
                await LoginOfflineAsync(); // exceptions propagate to outer handler
                return;
            }

            // ── Online path ───────────────────────────────────────────────
            await LoginOnlineAsync(); // exceptions propagate to outer handler
        }
        catch (Exception ex)
        {
            _errorHandler.HandleError(ex);
        }
        finally
        {
            _isLoggingIn = false;
        }
    }

    // ── Online login ──────────────────────────────────────────────────────────

    private async Task LoginOnlineAsync()
    {
        try
        {
            // Validate credentials
            var authUser = await _authService.ValidateCredentialsAsync(Email, Password);

            // A null result means the credentials were rejected, so the code never falls back to
            // offline login here.
            if (authUser is null)
            {
                await AppShell.DisplaySnackbarAsync("Invalid credentials.");
                return;
            }

            // Sync team memberships — resolves and stores AspNetUserRoles in SQLite
            var resolvedEmail = authUser.Email ?? Email;
            // Must run before the second validation so that the returned user carries the roles
            // that were just synced.
            await _dataSyncDownService.SyncPendingMemberRolesAsync(resolvedEmail);

            // Re-read AuthUser — it now contains the fully resolved roles
            var updatedAuthUser = await _authService.ValidateCredentialsAsync(Email, Password);

            if (updatedAuthUser is null)
            {
                await AppShell.DisplaySnackbarAsync("Login failed after role sync.");
                return;
            }

            // Get roles from JWT token — used when the user carries no roles
            var jwtRoles = !string.IsNullOrEmpty(updatedAuthUser.Token)
                ? AuthHelper.GetUserRoles(updatedAuthUser.Token)
                : null;

            // Roles on the user win; JWT roles are used only when the user has none, and the
            // result is an empty list, never null.
            IReadOnlyList<string> effectiveRoles = updatedAuthUser.Roles?.Any() == true
                ? updatedAuthUser.Roles
                : ((IReadOnlyList<string>?)jwtRoles ?? Array.Empty<string>());

            // Save session using the updated AuthUser (includes resolved roles)
            await PersistSessionAsync(updatedAuthUser, Email, effectiveRoles);

            // Cache the password hash in SQLite for offline fallback
            await CacheOfflineCredentialsAsync(Email, effectiveRoles);
            
            // Sync permissions
            var appShell = Application.Current?.MainPage as AppShell ?? Shell.Current as AppShell;
            // Only a running AppShell can reload menus; if neither lookup finds one, login still
            // completes and navigates back.
            if (appShell != null)
            {
                appShell.ResetMenuState();
                await appShell.ReloadMenuAndSyncAsync();
            }

            // The menu build may already have left the login page (a landing page pushed on top).
            if (Shell.Current.CurrentPage is Pages.LoginPage)
                await Shell.Current.GoToAsync("..");
        }
        catch (Exception ex) when (IsNetworkException(ex))
        {
            // Server went away between the pre-check and ValidateCredentialsAsync
            await LoginOfflineAsync();
        }
    }

    /// <summary>
    /// Decides whether an online failure becomes an offline attempt; matching on message text also
    /// sends non-network errors with those words down the offline path.
    /// </summary>
    private static bool IsNetworkException(Exception ex)
        => ex is System.Net.Http.HttpRequestException
               or System.Net.Sockets.SocketException
               or TaskCanceledException
               or TimeoutException
               || ex.InnerException is System.Net.Sockets.SocketException
                                    or TaskCanceledException
               || ex.Message.Contains("network", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("connection", StringComparison.OrdinalIgnoreCase)
               || ex.Message.Contains("timeout", StringComparison.OrdinalIgnoreCase);

    // ── Offline login ─────────────────────────────────────────────────────────

    private async Task LoginOfflineAsync()
    {
        var authUser = await _authService.ValidateCredentialsOfflineAsync(Email, Password);

        if (authUser is null)
        {
            await AppShell.DisplaySnackbarAsync(
                "Offline login failed. Please connect to the internet and log in first.");
            return;
        }

        // Empty roles make PersistSessionAsync store DefaultRole.
        var effectiveRoles = authUser.Roles?.Any() == true
            ? authUser.Roles
            : Array.Empty<string>();

        await PersistSessionAsync(authUser, Email, effectiveRoles);
        await AppShell.DisplaySnackbarAsync("You are logged in offline. Some features may be unavailable.");

        var appShell = Application.Current?.MainPage as AppShell ?? Shell.Current as AppShell;
        if (appShell != null)
        {
            appShell.ResetMenuState();
            await appShell.ReloadMenuAndSyncAsync();
        }

        if (Shell.Current.CurrentPage is Pages.LoginPage)
            await Shell.Current.GoToAsync("..");
    }

    // ── Helpers ───────────────────────────────────────────────────────────────

    /// <summary>
    /// After a successful online login, copy the locally cached password hash
    /// into the local user record so offline login works next time.
    /// </summary>
    private async Task CacheOfflineCredentialsAsync(string email, IReadOnlyList<string> roles)
    {
        try
        {
            // Does nothing unless the user already exists locally and a hash was previously cached
            // under the lower-case email key.
            var localUser = await _sqliteAspNetUserService.GetByEmailFromLocalAsync(email);
            if (localUser == null) return;

            // Retrieve the locally cached hash
            var sha256Hash = await SecureStorage.GetAsync(
                $"offline_pw_hash_{email.ToLowerInvariant()}");

            if (string.IsNullOrEmpty(sha256Hash)) return;

            // Roles are stored comma-joined, for example "Admin,Member", not as JSON despite the
            // name.
            var rolesJson = string.Join(",", roles);
            await _sqliteAspNetUserService.SaveOfflineCredentialsAsync(
                email, sha256Hash, rolesJson);
        }
        catch
        {
            // Non-fatal — offline login may be slightly behind but next online login
            // will re-cache correctly.
        }
    }

    /// <summary>
    /// Persists all session values to SecureStorage.
    /// rolesOverride: if non-null/non-empty, used as the authoritative roles
    /// instead of authUser.Roles (which may still be a stale pre-sync snapshot).
    /// </summary>
    private static async Task PersistSessionAsync(
        WelvaDor.Data.Models.Auth.AuthUser authUser,
        string typedUsername,
        IReadOnlyList<string>? rolesOverride = null,
        string? syncedRole = null)
    {
        var loginTime = DateTime.UtcNow;
        // Round-trip format, so IsTokenActive can parse it back.
        string expiryString = authUser.TokenExpiry.ToString("O");

        var effectiveRoles = rolesOverride?.Any() == true
            ? rolesOverride
            : authUser.Roles;

        // An explicit syncedRole wins, then the first effective role, then "Member", so the stored
        // role is never null.
        var role = (string.IsNullOrEmpty(syncedRole)
                ? effectiveRoles?.FirstOrDefault()
                : syncedRole)
            ?? DefaultRole;

        var allRoles = effectiveRoles?.Any() == true
            ? string.Join(",", effectiveRoles)
            : DefaultRole;

        // Falls back to the typed email, and then the user name to the email, so the stored values
        // are never blank.
        var safeEmail = string.IsNullOrWhiteSpace(authUser.Email) ? typedUsername : authUser.Email;
        var safeUserName = string.IsNullOrWhiteSpace(authUser.UserName) ? safeEmail : authUser.UserName;

        await SecureStorage.SetAsync("auth_token", authUser.Token);
        await SecureStorage.SetAsync("auth_token_expiry", expiryString);
        await SecureStorage.SetAsync("auth_email", safeEmail);
        await SecureStorage.SetAsync("auth_role", role);
        await SecureStorage.SetAsync("user_name", safeUserName);
        await SecureStorage.SetAsync("LoggedInEmail", typedUsername);
        await SecureStorage.SetAsync("auth_token_timestamp", loginTime.ToString("O"));
        await SecureStorage.SetAsync("user_role", role);
        await SecureStorage.SetAsync("user_roles", allRoles);

        // The expiry is also written to Preferences because the synchronous startup check reads
        // only from there; the token stays in secure storage, and a copy an earlier version left
        // in Preferences is removed.
        Preferences.Remove("AuthToken");
        Preferences.Set("AuthTokenExpiry", expiryString);
    }

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    // ── Static helpers called from AppShell startup check ────────────────────

    public static bool IsTokenActive()
    {
        // Preferences are read synchronously, so this can run during AppShell startup without
        // awaiting.
        var expiry = Preferences.Get("AuthTokenExpiry", null);

        if (string.IsNullOrEmpty(expiry))
            return false;

        // An unparsable expiry counts as expired.
        if (!DateTime.TryParse(expiry, out DateTime expiryDate))
            return false;

        // The stored "O" format keeps the UTC kind, so this comparison is between two UTC times.
        return DateTime.UtcNow < expiryDate;
    }

    /// <summary>
    /// Checks only that there are three non-blank dot-separated parts; the signature and claims are
    /// never checked.
    /// </summary>
    public static bool IsJwtWellFormed(string token)
    {
        if (string.IsNullOrWhiteSpace(token)) return false;
        var parts = token.Split('.');
        return parts.Length == 3 && parts.All(p => !string.IsNullOrWhiteSpace(p));
    }
}
