/*
 * Keeps the auth token in MAUI SecureStorage under one key shared by get and set, so GetTokenAsync
 * returns what SetTokenAsync last stored.
 */
using System.Net.Http.Json;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Auth;
using Microsoft.Extensions.Configuration;
using Microsoft.Maui.Storage;  // ✅ Microsoft MAUI

namespace WelvaDor.Data.Services.AuthServices
{
    // 🔐 TOKEN STORE – uses MAUI SecureStorage (NOT Xamarin!)
    public class SecureStorageTokenStore : ITokenStore
    {
        public Task<string?> GetTokenAsync()
            => SecureStorage.GetAsync("auth_token");

        public Task SetTokenAsync(string? token)
            => SecureStorage.SetAsync("auth_token", token);
    }
}
