/*
 * Keeps a local SQLite table of affiliate league members in step with records fetched through the
 * SQL Server member service. Plain read methods query SQLite directly. The load methods and
 * several get methods first fetch from the remote service, map each record with
 * MapSqlToSqliteAffiliateLeagueMember, merge the results into SQLite through UpsertRangeAsync, and
 * return the mapped list. Every method opens and disposes its own DbContext from the factory, so
 * no tracked entities carry over between calls. Local manager and coach edits set SyncRequired,
 * and the merge keeps those values on any row still flagged.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Dto;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using System.Threading.Tasks;

namespace WelvaDor.Data.Services.Sqlite
{
    /// <summary>
    /// Implements the SQLite member service interface, with SQL Server access delegated to the
    /// injected remote service.
    /// </summary>
    public class SqliteAffiliateLeagueMemberService : ISqliteAffiliateLeagueMemberService
    {
        /// <summary>
        /// The factory is used instead of a single context so that each operation gets a fresh,
        /// short-lived change tracker.
        /// </summary>
        private readonly IDbContextFactory<SqliteDbContext> _dbContextFactory;
        private readonly ISqlServerAffiliateLeagueMemberService _sqlServerAffiliateLeagueMemberService;

        public SqliteAffiliateLeagueMemberService(IDbContextFactory<SqliteDbContext> dbContextFactory, ISqlServerAffiliateLeagueMemberService sqlServerAffiliateLeagueMemberService)
        {
            _dbContextFactory = dbContextFactory;
            _sqlServerAffiliateLeagueMemberService = sqlServerAffiliateLeagueMemberService;
        }

        /// <summary>
        /// Inserts without checking for an existing row, unlike UpsertAffiliateLeagueMemberAsync,
        /// which matches on the key or on member, league and season first.
        /// </summary>
        public async Task AddAsync(SqliteAffiliateLeagueMember member)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            _dbContext.SqliteAffiliateLeagueMembers.Add(member);
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null when no row has the given key.
        /// </summary>
        public async Task<SqliteAffiliateLeagueMember> GetByIdAsync(int affiliateLeagueMemberV1Id)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .FirstOrDefaultAsync(m => m.AffiliateLeagueMemberV1Id == affiliateLeagueMemberV1Id).ConfigureAwait(false);
        }

        /// <summary>
        /// Silently does nothing when no row has the incoming key. SetValues copies the incoming
        /// property values onto the tracked row, so only columns whose values differ are marked
        /// modified.
        /// </summary>
        public async Task UpdateAsync(SqliteAffiliateLeagueMember member)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            var existing = await _dbContext.SqliteAffiliateLeagueMembers
                .FirstOrDefaultAsync(m => m.AffiliateLeagueMemberV1Id == member.AffiliateLeagueMemberV1Id).ConfigureAwait(false);
            if (existing != null)
            {
                _dbContext.Entry(existing).CurrentValues.SetValues(member);
                await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// A missing key is not an error; the method simply returns without saving.
        /// </summary>
        public async Task DeleteAsync(int affiliateLeagueMemberV1Id)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            var existing = await _dbContext.SqliteAffiliateLeagueMembers
                .FirstOrDefaultAsync(m => m.AffiliateLeagueMemberV1Id == affiliateLeagueMemberV1Id).ConfigureAwait(false);
            if (existing != null)
            {
                _dbContext.SqliteAffiliateLeagueMembers.Remove(existing);
                await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Local-only read for one league, with no remote call.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersFromSqliteAsync(int affiliateLeagueV1Id)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .Where(a => a.AffiliateLeagueV1Id == affiliateLeagueV1Id).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The ids are materialized into a list so EF can translate Contains into an IN filter. An
        /// empty list returns no rows.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersFromSqliteAsync(IEnumerable<int> associationFederationAffiliateIds, int calendarSeasonId)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            var ids = associationFederationAffiliateIds.ToList();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .Where(a => ids.Contains(a.AssociationFederationAffiliateId) && a.CalendarSeasonId == calendarSeasonId).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Local-only read that matches affiliate, gender and season exactly.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersFromSqliteAsync(int associationFederationAffiliateId, int genderId, int calendarSeasonId)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .Where(a => a.AssociationFederationAffiliateId == associationFederationAffiliateId && a.GenderId == genderId && a.CalendarSeasonId == calendarSeasonId).ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Tries the remote service first and caches the result locally. Only an HTTP 404 falls
        /// back to the rows already in SQLite for that league; any other failure propagates. On
        /// success, the returned list holds the mapped objects, including duplicates that
        /// UpsertRangeAsync collapsed. Instances that matched stored rows come back with names and
        /// flags filled in by the merge, because it mutates the same objects.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersAsync(int affiliateLeagueV1Id)
        {
            try
            {
                var sqlMembers = await _sqlServerAffiliateLeagueMemberService
                    .GetSqlServerAffiliateLeagueMembersFromApiAsync(affiliateLeagueV1Id).ConfigureAwait(false);
                var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
                await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
                return sqliteMembers;
            }
            catch (HttpRequestException httpEx) when (httpEx.StatusCode == HttpStatusCode.NotFound)
            {
                // The fallback opens its own context because no context exists on the remote path.
                using var dbContext = _dbContextFactory.CreateDbContext();
                return await dbContext.SqliteAffiliateLeagueMembers
                    .Where(m => m.AffiliateLeagueV1Id == affiliateLeagueV1Id).ToListAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the entire local table, unfiltered.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersAsync()
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers.ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Same flow as the try block of GetSqliteAffiliateLeagueMembersAsync but with no 404
        /// fallback, so every remote failure reaches the caller.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(int affiliateLeagueV1Id)
        {
            var sqlMembers = await _sqlServerAffiliateLeagueMemberService
                .GetSqlServerAffiliateLeagueMembersFromApiAsync(affiliateLeagueV1Id).ConfigureAwait(false);
            var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
            await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
            return sqliteMembers;
        }

        /// <summary>
        /// Fetches a whole season from the remote service and merges it into SQLite in one batch.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersByCalendarSeasonFromSqlServerAsync(int calendarSeasonId) 
        {
            var sqlMembers = await _sqlServerAffiliateLeagueMemberService.GetSqlServerAffiliateLeagueMembersByCalendarSeasonIdFromApiAsync(calendarSeasonId).ConfigureAwait(false);
            var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
            await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
            return sqliteMembers;
        }

        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersFromSqlServerAsync(IEnumerable<int> affiliateLeagueV1Ids, int calendarSeasonId)
        {
            var sqlMembers = await _sqlServerAffiliateLeagueMemberService.GetSqlServerAffiliateLeagueMembersFromApiAsync(affiliateLeagueV1Ids, calendarSeasonId).ConfigureAwait(false);
            var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
            await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
            return sqliteMembers;
        }

        /// <summary>
        /// Goes through the remote-with-fallback path and then filters by gender in memory, so it
        /// still refreshes the whole league's rows locally.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByGenderAsync(int affiliateLeagueV1Id, int genderId)
        {
            return (await GetSqliteAffiliateLeagueMembersAsync(affiliateLeagueV1Id)).ToList().Where(m => m.GenderId == genderId).ToList();
        }

        /// <summary>
        /// Local-only read of every league membership for one member, newest DateFrom first.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetByMemberIdAsync(int memberId)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .Where(a => a.MemberId == memberId)
                .OrderByDescending(a => a.AffiliateLeagueMemberDateFrom)
                .ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Remote fetch by admin ids and season, followed by a local merge; the body matches
        /// LoadSqliteAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByAffiliateAdminAsync(
            IEnumerable<int> affiliateAdminIds, int calendarSeasonId)
        {
            var sqlMembers = await _sqlServerAffiliateLeagueMemberService
                .GetSqlServerAffiliateLeagueMembersByAffiliateAdminFromApiAsync(affiliateAdminIds, calendarSeasonId).ConfigureAwait(false);
            var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
            await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
            return sqliteMembers;
        }

        /// <summary>
        /// Returns every local row still flagged SyncRequired, across all leagues, newest first,
        /// without regard to admin.
        /// </summary>
        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> GetSqliteAffiliateLeagueMembersByAffiliateAdminSyncRequiredAsync()
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            return await _dbContext.SqliteAffiliateLeagueMembers
                .Where(a => a.SyncRequired == true)
                .OrderByDescending(a => a.AffiliateLeagueMemberDateFrom)
                .ToListAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Converts the DTOs into SQL Server entities and passes them to the remote service;
        /// nothing is written to SQLite. The Select is lazy, so the projection runs when the remote
        /// service enumerates it. PlayerNumber is converted to a string. Properties not set here,
        /// such as AffiliateLeagueMemberV1Id, keep their defaults.
        /// </summary>
        public async Task<bool> UpsertAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync(IEnumerable<AffiliateLeagueMemberDto> affiliateLeagueMemberDtos)
        {
            var sqlMembers = affiliateLeagueMemberDtos.Select(dto => new SqlServerAffiliateLeagueMember
            {
                AffiliateLeagueV1Id = dto.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = dto.AffiliateMemberV1Id,
                AffiliateLeagueMemberDateFrom = dto.AffiliateLeagueMemberDateFrom,
                AffiliateLeagueMemberDateTo = dto.AffiliateLeagueMemberDateTo,
                CalendarSeasonId = dto.CalendarSeasonId,
                IsCaptain = dto.IsCaptain,
                IsViceCaptain = dto.IsViceCaptain,
                PlayerNumber = dto.PlayerNumber.ToString(),
                IsActive = dto.IsActive
            });

            // The boolean comes from the remote service's upsert result.
            return await _sqlServerAffiliateLeagueMemberService.UpsertSqlServerAffiliateLeagueMembersAsync(sqlMembers).ConfigureAwait(false);
        }

        public async Task<IEnumerable<SqliteAffiliateLeagueMember>> LoadSqliteAffiliateLeagueMembersByAffiliateAdminFromSqlServerAsync(
            IEnumerable<int> affiliateAdminIds, int calendarSeasonId)
        {
            var sqlMembers = await _sqlServerAffiliateLeagueMemberService
                .GetSqlServerAffiliateLeagueMembersByAffiliateAdminFromApiAsync(affiliateAdminIds, calendarSeasonId).ConfigureAwait(false);
            var sqliteMembers = sqlMembers.Select(MapSqlToSqliteAffiliateLeagueMember).ToList();
            await UpsertRangeAsync(sqliteMembers).ConfigureAwait(false);
            return sqliteMembers;
        }

        /// <summary>
        /// A stored row matches either on AffiliateLeagueMemberV1Id or on the combination of
        /// member, league and season. With no match the row is inserted; otherwise it is
        /// overwritten, except that empty incoming names keep the stored ones. Returns true
        /// whenever the save completes; failures surface as exceptions.
        /// </summary>
        public async Task<bool> UpsertAffiliateLeagueMemberAsync(SqliteAffiliateLeagueMember affiliateLeagueMember)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();
            var existing = await _dbContext.SqliteAffiliateLeagueMembers
                .FirstOrDefaultAsync(m => m.AffiliateLeagueMemberV1Id == affiliateLeagueMember.AffiliateLeagueMemberV1Id ||
                    (m.AffiliateMemberV1Id == affiliateLeagueMember.AffiliateMemberV1Id &&
                     m.AffiliateLeagueV1Id == affiliateLeagueMember.AffiliateLeagueV1Id &&
                     m.CalendarSeasonId == affiliateLeagueMember.CalendarSeasonId)).ConfigureAwait(false);

            if (existing == null)
            {
                _dbContext.SqliteAffiliateLeagueMembers.Add(affiliateLeagueMember);
            }
            else
            {
                // Preserve names if the incoming record doesn't provide them
                if (string.IsNullOrEmpty(affiliateLeagueMember.Name))
                {
                    affiliateLeagueMember.Name = existing.Name;
                }
                if (string.IsNullOrEmpty(affiliateLeagueMember.Surname))
                {
                    affiliateLeagueMember.Surname = existing.Surname;
                }
                if (string.IsNullOrEmpty(affiliateLeagueMember.MemberFullname))
                {
                    affiliateLeagueMember.MemberFullname = existing.MemberFullname;
                }
                // Copies every mapped property from the incoming object, including SyncRequired
                // and the manager and coach ids, so values the caller leaves unset overwrite the
                // stored ones.
                _dbContext.Entry(existing).CurrentValues.SetValues(affiliateLeagueMember);
            }

            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Merges a batch of remote records into SQLite within one context and saves once at the
        /// end. The stored-row lookup hits the database, not pending inserts, so duplicates within
        /// the batch are collapsed first; otherwise two records with the same natural key would
        /// both be added.
        /// </summary>
        private async Task UpsertRangeAsync(IEnumerable<SqliteAffiliateLeagueMember> members)
        {
            using var _dbContext = _dbContextFactory.CreateDbContext();

            // Keeps one record per member, league and season: the latest DateFrom wins, a null
            // DateFrom ranks as earliest, and ties go to the higher AffiliateLeagueMemberV1Id. For
            // example, for member 5 in league 9 in season 3, records dated 1 March (id 40) and 1
            // January (id 52) leave only id 40.
            var uniqueMembers = members
                .GroupBy(m => new { m.AffiliateMemberV1Id, m.AffiliateLeagueV1Id, m.CalendarSeasonId })
                .Select(g => g.OrderByDescending(x => x.AffiliateLeagueMemberDateFrom ?? DateTime.MinValue)
                                .ThenByDescending(x => x.AffiliateLeagueMemberV1Id)
                                .First())
                .ToList();

            foreach (var member in uniqueMembers)
            {
                // Issues one query per record, using the same match rule as
                // UpsertAffiliateLeagueMemberAsync.
                var existing = await _dbContext.SqliteAffiliateLeagueMembers
                    .FirstOrDefaultAsync(m => m.AffiliateLeagueMemberV1Id == member.AffiliateLeagueMemberV1Id ||
                        (m.AffiliateMemberV1Id == member.AffiliateMemberV1Id &&
                         m.AffiliateLeagueV1Id == member.AffiliateLeagueV1Id &&
                         m.CalendarSeasonId == member.CalendarSeasonId)).ConfigureAwait(false);
                if (existing == null)
                {
                    _dbContext.SqliteAffiliateLeagueMembers.Add(member);
                }
                else
                {
                    // Preserve names if Sql Server query doesn't provide them
                    if (string.IsNullOrEmpty(member.Name))
                    {
                        member.Name = existing.Name;
                    }
                    if (string.IsNullOrEmpty(member.Surname))
                    {
                        member.Surname = existing.Surname;
                    }
                    if (string.IsNullOrEmpty(member.MemberFullname))
                    {
                        member.MemberFullname = existing.MemberFullname;
                    }
                    // Keep local manager/coach changes that have not been synced yet
                    if (existing.SyncRequired == true)
                    {
                        member.SyncRequired = existing.SyncRequired;
                        member.ManagerMemberId = existing.ManagerMemberId;
                        member.CoachMemberId = existing.CoachMemberId;
                    }
                    // SetValues copies every mapped property from the incoming object, including
                    // the key and SyncRequired, so the local row takes the server's values except
                    // for the names and unsynced fields kept above.
                    _dbContext.Entry(existing).CurrentValues.SetValues(member);
                }
            }

            // All inserts and updates from the batch are committed together here.
            await _dbContext.SaveChangesAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a local row from a remote record, filling nulls with defaults: affiliate 0,
        /// DateFrom the current UTC time, captain flags false, IsActive true. ManagerMemberId,
        /// CoachMemberId and SyncRequired are not set here, which is why UpsertRangeAsync copies
        /// them from flagged stored rows.
        /// </summary>
        private SqliteAffiliateLeagueMember MapSqlToSqliteAffiliateLeagueMember(SqlServerAffiliateLeagueMember source) =>
            new SqliteAffiliateLeagueMember
            {
                AffiliateLeagueMemberV1Id = source.AffiliateLeagueMemberV1Id,
                AffiliateLeagueV1Id = source.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = source.AffiliateMemberV1Id,
                AssociationFederationAffiliateId = source.AssociationFederationAffiliateId ?? 0,
                AffiliateLeagueMemberDateFrom = source.AffiliateLeagueMemberDateFrom ?? DateTime.UtcNow,
                AffiliateLeagueMemberDateTo = source.AffiliateLeagueMemberDateTo,
                CalendarSeasonId = source.CalendarSeasonId,
                IsCaptain = source.IsCaptain ?? false,
                IsViceCaptain = source.IsViceCaptain ?? false,
                PlayerNumber = source.PlayerNumber,
                LeagueId = source.LeagueId,
                GenderId = source.GenderId,
                AffiliateLeagueName = source.AffiliateLeagueName,
                MemberId = source.MemberId,
                MemberCode = source.MemberCode,
                Name = source.Name,
                Surname = source.Surname,
                MemberFullname = (source is SqlServerAffiliateLeagueMemberView view && !string.IsNullOrEmpty(view.MemberFullname))
                    ? view.MemberFullname
                    : (string.IsNullOrEmpty(source.Name) && string.IsNullOrEmpty(source.Surname)) ? null : (source.Name + " " + source.Surname).Trim(),
                Email = source.Email,
                IsActive = source.IsActive ?? true
            };

        /// <summary>
        /// Assigns the same manager and coach to every local member of a league and flags each for
        /// sync. Nothing is sent to the server here; the flag makes later remote merges keep these
        /// values. With no rows for the league, no save is made.
        /// </summary>
        public async Task UpdateManagerCoachAsync(int affiliateLeagueV1Id, int? managerMemberId, int? coachMemberId)
        {
            using var dbContext = _dbContextFactory.CreateDbContext();
            var members = await dbContext.SqliteAffiliateLeagueMembers
                .Where(m => m.AffiliateLeagueV1Id == affiliateLeagueV1Id)
                .ToListAsync().ConfigureAwait(false);

            foreach (var member in members)
            {
                member.ManagerMemberId = managerMemberId;
                member.CoachMemberId = coachMemberId;
                member.SyncRequired = true;
            }

            if (members.Count > 0)
            {
                await dbContext.SaveChangesAsync().ConfigureAwait(false);
            }
        }
    }
}
