/*
 * Serves the local table of all current-season members. Its rows are rebuilt from current-season
 * member records and then read by gender, email or member id. Every lookup loads the whole table
 * and filters in memory. GetMaxMemberIdAsync returns the highest member id found in this table,
 * the current-season member service and the federation official table.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;

namespace WelvaDor.Data.Services.Sqlite;

public class SqliteAllCurrentSeasonMemberService : ISqliteAllCurrentSeasonMemberService
{
    private SqliteCrudService<SqliteAllCurrentSeasonMember> _crudService;
    private ISqliteCurrentSeasonMemberService _currentSeasonMemberService;
    private SqliteCrudService<SqliteFederationOfficial> _federationOfficialCrudService;

    public SqliteAllCurrentSeasonMemberService(
        SqliteCrudService<SqliteAllCurrentSeasonMember> crudService,
        ISqliteCurrentSeasonMemberService currentSeasonMemberService,
        SqliteCrudService<SqliteFederationOfficial> federationOfficialCrudService)
    {
        _crudService = crudService;
        _currentSeasonMemberService = currentSeasonMemberService;
        _federationOfficialCrudService = federationOfficialCrudService;
    }

    public async Task<IEnumerable<SqliteAllCurrentSeasonMember>> GetAllMembersAsync()
    {
        return await _crudService.GetAllAsync().ConfigureAwait(false);
    }

    public async Task<IEnumerable<SqliteAllCurrentSeasonMember>> GetByGenderAsync(int genderId)
    {
        var all = await _crudService.GetAllAsync().ConfigureAwait(false);
        // A genderId of 0 returns everyone; any other value keeps matching rows plus rows with no
        // gender. For example, genderId 2 keeps rows with 2 or null and drops rows with 1.
        return genderId switch
        {
            0 => all,
            _ => all.Where(x => !x.GenderId.HasValue || x.GenderId.GetValueOrDefault() == genderId)
        };
    }

    public async Task<SqliteAllCurrentSeasonMember> GetByEmailAsync(string email)
    {
        // Blank or whitespace input returns null without reading the table.
        if (string.IsNullOrWhiteSpace(email))
        {
            return null;
        }

        var all = await _crudService.GetAllAsync().ConfigureAwait(false);
        // Matches either Email or MemberEmail ignoring case, and blank stored values never match.
        // If several rows share an address, the first in table order wins.
        return all.FirstOrDefault(m =>
            (!string.IsNullOrWhiteSpace(m.Email) &&
             string.Equals(m.Email, email, System.StringComparison.OrdinalIgnoreCase)) ||
            (!string.IsNullOrWhiteSpace(m.MemberEmail) &&
             string.Equals(m.MemberEmail, email, System.StringComparison.OrdinalIgnoreCase)));
    }

    public async Task AddAsync(SqliteAllCurrentSeasonMember member)
    {
        await _crudService.AddAsync(member).ConfigureAwait(false);
    }

    public async Task UpdateAsync(SqliteAllCurrentSeasonMember member)
    {
        await _crudService.UpdateAsync(member).ConfigureAwait(false);
    }

    /// <summary>
    /// Each source counts as 0 when empty, so the result is 0 only if no source holds an id above
    /// 0. Example: table max 40, current-season max 52 and officials max 47 give 52.
    /// </summary>
    public async Task<int> GetMaxMemberIdAsync()
    {
        var allMembers = await _crudService.GetAllAsync().ConfigureAwait(false);
        // Any guards Max, which throws on an empty sequence.
        var maxAll = allMembers.Any() ? allMembers.Max(m => m.MemberId) : 0;
        var maxCurrent = await _currentSeasonMemberService.GetMaxMemberIdAsync().ConfigureAwait(false);
        var officials = await _federationOfficialCrudService.GetAllAsync().ConfigureAwait(false);
        // An official with a null MemberId counts as 0.
        var maxOfficial = officials.Any() ? officials.Max(o => o.MemberId.GetValueOrDefault()) : 0;
        return Math.Max(maxAll, Math.Max(maxCurrent, maxOfficial));
    }

    public async Task PopulateFromCurrentSeasonMembersAsync(IEnumerable<SqliteCurrentSeasonMember> members)
    {
        // Hands this conversion lambda to RecreateAndSyncSqliteFromSqlServerAsync. The copy is
        // field by field, so a new column on the model needs its own line here or it stays at its
        // default. MemberId and SyncRequired are carried over from the source record.
        await _crudService.RecreateAndSyncSqliteFromSqlServerAsync(members, m => new SqliteAllCurrentSeasonMember
        {
            MemberId = m.MemberId,
            Name = m.Name,
            Surname = m.Surname,
            Email = m.Email,
            Cellphone = m.Cellphone,
            IdNumber = m.IdNumber,
            IsActive = m.IsActive,
            GenderId = m.GenderId,
            Gender = m.Gender,
            Race = m.Race,
            RaceId = m.RaceId,
            AssociationName = m.AssociationName,
            AssociationMemberCode = m.AssociationMemberCode,
            FederationName = m.FederationName,
            AffiliateName = m.AffiliateName,
            AffiliateDateJoined = m.AffiliateDateJoined,
            LeagueName = m.LeagueName,
            LeagueDescription = m.LeagueDescription,
            AssociationFederationAffiliateId = m.AssociationFederationAffiliateId,
            MemberCode = m.MemberCode,
            MemberName = m.MemberName,
            MemberSurname = m.MemberSurname,
            MemberEmail = m.MemberEmail,
            MemberFullname = m.MemberFullname,
            FederationMemberV1Id = m.FederationMemberV1Id,
            AffiliateMemberV1Id = m.AffiliateMemberV1Id,
            AssociationFederationId = m.AssociationFederationId,
            CalendarSeasonId = m.CalendarSeasonId,
            SyncRequired = m.SyncRequired
        }).ConfigureAwait(false);
    }

    public async Task<SqliteAllCurrentSeasonMember> GetByMemberIdAsync(int memberId)
    {
        var all = await _crudService.GetAllAsync().ConfigureAwait(false);
        // Returns null when no row has the id.
        return all.FirstOrDefault(m => m.MemberId == memberId);
    }
}
