/*
 * Update log pairing a SQLite update id and time with a SQL Server update id and time, plus a
 * nullable success flag, in the SqliteDatabaseUpdates table.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace WelvaDor.Data.Models.Sqlite;

[Table("SqliteDatabaseUpdates")]
public class SqliteDatabaseUpdate
{
    /// <summary>
    /// No Key attribute is declared, and this id is nullable while the SQL Server id is not.
    /// </summary>
    public int? SqliteDatabaseUpdatedId { get; set; }
    public bool? IsSuccess { get; set; }
    public int SqlServerDatabaseUpdatedId { get; set; }
    public DateTime SqliteDatabaseUpdatedDateTime { get; set; }
    public DateTime SqlServerDatabaseUpdatedDateTime { get; set; }
}
