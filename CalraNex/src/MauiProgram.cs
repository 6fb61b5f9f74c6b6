/*
 * Builds the MAUI application by reading an embedded JSON configuration, registering UI libraries
 * and fonts, and then filling the dependency container. The container gets an upload-sync entity
 * table, HTTP clients aimed at one chosen API base URL, SQLite and SQL Server data services, and
 * transient pages with their page models. Each sync entry supplies delegates that find SQLite rows
 * flagged SyncRequired and push them to the server, either in batches or one row at a time,
 * grouped by a priority number. Configuration has to be loaded first, because the base URL check,
 * the connection strings and the SQLite file path all read it while the builder is still open.
 * After Build, the container is stored in a static property, a server-status check is started and
 * re-run on connectivity changes, and the SQLite file is created or extended with tables before
 * the app is returned.
 */
using System.Reflection;
using CommunityToolkit.Maui;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using CalraNex.Configuration;
using CalraNex.Extensions;
using CalraNex.Data;
using CalraNex.Pages;
using CalraNex.PageModels;
using CalraNex.PageModels.TechTable;
using CalraNex.ViewModels.TechTableAdmin;
using CalraNex.Services;
using WelvaDor.Data.Services.AuthService;
using WelvaDor.Data.Services.AuthService.Interface;
using WelvaDor.Data.Services.AuthServices;
using CalraNex.Services.Interfaces;
using WelvaDor.Data.Context;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.SqlServer;
using WelvaDor.Data.Services.SqlServer.Interface;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Sync;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Email.Interface;
using WelvaDor.Data.Services.ForSyncing.Interfaces;
using WelvaDor.Data.Services.ForSyncingDatabase.Interfaces;
using CalraNex.ViewModels.AffiliateAdmin;
using CalraNex.ViewModels.FederationAdmin;
using CalraNex.PageModels.FederationOfficial;
using CalraNex.Pages.FederationOfficial;
using CalraNex.ViewModels.TechTable;
using WelvaDor.Data.Services.ForSyncing;
using CalraNex.PageModels.Shared;

namespace CalraNex;

/// <summary>
/// Static entry point that also keeps two values other code can read after startup: the resolved
/// SQLite file path and the built service provider.
/// </summary>
public static class MauiProgram
{
    /// <summary>
    /// Full path of the local database file. It is empty until CreateMauiApp computes it with
    /// ResolveSqlitePath, and from then on the same value is embedded in the connection string used
    /// by both SQLite context registrations.
    /// </summary>
    public static string SqliteDatabasePath { get; private set; } = string.Empty;

    /// <summary>
    /// Root container of the built app. It is declared null-forgiving and only assigned after
    /// builder.Build succeeds, so reading it before CreateMauiApp reaches that point returns null
    /// despite the non-nullable type.
    /// </summary>
    public static IServiceProvider ServiceProvider { get; private set; } = null!;


    /// <summary>
    /// Runs the whole registration sequence once and returns the built app. A missing embedded
    /// configuration file or a blank Apis:BaseUrl or Apis:LocalBaseUrl throws during startup. Other
    /// configuration problems, such as a missing connection string or scorecard URL, throw later,
    /// when the affected service is first resolved.
    /// </summary>
    public static MauiApp CreateMauiApp()
    {
        // The builder owns Configuration and Services, and everything below adds to these two
        // collections until Build is called near the end of the method.
        var builder = MauiApp.CreateBuilder();

        // Load cross-platform configuration (embedded appsettings.json)
        using var cfgStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("CalraNex.appsettings.json")
            ?? throw new InvalidOperationException("appsettings.json could not be found as an embedded resource. Ensure it is included in the project with Build Action = EmbeddedResource.");
        // The resource name is the assembly's default namespace plus the file name, so moving the
        // file into a folder or changing the namespace changes the name and triggers the exception
        // above. The stream is read when Build runs on these lines, and the using declaration
        // keeps it open until the method returns.
        var configuration = new ConfigurationBuilder()
            .AddJsonStream(cfgStream)
            .Build();
        // Configuration sources added later win on duplicate keys, so values from the embedded
        // file override any same-named key already present on the builder. Later reads use either
        // builder.Configuration or the local configuration object, and both see the JSON values.
        builder.Configuration.AddConfiguration(configuration);

        // Register Syncfusion license once at startup
        var syncfusionKey = configuration["Syncfusion:LicenseKey"];
        // A missing or empty Syncfusion:LicenseKey skips registration without any error, and the
        // Syncfusion packages configured below are still added.
        if (!string.IsNullOrEmpty(syncfusionKey))
        {
            // Registration happens here, before ConfigureSyncfusionCore and
            // ConfigureSyncfusionToolkit run in the chain below.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense(syncfusionKey);
        }

        // Binds the Apis section into an ApiSettings object. When the section is absent, Get
        // returns null and a default instance is used instead, so the emptiness checks further
        // down catch a missing section rather than failing on a null reference.
        var apiSettings = builder.Configuration.GetSection("Apis").Get<ApiSettings>() ?? new ApiSettings();

        // Chains the app type, the Community Toolkit, both Syncfusion packages, the handler hook
        // and the fonts. UseMauiApp<App> names the Application subclass the framework constructs
        // when the platform starts the app.
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit(options =>
            {
                // Snackbar support is switched off on Windows through the toolkit options, while
                // other platforms keep the toolkit default.
                options.SetShouldEnableSnackbarOnWindows(false);
            })
            .ConfigureSyncfusionCore()
            .ConfigureSyncfusionToolkit()
            .ConfigureMauiHandlers(handlers =>
            {
                // Register any custom handlers here
            })
			.ConfigureFonts(fonts =>
			{
				// Open Sans (Supports Swahili & General Latin)
				fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
				// The second argument is the alias that XAML and code use as FontFamily, and the
				// first must match a font file bundled with the app.
				fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");

				// Semibold Options (Clean & Structured)
				fonts.AddFont("SegoeUI-Semibold.ttf", "SegoeSemibold");
				// Fluent System Icons - Regular (Official Microsoft font)
				fonts.AddFont("FluentSystemIcons-Regular.ttf", "FluentUI");
			});

        // Bind specific sections into DI-friendly singletons (guarded binds)
            // This will throw with a clear message if the key is missing or invalid
            if (apiSettings == null || string.IsNullOrWhiteSpace(apiSettings.BaseUrl))
                throw new InvalidOperationException("Apis:BaseUrl is not configured. Ensure appsettings.json is set as EmbeddedResource and Apis:BaseUrl contains a valid absolute URL.");
            // Both URLs are required even though only one is used, because selectedBaseUrl below
            // picks between them. The check only rejects null, empty or whitespace. A value that
            // is not an absolute URI passes here and throws a UriFormatException later, when the
            // first HTTP client built from it is created.
            if (apiSettings == null || string.IsNullOrWhiteSpace(apiSettings.LocalBaseUrl))
                throw new InvalidOperationException("Apis:LocalBaseUrl is not configured. Ensure appsettings.json contains a valid Apis:LocalBaseUrl value (e.g. https://localhost:7218).");

            // Registers this exact instance as a singleton, so every consumer of ApiSettings sees
            // the values read at startup, and any later change to the instance is visible to all
            // of them.
            builder.Services.AddSingleton(apiSettings);
            // Binds the SyncConfiguration section for the options pattern, so consumers receive it
            // through IOptions<SyncConfiguration>. A missing section yields an instance with
            // default property values rather than an error.
            builder.Services.Configure<SyncConfiguration>(
                builder.Configuration.GetSection("SyncConfiguration")
            );

            // Register the generic sync infrastructure
            builder.Services.AddGenericDataSync();
            
            // Register entity-level sync configurations
            builder.Services.RegisterEntitySync<SqliteCurrentSeasonMember>(config =>
            {
                // The EntityType string is the key that the registry list at the end repeats. It
                // does not have to match the CLR type name: here the type is
                // SqliteCurrentSeasonMember while the key is Member.
                config.EntityType = "Member";
                config.Metadata.FriendlyName = "Members";
                // Priority values in this file form tiers: 10 for members, provisional players and
                // affiliate admins; 20 for teams and team members; 30 for fixtures and fixture
                // members; 40 for match events; and 50 for officials, roles and OTP records.
                // Entries that share a value have no order between them set here.
                config.Metadata.Priority = 10;
                // The provisional-player entry below leaves BatchSize unset, while the OTP entry
                // sets 20 alongside a single-row delegate.
                config.Metadata.BatchSize = 50;
                
                // Pending members are limited to affiliates that have a locally stored admin.
                // Admin rows are read, their affiliate IDs are de-duplicated, and only members of
                // those affiliates are loaded. For admins on affiliates 4, 4 and 9, the member
                // query receives the list [4, 9].
                config.GetPendingEntitiesAsync = async sp =>
                {
                    // Services come from the provider passed into the delegate when it runs, not
                    // from anything captured at registration, because the container does not exist
                    // yet while this code executes.
                    var affiliateAdminService = sp.GetRequiredService<ISqliteAffiliateAdminService>();
                    var memberService = sp.GetRequiredService<ISqliteCurrentSeasonMemberService>();

                    // ToList runs the admin query to completion before the member query starts, so
                    // the two reads do not overlap.
                    var admins = (await affiliateAdminService.GetSqliteAffiliateAdminsAsync()).ToList();
                    var affiliateIds = admins.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();
                    var members = await memberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds);
                    // The explicit == true comparison keeps only rows whose flag is set. If
                    // SyncRequired is nullable, rows holding null are treated as not pending.
                    return members.Where(m => m.SyncRequired == true);
                };
                
                // Hands the whole batch to IDataSyncUpService and returns its result unchanged.
                // ToList gives that service a concrete list even when the delegate receives a lazy
                // sequence.
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                {
                    var dataSyncUpService = sp.GetRequiredService<IDataSyncUpService>();
                    return await dataSyncUpService.SyncUpMembersAsync(entities.ToList());
                };
            });


