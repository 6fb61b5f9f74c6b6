using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    public interface ISqliteRoleMenuGroupLinkService
    {
        /// <summary>
        /// Loads all Sqlite role menu group links from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteRoleMenuGroupLink>> LoadSqliteRoleMenuGroupLinksFromSqlServerAsync();
    }
}
