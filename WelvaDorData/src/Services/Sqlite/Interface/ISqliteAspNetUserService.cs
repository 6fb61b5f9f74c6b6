/*
 * Declares SqliteAspNetUser operations: a load from SQL Server, a local list, a local lookup by
 * email, and saving offline credentials.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using WelvaDor.Data.Models.Sqlite;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteAspNetUserService
    {
        Task<IEnumerable<SqliteAspNetUser>> LoadSqliteAspNetUsersFromSqlServerAsync();
        Task<IEnumerable<SqliteAspNetUser>> GetSqliteAspNetUsersAsync();
        Task<SqliteAspNetUser> GetByEmailFromLocalAsync(string email);
        Task SaveOfflineCredentialsAsync(string email, string passwordHash, string roles);
    }
}