            // Register AllCurrentSeasonMembers sync
            builder.Services.RegisterEntitySync<SqliteAllCurrentSeasonMember>(config =>
            {
                // Provisional players are uploaded one row at a time through UpsertToRemoteAsync
                // instead of a bulk call, and this entry sets no BatchSize.
                config.EntityType = "AllCurrentSeasonMember";
                config.Metadata.FriendlyName = "Provisional Players";
                config.Metadata.Priority = 10;

                // Unlike the Members entry, this reads every provisional player without
                // restricting to affiliates that have a local admin, and then keeps only the
                // flagged rows.
                config.GetPendingEntitiesAsync = async sp =>
                {
                    var allMemberService = sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAllCurrentSeasonMemberService>();
                    var allMembers = await allMemberService.GetAllMembersAsync();
                    return allMembers.Where(m => m.SyncRequired == true);
                };

                // Creates the member on the server and writes the returned IDs onto the entity in
                // memory; saving them locally is left to UpdateLocalAsync below. Returning false
                // reports the row as not uploaded.
                config.UpsertToRemoteAsync = async (entity, sp) =>
                {
                    // Must use direct SQL Server for createmember.
                    var directService = sp.GetRequiredService<IDirectSqlServerMemberLeagueService>();
                    // A CalendarSeasonId of 0 means no season has been assigned. Returning false
                    // before any server call leaves SyncRequired untouched, so the pending query
                    // returns the row again on a later run.
                    if (entity.CalendarSeasonId == 0) return false; // Defer until season is assigned
                    // Null Name or Surname become empty strings, while blank Email, IdNumber and
                    // Cellphone are sent as null, so a cellphone of "  " reaches the server as no
                    // value. registrationTypeId is the same fixed value for every row on this
                    // path, and the third tuple element is discarded.
                    var (success, newMemberId, _, newAffiliateMemberId) = await directService.CreateMemberAsync(
                        name:       entity.Name ?? string.Empty,
                        surname:    entity.Surname ?? string.Empty,
                        email:      string.IsNullOrWhiteSpace(entity.Email)      ? null : entity.Email,
                        idNumber:   string.IsNullOrWhiteSpace(entity.IdNumber)   ? null : entity.IdNumber,
                        cellphone:  string.IsNullOrWhiteSpace(entity.Cellphone)  ? null : entity.Cellphone,
                        affiliateId:          entity.AssociationFederationAffiliateId,
                        genderId:             entity.GenderId,
                        registrationTypeId:   3,
                        calendarSeasonId:     entity.CalendarSeasonId); // CalendarSeasonId holds AffiliateLeagueId from SQL Server

                    // IDs are copied only when the call reports success and the server returned
                    // them. A successful call without a member ID leaves FederationMemberV1Id as
                    // it was, and the same holds for the affiliate member ID.
                    if (success && newMemberId.HasValue)
                        entity.FederationMemberV1Id = newMemberId.Value;
                    if (success && newAffiliateMemberId.HasValue)
                        entity.AffiliateMemberV1Id = newAffiliateMemberId.Value;

                    return success;
                };

                // Saves the entity, including any server IDs set by the upload delegate, and then
                // re-points local officials that were recorded against this member's local ID.
                config.UpdateLocalAsync = async (entity, sp) =>
                {
                    var sqliteService = sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAllCurrentSeasonMemberService>();
                    await sqliteService.UpdateAsync(entity);

                    // Back-fill MemberId in SqliteFederationOfficial for any official pending on this entity
                    var serverMemberId = entity.FederationMemberV1Id;
                    // With no server member ID there is nothing to back-fill; the entity itself
                    // has already been saved by the update above.
                    if (serverMemberId == null || serverMemberId == 0) return;
                    var officialService = sp.GetRequiredService<ISqliteFederationOfficialService>();
                    // Matches officials whose MemberId equals the entity's local MemberId and
                    // differs from the server ID. For a member with local ID 7 created on the
                    // server as 812, an official holding MemberId 7 is rewritten to MemberId 812
                    // and FederationMemberV1Id 812. If the local and server IDs are both 812, the
                    // filter yields nothing and no write happens.
                    var pendingOfficials = (await officialService.GetSqliteFederationOfficialsAsync())
                        .Where(o => o.MemberId == entity.MemberId && o.MemberId != serverMemberId)
                        .ToList();
                    // Each official is written separately, so a failure part-way through leaves
                    // earlier officials already updated and later ones untouched.
                    foreach (var off in pendingOfficials)
                    {
                        // serverMemberId cannot be null here because of the early return above, so
                        // .Value does not throw.
                        off.MemberId = serverMemberId;
                        off.FederationMemberV1Id = serverMemberId.Value;
                        await officialService.UpdateSqliteFederationOfficialAsync(off);
                    }
                };
            });

            // Register AffiliateAdmins sync (sync before AffiliateLeagues)
            builder.Services.RegisterEntitySync<SqliteAffiliateAdmin>(config =>
            {
                config.EntityType = "AffiliateAdmin";
                config.Metadata.FriendlyName = "Affiliate Admins";
                config.Metadata.Priority = 10;
                config.Metadata.BatchSize = 50;

                // Affiliate admins use the same flag filter as members, but over every admin row
                // with no affiliate restriction.
                config.GetPendingEntitiesAsync = async sp =>
                {
                    var affiliateAdminService = sp.GetRequiredService<ISqliteAffiliateAdminService>();
                    var admins = await affiliateAdminService.GetSqliteAffiliateAdminsAsync();
                    return admins.Where(a => a.SyncRequired == true);
                };

                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                {
                    var dataSyncUpService = sp.GetRequiredService<IDataSyncUpService>();
                    return await dataSyncUpService.SyncUpAffiliateAdminsAsync(entities.ToList());
                };
            });

            // Register AffiliateLeagues sync (after AffiliateAdmins to ensure parent records exist)
            builder.Services.RegisterEntitySync<SqliteAffiliateLeague>(config =>
            {
                config.EntityType = "AffiliateLeague";
                config.Metadata.FriendlyName = "Teams";
                config.Metadata.Priority = 20;
                config.Metadata.BatchSize = 50;

                config.GetPendingEntitiesAsync = async sp =>
                {
                    var affiliateAdminService = sp.GetRequiredService<ISqliteAffiliateAdminService>();
                    var leagueService = sp.GetRequiredService<ISqliteAffiliateLeagueService>();
                    // Uses the same admin-derived affiliate list as the Members entry to restrict
                    // which teams are considered. The SQLite service method applies the
                    // sync-required condition itself, so no flag filter appears in this delegate.
                    var admins = (await affiliateAdminService.GetSqliteAffiliateAdminsAsync()).ToList();
                    var affiliateIds = admins.Select(a => a.AssociationFederationAffiliateId).Distinct().ToList();
                    var leagues = await leagueService.GetSqliteAffiliateLeaguesSyncRequiredFromSqliteAsync(affiliateIds);
                    // DistinctBy keeps the first league for each AffiliateLeagueV1Id and drops
                    // later rows with the same ID, so two local rows sharing ID 55 produce a
                    // single upload entry.
                    return leagues.DistinctBy(l => l.AffiliateLeagueV1Id);
                };

                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                {
                    var dataSyncUpService = sp.GetRequiredService<IDataSyncUpService>();
                    return await dataSyncUpService.SyncUpAffiliateLeaguesAsync(entities.ToList());
                };
            });

