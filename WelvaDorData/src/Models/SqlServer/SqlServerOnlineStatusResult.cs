/*
 * Reports whether the SQL Server link answered, as JSON with "status" and "sqlServer" keys.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerOnlineStatusResult
{
    [JsonPropertyName("status")]
    public string? status { get; set; }
    [JsonPropertyName("sqlServer")]
    public string? sqlServer { get; set; }

    /// <summary>
    /// Only status code 200 gives "Online". Every other code, including other 2xx codes such as
    /// 204, gives "Offline". The result text is passed through unchanged and may be null.
    /// </summary>
    public static SqlServerOnlineStatusResult Create(int statusCode, string? result) =>
        new SqlServerOnlineStatusResult
        {
            status = statusCode == 200 ? "Online" : "Offline",
            sqlServer = result
        };
}
