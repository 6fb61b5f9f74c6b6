/*
 * Exposes the SQLite database path stored in MauiProgram.SqliteDatabasePath and can write it to
 * the console for diagnostics.
 */
using System;

namespace CalraNex.Helpers
{
    public static class DatabaseHelper
    {
        // Returns the SQLite database path configured by MauiProgram.
        public static string GetDatabasePath()
        {
            return MauiProgram.SqliteDatabasePath;
        }

        public static void LogDatabasePath()
        {
            string path = GetDatabasePath();
            System.Console.WriteLine("SQLite Database: " + path);
        }
    }
}
