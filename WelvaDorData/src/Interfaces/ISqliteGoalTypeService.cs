using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.Sqlite.Interface
{
    /// <summary>
    /// Keeps the goal type lookup list locally for recording goals while offline.
    /// </summary>
    public interface ISqliteGoalTypeService
    {
        /// <summary>
        /// Loads all Sqlite goal types from SqlServer.
        /// </summary>
        Task<IEnumerable<SqliteGoalType>> LoadSqliteGoalTypesFromSqlServerAsync();
        /// <summary>
        /// Gets all Sqlite goal types.
        /// </summary>
        Task<IEnumerable<SqliteGoalType>> GetSqliteGoalTypesAsync();
    }
}
