/*
 * Records update markers for the SQL Server and SQLite databases, each as an id and a time, plus a
 * member id.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerDatabaseUpdate
    {
        /// <summary>
        /// Lets serializers and mappers build an empty instance and fill it through the setters.
        /// </summary>
        public SqlServerDatabaseUpdate() { }

        /// <summary>
        /// Sets only the SQL Server pair; the SQLite id and time keep their defaults of 0 and
        /// DateTime.MinValue, and MemberId stays 0.
        /// </summary>
        public SqlServerDatabaseUpdate(int sqlServerDatabaseUpdatedId, DateTime sqlServerDatabaseUpdatedDateTime)
        {
            SqlServerDatabaseUpdatedId = sqlServerDatabaseUpdatedId;
            SqlServerDatabaseUpdatedDateTime = sqlServerDatabaseUpdatedDateTime;
        }

        [JsonPropertyName("sqliteDatabaseUpdatedId")]
        public int SqliteDatabaseUpdatedId { get; set; }

        [JsonPropertyName("sqliteDatabaseUpdatedDateTime")]
        public DateTime SqliteDatabaseUpdatedDateTime { get; set; }

        [JsonPropertyName("sqlServerDatabaseUpdatedId")]
        public int SqlServerDatabaseUpdatedId { get; set; }

        [JsonPropertyName("sqlServerDatabaseUpdatedDateTime")]
        public DateTime SqlServerDatabaseUpdatedDateTime { get; set; }

        /// <summary>
        /// Static shorthand that calls the two-argument constructor, so it leaves the same
        /// defaults.
        /// </summary>
        public static SqlServerDatabaseUpdate Create(int sqlServerDatabaseUpdatedId, DateTime sqlServerDatabaseUpdatedDateTime)
        {
            return new SqlServerDatabaseUpdate(sqlServerDatabaseUpdatedId, sqlServerDatabaseUpdatedDateTime);
        }
        [JsonPropertyName("memberId")]
        public int MemberId { get; set; }
    }
}
