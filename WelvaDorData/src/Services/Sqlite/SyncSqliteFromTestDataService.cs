/*
 * Reseeds local SQLite tables from JSON test-data files and offers a connection check against SQL
 * Server. LoadDataFromTestDataAsync first asks the association service to load associations from
 * SQL Server, then, for each listed entity type, resolves its JSON file through TestDataFileHelper
 * and calls the private generic loader by reflection. The loader deletes every existing row of
 * that type and inserts the file's items. TestDataFileHelper prefers a development path built from
 * configuration and falls back to a path relative to the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;

namespace WelvaDor.Data.Services.Sqlite
{
    public class SyncSqliteFromTestDataService
    {
        private readonly SqliteAssociationService _sqliteAssociationService;
        private readonly string _sqlConnectionString;
        public SyncSqliteFromTestDataService(
              string sqlConnectionString,
            SqliteCurrentSeasonMemberService sqliteMemberService,
            SqliteCalendarSeasonFixtureService sqliteCalendarSeasonFixtureService,
            SqliteCalendarSeasonFixtureMembersAwayService sqliteCalendarSeasonFixtureMembersAwayService,
            SqliteAssociationService sqliteAssociationService,
            SqliteAssociationFederationService sqliteAssociationFederationService,
            SqliteAssociationFederationAffiliateService sqliteAssociationFederationAffiliateService,
            SqliteCalendarSeasonFixtureMembersHomeService sqliteCalendarSeasonFixtureMembersHomeService,
            SqliteCalendarSeasonAffiliateMemberService sqliteCalendarSeasonAffiliateMemberService)
        {
            _sqliteAssociationService = sqliteAssociationService;
            _sqlConnectionString = sqlConnectionString;
        }

        /// <summary>
        /// Opens and disposes a connection using the stored connection string and prints the
        /// outcome to the console; any exception, a malformed connection string included, is
        /// printed and turned into false instead of being rethrown.
        /// </summary>
        public async Task<bool> TestSqlServerConnectionAsync()
        {
            string connectionString = _sqlConnectionString;

            try
            {
                using var connection = new Microsoft.Data.SqlClient.SqlConnection(connectionString);
                await connection.OpenAsync();
                Console.WriteLine("Connection OK");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine("Connection failed");
                return false;
            }
        }

        /// <summary>
        /// GetRequiredService throws if no SQLite context factory is registered; the base path
        /// comes from AppSettings:DevTestDataPath, with a fixed fallback when that key is missing.
        /// </summary>
        public async Task LoadDataFromTestDataAsync(
            IConfiguration configuration,
            IServiceProvider sp)
        {
            var dbFactory = sp.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
            string basePath = configuration["AppSettings:DevTestDataPath"]
                   ?? @"C:\Users\DevUser\source\repos\ChakkaApp\ChakkaApp\Data\TestData";

            await _sqliteAssociationService.LoadSqliteAssociationsFromSqlServerAsync().ConfigureAwait(false);

            // Each pair names an entity type and its file; a type added here must be a class in
            // SqliteDbContext's model, or the generic loader fails.
            var tables = new List<(Type type, string fileName)>
            {
                (typeof(SqliteAssociation), "associations.json"),
                (typeof(SqliteAssociationFederation), "associationfederations.json"),
                (typeof(SqliteAssociationFederationAffiliate), "associationfederationaffiliates.json"),
            };

            foreach (var (entityType, fileName) in tables)
            {
                // The relative form, such as Data/TestData/associations.json, is resolved against
                // the process working directory and is used only when the development file does
                // not exist.
                string relativePath = Path.Combine("Data", "TestData", fileName);
                string devPath = Path.Combine(basePath, fileName);

                string jsonFilePath = await TestDataFileHelper
                    .ResolveFilePathAsync(relativePath, devPath);
                // Finds the private generic overload by its parameter types, closes it over
                // entityType and awaits the task it returns; because the target is async, its
                // exceptions, such as a missing file, surface here with their own type rather than
                // wrapped in TargetInvocationException.
                await (Task)typeof(SyncSqliteFromTestDataService)
                    .GetMethod(nameof(LoadDataFromTestDataAsync), 
                        System.Reflection.BindingFlags.NonPublic | 
                        System.Reflection.BindingFlags.Instance,
                        null,
                        new[] { typeof(IDbContextFactory<SqliteDbContext>), typeof(string) },
                        null)!
                    .MakeGenericMethod(entityType)
                    .Invoke(this, new object[] { dbFactory, jsonFilePath })!;
            }
        }

        /// <summary>
        /// Same replace-all load as the generic loader, fixed to SqliteAssociation and without the
        /// path checks, so a missing file surfaces as the exception from File.ReadAllTextAsync.
        /// </summary>
        private async Task<bool> LoadAssociationDataFromTestDataAsync(
            IDbContextFactory<SqliteDbContext> dbFactory,
            string jsonFilePath)
        {
            if (dbFactory == null)
                throw new ArgumentNullException(nameof(dbFactory));

            string jsonString = await File.ReadAllTextAsync(jsonFilePath).ConfigureAwait(false);
            var jsonSerializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var items = JsonSerializer.Deserialize<List<SqliteAssociation>>(jsonString, jsonSerializerOptions);
            if (items == null || items.Count == 0)
                return false;

            await using var ctx = dbFactory.CreateDbContext();
            await ctx.Database.EnsureCreatedAsync().ConfigureAwait(false);

            var existing = await ctx.Set<SqliteAssociation>().ToListAsync().ConfigureAwait(false);
            if (existing.Count > 0)
            {
                ctx.Set<SqliteAssociation>().RemoveRange(existing);
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }

            await ctx.Set<SqliteAssociation>().AddRangeAsync(items).ConfigureAwait(false);
            await ctx.SaveChangesAsync().ConfigureAwait(false);

            return true;
        }

        /// <summary>
        /// Replaces every row of T with the file's items: a file of 3 items against a table of 5
        /// rows deletes the 5, inserts the 3 and returns true, while a file holding [] or null
        /// returns false and leaves the 5 rows in place.
        /// </summary>
        private async Task<bool> LoadDataFromTestDataAsync<T>(
    IDbContextFactory<SqliteDbContext> dbFactory,
    string jsonFilePath)
    where T : class
        {
            if (dbFactory == null)
                throw new ArgumentNullException(nameof(dbFactory));

            // A path that is empty or only whitespace is rejected with the same
            // ArgumentNullException as a null one.
            if (string.IsNullOrWhiteSpace(jsonFilePath))
                throw new ArgumentNullException(nameof(jsonFilePath));

            if (!File.Exists(jsonFilePath))
                throw new FileNotFoundException("Test data file not found", jsonFilePath);

            string jsonString = await File.ReadAllTextAsync(jsonFilePath).ConfigureAwait(false);
            var jsonSerializerOptions = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var items = JsonSerializer
                .Deserialize<List<T>>(jsonString, jsonSerializerOptions);

            if (items == null || items.Count == 0)
                return false;

            await using var ctx = dbFactory.CreateDbContext();
            // EnsureCreatedAsync creates the database and schema when they are absent, so the load
            // can run against a database that does not yet exist.
            await ctx.Database.EnsureCreatedAsync().ConfigureAwait(false);

            var existing = await ctx.Set<T>().ToListAsync().ConfigureAwait(false);
            if (existing.Count > 0)
            {
                ctx.Set<T>().RemoveRange(existing);
                // Deletion is saved on its own before the insert, so a failure while inserting
                // leaves the table empty.
                await ctx.SaveChangesAsync().ConfigureAwait(false);
            }

            await ctx.Set<T>().AddRangeAsync(items).ConfigureAwait(false);
            await ctx.SaveChangesAsync().ConfigureAwait(false);

            return true;
        }
    }


    /// <summary>
    /// Stateless helper; the method is marked async but awaits nothing, so it completes
    /// synchronously.
    /// </summary>
    public static class TestDataFileHelper
    {
        /// <summary>
        /// Returns a valid full path to a test data file.
        /// Prefers the original dev path (if available), otherwise checks packaged location.
        /// </summary>
        public static async Task<string> ResolveFilePathAsync(string relativePath, string devPath)
        {
            // Prefer dev file first (so you can iterate live)
            if (!string.IsNullOrWhiteSpace(devPath) && File.Exists(devPath))
                return devPath;

            // Fallback: packaged file at the relative path
            if (!string.IsNullOrWhiteSpace(relativePath) && File.Exists(relativePath))
                return relativePath;
            // Reached when neither file exists; the exception names devPath, or relativePath when
            // devPath is null.
            throw new FileNotFoundException("Test data file not found", devPath ?? relativePath);
        }

    }
}
