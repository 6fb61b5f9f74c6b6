/*
 * Builds the SQLite connection string for a database file in the app's data directory.
 */
namespace CalraNex.Data;

public static class Constants
{
    public const string DatabaseFilename = "AppSQLite.db3";

    public static string DatabasePath =>
        $"Data Source={Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, DatabaseFilename)}";
}