            // Register AffiliateLeagueMembers sync (after AffiliateLeagues to ensure parent records exist)
            builder.Services.RegisterEntitySync<SqliteAffiliateLeagueMember>(config =>
            {
                config.EntityType = "AffiliateLeagueMember";
                config.Metadata.FriendlyName = "Team Members";
                config.Metadata.Priority = 20;
                // Team members and all match events use batches of 100, twice the 50 used for
                // admins, teams, fixtures and officials.
                config.Metadata.BatchSize = 100;

                config.GetPendingEntitiesAsync = async sp =>
                {
                    var service = sp.GetRequiredService<ISqliteAffiliateLeagueMemberService>();
                    // The service method takes no affiliate list, so which rows it returns is
                    // decided inside it. ConfigureAwait(false) lets the continuation resume on a
                    // thread-pool thread instead of the calling context.
                    return await service.GetSqliteAffiliateLeagueMembersByAffiliateAdminSyncRequiredAsync().ConfigureAwait(false);
                };

                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                {
                    var dataSyncUpService = sp.GetRequiredService<IDataSyncUpService>();
                    return await dataSyncUpService.SyncUpAffiliateLeagueMembersAsync(entities.ToList());
                };
            });

            // Register fixture sync entries — FederationFixture must sync before fixture members, goal events, and card events
            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFederationFixture>(config =>
            {
                // The EntityType strings in the fixture group follow no single pattern
                // (SqliteFederationFixture, SqliteFixtureGoalEvents, FixtureCardEvents), so each
                // one has to be copied exactly into the registry list below.
                config.EntityType = "SqliteFederationFixture";
                config.Metadata.FriendlyName = "Fixture Results";
                config.Metadata.Priority = 30;
                config.Metadata.BatchSize = 50;
                // These expression-bodied delegates leave selection of pending rows entirely to
                // the fixture service's own query.
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFederationFixtureService>().GetFixturesSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFederationFixturesAsync(entities.ToList());
                // Only this entry and the provisional-player entry define UpdateLocalAsync. Here
                // it writes the fixture back through the SQLite fixture service, while the other
                // entries have no local write-back step defined in this file.
                config.UpdateLocalAsync = async (entity, sp) =>
                    await sp.GetRequiredService<ISqliteFederationFixtureService>().UpdateAsync(entity);
            });

            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFixtureMember>(config =>
            {
                // Fixture members share priority 30 with fixtures but define only the pending
                // query and the bulk upload.
                config.EntityType = "SqliteFixtureMember";
                config.Metadata.FriendlyName = "Fixture Members";
                config.Metadata.Priority = 30;
                config.Metadata.BatchSize = 100;
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFixtureMemberService>().GetFixtureMembersSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFixtureMembersAsync(entities.ToList());
            });

            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFixtureGoalEvent>(config =>
            {
                // Goal, card, penalty corner and penalty stroke events all sit at priority 40,
                // above the fixtures at 30.
                config.EntityType = "SqliteFixtureGoalEvents";
                config.Metadata.FriendlyName = "Goal Events";
                config.Metadata.Priority = 40;
                config.Metadata.BatchSize = 100;
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFixtureGoalEventService>().GetFixtureGoalEventsSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFixtureGoalEventsAsync(entities.ToList());
            });

            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFixtureCardEvent>(config =>
            {
                config.EntityType = "FixtureCardEvents";
                config.Metadata.FriendlyName = "Card Events";
                // Card events share tier 40 and batch size 100 with the other event types.
                config.Metadata.Priority = 40;
                config.Metadata.BatchSize = 100;
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFixtureCardEventService>().GetFixtureCardEventsSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFixtureCardEventsAsync(entities.ToList());
            });

            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFixturePenaltyCornerEvent>(config =>
            {
                config.EntityType = "FixturePenaltyCornerEvents";
                config.Metadata.FriendlyName = "Penalty Corner Events";
                config.Metadata.Priority = 40;
                config.Metadata.BatchSize = 100;
                // The corner-event service's own pending query decides which rows are offered, and
                // the whole list goes to the matching bulk upload method.
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFixturePenaltyCornerEventService>().GetFixturePenaltyCornerEventsSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFixturePenaltyCornerEventsAsync(entities.ToList());
            });

            builder.Services.RegisterEntitySync<WelvaDor.Data.Models.Sqlite.SqliteFixturePenaltyStrokeEvent>(config =>
            {
                config.EntityType = "SqliteFixturePenaltyStrokeEvent";
                config.Metadata.FriendlyName = "Penalty Stroke Events";
                config.Metadata.Priority = 40;
                config.Metadata.BatchSize = 100;
                // Stroke events follow the same pattern as corner events, each with its own SQLite
                // service and its own bulk upload method on IDataSyncUpService.
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFixturePenaltyStrokeEventService>().GetFixturePenaltyStrokeEventsSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFixturePenaltyStrokeEventsAsync(entities.ToList());
            });

            // Register FederationOfficial sync — priority 50 ensures all members already exist on server
            builder.Services.RegisterEntitySync<SqliteFederationOfficial>(config =>
            {
                // Officials read here carry whatever MemberId the provisional-player write-back
                // last stored for them.
                config.EntityType = "SqliteFederationOfficial";
                config.Metadata.FriendlyName = "Federation Officials";
                config.Metadata.Priority = 50;
                config.Metadata.BatchSize = 50;
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteFederationOfficialService>().GetOfficialsSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpFederationOfficialsAsync(entities.ToList());
            });

