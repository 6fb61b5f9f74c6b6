/*
 * Defines the EF Core context for the app's local SQLite store, which holds copies of federation,
 * season, fixture, member and role data along with sync bookkeeping tables. OnModelCreating gives
 * each entity its key, table name and any unique indexes, and stores two fixture event times as
 * "hh:mm" text. Row versions are written by the app rather than the database. The model marks them
 * as never store-generated, and SaveChangesAsync gives every modified row a fresh random version
 * before EF compares the old one. InitializeDatabase builds the on-device path for the database
 * file under local application data.
 */
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using Microsoft.EntityFrameworkCore;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace WelvaDor.Data.Context
{
    /// <summary>
    /// Has no OnConfiguring, so the provider and connection must arrive through the options passed
    /// to the constructor.
    /// </summary>
    public class SqliteDbContext : Microsoft.EntityFrameworkCore.DbContext
    {
        /// <summary>
        /// Callers or dependency injection supply options with the SQLite provider already
        /// configured; this context adds no settings of its own.
        /// </summary>
        public SqliteDbContext(DbContextOptions<SqliteDbContext> options)
            : base(options) { }
        /// <summary>
        /// Each set maps to the table named by ToTable in OnModelCreating; where no ToTable is
        /// given, EF uses the property name here as the table name.
        /// </summary>
        public DbSet<SqliteFederationFixtureChakka> SqliteFederationFixtureChakkas { get; set; }
        public DbSet<SyncSqliteFromSqlServerError> SyncSqliteFromSqlServerErrors { get; set; }
        public DbSet<SqliteCurrentSeasonMember> SqliteCurrentSeasonMembers { get; set; }
        public DbSet<SqliteAllCurrentSeasonMember> SqliteAllCurrentSeasonMembers { get; set; }
        public DbSet<SqliteAssociationFederationAffiliate> SqliteAssociationFederationAffiliates { get; set; }
        public DbSet<SqliteCalendarSeasonAffiliateAdmin> SqliteCalendarSeasonAffiliateAdmins { get; set; }
        public DbSet<SqliteAppChangesApplied> SqliteAppChangesApplied { get; set; }
        public DbSet<SqliteDatabaseUpdate> SqliteDatabaseUpdates { get; set; }
        public DbSet<SqliteRoleMenuGroupLink> SqliteRoleMenuGroupLinks { get; set; }
        public DbSet<SqliteCalendarSeason> SqliteCalendarSeasons { get; set; }
        public DbSet<SqliteAffiliateAdmin> SqliteAffiliateAdmins { get; set; }
        public DbSet<SqliteAffiliateLeague> SqliteAffiliateLeagues { get; set; }
        public DbSet<SqliteAffiliateLeagueMember> SqliteAffiliateLeagueMembers { get; set; }
        public DbSet<SqliteAspNetUser> SqliteAspNetUsers { get; set; }
        public DbSet<SqliteAffiliateAdminMember> SqliteAffiliateAdminMembers { get; set; }
        public DbSet<SqliteMemberRole> SqliteMemberRoles { get; set; }
        public DbSet<SqliteRole> SqliteRoles { get; set; }
        public DbSet<SqliteFederationBroadcast> SqliteFederationBroadcasts { get; set; }
        public DbSet<SqliteLeague> SqliteLeagues { get; set; }
        public DbSet<SqliteMemberAchievement> SqliteMemberAchievements { get; set; }
        public DbSet<SqliteEntityUpdate> SqliteEntityUpdates { get; set; }
        public DbSet<SqliteCurrentCalendarSeasonFixture> SqliteCurrentCalendarSeasonFixtures { get; set; }
        public DbSet<SqliteFederationVenue> SqliteFederationVenues { get; set; }
        public DbSet<SqliteFederationFixture> SqliteFederationFixtures { get; set; }
        public DbSet<SqliteFixtureMember> SqliteFixtureMembers { get; set; }
        public DbSet<SqliteFederationOfficial> SqliteFederationOfficials { get; set; }
        public DbSet<SqliteFixtureGoalEvent> SqliteFixtureGoalEvents { get; set; }
        public DbSet<SqliteFixturePenaltyEvent> SqliteFixturePenaltyEvents { get; set; }
        public DbSet<SqliteFixturePenaltyCornerEvent> SqliteFixturePenaltyCornerEvents { get; set; }
        public DbSet<SqliteFixtureCardEvent> SqliteFixtureCardEvents { get; set; }
        public DbSet<SqliteGoalType> SqliteGoalTypes { get; set; }
        public DbSet<SqliteCardOffence> SqliteCardOffences { get; set; }
        public DbSet<SqliteFeatureflag> SqliteFeatureflags { get; set; }
        public DbSet<SqliteMemberOtp> SqliteMemberOtps { get; set; }
        public DbSet<SqliteFixturePenaltyStrokeEvent> SqliteFixturePenaltyStrokeEvents { get; set; }
        public DbSet<SqliteLeagueStandings> SqliteLeagueStandings { get; set; }
        public DbSet<OfficialPin> OfficialPins { get; set; }
        public DbSet<LocalRemoteDatabaseLoaded> LocalRemoteDatabaseLoaded { get; set; }
        public DbSet<SqliteAffiliateMember> SqliteAffiliateMembers { get; set; }
        public DbSet<SqliteAssociation> SqliteAssociations { get; set; }
        public DbSet<SqliteAssociationFederation> SqliteAssociationFederations { get; set; }
        public DbSet<SqliteCalendarSeasonAffiliateMember> SqliteCalendarSeasonAffiliateMembers { get; set; }
        public DbSet<SqliteCalendarSeasonFixture> SqliteCalendarSeasonFixtures { get; set; }
        public DbSet<SqliteCalendarSeasonFixtureMember> SqliteCalendarSeasonFixtureMembers { get; set; }
        public DbSet<SqliteCalendarSeasonFixtureMemberHome> SqliteCalendarSeasonFixtureMembersHome { get; set; }
        public DbSet<SqliteCalendarSeasonFixtureMemberAway> SqliteCalendarSeasonFixtureMembersAway { get; set; }
        public DbSet<SqliteMemberMovement> SqliteMemberMovements { get; set; }

        /// <summary>
        /// The value conversions come first, and each entity block after them sets the key EF uses
        /// to track rows, so two instances with the same key value cannot be attached to one
        /// context.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Store as "HH:mm" string
            modelBuilder.Entity<SqliteFixtureGoalEvent>()
                      .Property(e => e.GoalTime)
                      .HasConversion(
                          v => v.HasValue ? v.Value.ToString(@"hh\:mm") : null,
                          v => string.IsNullOrEmpty(v) ? (TimeSpan?)null : TimeSpan.Parse(v));

            // Store as "HH:mm" string
            modelBuilder.Entity<SqliteFixturePenaltyCornerEvent>()
                      .Property(e => e.PenaltyCornerTime)
                      .HasConversion(
                          v => v.HasValue ? v.Value.ToString(@"hh\:mm") : null,
                          v => string.IsNullOrEmpty(v) ? (TimeSpan?)null : TimeSpan.Parse(v));
            modelBuilder.Entity<SqliteLeague>(entity =>
            {
                entity.HasKey(e => e.LeagueId);
                entity.ToTable("SqliteLeagues");
            });

            // Keyed by AffiliateLeagueV1Id, the same key as SqliteAffiliateLeague, so the table
            // holds at most one standings row per affiliate league.
            modelBuilder.Entity<SqliteLeagueStandings>(entity =>
            {
                entity.HasKey(e => e.AffiliateLeagueV1Id);
                entity.ToTable("SqliteLeagueStandings");
            });

            modelBuilder.Entity<SqliteFederationFixtureChakka>(entity =>
            {
                entity.HasKey(e => e.SqliteFederationFixtureChakkaId);
                entity.ToTable("SqliteFederationFixtureChakkas");
                // Allows at most one chakka row per federation fixture; saving a second row with
                // the same FederationFixtureId fails with a DbUpdateException from the unique
                // constraint.
                entity.HasIndex(e => e.FederationFixtureId).IsUnique();

            });

            modelBuilder.Entity<SqliteFederationOfficial>(entity =>
            {
                entity.HasKey(e => e.FederationOfficialId);
                // With ValueGeneratedOnAdd, EF leaves the key to the store on insert when it holds
                // the CLR default, then reads the generated value back into the entity.
                entity.Property(e => e.FederationOfficialId).ValueGeneratedOnAdd();
                entity.ToTable("SqliteFederationOfficials");
            });

            modelBuilder.Entity<SqliteCardOffence>(entity =>
            {
                entity.HasKey(e => e.CardOffenceId);
                entity.ToTable("SqliteCardOffences");
            });

            modelBuilder.Entity<SqliteFeatureflag>(entity =>
            {
                entity.HasKey(e => e.FeatureflagId);
                entity.ToTable("SqliteFeatureflags");
            });

            modelBuilder.Entity<SqliteFixtureMember>(entity =>
            {
                entity.HasKey(e => e.FixtureMemberId);
                entity.ToTable("SqliteFixtureMembers");
            });

            modelBuilder.Entity<SqliteGoalType>(entity =>
            {
                entity.HasKey(e => e.GoalTypeId);
                entity.ToTable("SqliteGoalTypes");
            });

            modelBuilder.Entity<SqliteFederationFixture>(entity =>
            {
                entity.HasKey(e => e.FederationFixtureId);
                entity.ToTable("SqliteFederationFixtures");
            });

            modelBuilder.Entity<SqliteFixtureMember>(entity =>
            {
                entity.HasKey(e => e.FixtureMemberId);
                entity.ToTable("SqliteFixtureMembers");
            });

            modelBuilder.Entity<SqliteFederationVenue>(entity =>
            {
                entity.HasKey(e => e.FederationVenueId);
                entity.ToTable("SqliteFederationVenues");
            });

            modelBuilder.Entity<SqliteCurrentCalendarSeasonFixture>(entity =>
            {
                entity.HasKey(e => e.CalendarSeasonFixtureId);
                entity.ToTable("SqliteCurrentCalendarSeasonFixtures");
            });

            // The key is store-generated like SqliteFederationOfficial's, so new update records
            // need no id from the caller.
            modelBuilder.Entity<SqliteEntityUpdate>(entity =>
            {
                entity.HasKey(e => e.SqliteEntityUpdateId);
                entity.Property(e => e.SqliteEntityUpdateId).ValueGeneratedOnAdd();
                entity.ToTable("SqliteEntityUpdates");
            });

            modelBuilder.Entity<SqliteMemberAchievement>(entity =>
            {
                entity.HasKey(e => e.MemberAchievementId);
                entity.ToTable("SqliteMemberAchievements");
            });

            modelBuilder.Entity<SqliteFederationBroadcast>(entity =>
            {
                entity.HasKey(e => e.SqliteFederationBroadcastId);
                entity.ToTable("SqliteFederationBroadcasts");
            });


            modelBuilder.Entity<SqliteAffiliateLeague>(entity =>
            {
                entity.HasKey(e => e.AffiliateLeagueV1Id);
                entity.ToTable("SqliteAffiliateLeagues");
            });

            // The key alone does not stop duplicates, so the composite unique index enforces that
            // a member appears only once in a given league for a given calendar season.
            modelBuilder.Entity<SqliteAffiliateLeagueMember>(entity =>
            {
                entity.HasKey(e => e.AffiliateLeagueMemberV1Id);
                entity.HasIndex(e => new { e.AffiliateMemberV1Id, e.AffiliateLeagueV1Id, e.CalendarSeasonId })
                                                   .IsUnique();
                entity.ToTable("SqliteAffiliateLeagueMembers");
            });

            modelBuilder.Entity<SqliteDatabaseUpdate>(entity =>
            {
                entity.HasKey(e => e.SqlServerDatabaseUpdatedId);
                entity.ToTable("SqliteDatabaseUpdates");
            });

            modelBuilder.Entity<SyncSqliteFromSqlServerError>(entity =>
            {
                entity.HasKey(e => (e.Id));
                entity.ToTable("SyncSqliteFromSqlServerError");
            });

            // Keyed by MemberId, so the table holds at most one row per member;
            // SqliteAllCurrentSeasonMember below follows the same rule.
            modelBuilder.Entity<SqliteCurrentSeasonMember>(entity =>
            {
                entity.HasKey(e => (e.MemberId));
                entity.ToTable("SqliteCurrentSeasonMembers");
            });

            modelBuilder.Entity<SqliteAllCurrentSeasonMember>(entity =>
            {
                entity.HasKey(e => (e.MemberId));
                entity.ToTable("SqliteAllCurrentSeasonMembers");
            });

            modelBuilder.Entity<SqliteCalendarSeason>(entity =>
            {
                entity.HasKey(e => (e.CalendarSeasonId));
                entity.ToTable("SqliteCalendarSeasons");
            });

            modelBuilder.Entity<SqliteRole>(entity =>
            {
                entity.HasKey(e => e.RoleId);
                entity.ToTable("SqliteRoles");
            });

            modelBuilder.Entity<SqliteAffiliateAdmin>(entity =>
            {
                entity.HasKey(e => e.AffiliateAdminId);
                entity.ToTable("SqliteAffiliateAdmins");
            });

            // The surrogate key is store-generated, while the unique index on MemberId and RoleId
            // allows each role only once per member. Re-adding a pair must therefore update the
            // existing row, for example by toggling IsDelete, rather than insert a new one.
            modelBuilder.Entity<SqliteMemberRole>(entity =>
            {
                entity.HasKey(e => e.SqliteMemberRoleId);
                entity.Property(e => e.SqliteMemberRoleId).ValueGeneratedOnAdd();

                entity.HasIndex(e => new { e.MemberId, e.RoleId }).IsUnique();
                entity.ToTable("SqliteMemberRoles");
                // Set default value for IsDelete in model
                entity.Property(e => e.IsDelete).HasDefaultValue(false);
            });

            modelBuilder.Entity<SqliteAffiliateAdminMember>(entity =>
            {
                entity.HasKey(e => e.AffiliateAdminMemberMemberId);
                entity.ToTable("SqliteAffiliateAdminMembers");
            });

            modelBuilder.Entity<SqliteAssociationFederationAffiliate>(entity =>
            {
                entity.HasKey(e => e.AssociationFederationAffiliateId);
                entity.ToTable("SqliteAssociationFederationAffiliates");
            });

            // The only entity here given a RowVersion concurrency token. Updates to it go through
            // the random-version logic in SaveChangesAsync and the ValueGenerated override at the
            // end of OnModelCreating.
            modelBuilder.Entity<SqliteCalendarSeasonAffiliateAdmin>(entity =>
            {
                entity.HasKey(e => e.AffiliateAdminId);
                entity.Property(e => e.AffiliateAdminId).ValueGeneratedOnAdd();
                entity.ToTable("SqliteCalendarSeasonAffiliateAdmins");

                // Mark RowVersion as a concurrency token
                entity.Property(e => e.RowVersion)
                      .IsRowVersion()
                      .IsConcurrencyToken();
            });

            // Entities the services reach through Set<T>(). The raw-SQL table names the services
            // create (Associations, CalendarSeasonFixtures, ...) are kept.
            modelBuilder.Entity<OfficialPin>(entity => entity.HasKey(e => e.OfficialPinId));
            modelBuilder.Entity<LocalRemoteDatabaseLoaded>(entity => entity.HasKey(e => e.LocalRemoteDatabaseLoadedId));
            modelBuilder.Entity<SqliteAffiliateMember>(entity =>
            {
                // Keyed on AssociationFederationAffiliateId, so only one row per affiliate id can
                // be tracked or stored.
                entity.HasKey(e => e.AssociationFederationAffiliateId);
                entity.ToTable("SqliteAffiliateMembers");
            });
            modelBuilder.Entity<SqliteAssociation>(entity =>
            {
                entity.HasKey(e => e.AssociationId);
                entity.ToTable("Associations");
            });
            modelBuilder.Entity<SqliteAssociationFederation>(entity =>
            {
                entity.HasKey(e => e.AssociationFederationId);
                entity.ToTable("AssociationFederations");
            });
            // With no ToTable call, these rows map to "SqliteCalendarSeasonAffiliateMembers", the
            // name of their DbSet property.
            modelBuilder.Entity<SqliteCalendarSeasonAffiliateMember>(entity => entity.HasKey(e => e.CalendarSeasonAffiliateMemberId));
            modelBuilder.Entity<SqliteCalendarSeasonFixture>(entity =>
            {
                entity.HasKey(e => e.CalendarSeasonFixtureId);
                entity.ToTable("CalendarSeasonFixtures");
            });
            modelBuilder.Entity<SqliteCalendarSeasonFixtureMember>(entity =>
            {
                entity.HasKey(e => e.CalendarSeasonFixtureMemberId);
                entity.ToTable("CalendarSeasonFixtureMembers");
            });
            // With no ToTable call, these rows map to "SqliteCalendarSeasonFixtureMembersHome",
            // taken from the DbSet property name.
            modelBuilder.Entity<SqliteCalendarSeasonFixtureMemberHome>(entity => entity.HasKey(e => e.CalendarSeasonFixtureMemberId));
            modelBuilder.Entity<SqliteMemberMovement>(entity =>
            {
                entity.HasKey(e => e.MemberMovementId);
                entity.ToTable("SqliteMemberMovements");
            });

            modelBuilder.Entity<SqliteAppChangesApplied>(entity =>
            {
                entity.HasKey(e => e.AppChangesAppliedId);
                entity.ToTable("SqliteAppChangesApplied");
            });
            // Adds key configuration to the same entity whose GoalTime conversion was set above;
            // both calls configure one entity type, so their settings combine.
            modelBuilder.Entity<SqliteFixtureGoalEvent>(entity =>

            {
                entity.HasKey(e => e.FixtureGoalEventId);

                entity.Property(e => e.FixtureGoalEventId)
                    .ValueGeneratedOnAdd();
                entity.ToTable("SqliteFixtureGoalEvents");
            });

            modelBuilder.Entity<SqliteFixtureCardEvent>(entity =>
            {
                entity.HasKey(e => e.FixtureCardEventId);

                entity.Property(e => e.FixtureCardEventId)
                    .ValueGeneratedOnAdd();
                entity.ToTable("SqliteFixtureCardEvents");
            });

            // SQLite makes no row versions: the app writes them (SyncSqliteFromSqlServerAsync on insert,
            // SaveChangesAsync on update), so EF must send them rather than wait for the store to.
            foreach (var rowVersion in modelBuilder.Model.GetEntityTypes().Select(t => t.FindProperty("RowVersion")).Where(p => p?.IsConcurrencyToken == true))
                rowVersion!.ValueGenerated = Microsoft.EntityFrameworkCore.Metadata.ValueGenerated.Never;
        }


        /// <summary>
        /// Only rows in the Modified state get a new version. Added rows keep whatever RowVersion
        /// the caller set, and deleted or unchanged rows are left alone.
        /// </summary>
        public override async Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
        {
            foreach (var entry in ChangeTracker.Entries())
            {
                if (entry.State == EntityState.Modified)
                {
                    // Update RowVersion if it exists
                    var rowVersionProperty = entry.Properties.FirstOrDefault(p => p.Metadata.Name == "RowVersion" && p.Metadata.ClrType == typeof(byte[]));
                    if (rowVersionProperty != null)
                    {
                        // Generate a new random row version
                        byte[] newRowVersion = new byte[8];
                        Random.Shared.NextBytes(newRowVersion);
                        // Only the current value changes; the original stays as loaded. EF
                        // therefore sends an UPDATE that filters on the old version and writes the
                        // new one. If another context changed the row first, no row matches and
                        // SaveChangesAsync throws DbUpdateConcurrencyException.
                        rowVersionProperty.CurrentValue = newRowVersion;
                    }
                }
            }

            // Runs after every modified entry has its new version, so the whole batch is written
            // in one base save.
            return await base.SaveChangesAsync(cancellationToken);
        }

        /// <summary>
        /// Static and independent of any context instance. It resolves the folder and file name for
        /// the local database.
        /// </summary>
        public static void InitializeDatabase()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"data");
            // CreateDirectory does nothing when the folder already exists, so the call is safe on
            // every start. SQLite can create a missing database file but not its parent folder.
            Directory.CreateDirectory(folder);

            string dbPath = Path.Combine(folder, "chakkaSqlite.db3");
            // "Data Source" is the connection-string keyword the SQLite ADO.NET provider reads as
            // the database file path.
            var connectionString = $"Data Source={dbPath}";
        }
    }
}
