using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services.SqlServer.Interface
{
    /// <summary>
    /// Contract for the database update records that drive refreshing the local SQLite store from
    /// the server.
    /// </summary>
    public interface ISqlServerDatabaseUpdateService
    {
        /// <summary>
        /// Retrieves the SqlServerDatabaseUpdate record from the SqlServer context.
        /// </summary>
        Task<SqlServerDatabaseUpdate> GetSqlServerDatabaseUpdateAsync();

        /// <summary>
        /// Sends data from SqlServerDatabaseUpdate to an HTTP client for updating a SQLite database.
        /// </summary>
        Task<HttpResponseMessage> SendSqlServerDatabaseUpdateToSqliteRequestAsync(SqlServerDatabaseUpdate data);

        /// <summary>
        /// To retrieves the SqlDatabaseUpdate records from the SqlServer context through API.
        /// </summary>
        Task<IEnumerable<SqlServerDatabaseUpdate>> GetSqlServerDatabaseUpdatesFromApiAsync();


        /// <summary>
        /// Retrieves database updates from SQL Server and returns them as SQLite database update entities.
        /// </summary>
        Task<IEnumerable<SqliteDatabaseUpdate>> LoadSqliteDatabaseUpdatesFromSqlServerAsync();

    }
}