            // Register SqliteMemberRole sync — priority 50, after AllCurrentSeasonMember (10) so member
            // records already exist on the server when roles are uploaded.
            builder.Services.RegisterEntitySync<SqliteMemberRole>(config =>
            {
                // Roles share tier 50 and batch size 50 with officials, and pending rows come from
                // the role service's own query.
                config.EntityType = "SqliteMemberRole";
                config.Metadata.FriendlyName = "Member Roles";
                config.Metadata.Priority = 50;
                config.Metadata.BatchSize = 50;
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteMemberRoleService>().GetMemberRolesSyncRequiredAsync();
                config.BulkUpsertToRemoteAsync = async (entities, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpMemberRolesAsync(entities.ToList());
            });

            // Register SqliteMemberOtp sync — singular upsert
            // UpdateLocalAsync left as default (null)
            builder.Services.RegisterEntitySync<SqliteMemberOtp>(config =>
            {
                // OTP records use the single-row UpsertToRemoteAsync delegate, so BatchSize 20 is
                // set even though no bulk delegate is given, and there is no local write-back
                // step.
                config.EntityType = "SqliteMemberOtp";
                config.Metadata.FriendlyName = "Member OTP";
                config.Metadata.Priority = 50;
                config.Metadata.BatchSize = 20;
                // The OTP service behind this call is the factory-built singleton registered
                // further down.
                config.GetPendingEntitiesAsync = async sp =>
                    await sp.GetRequiredService<ISqliteMemberOtpService>().GetAllSyncRequiredAsync();
                config.UpsertToRemoteAsync = async (entity, sp) =>
                    await sp.GetRequiredService<IDataSyncUpService>().SyncUpMemberOtpAsync(entity);
            });

            // Finalize the registry
            builder.Services.BuildEntitySyncRegistry(new[]
            {
                "Member",
                "AffiliateAdmin",
                "AffiliateLeague",
                "AffiliateLeagueMember",
                "SqliteFederationFixture",
                "SqliteFixtureMember",
                "SqliteFixtureGoalEvents",
                "FixtureCardEvents",
                "FixturePenaltyCornerEvents",
                "SqliteFixturePenaltyStrokeEvent",
                "SqliteFederationOfficial",
                "SqliteMemberRole",
                "SqliteMemberOtp"
            });
            // GetValue<bool> returns false when the key is missing, so without Apis:UseLocalApi
            // every client uses BaseUrl. A value of true switches all of them, including the
            // connectivity probe, to LocalBaseUrl.
            var useLocalApi = builder.Configuration.GetValue<bool>("Apis:UseLocalApi");
            // Both properties were checked as non-blank above, so the null-forgiving operators do
            // not hide a null. The value is captured by every client configuration lambda below
            // and read when each client is created, not at this point.
            var selectedBaseUrl = useLocalApi ? apiSettings.LocalBaseUrl! : apiSettings.BaseUrl!;

            builder.Services.AddSingleton<ISecureConfigurationService, SecureConfigurationService>();
            
            // Register Plugin.Maui.Audio - must be called in builder context
            builder.AddAudio();

            // Add DbContext with SQL Server
            builder.Services.AddDbContext<WelvaDor.Data.DbContext.SqlServerDbContext>(options =>
            {
                // This lambda runs when the context options are first built, not at registration,
                // so a missing DefaultConnection throws on the first resolution of
                // SqlServerDbContext rather than during startup.
                var connectionString = builder.Configuration.GetConnectionString("DefaultConnection");
                if (string.IsNullOrEmpty(connectionString))
                {
                    throw new InvalidOperationException("ConnectionStrings:DefaultConnection not found in configuration");
                }
                // The two arguments after the lambda make the context lifetime Transient and the
                // options lifetime Scoped, so every resolution gets a new context while the
                // options are shared within a scope.
                options.UseSqlServer(connectionString);
            }, ServiceLifetime.Transient, ServiceLifetime.Scoped);

            // Add services
            builder.Services.AddSingleton<ProjectRepository>();
            // Repositories and helpers are singletons: one instance each for the life of the app,
            // shared by every consumer that receives them.
            builder.Services.AddSingleton<TaskRepository>();
            builder.Services.AddSingleton<CategoryRepository>();
            builder.Services.AddSingleton<TagRepository>();
            builder.Services.AddSingleton<SeedDataService>();
            builder.Services.AddSingleton<ModalErrorHandler>();

            // Register PageModels
            builder.Services.AddSingleton<MainPageModel>();
            // These page models are singletons, unlike most page models later in this method, so
            // their state survives navigating away and back.
            builder.Services.AddSingleton<ProjectListPageModel>();
            builder.Services.AddSingleton<ManageMetaPageModel>();
            builder.Services.AddSingleton<FederationBroadcastsPageModel>();

            // Register Auth Services
            // ITokenStore is registered as singleton for secure storage-backed token persistence
            builder.Services.AddSingleton<ITokenStore, SecureStorageTokenStore>();
            // IAuthService manages login, logout, and token lifecycle
            builder.Services.AddSingleton<WelvaDor.Data.Services.AuthService.Interface.IAuthService, AuthService>();

            // Register Sync Services
            // IDataSyncDownService: Syncs read-only reference data from SQL Server → SQLite
            builder.Services.AddSingleton<IDataSyncDownService, DataSyncDownService>();
            // IDataSyncUpService: Syncs modified member data from SQLite → SQL Server
            builder.Services.AddSingleton<IDataSyncUpService, DataSyncUpService>();
            // Generic pending-entity sync
            builder.Services.AddSingleton<IPendingEntitySyncService, PendingEntitySyncService>();
            
            // Register Direct SQL Server Service for member/league creation (bypasses owned stored procedures)
            builder.Services.AddSingleton<IDirectSqlServerMemberLeagueService, DirectSqlServerMemberLeagueService>();

            // Register App Update Service
            builder.Services.AddHttpClient<IAppUpdateService, AppUpdateService>(client =>
            {
                // A typed client registered with AddHttpClient<TInterface, TImplementation> is
                // built through IHttpClientFactory each time the service is resolved, and this
                // configuration lambda runs at that moment. The update check uses a 15 second
                // timeout, shorter than any other client except the 10 second connectivity probe.
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(15);
            });

            // Transient, so every resolution creates a new document service.
            builder.Services.AddTransient<IDocumentService, DocumentService>();

            // Most server clients below share this shape: a base address from selectedBaseUrl and
            // a 30 second timeout. When a request exceeds the timeout it is cancelled and the call
            // throws.
            builder.Services.AddHttpClient<ISqlServerMemberService, WelvaDor.Data.Services.SqlServer.SqlServerMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerAffiliateMemberService, SqlServerAffiliateMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerOnlineStatusService, WelvaDor.Data.Services.SqlServer.SqlServerOnlineStatusService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerCalendarSeasonService, SqlServerCalendarSeasonService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            // A named client: code that calls IHttpClientFactory.CreateClient("sqlFixture") gets
            // these settings, while a misspelled name returns a client with no base address or
            // timeout set here.
            builder.Services.AddHttpClient("sqlFixture", client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerAffiliateAdminService, SqlServerAffiliateAdminService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerAffiliateLeagueMemberService, SqlServerAffiliateLeagueMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                // This team-member client has the longest timeout in the file, 180 seconds.
                // AddHttpMessageHandler puts AuthTokenHandler into its pipeline. The handler type
                // is registered further down, which still works because handlers are resolved when
                // the client is built after Build.
                client.Timeout = TimeSpan.FromSeconds(180);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerLeagueService, WelvaDor.Data.Services.SqlServer.SqlServerLeagueService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerLeagueStandingsService, SqlServerLeagueStandingsService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            // Register SQL Server services
            builder.Services.AddHttpClient<ISqlServerFederationOfficialService, SqlServerFederationOfficialService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerFederationVenueService, SqlServerFederationVenueService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient("sqlFederationOfficial", client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerFederationFixtureService, SqlServerFederationFixtureService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            // Handlers added with AddHttpMessageHandler must be registered in the container. It is
            // transient, so each handler pipeline the factory builds gets its own instance.
            builder.Services.AddTransient<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixtureMemberService, SqlServerFixtureMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixturePenaltyEventService, SqlServerFixturePenaltyEventService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixturePenaltyCornerEventService, SqlServerFixturePenaltyCornerEventService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixturePenaltyStrokeEventService, SqlServerFixturePenaltyStrokeEventService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixtureGoalEventService, SqlServerFixtureGoalEventService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerFixtureCardEventService, SqlServerFixtureCardEventService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            // A named client with a 120 second timeout, four times the usual 30.
            builder.Services.AddHttpClient("sqlAffiliateLeague", client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(120);
            });

            builder.Services.AddHttpClient<ISqlServerCurrentSeasonMemberService, SqlServerCurrentSeasonMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            })
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler());
            
            builder.Services.AddHttpClient<ISqlServerDatabaseUpdateService, SqlServerDatabaseUpdateService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerLocalToRemoteDatabaseLoadService, SqlServerLocalToRemoteDatabaseLoadService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerAffiliateAdminMemberService, SqlServerAffiliateAdminMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });
            // This and the next two typed clients are registered by concrete class rather than
            // interface, so consumers have to ask for the class itself.
            builder.Services.AddHttpClient<SqlServerAssociationFederationAffiliateService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<SqlServerCalendarSeasonAffiliateAdminService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<SqlServerAffiliateMemberCountService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerGoalTypeService, SqlServerGoalTypeService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(60); // Referential data can be large
            });

            builder.Services.AddHttpClient<ISqlServerMemberOtpService, SqlServerMemberOtpService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                // The OTP client combines a 120 second timeout with the auth token handler.
                client.Timeout = TimeSpan.FromSeconds(120);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerCardOffenceService, SqlServerCardOffenceService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerFeatureflagService, SqlServerFeatureflagService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            builder.Services.AddHttpClient<ISqlServerAspNetUserService, SqlServerAspNetUserService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(120);
            });

            builder.Services.AddHttpClient<ISqlServerMemberRoleService, SqlServerMemberRoleService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            });

            // Register Admin Role Sync Service for downloading admin roles from server
            builder.Services.AddHttpClient<ISqlServerAdminRoleSyncService, SqlServerAdminRoleSyncService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(120);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddHttpClient<ISqlServerTeamManagerCoachRoleSyncService, SqlServerTeamManagerCoachRoleSyncService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            // SQLite data services in this block are singletons apart from the goal type service,
            // so one instance of each serves the whole app.
            builder.Services.AddSingleton<ISqliteCurrentSeasonMemberService, WelvaDor.Data.Services.Sqlite.SqliteCurrentSeasonMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAllCurrentSeasonMemberService, WelvaDor.Data.Services.Sqlite.SqliteAllCurrentSeasonMemberService>();
            builder.Services.AddSingleton<ISqliteDatabaseUpdateService, WelvaDor.Data.Services.Sqlite.SqliteDatabaseUpdateService>();
            builder.Services.AddSingleton<ISqliteCalendarSeasonService, WelvaDor.Data.Services.Sqlite.SqliteCalendarSeasonService>();
            builder.Services.AddSingleton<ISqliteAffiliateAdminService, WelvaDor.Data.Services.Sqlite.SqliteAffiliateAdminService>();
            builder.Services.AddSingleton<ISqliteMemberRoleService, WelvaDor.Data.Services.Sqlite.SqliteMemberRoleService>();
            builder.Services.AddSingleton<ISqliteAffiliateAdminMemberService, WelvaDor.Data.Services.Sqlite.SqliteAffiliateAdminMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteCalendarSeasonAffiliateAdminService, WelvaDor.Data.Services.Sqlite.SqliteCalendarSeasonAffiliateAdminService>();
            builder.Services.AddSingleton<ISqliteAffiliateLeagueService, WelvaDor.Data.Services.Sqlite.SqliteAffiliateLeagueService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateLeagueMemberService, WelvaDor.Data.Services.Sqlite.SqliteAffiliateLeagueMemberService>();
            builder.Services.AddSingleton<ISqliteFederationBroadcastService, WelvaDor.Data.Services.Sqlite.SqliteFederationBroadcastService>();
            // Transient, unlike its neighbours, so each resolution gets a new goal type service.
            builder.Services.AddTransient<ISqliteGoalTypeService, WelvaDor.Data.Services.Sqlite.SqliteGoalTypeService>();
            builder.Services.AddSingleton<ISqliteCardOffenceService, WelvaDor.Data.Services.Sqlite.SqliteCardOffenceService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAspNetUserService, WelvaDor.Data.Services.Sqlite.SqliteAspNetUserService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAffiliateMemberService, WelvaDor.Data.Services.Sqlite.SqliteAffiliateMemberService>();
            builder.Services.AddSingleton<ISqliteAssociationFederationAffiliateService, WelvaDor.Data.Services.Sqlite.SqliteAssociationFederationAffiliateService>();

            // Register SqliteLeagueService with HttpClient for batch upload
            builder.Services.AddHttpClient("sqliteLeague", client =>
            {
                // This named client has a timeout but no BaseAddress, so requests sent through it
                // need absolute URIs.
                client.Timeout = TimeSpan.FromSeconds(30);
            });
            
            // Built by hand because the constructor needs the HttpClient from the named
            // sqliteLeague client, which the container would not pick by name on its own. The
            // SqliteCrudService<SqliteLeague> and MapperService it asks for are registered further
            // down. That order works because this lambda runs only when ISqliteLeagueService is
            // first requested.
            builder.Services.AddSingleton<ISqliteLeagueService>(sp => new WelvaDor.Data.Services.Sqlite.SqliteLeagueService(
                sp.GetRequiredService<WelvaDor.Data.Services.SqlServer.Interface.ISqlServerLeagueService>(),
                sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.SqliteCrudService<WelvaDor.Data.Models.Sqlite.SqliteLeague>>(),
                sp.GetRequiredService<MapperService>(),
                sp.GetRequiredService<IHttpClientFactory>().CreateClient("sqliteLeague"),
                sp.GetRequiredService<IConfiguration>()));
            
            builder.Services.AddSingleton<ISqliteEntityUpdateService, WelvaDor.Data.Services.Sqlite.SqliteEntityUpdateService>();
            builder.Services.AddSingleton<ISqliteFederationFixtureService, WelvaDor.Data.Services.Sqlite.SqliteFederationFixtureService>();
            builder.Services.AddSingleton<ISqliteFederationVenueService, WelvaDor.Data.Services.Sqlite.SqliteFederationVenueService>();
            builder.Services.AddSingleton<ISqliteFederationOfficialService, WelvaDor.Data.Services.Sqlite.SqliteFederationOfficialService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureMemberService, WelvaDor.Data.Services.Sqlite.SqliteFixtureMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureGoalEventService, WelvaDor.Data.Services.Sqlite.SqliteFixtureGoalEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyEventService, WelvaDor.Data.Services.Sqlite.SqliteFixturePenaltyEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyCornerEventService, WelvaDor.Data.Services.Sqlite.SqliteFixturePenaltyCornerEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixturePenaltyStrokeEventService, WelvaDor.Data.Services.Sqlite.SqliteFixturePenaltyStrokeEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFixtureCardEventService, WelvaDor.Data.Services.Sqlite.SqliteFixtureCardEventService>();
            // This singleton opens a short-lived SqliteDbContext from the factory for each call, so
            // the sync loop and the OTP page never share one context.
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteMemberOtpService>(sp =>
                new WelvaDor.Data.Services.Sqlite.SqliteMemberOtpService(
                    sp.GetRequiredService<IDbContextFactory<WelvaDor.Data.Context.SqliteDbContext>>(),
                    sp.GetRequiredService<WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberOtpService>()));
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISuggestFixtureMembersService, WelvaDor.Data.Services.Sqlite.SuggestFixtureMembersService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixtureMemberService, WelvaDor.Data.Services.SyncSqliteFromSql_FixtureMemberService>();
            // The goal type, card offence and feature flag download services are transient, while
            // the other SyncSqliteFromSql services here are singletons.
            builder.Services.AddTransient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_GoalTypeService, WelvaDor.Data.Services.SyncSqliteFromSql_GoalTypeService>();
            builder.Services.AddTransient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_CardOffenceService, WelvaDor.Data.Services.SyncSqliteFromSql_CardOffenceService>();
            builder.Services.AddTransient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FeatureflagService, WelvaDor.Data.Services.SyncSqliteFromSql_FeatureflagService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteFeatureflagService, WelvaDor.Data.Services.Sqlite.SqliteFeatureflagService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixtureGoalEventService, WelvaDor.Data.Services.SyncSqliteFromSql_FixtureGoalEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixturePenaltyEventService, WelvaDor.Data.Services.SyncSqliteFromSql_FixturePenaltyEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixturePenaltyCornerEventService, WelvaDor.Data.Services.SyncSqliteFromSql_FixturePenaltyCornerEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixturePenaltyStrokeEventService, WelvaDor.Data.Services.SyncSqliteFromSql_FixturePenaltyStrokeEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FixtureCardEventService, WelvaDor.Data.Services.SyncSqliteFromSql_FixtureCardEventService>();
            // An open generic registration: any request for SqliteCrudService<T> is served by one
            // singleton per closed type T.
            builder.Services.AddSingleton(typeof(SqliteCrudService<>));
            // Phase 11: Shared mapper between Sqlite DataServices and Sync* services
            builder.Services.AddSingleton<WelvaDor.Data.Services.MapperService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncingDatabase.Interfaces.ISqliteDropAndRecreateTableService, WelvaDor.Data.Services.ForSyncingDatabase.SqliteDropAndRecreateTableService>();

            // Granular per-entity upload sync services (Phase 4)
            builder.Services.AddSingleton<WelvaDor.Data.Services.SqlServer.ISqlServerStatus, WelvaDor.Data.Services.SqlServer.SqlServerStatus>();
            // Upload services for members, teams, team members and admins are typed clients that
            // carry the auth token handler and the usual 30 second timeout.
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_CurrentSeasonMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_CurrentSeasonMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueService, SyncSqliteToSql_AffiliateLeagueService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateLeagueMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_AffiliateLeagueMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_AffiliateAdminService, SyncSqliteToSql_AffiliateAdminService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            // Fixture upload sync services (sync-up from Sqlite → SQL Server)
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixtureMemberService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FederationFixtureService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FederationFixtureService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FederationOfficialService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FederationOfficialService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();

            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_CurrentSeasonMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_CurrentSeasonMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_CalendarSeasonService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_CalendarSeasonService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AffiliateAdminService, WelvaDor.Data.Services.SyncSqliteFromSql_AffiliateAdminService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_MemberService, WelvaDor.Data.Services.SyncSqliteFromSql_MemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_MemberRoleService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_MemberRoleService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AspNetUserService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_AspNetUserService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AffiliateAdminMemberService, WelvaDor.Data.Services.SyncSqliteFromSql_AffiliateAdminMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AffiliateLeagueService, WelvaDor.Data.Services.SyncSqliteFromSql_AffiliateLeagueService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AffiliateLeagueMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_AffiliateLeagueMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AffiliateMemberService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_AffiliateMemberService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_AssociationFederationAffiliateService, WelvaDor.Data.Services.SyncSqliteFromSql_AssociationFederationAffiliateService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_LeagueService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_LeagueService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_CalendarSeasonFixtureService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_CalendarSeasonFixtureService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FederationFixtureService, WelvaDor.Data.Services.SyncSqliteFromSql_FederationFixtureService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FederationVenueService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_FederationVenueService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_FederationOfficialService, WelvaDor.Data.Services.SyncSqliteFromSql_FederationOfficialService>();
            // These five event upload services are plain singletons without typed HTTP clients,
            // unlike the upload services registered with AddHttpClient above.
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureGoalEventService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixtureGoalEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyEventService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixturePenaltyEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyCornerEventService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixturePenaltyCornerEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixturePenaltyStrokeEventService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixturePenaltyStrokeEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_FixtureCardEventService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_FixtureCardEventService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ISqliteLeagueStandingsService, WelvaDor.Data.Services.Sqlite.SqliteLeagueStandingsService>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_LeagueStandingsService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_LeagueStandingsService>();
            builder.Services.AddSingleton<ILeagueStandingsPdfService, LeagueStandingsPdfService>();
            // The OTP upload service is a typed client with the auth token handler, while its
            // download counterpart on the next line is a plain singleton.
            builder.Services.AddHttpClient<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteToSql_MemberOtpService, WelvaDor.Data.Services.ForSyncing.SyncSqliteToSql_MemberOtpService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(30);
            }).AddHttpMessageHandler<AuthTokenHandler>();
            builder.Services.AddSingleton<WelvaDor.Data.Services.ForSyncing.Interfaces.ISyncSqliteFromSql_MemberOtpService, WelvaDor.Data.Services.ForSyncing.SyncSqliteFromSql_MemberOtpService>();
            
            // Register Pages
            builder.Services.AddTransient<ChangePasswordPage>();
            // ChangePasswordPage and its page model are registered without a Shell route, so they
            // are only reached by resolving them from the container.
            builder.Services.AddTransient<CalraNex.PageModels.ChangePasswordPageModel>();
            // AddTransientWithShellRoute, from the Community Toolkit, registers the page and the
            // page model as transient and adds the route name to Shell routing in one call.
            builder.Services.AddTransientWithShellRoute<ForgotPasswordPage, ForgotPasswordPageModel>("forgotpassword");
            builder.Services.AddTransientWithShellRoute<VerifyResetOtpPage, VerifyResetOtpPageModel>("verifyresetotp");
            
            // Register AffiliateLeagueMicroserviceClient for affiliate league management
            builder.Services.AddSingleton<CalraNex.Services.IAffiliateLeagueMicroserviceClient, CalraNex.Services.AffiliateLeagueMicroserviceClient>();
            
            builder.Services.AddTransientWithShellRoute<LoginPage, LoginPageModel>("login");
            builder.Services.AddTransientWithShellRoute<RegisterPage, RegisterPageModel>("register");
            builder.Services.AddTransient<SetOtpPage>();
            // An explicit factory: the page model's six dependencies are resolved by type and
            // passed positionally, so the argument order has to follow the constructor's parameter
            // order.
            builder.Services.AddTransient<SetOtpPageModel>(sp =>
                new SetOtpPageModel(
                    sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.Interface.ISqliteMemberOtpService>(),
                    sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.Interface.ISqliteAllCurrentSeasonMemberService>(),
                    sp.GetRequiredService<CalraNex.Services.IConnectivityService>(),
                    sp.GetRequiredService<WelvaDor.Data.Services.SqlServer.Interface.ISqlServerMemberOtpService>(),
                    sp.GetRequiredService<CalraNex.Services.IDataSyncUpService>(),
                    sp.GetRequiredService<WelvaDor.Data.Services.Sqlite.Interface.ISqliteEntityUpdateService>()));
            builder.Services.AddTransientWithShellRoute<ProjectDetailPage, ProjectDetailPageModel>("project");
            builder.Services.AddTransientWithShellRoute<TaskDetailPage, TaskDetailPageModel>("task");

            // Register Federation Admin Broadcast Pages
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationBroadcastDetailPage>();
            builder.Services.AddTransient<CalraNex.PageModels.FederationBroadcastDetailPageModel>();

        // Register BroadcastsPage (migrated from MemberShell/AffiliateAdminShell/FederationAdminShell)
        builder.Services.AddTransient<CalraNex.Pages.BroadcastsPage>();
        builder.Services.AddTransient<CalraNex.PageModels.BroadcastsPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.BroadcastDetailPage>();
            builder.Services.AddTransient<CalraNex.PageModels.BroadcastDetailPageModel>();

            // Register Federation Admin Landing Page
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminLandingPage>();

            // Register Affiliate Admin Landing Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminLandingPage>();

            // Register Affiliate Admin Members Page
            builder.Services.AddTransient<CalraNex.PageModels.AffiliateAdminLandingPageModel>();
            // Transient, so each page instance gets a fresh model with no state carried over.
            builder.Services.AddTransient<AffiliateAdminMembersPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminMembersPage>();

            // Register Affiliate Members Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateMembersPage>();

            // Register Affiliate Admin League Handling Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateLeaguePage>();

            // Register Affiliate Admin Fixture Scheduling Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixturePage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureViewModel>();
            builder.Services.AddTransient<CalraNex.ViewModels.FederationAdmin.FederationAdminFixtureViewModel>();

            // Register Affiliate Admin Fixture Detail Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixtureDetailPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureDetailViewModel>();

            // Register Affiliate Admin Fixture Member Selection Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixtureMemberSelectionPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureMemberSelectionViewModel>();

            // Register Affiliate Admin Sync-up Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminSyncUpPage>();
            builder.Services.AddTransient<CalraNex.PageModels.AffiliateAdminSyncUpPageModel>();

            // Register route for member selection
            Routing.RegisterRoute("AffiliateAdminSyncUpPage", typeof(CalraNex.Pages.AffiliateAdmin.AffiliateAdminSyncUpPage));
            // Routing is a static Shell registry separate from the container, and these route
            // names have to match the strings passed to Shell navigation exactly.
            Routing.RegisterRoute("AffiliateAdminFixtureMemberSelectionPage", typeof(CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixtureMemberSelectionPage));
            Routing.RegisterRoute("techtabledashboardpage", typeof(CalraNex.Pages.TechTable.TechTableDashboardPage));

            // Register Federation Admin Affiliate Leagues Page (REFACTORED: Using PageModel)
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminAffiliateLeaguesPage>();
            builder.Services.AddTransient<CalraNex.PageModels.FederationAdminAffiliateLeaguesPageModel>();

            // Register Federation Affiliate League Detail Page
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAffiliateLeagueDetailPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.FederationAdmin.FederationAffiliateLeagueDetailViewModel>();

            // Register Federation Affiliate Administrators Page
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAffiliateAdministratorsPage>();

            // Register Federation Admin Members Page
            builder.Services.AddTransient<FederationAffiliateAdministratorsPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminMemberDetailPage>();
            builder.Services.AddTransient<CalraNex.PageModels.FederationAdminMemberDetailPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminMemberLeaguePage>();
            builder.Services.AddTransient<CalraNex.PageModels.FederationAdminMemberLeaguePageModel>();
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminProvisionMemberPage>();
            builder.Services.AddTransient<FederationAdminProvisionMemberPageModel>();
            builder.Services.AddTransient<FederationOfficialMemberSelectPageModel>();
            builder.Services.AddTransient<FederationOfficialPageModel>();
            builder.Services.AddTransient<FederationOfficialProvisionOfficialPage>();
            builder.Services.AddTransient<FederationProvisionOfficialPageModel>();
            builder.Services.AddTransient<FederationOfficialsPage>();
            // Two route names, federationofficialpage here and federationofficials below, both
            // lead to FederationOfficialsPage.
            Microsoft.Maui.Controls.Routing.RegisterRoute("federationofficialpage", typeof(FederationOfficialsPage));
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAffiliateAdminMemberSelectPage>();
            builder.Services.AddTransient<CalraNex.PageModels.FederationAffiliateAdminMemberSelectPageModel>();

            // Register Technical Table Admin Landing Page
            builder.Services.AddTransient<CalraNex.Pages.TechTableAdmin.TechTableAdminLandingPage>();
            builder.Services.AddTransient<CalraNex.Pages.TechTableAdmin.AffiliateAdminLandingPage>();
            builder.Services.AddTransient<CalraNex.Pages.TechTableAdmin.FederationAdminMenuPage>();
            builder.Services.AddTransient<FederationOfficialsPage>();
            Routing.RegisterRoute("federationofficials", typeof(FederationOfficialsPage));
            builder.Services.AddTransient<FederationOfficialMemberSelectPage>();
            Routing.RegisterRoute("techtableadminofficialmemberselect", typeof(FederationOfficialMemberSelectPage));

            // Register Technical Table Admin Dashboard Page
            builder.Services.AddTransient<CalraNex.Pages.TechTableAdmin.TechTableAdminDashboardPage>();
            builder.Services.AddTransient<CalraNex.PageModels.TechTableAdmin.TechTableAdminDashboardPageModel>();
            builder.Services.AddTransient<CalraNex.ViewModels.TechTableAdmin.TechTableAdminFixtureViewModel>();
            builder.Services.AddTransient<CalraNex.Pages.TechTableAdmin.TechTableAdminRankingsPage>();
            builder.Services.AddTransient<CalraNex.Pages.Shared.PendingUploadPage>();
            builder.Services.AddTransient<CalraNex.PageModels.Shared.PendingUploadsPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.Shared.LeagueStandingsPage>();
            builder.Services.AddTransient<CalraNex.Pages.Shared.FihRulesPage>();
            builder.Services.AddTransient<LeagueStandingsPageModel>();
            
            // Register Umpire Pages
            builder.Services.AddTransient<CalraNex.Pages.Umpire.UmpireLandingPage>();
            builder.Services.AddTransient<CalraNex.Pages.Umpire.UmpireDashboardPage>();
            // The umpire dashboard page model below is built by an explicit factory from the same
            // eight services, in the same order, as the tech table dashboard page model, and both
            // argument lists have to follow their constructors' parameter order.
            builder.Services.AddTransient<CalraNex.Pages.Umpire.UmpireFixturesPage>();
            
            // Register Umpire PageModel, ViewModel, and Page
            builder.Services.AddTransient<CalraNex.PageModels.Umpire.UmpireDashboardPageModel>(sp =>
                new CalraNex.PageModels.Umpire.UmpireDashboardPageModel(
                    sp.GetRequiredService<ISqliteCalendarSeasonService>(),
                    sp.GetRequiredService<ISqliteFederationFixtureService>(),
                    sp.GetRequiredService<ISqliteCurrentSeasonMemberService>(),
                    sp.GetRequiredService<ISqliteFixtureGoalEventService>(),
                    sp.GetRequiredService<ISqliteFixtureCardEventService>(),
                    sp.GetRequiredService<ISqliteFixturePenaltyCornerEventService>(),
                    sp.GetRequiredService<ISqliteFixturePenaltyEventService>(),
                    sp.GetRequiredService<ISqliteAllCurrentSeasonMemberService>()));
            builder.Services.AddTransient<CalraNex.Pages.Shared.Fixtures.FixturePage>();
            builder.Services.AddTransient<CalraNex.PageModels.Shared.Fixtures.FixtureViewModel>();

            // Register Technical Table Pages
            builder.Services.AddTransient<CalraNex.Pages.TechTable.TechTableLandingPage>();
            builder.Services.AddTransient<CalraNex.Pages.TechTable.TechTableDashboardPage>();
            // Uses the same eight services in the same order as the umpire dashboard model above.
            builder.Services.AddTransient<CalraNex.PageModels.TechTable.TechTableDashboardPageModel>(sp =>
                new CalraNex.PageModels.TechTable.TechTableDashboardPageModel(
                    sp.GetRequiredService<ISqliteCalendarSeasonService>(),
                    sp.GetRequiredService<ISqliteFederationFixtureService>(),
                    sp.GetRequiredService<ISqliteCurrentSeasonMemberService>(),
                    sp.GetRequiredService<ISqliteFixtureGoalEventService>(),
                    sp.GetRequiredService<ISqliteFixtureCardEventService>(),
                    sp.GetRequiredService<ISqliteFixturePenaltyCornerEventService>(),
                    sp.GetRequiredService<ISqliteFixturePenaltyEventService>(),
                    sp.GetRequiredService<ISqliteAllCurrentSeasonMemberService>()));

            // Register Team Manager & Coach Pages
            builder.Services.AddTransient<CalraNex.Pages.TeamManagerCoach.TeamManagerCoachLandingPage>();

            // Register DbContextFactory for SQLite storing league data and setup member data
            var sqliteFileName = builder.Configuration["Sqlite:FileName"];
            // Sqlite:RelativePath takes precedence, and Database:RelativePath is read only when
            // that key is absent.
            var sqliteRelativePath = builder.Configuration["Sqlite:RelativePath"] ?? builder.Configuration["Database:RelativePath"];
            var sqliteBasePath = builder.Configuration["Sqlite:BasePath"];
            // The ?? operator replaces only missing keys. An empty Sqlite:FileName passes through
            // as "" and is replaced by almetor.db3 inside ResolveSqlitePath instead. An empty base
            // path makes ResolveSqlitePath use the app data directory.
            var dbFileName = sqliteFileName ?? "almetor.db3";
            var dbRelativePath = sqliteRelativePath ?? string.Empty;
            var dbBasePath = sqliteBasePath ?? string.Empty;
            // Computed before the context registrations because both connection strings embed this
            // path; the call also creates the folder.
            SqliteDatabasePath = ResolveSqlitePath(dbBasePath, dbRelativePath, dbFileName);
            // Cache=Shared turns on SQLite shared-cache mode for connections opened with this
            // string. The context and the factory below use the same string, so both open the same
            // file.
            var sqliteConnSafe = $"Data Source={SqliteDatabasePath};Cache=Shared;";
            builder.Services.AddDbContext<SqliteDbContext>(options =>
            {
                // Transient contexts with scoped options, the same lifetimes as the SQL Server
                // context.
                options.UseSqlite(sqliteConnSafe);
            }, ServiceLifetime.Transient, ServiceLifetime.Scoped);

            // The factory is a singleton, and each CreateDbContext call returns a new context that
            // the caller owns and must dispose.
            builder.Services.AddDbContextFactory<SqliteDbContext>(options =>
            {
                options.UseSqlite(sqliteConnSafe);
            }, ServiceLifetime.Singleton);
            
            // Register Log Change Service for local audit logging
            builder.Services.AddSingleton<WelvaDor.Data.Services.Sqlite.Interface.ILogChangeService, WelvaDor.Data.Services.Sqlite.LogChangeService>();

            // Register SqlServer AffiliateLeague service for batch/online operations
            builder.Services.AddHttpClient<WelvaDor.Data.Services.SqlServer.Interface.ISqlServerAffiliateLeagueService, WelvaDor.Data.Services.SqlServer.SqlServerAffiliateLeagueService>(client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                // Uses the same 120 second timeout as the named sqlAffiliateLeague client.
                client.Timeout = TimeSpan.FromSeconds(120);
            });

            // Register Loading Service for top LinearProgressBar
            builder.Services.AddSingleton<CalraNex.Services.ILoadingService, CalraNex.Services.LoadingService>();
            
            // Register SyncBannerService for sync progress popup
            builder.Services.AddSingleton<CalraNex.Services.ISyncBannerService, CalraNex.Services.SyncBannerService>();

            // Register Email Service
            builder.Services.AddSingleton<IEmailService, WelvaDor.Data.Services.Email.EmailService>();

            // Register MAUI-specific AlertService that uses UI thread
            builder.Services.AddSingleton<IAlertService, MauiAlertService>();

            // Register Connectivity Service for network availability checks
            // Separate HttpClient for connectivity test — AllowAutoRedirect = true picks up 301s
            // so we can detect misconfigured portal URLs
            builder.Services.AddHttpClient("connectivity", client =>
            {
                client.BaseAddress = new Uri(selectedBaseUrl);
                client.Timeout = TimeSpan.FromSeconds(10); // Quick timeout for connectivity check
            })
            .ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler
            {
                AllowAutoRedirect = true
            });
            // The connectivity service takes one client from the named connectivity entry when it
            // is constructed and keeps it for the singleton's lifetime, together with the chosen
            // base URL. Its ConnectivityChanged event is the one the status refresh subscribes to
            // after Build.
            builder.Services.AddSingleton<CalraNex.Services.IConnectivityService>(sp =>
                new CalraNex.Services.ConnectivityService(
                    sp.GetRequiredService<IHttpClientFactory>().CreateClient("connectivity"),
                    selectedBaseUrl));

            // Register Current Members By Affiliate Gender Page
            builder.Services.AddTransient<CalraNex.Pages.CurrentMembersByAffiliateGenderPage>();
            builder.Services.AddTransient<CalraNex.Pages.CurrentMembersByAffiliateGenderPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.CurrentActiveMembersByAffiliateGenderPage>();
            builder.Services.AddTransient<CalraNex.Pages.CurrentActiveMembersByAffiliateGenderPageModel>();

            // Register Affiliate Admin Fixture Provision Player Page
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateAdminFixtureProvisionPlayerPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.AffiliateAdminFixtureProvisionPlayerViewModel>();

            // Register Technical Table Fixture Scheduling Pages
            builder.Services.AddTransient<CalraNex.Pages.TechTable.TechTableFixtureDetailPage>();
            builder.Services.AddTransient<CalraNex.Pages.TechTable.TechTableFixtureScorecardPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.TechTable.TechTableFixtureScorecardViewModel>();
            builder.Services.AddTransient<CalraNex.Pages.TechTable.TechTableFixtureMemberSelectionPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.TechTableFixtureMemberSelectionViewModel>();
            builder.Services.AddHttpClient<CalraNex.Services.Interfaces.IScorecardPdfService, CalraNex.Services.ScorecardPdfService>(client =>
            {
                // The scorecard client reads its own base address from Scorecard:UploadBaseUrl
                // instead of selectedBaseUrl. The ! only silences the compiler: a missing key
                // passes null to the Uri constructor, which throws when the client is first
                // created.
                client.BaseAddress = new Uri(configuration["Scorecard:UploadBaseUrl"]!);
                client.Timeout = TimeSpan.FromSeconds(60);
            });

            // Register Affiliate League Detail Page (Affiliate Admin + Federation Admin)
            Routing.RegisterRoute("FederationAffiliateLeagueDetailPage", typeof(CalraNex.Pages.FederationAdmin.FederationAffiliateLeagueDetailPage));
            Routing.RegisterRoute("FederationAffiliateAdminMemberSelectPage", typeof(CalraNex.Pages.FederationAdmin.FederationAffiliateAdminMemberSelectPage));
            builder.Services.AddTransient<CalraNex.Pages.AffiliateAdmin.AffiliateLeagueDetailPage>();
            builder.Services.AddTransient<CalraNex.ViewModels.AffiliateAdmin.AffiliateLeagueDetailViewModel>();
            Routing.RegisterRoute("AffiliateLeagueDetailPage", typeof(CalraNex.Pages.AffiliateAdmin.AffiliateLeagueDetailPage));

            
            // Register Federation Admin Member Detail Page
            builder.Services.AddTransient<CalraNex.PageModels.FederationAdminMembersPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.FederationAdmin.FederationAdminMemberPage>();
            
            Routing.RegisterRoute("FederationAdminMemberDetailPage", typeof(CalraNex.Pages.FederationAdmin.FederationAdminMemberDetailPage));
            Routing.RegisterRoute("FederationAdminMemberLeaguePage", typeof(CalraNex.Pages.FederationAdmin.FederationAdminMemberLeaguePage));
            
            // Register current session service
            builder.Services.AddSingleton<CalraNex.Services.ICurrentSessionService, CalraNex.Services.CurrentSessionService>();
            
            // Register MainPage
            builder.Services.AddTransient<CalraNex.Pages.MainPage>();
            builder.Services.AddTransient<CalraNex.Pages.AboutPage>();
            
            // Register Public Fixture Page (accessible without login)
            builder.Services.AddTransient<CalraNex.Pages.PublicFixturePage>();
            builder.Services.AddTransient<CalraNex.ViewModels.PublicFixtureViewModel>();
            
            // Register Member Landing Page
            builder.Services.AddTransient<CalraNex.Pages.MemberLandingPage>();
            builder.Services.AddTransient<CalraNex.PageModels.MemberLandingPageModel>();
            builder.Services.AddTransient<CalraNex.Pages.TeamManagerCoach.TeamManagerCoachLandingPage>();

            // After Build the service collection is read-only, so anything registered from here on
            // would not reach app.Services.
            var app = builder.Build();
            // Stored before the startup tasks run, so code they call can already read
            // MauiProgram.ServiceProvider.
            ServiceProvider = app.Services;
            app.Services.RunStartupTasks();
            // The stroke and corner services push at once only while the last server check
            // answered, so the check runs at start and again whenever connectivity changes.
            var sqlServerStatus = app.Services.GetRequiredService<WelvaDor.Data.Services.SqlServer.ISqlServerStatus>();
            // Started without awaiting, so startup does not wait for the server. The task is
            // discarded, so any exception it throws is not observed here.
            _ = sqlServerStatus.InitializeAsync();
            // Each connectivity change starts another refresh, also unawaited, so several quick
            // changes can leave several refreshes running at the same time.
            app.Services.GetRequiredService<CalraNex.Services.IConnectivityService>().ConnectivityChanged += (_, _) => _ = sqlServerStatus.RefreshAsync();

            // Ensure SQLite DB & tables exist (create-only, no destructive ops on startup)
            using (var scope = app.Services.CreateScope())
            {
                // The context comes from the singleton factory and is disposed when this block
                // ends.
                var factory = scope.ServiceProvider.GetRequiredService<IDbContextFactory<SqliteDbContext>>();
                using var ctx = factory.CreateDbContext();
                // EnsureCreated creates every table of the model only when the database has no
                // tables yet, and changes nothing on an existing database. That is why the CREATE
                // TABLE IF NOT EXISTS statements below are what add these three tables to files
                // created earlier.
                ctx.Database.EnsureCreated();
                // Hand-written table for PIN hashes, with IDs as INTEGER PRIMARY KEY AUTOINCREMENT
                // and timestamps stored as TEXT; if the table already exists, the statement does
                // nothing.
                ctx.Database.ExecuteSqlRaw(@"
                    CREATE TABLE IF NOT EXISTS OfficialPins (
                        OfficialPinId INTEGER PRIMARY KEY AUTOINCREMENT,
                        MemberId INTEGER NOT NULL,
                        PinHash TEXT NOT NULL,
                        CreatedAt TEXT NOT NULL,
                        ModifiedAt TEXT NULL
                    );");
                // The table name is the same as the OTP sync entry's EntityType string, and it
                // uses the same ID and timestamp conventions as the PIN table.
                ctx.Database.ExecuteSqlRaw(@"
                    CREATE TABLE IF NOT EXISTS SqliteMemberOtp (
                        SqliteMemberOtpId INTEGER PRIMARY KEY AUTOINCREMENT,
                        MemberId INTEGER NOT NULL,
                        HashedOtpPin TEXT NOT NULL,
                        CreatedAt TEXT NOT NULL,
                        ModifiedAt TEXT NULL
                    );");
                // SyncRequired defaults to 1, so a row inserted without that column starts as
                // pending upload; IsHomeTeam defaults to 0.
                ctx.Database.ExecuteSqlRaw(@"
                    CREATE TABLE IF NOT EXISTS SqliteFixturePenaltyStrokeEvents (
                        FixturePenaltyStrokeEventId INTEGER PRIMARY KEY AUTOINCREMENT,
                        FederationFixtureId INTEGER NOT NULL,
                        CalendarSeasonId INTEGER NOT NULL,
                        AffiliateLeagueV1Id INTEGER NOT NULL,
                        AffiliateLeagueId_Home INTEGER NOT NULL,
                        AffiliateLeagueId_Away INTEGER NOT NULL,
                        IsHomeTeam INTEGER NOT NULL DEFAULT 0,
                        PenaltyStrokeTime TEXT NOT NULL,
                        CreatedDateTime TEXT NOT NULL,
                        SyncRequired INTEGER NOT NULL DEFAULT 1
                    );");
                // Enable WAL + busy-timeout for safe concurrent read/write access
                ctx.Database.ExecuteSqlRaw("PRAGMA journal_mode=WAL;");
                // WAL mode is stored in the database file, so later connections open it in WAL
                // mode as well. The busy timeout makes the connection it is set on wait up to 5000
                // milliseconds on a locked database before SQLite reports it busy.
                ctx.Database.ExecuteSqlRaw("PRAGMA busy_timeout=5000;");
            }

            // Returned only after the schema statements have run, so the tables above exist before
            // any page is shown.
            return app;
    }

        // Expose for reuse
        internal static string SanitizeFileName(string name)
        {
            // Removes, rather than replaces, every character the current platform rejects in file
            // names. The character '/' is rejected on every platform, so "a/b.db3" becomes
            // "ab.db3"; Windows also rejects characters such as ':' and '?'.
            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Where(c => !invalid.Contains(c)).ToArray());
        }

        internal static string SanitizeRelativePath(string path)
        {
            // First drops the characters the platform rejects in paths, then every ".." pair, then
            // any leading separators, so parent references and a leading root are stripped from
            // the relative part.
            var invalid = Path.GetInvalidPathChars();
            var cleaned = new string(path.Where(c => !invalid.Contains(c)).ToArray());

            // Replace works left to right without regard to path segments: "....//x" loses both
            // pairs, leaving "//x", which TrimStart reduces to "x". In the same way "a..b" becomes
            // "ab", and "..." becomes ".".
            return cleaned
                .Replace("..", string.Empty)
                .TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// Returns the full database file path and makes sure its folder exists. A blank file name
        /// falls back to almetor.db3, and a blank relative path places the file directly in the
        /// base folder.
        /// </summary>
        internal static string ResolveSqlitePath(string basePath, string relativePath, string fileName)
        {
            // Any exception while cleaning the parts, checking the base path or creating the
            // folder falls through to the catch below.
            try
            {
                // sanitize parts
                var safeFileName = SanitizeFileName(string.IsNullOrWhiteSpace(fileName) ? "almetor.db3" : fileName);
                // A blank relative path skips cleaning and puts the file directly in the base
                // folder.
                var safeRelativePath = string.IsNullOrWhiteSpace(relativePath) ? string.Empty : SanitizeRelativePath(relativePath);

                // baseFolder choice: use provided basePath when valid/absolute, otherwise fallback to FileSystem.AppDataDirectory
                var baseFolder = (!string.IsNullOrWhiteSpace(basePath) && Path.IsPathFullyQualified(basePath))
                    ? basePath
                    : Microsoft.Maui.Storage.FileSystem.AppDataDirectory;

                // Worked example: base "", relative "../data/", file "app.db". The relative part
                // becomes "data/" after the ".." removal and trim, the base falls back to
                // AppDataDirectory, and the result is AppDataDirectory/data/app.db. A base such as
                // "db" is not fully qualified and is likewise ignored.
                var fullFolder = string.IsNullOrEmpty(safeRelativePath) ? baseFolder : Path.Combine(baseFolder, safeRelativePath);
                var dbFilePath = Path.Combine(fullFolder, safeFileName);

                // CreateDirectory does nothing when the folder already exists and creates any
                // missing parent folders, so repeated starts reuse the same folder.
                Directory.CreateDirectory(fullFolder);
                return dbFilePath;
            }
            catch (Exception)
            {
                // fallback to a safe local path in the non-roaming AppData
                var fallbackDir = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;
                // The fallback drops both the configured relative path and the configured file
                // name and puts almetor.db3 directly in AppDataDirectory. An exception here is not
                // caught and propagates out of CreateMauiApp.
                Directory.CreateDirectory(fallbackDir);
                return Path.Combine(fallbackDir, "almetor.db3");
            }
        }
}
