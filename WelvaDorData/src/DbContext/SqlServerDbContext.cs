/*
 * Maps ASP.NET Identity tables and several custom SQL Server tables and views onto Entity
 * Framework Core entity sets. OnModelCreating names the table or view behind each entity and sets
 * its key. Entities declared keyless here can be queried but not tracked for insert, update or
 * delete. AspNetRoles and FixturePenaltyStrokeEvents get no explicit setup, so their table names
 * and keys come from EF conventions or attributes on the model classes.
 */
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Auth;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using Microsoft.EntityFrameworkCore;

namespace WelvaDor.Data.DbContext
{
    public class SqlServerDbContext : Microsoft.EntityFrameworkCore.DbContext
    {
        // -------- IDENTITY TABLES --------
        public DbSet<AspNetUser> AspNetUsers { get; set; }
        public DbSet<AspNetUserRole> AspNetUserRoles { get; set; }
        public DbSet<AspNetRole> AspNetRoles { get; set; }

        // -------- CUSTOM SQL SERVER TABLES --------
        public DbSet<SqlServerCalendarSeasonAffiliateAdmin> SqlServerAffiliateAdmins { get; set; }
        public DbSet<SqlServerAffiliateMember> SqlServerAffiliateMembers { get; set; }
        public DbSet<SqlServerLeague> SqlServerLeagues { get; set; }
        public DbSet<SqlServerSyncffiliateAdminMemberRolesToAspnetUserRole> SqlServerSyncffiliateAdminMemberRolesToAspnetUserRoles { get; set; }
        public DbSet<SqlServerLocalToRemoteDatabaseLoad> SqlServerLocalToRemoteDatabaseLoads { get; set; }
        public DbSet<SqlServerGoalType> SqlServerGoalTypes { get; set; }
        public DbSet<SqlServerAspNetUserView> SqlServerAspNetUsers { get; set; }
        public DbSet<SqlServerFixturePenaltyStrokeEvent> FixturePenaltyStrokeEvents { get; set; }

        public SqlServerDbContext(DbContextOptions<SqlServerDbContext> options)
            : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // The base call runs first, so the explicit configuration below overrides anything it
            // sets.
            base.OnModelCreating(modelBuilder);




            // Table + keys
            modelBuilder.Entity<SqlServerCalendarSeasonAffiliateAdmin>()
            .ToTable("vwAffiliateAdmins", schema: "dbo");


            modelBuilder.Entity<SqlServerAffiliateMember>(entity =>
            {
                // A keyless view entity is read-only to the change tracker, so SaveChanges cannot
                // write rows through it.
                entity.HasNoKey();
                entity.ToView("vwAffiliateMembers", schema: "dbo");
            });


            modelBuilder.Entity<SqlServerLeague>(entity =>
            {
                entity.ToTable("Leagues");
                // A single-property key written as an anonymous type, the same as HasKey(ur =>
                // ur.LeagueId).
                entity.HasKey(ur => new { ur.LeagueId });
            });


            modelBuilder.Entity<SqlServerSyncffiliateAdminMemberRolesToAspnetUserRole>(entity =>
            {
                entity.ToTable("SqlServerSyncffiliateAdminMemberRolesToAspnetUserRoles");

                entity.HasKey(ur => new { ur.SqlServerSyncffiliateAdminMemberRolesToAspnetUserRoleId });
            });

            // Neither column is unique alone, so each row is identified by the user and role pair
            // together, and a pair can appear only once.
            modelBuilder.Entity<AspNetUserRole>(entity =>
            {
                entity.ToTable("AspNetUserRoles");

                // The 2-column composite key
                entity.HasKey(ur => new { ur.UserId, ur.RoleId });
            });

            modelBuilder.Entity<SqlServerLocalToRemoteDatabaseLoad>(entity =>
            {
                entity.ToTable("SqlServerLocalToRemoteDatabaseLoads");

                entity.HasKey(ur => new { ur.LocalToRemoteDatabaseLoadId });
            });


            modelBuilder.Entity<SqlServerGoalType>(entity =>
            {
                entity.ToTable("SqlServerGoalTypes");

                entity.HasKey(ur => new
                {
                    ur.GoalTypeId
                });
            });

            // IMPORTANT: make sure EF does NOT try to discover a key
            modelBuilder.Entity<SqlServerAspNetUserView>().HasNoKey();

        }
    }
 }
