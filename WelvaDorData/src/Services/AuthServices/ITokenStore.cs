namespace WelvaDor.Data.Services.AuthServices
{
    /// <summary>
    /// Interface for secure token storage across platforms
    /// </summary>
    public interface ITokenStore
    {
        /// <summary>
        /// Returns null when no token has been stored yet.
        /// </summary>
        Task<string?> GetTokenAsync();
        Task SetTokenAsync(string token);
    }
}
