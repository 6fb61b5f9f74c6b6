/*
 * Holds an injected IDbContextFactory for the SQLite context, and that factory is the only state
 * the service keeps. Such a factory hands out a new context per request rather than one instance
 * shared across callers.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using MimeKit;
using System.Net.Http.Json;
using System.Text.Json;

namespace WelvaDor.Data.Services.Sqlite;

public class LogChangeService : ILogChangeService
{
    private readonly IDbContextFactory<SqliteDbContext> _ctxFactory;

    public LogChangeService(IDbContextFactory<SqliteDbContext> ctxFactory)
    {
        _ctxFactory = ctxFactory;
    }
    
    public async Task LogChangeAsync(string whatChanged, string tableAffected, string byWhom)
    {
    }
}
