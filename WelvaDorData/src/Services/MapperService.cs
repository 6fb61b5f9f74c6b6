/*
 * Builds each target object in a single object initializer from one source object and returns it,
 * keeping no fields, so instance and static mappers alike depend only on their argument and no
 * call order matters. Downloaded rows usually come back with SyncRequired false, while locally
 * created team-sheet rows and uploaded event rows carry the local sync flag, time or action values
 * the upload side needs. Time values cross between forms: card times go between whole-minute text
 * and TimeSpan, and local event times go up as round-trip "o" strings. One mapper, for standings,
 * returns null instead of throwing.
 */
using System;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Models.SqlServer;

namespace WelvaDor.Data.Services
{
    /// <summary>
    /// Converts rows between the server and local database models in both directions, and
    /// substitutes defaults wherever a local column cannot take a null.
    /// </summary>
    public class MapperService
    {
        /// <summary>
        /// Copies every member field one to one, with no null defaults, so a null on the server row
        /// reaches the local row unchanged. The administrator flag and member type id come straight
        /// from the server, so the local copy reflects whatever the server holds at download time.
        /// </summary>
        public SqliteMember MapSqlToSqliteMember(SqlServerMember sqlServerMember)
        {
            // The server MemberId becomes the local MemberId, so later downloads of the same
            // member carry the same id.
            return new SqliteMember
            {
                MemberId = sqlServerMember.MemberId,
                MemberCode = sqlServerMember.MemberCode,
                Name = sqlServerMember.Name,
                Surname = sqlServerMember.Surname,
                Email = sqlServerMember.Email,
                Cellphone = sqlServerMember.Cellphone,
                IdNumber = sqlServerMember.IdNumber,
                DateFrom = sqlServerMember.DateFrom,
                DateTo = sqlServerMember.DateTo,
                IsActive = sqlServerMember.IsActive,
                GenderId = sqlServerMember.GenderId,
                GenderText = sqlServerMember.GenderText,
                DateUpsert = sqlServerMember.DateUpsert,
                RaceId = sqlServerMember.RaceId,
                RaceText = sqlServerMember.RaceText,
                IsAdministrator = sqlServerMember.IsAdministrator,
                MemberTypeId = sqlServerMember.MemberTypeId
            };
        }

        /// <summary>
        /// Flattens one row of the server role-to-menu-group view into a local link row, copying
        /// ids, names and the sort order as they are.
        /// </summary>
        public SqliteRoleMenuGroupLink MapSqlToSqliteRoleMenuGroupLink(SqlServerRoleMenuGroupLinksView sqlServerRoleMenuGroupLinksView)
        {
            // The sort order keeps the server value, so menu groups read back from the local table
            // keep the order the server assigned.
            return new SqliteRoleMenuGroupLink
            {
                RoleId = sqlServerRoleMenuGroupLinksView.RoleId,
                RoleName = sqlServerRoleMenuGroupLinksView.RoleName,
                MenuGroupName = sqlServerRoleMenuGroupLinksView.MenuGroupName,
                MenuGroupDisplayName = sqlServerRoleMenuGroupLinksView.MenuGroupDisplayName,
                SqlServerMenuLinkSortOrder = sqlServerRoleMenuGroupLinksView.SqlServerMenuLinkSortOrder
            };
        }

        /// <summary>
        /// Null name and description are stored as empty strings.
        /// </summary>
        public SqliteAssociation MapSqlToSqliteAssociation(SqlServerAssociation sqlServerAssociation)
        {
            // The association id is copied unchanged; only the two text columns get the
            // empty-string default.
            return new SqliteAssociation
            {
                AssociationId = sqlServerAssociation.AssociationId,
                Name = sqlServerAssociation.Name ?? string.Empty,
                Description = sqlServerAssociation.Description ?? string.Empty
            };
        }

        /// <summary>
        /// Unlike MapSqlToSqliteAssociation, Name and Description are copied without a default
        /// here, so a null on the server stays null locally.
        /// </summary>
        public SqliteAssociationFederation MapSqlToSqliteAssociationFederation(SqlServerAssociationFederation sqlServerAssociationFederation)
        {
            // Both the federation id and its parent association id come from the source row.
            return new SqliteAssociationFederation
            {
                AssociationFederationId = sqlServerAssociationFederation.AssociationFederationId,
                AssociationId = sqlServerAssociationFederation.AssociationId,
                Name = sqlServerAssociationFederation.Name,
                Description = sqlServerAssociationFederation.Description
            };
        }

        /// <summary>
        /// The association id is always written as 1 rather than read from the source row. The
        /// association and federation names are copied from the source.
        /// </summary>
        public SqliteAssociationFederationAffiliate MapSqlToSqliteAssociationFederationAffiliate(SqlServerAssociationFederationAffiliate sqlServerAssociationFederationAffiliate)
        {
            // AssociationFederationId and the description fields are read from the source row, so
            // only the association id ignores the source.
            return new SqliteAssociationFederationAffiliate
            {
                AssociationFederationAffiliateId = sqlServerAssociationFederationAffiliate.AssociationFederationAffiliateId,
                AssociationFederationId = sqlServerAssociationFederationAffiliate.AssociationFederationId,
                Name = sqlServerAssociationFederationAffiliate.Name,
                Description = sqlServerAssociationFederationAffiliate.Description,
                AssociationId = 1,
                AssociationName = sqlServerAssociationFederationAffiliate.AssociationName,
                AssociationDescription = sqlServerAssociationFederationAffiliate.AssociationDescription,
                FederationName = sqlServerAssociationFederationAffiliate.FederationName,
                FederationDescription = sqlServerAssociationFederationAffiliate.FederationDescription
            };
        }

        /// <summary>
        /// A missing season id becomes 0, so a member with no season is stored under season 0
        /// instead of being rejected. A null member code becomes an empty string.
        /// </summary>
        public SqliteCurrentSeasonMember MapSqlToSqliteCurrentSeasonMember(SqlServerCurrentSeasonMember sqlServerCurrentSeasonMember)
        {
            // Traced: a server row with CalendarSeasonId 7 and MemberCode null maps to season 7
            // and MemberCode "", and one with CalendarSeasonId null maps to season 0. Every other
            // field, including names, email and the affiliate and federation ids, is copied with
            // no default.
            return new SqliteCurrentSeasonMember
            {
                MemberId = sqlServerCurrentSeasonMember.MemberId,
                Name = sqlServerCurrentSeasonMember.Name,
                Surname = sqlServerCurrentSeasonMember.Surname,
                Email = sqlServerCurrentSeasonMember.Email,
                Cellphone = sqlServerCurrentSeasonMember.Cellphone,
                IdNumber = sqlServerCurrentSeasonMember.IdNumber,
                IsActive = sqlServerCurrentSeasonMember.IsActive,
                Gender = sqlServerCurrentSeasonMember.Gender,
                GenderId = sqlServerCurrentSeasonMember.GenderId,
                Race = sqlServerCurrentSeasonMember.Race,
                RaceId = sqlServerCurrentSeasonMember.RaceId,
                AssociationName = sqlServerCurrentSeasonMember.AssociationName,
                AssociationMemberCode = sqlServerCurrentSeasonMember.AssociationMemberCode,
                FederationName = sqlServerCurrentSeasonMember.FederationName,
                AffiliateName = sqlServerCurrentSeasonMember.AffiliateName,
                AffiliateDateJoined = sqlServerCurrentSeasonMember.AffiliateDateJoined,
                LeagueName = sqlServerCurrentSeasonMember.LeagueName,
                LeagueDescription = sqlServerCurrentSeasonMember.LeagueDescription,
                AssociationFederationAffiliateId = sqlServerCurrentSeasonMember.AssociationFederationAffiliateId,
                MemberFullname = sqlServerCurrentSeasonMember.MemberFullname,
                FederationMemberV1Id = sqlServerCurrentSeasonMember.FederationMemberV1Id,
                AffiliateMemberV1Id = sqlServerCurrentSeasonMember.AffiliateMemberV1Id,
                AssociationFederationId = sqlServerCurrentSeasonMember.AssociationFederationId,
                MemberCode = sqlServerCurrentSeasonMember.MemberCode ?? string.Empty,
                CalendarSeasonId = sqlServerCurrentSeasonMember.CalendarSeasonId ?? 0
            };
        }

        /// <summary>
        /// A null VenueActive is read as inactive. All other fixture fields are copied as they are.
        /// </summary>
        public static SqliteCalendarSeasonFixture MapSqlToSqliteCalendarSeasonFixture(SqlServerCalendarSeasonFixture sqlServerCalendarSeasonFixture)
        {
            // The fixture id, umpire and tech-table ids and both affiliate league ids are copied
            // unchanged. Traced: VenueActive true stays true, while false and null both end up
            // false, so a null cannot be told apart from false in the local row.
            return new SqliteCalendarSeasonFixture
            {
                CalendarSeasonFixtureId = sqlServerCalendarSeasonFixture.CalendarSeasonFixtureId,
                CalendarSeasonName = sqlServerCalendarSeasonFixture.CalendarSeasonName,
                CalendarSeasonDescription = sqlServerCalendarSeasonFixture.CalendarSeasonDescription,
                CalendarSeasonCurrent = sqlServerCalendarSeasonFixture.CalendarSeasonCurrent,
                CalendarSeasonCcyy = sqlServerCalendarSeasonFixture.CalendarSeasonCcyy,
                FederationVenueId = sqlServerCalendarSeasonFixture.FederationVenueId,
                TechTableAssociationMemberId = sqlServerCalendarSeasonFixture.TechTableAssociationMemberId,
                AwayUmpireAssociationMemberId = sqlServerCalendarSeasonFixture.AwayUmpireAssociationMemberId,
                HomeUmpireAssociationMemberId = sqlServerCalendarSeasonFixture.HomeUmpireAssociationMemberId,
                FederationVenueName = sqlServerCalendarSeasonFixture.FederationVenueName,
                VenueActive = sqlServerCalendarSeasonFixture.VenueActive ?? false,
                AwayAffiliateLeagueV1Id = sqlServerCalendarSeasonFixture.AwayAffiliateLeagueV1Id,
                AwayAffiliateName = sqlServerCalendarSeasonFixture.AwayAffiliateName,
                AwayAffiliateLeagueName = sqlServerCalendarSeasonFixture.AwayAffiliateLeagueName,
                AwayAffiliateLeagueDescription = sqlServerCalendarSeasonFixture.AwayAffiliateLeagueDescription,
                HomeAffiliateLeagueV1Id = sqlServerCalendarSeasonFixture.HomeAffiliateLeagueV1Id,
                HomeAffiliateName = sqlServerCalendarSeasonFixture.HomeAffiliateName,
                HomeAffiliateLeagueName = sqlServerCalendarSeasonFixture.HomeAffiliateLeagueName,
                HomeAffiliateLeagueDescription = sqlServerCalendarSeasonFixture.HomeAffiliateLeagueDescription,
                FixtureDateTime = sqlServerCalendarSeasonFixture.FixtureDateTime
            };
        }

        /// <summary>
        /// Copies the four ids of one fixture-member link unchanged; nothing is defaulted.
        /// </summary>
        public static SqliteCalendarSeasonFixtureMember MapSqlToSqliteCalendarSeasonFixtureMember(SqlServerCalendarSeasonFixtureMember sqlServerCalendarSeasonFixtureMember)
        {
            // The server's CalendarSeasonFixtureMemberId is kept, so the local row holds the same
            // id value as its server row.
            return new SqliteCalendarSeasonFixtureMember
            {
                CalendarSeasonFixtureMemberId = sqlServerCalendarSeasonFixtureMember.CalendarSeasonFixtureMemberId,
                CalendarSeasonFixtureId = sqlServerCalendarSeasonFixtureMember.CalendarSeasonFixtureId,
                AffiliateLeagueId = sqlServerCalendarSeasonFixtureMember.AffiliateLeagueId,
                MemberId = sqlServerCalendarSeasonFixtureMember.MemberId
            };
        }

        /// <summary>
        /// Copies the home-side fixture member with its ids, member code and names as they are,
        /// with no null defaults.
        /// </summary>
        public static SqliteCalendarSeasonFixtureMemberHome MapSqlToSqliteCalendarSeasonFixtureMemberHome(SqlServerCalendarSeasonFixtureMemberHome s)
        {
            // Each home field name has its exact counterpart on the source, so the mapping is one
            // to one.
            return new SqliteCalendarSeasonFixtureMemberHome
            {
                CalendarSeasonFixtureMemberId = s.CalendarSeasonFixtureMemberId,
                CalendarSeasonFixtureId = s.CalendarSeasonFixtureId,
                HomeAffiliateLeagueId = s.HomeAffiliateLeagueId,
                HomeAssociationFederationAffiliateId = s.HomeAssociationFederationAffiliateId,
                HomeMemberId = s.HomeMemberId,
                HomeMemberCode = s.HomeMemberCode,
                HomeMemberName = s.HomeMemberName,
                HomeMemberSurname = s.HomeMemberSurname
            };
        }

        /// <summary>
        /// The local key is set to 0 so the local store can assign its own key on insert. The
        /// server row does not supply one.
        /// </summary>
        public SqliteCalendarSeasonAffiliateMember MapSqlToSqliteCalendarSeasonAffiliateMember(SqlServerCalendarSeasonAffiliateMember sqlServerCalendarSeasonAffiliateMember)
        {
            // Names and descriptions get the empty-string default, but MemberCode, Cellphone and
            // IdNumber are copied as they are. Traced: a server row with MemberName null and
            // Cellphone null gives MemberName "" and Cellphone null, and
            // CalendarSeasonAffiliateMemberId is 0 whatever the server row holds.
            return new SqliteCalendarSeasonAffiliateMember
            {
                CalendarSeasonAffiliateMemberId = 0,
                CalendarSeasonId = sqlServerCalendarSeasonAffiliateMember.CalendarSeasonId,
                CalendarSeasonName = sqlServerCalendarSeasonAffiliateMember.CalendarSeasonName ?? string.Empty,
                AffiliateName = sqlServerCalendarSeasonAffiliateMember.AffiliateName ?? string.Empty,
                AffiliateDescription = sqlServerCalendarSeasonAffiliateMember.AffiliateDescription ?? string.Empty,
                AssociationFederationAffiliateId = sqlServerCalendarSeasonAffiliateMember.AssociationFederationAffiliateId,
                AffiliateMemberV1Id = sqlServerCalendarSeasonAffiliateMember.AffiliateMemberV1Id,
                FederationMemberV1Id = sqlServerCalendarSeasonAffiliateMember.FederationMemberV1Id,
                AssociationMemberV1Id = sqlServerCalendarSeasonAffiliateMember.AssociationMemberV1Id,
                MemberId = sqlServerCalendarSeasonAffiliateMember.MemberId,
                MemberCode = sqlServerCalendarSeasonAffiliateMember.MemberCode,
                MemberName = sqlServerCalendarSeasonAffiliateMember.MemberName ?? string.Empty,
                MemberSurname = sqlServerCalendarSeasonAffiliateMember.MemberSurname ?? string.Empty,
                Cellphone = sqlServerCalendarSeasonAffiliateMember.Cellphone,
                IdNumber = sqlServerCalendarSeasonAffiliateMember.IdNumber,
                GenderId = sqlServerCalendarSeasonAffiliateMember.GenderId
            };
        }

        /// <summary>
        /// Null ids become 0 and null text becomes an empty string, so the local non-null columns
        /// accept the row. RowVersion starts as an empty array because the server row carries none.
        /// </summary>
        public SqliteCalendarSeasonAffiliateAdmin MapSqlToSqliteCalendarSeasonAffiliateAdmin(SqlServerCalendarSeasonAffiliateAdmin source)
        {
            // AffiliateAdminId and AffiliateMemberV1Id are copied without a default, while the
            // other ids fall back to 0. Array.Empty gives a shared zero-length array, so
            // RowVersion is never null after this mapping.
            return new SqliteCalendarSeasonAffiliateAdmin
            {
                AffiliateAdminId = source.AffiliateAdminId,
                AssociationFederationAffiliateId = source.AssociationFederationAffiliateId ?? 0,
                AffiliateMemberV1Id = source.AffiliateMemberV1Id,
                CalendarSeasonId = source.CalendarSeasonId ?? 0,
                AdminAffiliateName = source.AdminAffiliateName ?? string.Empty,
                MemberId = source.MemberId ?? 0,
                MemberCode = source.MemberCode ?? string.Empty,
                MemberName = source.MemberName ?? string.Empty,
                MemberSurname = source.MemberSurname ?? string.Empty,
                MemberEmail = source.MemberEmail ?? string.Empty,
                MemberFullname = source.MemberFullname ?? string.Empty,
                RowVersion = Array.Empty<byte>()
            };
        }

        /// <summary>
        /// Null name and description are stored as empty strings. The current-season flag and year
        /// are copied as they are.
        /// </summary>
        public SqliteCalendarSeason MapSqlToSqliteCalendarSeason(SqlServerCalendarSeason source)
        {
            // The season id is copied unchanged, so local rows keep the server's season numbering.
            return new SqliteCalendarSeason
            {
                CalendarSeasonId = source.CalendarSeasonId,
                Name = source.Name ?? string.Empty,
                Description = source.Description ?? string.Empty,
                IsCurrent = source.IsCurrent,
                Ccyy = source.Ccyy
            };
        }

        /// <summary>
        /// Builds an affiliate member from a local current-season member row, replacing null ids
        /// with 0. The affiliate name is also used as the description.
        /// </summary>
        internal SqliteAffiliateMember MapSqliteCurrentSeasonMemberToAffiliateMember(SqliteCurrentSeasonMember x)
        {
            // MemberName and MemberSurname are picked in order. When MemberFullname has visible
            // text, it goes whole into MemberName and MemberSurname is "". Otherwise, when
            // MemberName has text, MemberName and MemberSurname are used. Otherwise Name and
            // Surname are used, with null turned into "". Whitespace-only values count as missing.
            // AffiliateName is copied raw, so a null name gives AffiliateName null but
            // AffiliateDescription "".
            return new SqliteAffiliateMember
            {
                AffiliateDescription = x.AffiliateName ?? string.Empty,
                AffiliateMemberV1Id = x.AffiliateMemberV1Id ?? 0,
                AffiliateName = x.AffiliateName,
                AssociationFederationAffiliateId = x.AssociationFederationAffiliateId ?? 0,
                AssociationFederationId = x.AssociationFederationId ?? 0,
                CalendarSeasonId = x.CalendarSeasonId,
                MemberId = x.MemberId,
                MemberName = string.IsNullOrWhiteSpace(x.MemberFullname) ? (string.IsNullOrWhiteSpace(x.MemberName) ? (x.Name ?? string.Empty) : x.MemberName) : x.MemberFullname,
                MemberSurname = string.IsNullOrWhiteSpace(x.MemberFullname) ? (string.IsNullOrWhiteSpace(x.MemberName) ? (x.Surname ?? string.Empty) : x.MemberSurname) : string.Empty,
            };
        }

        /// <summary>
        /// Same null-to-default rule as the season admin mapper, applied to every nullable id and
        /// text field.
        /// </summary>
        internal SqliteAffiliateAdmin MapSqlToSqliteAffiliateAdmin(SqlServerAffiliateAdmin s)
        {
            // Unlike the season admin mapper, AffiliateAdminId and AffiliateMemberV1Id also fall
            // back to 0 here, and no RowVersion is set. Traced: a source with MemberId null and
            // MemberEmail null yields MemberId 0 and MemberEmail "".
            return new SqliteAffiliateAdmin
            {
                AffiliateAdminId = s.AffiliateAdminId ?? 0,
                AssociationFederationAffiliateId = s.AssociationFederationAffiliateId ?? 0,
                AffiliateMemberV1Id = s.AffiliateMemberV1Id ?? 0,
                CalendarSeasonId = s.CalendarSeasonId ?? 0,
                AdminAffiliateName = s.AdminAffiliateName ?? string.Empty,
                MemberCode = s.MemberCode ?? string.Empty,
                MemberEmail = s.MemberEmail ?? string.Empty,
                MemberFullname = s.MemberFullname ?? string.Empty,
                MemberId = s.MemberId ?? 0,
                MemberName = s.MemberName ?? string.Empty,
                MemberSurname = s.MemberSurname ?? string.Empty,
            };
        }

        /// <summary>
        /// Copies every field of the server admin-member view one to one, with no null defaults, so
        /// nulls pass through.
        /// </summary>
        internal SqliteAffiliateAdminMember MapSqlToSqliteAffiliateAdminMember(SqlServerAffiliateAdminMemberView s)
        {
            // Both the admin's own details (code, name, surname, email) and the managed member's
            // details are carried in the same flat row, keyed by AffiliateAdminId and
            // AffiliateAdminMemberId.
            return new SqliteAffiliateAdminMember
            {
                AffiliateAdminId = s.AffiliateAdminId,
                AffiliateAdminMemberIsActive = s.AffiliateAdminMemberIsActive,
                AffiliateAdminMemberMemberCode = s.AffiliateAdminMemberMemberCode,
                AffiliateAdminMemberMemberName = s.AffiliateAdminMemberMemberName,
                AffiliateAdminMemberSurname = s.AffiliateAdminMemberSurname,
                AffiliateAdminMemberMemberId = s.AffiliateAdminMemberMemberId,
                AffiliateAdminMemberAssociationFederationAffiliateId = s.AffiliateAdminMemberAssociationFederationAffiliateId,
                AffiliateAdminMemberAffiliateName = s.AffiliateAdminMemberAffiliateName,
                AffiliateAdminMemberAffiliateDescription = s.AffiliateAdminMemberAffiliateDescription,
                AffiliateAdminMemberFederationAffiliateId = s.AffiliateAdminMemberFederationAffiliateId,
                CalendarSeasonId = s.CalendarSeasonId,
                AffiliateAdminMemberId = s.AffiliateAdminMemberId,
                AffiliateAdminCode = s.AffiliateAdminCode,
                AffiliateAdminName = s.AffiliateAdminName,
                AffiliateAdminSurname = s.AffiliateAdminSurname,
                AffiliateAdminEmail = s.AffiliateAdminEmail,
            };
        }

        /// <summary>
        /// Downloaded roles start as not deleted. The local key reuses the server id.
        /// </summary>
        internal SqliteMemberRole MapSqlToSqliteMemberRole(SqlServerMemberRoleView s)
        {
            // RoleName, MemberCode and MemberEmail are copied without defaults, so nulls from the
            // server stay null.
            return new SqliteMemberRole
            {
                SqliteMemberRoleId = s.SqlServerMemberRoleId,
                MemberId = s.MemberId,
                RoleId = s.RoleId,
                RoleName = s.RoleName,
                MemberCode = s.MemberCode,
                MemberEmail = s.MemberEmail,
                IsDelete = false
            };
        }

        /// <summary>
        /// The local key is set to the server id, so each server update record maps to exactly one
        /// local row, and a repeated download hits the same key.
        /// </summary>
        internal SqliteDatabaseUpdate MapSqlToSqliteDatabaseUpdate(SqlServerDatabaseUpdate s)
        {
            // The server id is stored twice, as the local key and in its own
            // SqlServerDatabaseUpdatedId column, along with the server's update time.
            return new SqliteDatabaseUpdate
            {
                SqliteDatabaseUpdatedId = s.SqlServerDatabaseUpdatedId,
                SqlServerDatabaseUpdatedId = s.SqlServerDatabaseUpdatedId,
                SqlServerDatabaseUpdatedDateTime = s.SqlServerDatabaseUpdatedDateTime
            };
        }

        /// <summary>
        /// Copies a server affiliate member as it is, with no null defaults.
        /// AssociationFederationId and MemberCode are not assigned here, so they keep the local
        /// type's defaults, unlike MapSqliteCurrentSeasonMemberToAffiliateMember, which does set
        /// AssociationFederationId.
        /// </summary>
        internal SqliteAffiliateMember MapSqlToSqliteAffiliateMember(SqlServerAffiliateMember s)
        {
            // MemberName and MemberSurname come straight from the server row, with none of the
            // fallback between full name and name parts used when building from a current-season
            // member.
            return new SqliteAffiliateMember
            {
                AffiliateDescription = s.AffiliateDescription,
                AffiliateMemberV1Id = s.AffiliateMemberV1Id,
                AffiliateName = s.AffiliateName,
                AssociationFederationAffiliateId = s.AssociationFederationAffiliateId,
                CalendarSeasonId = s.CalendarSeasonId,
                MemberName = s.MemberName,
                MemberSurname = s.MemberSurname,
                MemberId = s.MemberId,
            };
        }

        /// <summary>
        /// Null league name and description are stored as empty strings.
        /// </summary>
        internal SqliteLeague MapSqlToSqliteLeague(SqlServerLeague s)
        {
            // LeagueId is copied unchanged; only the text columns are defaulted.
            return new SqliteLeague
            {
                LeagueId = s.LeagueId,
                LeagueName = s.LeagueName ?? string.Empty,
                LeagueDescription = s.LeagueDescription ?? string.Empty
            };
        }

        /// <summary>
        /// Copies a current-season fixture field by field with no defaults; a null id or remark
        /// from the server stays null locally.
        /// </summary>
        internal static SqliteCurrentCalendarSeasonFixture MapSqlToSqliteCurrentCalendarSeasonFixture(SqlServerCurrentCalendarSeasonFixture s)
        {
            // Both league ids, the venue id and the umpire ids are copied, along with the home and
            // away league names and the venue name, so the local row can be shown without extra
            // lookups.
            return new SqliteCurrentCalendarSeasonFixture
            {
                CalendarSeasonFixtureId = s.CalendarSeasonFixtureId,
                CalendarSeasonId = s.CalendarSeasonId,
                FixtureDateTime = s.FixtureDateTime,
                AssociationFederationId = s.AssociationFederationId,
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
                FederationVenueId = s.FederationVenueId,
                TechTableAssociationMemberId = s.TechTableAssociationMemberId,
                AwayUmpireAssociationMemberId = s.AwayUmpireAssociationMemberId,
                HomeUmpireAssociationMemberId = s.HomeUmpireAssociationMemberId,
                HomeUmpireAssociationMemberV1AssociationMemberV1Id = s.HomeUmpireAssociationMemberV1AssociationMemberV1Id,
                FixtureTypeId = s.FixtureTypeId,
                Remarks = s.Remarks,
                AwayAffiliateLeagueName = s.AwayAffiliateLeagueName,
                HomeAffiliateLeagueName = s.HomeAffiliateLeagueName,
                VenueName = s.VenueName
            };
        }

        /// <summary>
        /// A null active flag is read as inactive.
        /// </summary>
        internal SqliteFederationVenue MapSqlToSqliteFederationVenue(SqlServerFederationVenue s)
        {
            // Traced: IsActive true stays true, while false and null both become false.
            return new SqliteFederationVenue
            {
                FederationVenueId = s.FederationVenueId,
                FederationVenueName = s.FederationVenueName,
                IsActive = s.IsActive ?? false
            };
        }

        /// <summary>
        /// Converts a server fixture for local storage, copying every field, including the status
        /// text and the coach and manager ids.
        /// </summary>
        internal SqliteFederationFixture MapSqlToSqliteFederationFixture(SqlServerFederationFixture s)
        {
            // The server FederationFixtureId is kept as the local id, so
            // MapSqliteToSqlServerFederationFixture sends the same id back when this fixture is
            // uploaded. No field is defaulted, so server nulls stay null.
            return new SqliteFederationFixture
            {
                FederationFixtureId = s.FederationFixtureId,
                CalendarSeasonId = s.CalendarSeasonId,
                FixtureDateTime = s.FixtureDateTime,
                AssociationFederationId = s.AssociationFederationId,
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
                FederationVenueId = s.FederationVenueId,
                TechTableAssociationMemberId = s.TechTableAssociationMemberId,
                TechTableMemberId = s.TechTableMemberId,
                AwayUmpireAssociationMemberId = s.AwayUmpireAssociationMemberId,
                HomeUmpireAssociationMemberId = s.HomeUmpireAssociationMemberId,
                HomeUmpireAssociationMemberV1AssociationMemberV1Id = s.HomeUmpireAssociationMemberV1AssociationMemberV1Id,
                FixtureTypeId = s.FixtureTypeId,
                HomeLeagueId = s.HomeLeagueId,
                HomeLeagueName = s.HomeLeagueName,
                AwayLeagueId = s.AwayLeagueId,
                AwayLeagueName = s.AwayLeagueName,
                HomeAffiliateName = s.HomeAffiliateName,
                AwayAffiliateName = s.AwayAffiliateName,
                HomeAssociationFederationAffiliateId = s.HomeAssociationFederationAffiliateId,
                HomeCoachAssociationFederationAffiliateId = s.HomeCoachAssociationFederationAffiliateId,
                HomeManagerAffiliateMemberId = s.HomeManagerAffiliateMemberId,
                FederationName = s.FederationName,
                Remarks = s.Remarks,
                FederationFixtureLeagueId = s.FederationFixtureLeagueId,
                FederationFixtureLeagueName = s.FederationFixtureLeagueName,
                FederationFixtureGenderId = s.FederationFixtureGenderId,
                FixtureStatusId = s.FixtureStatusId,
                FixtureStatus = s.FixtureStatus,
                CreatedDateTime = s.CreatedDateTime,
                LastChangeDateTime = s.LastChangeDateTime,
                GenderId = s.GenderId,
                HomeMemberId = s.HomeMemberId,
                AwayMemberId = s.AwayMemberId,
                HomeUmpireFullname = s.HomeUmpireFullname,
                AwayUmpireFullname = s.AwayUmpireFullname,
                HomeUmpireMemberid = s.HomeUmpireMemberid,
                AwayUmpireMemberid = s.AwayUmpireMemberid,
                HomeTeamCoachMemberId = s.HomeTeamCoachMemberId,
                HomeTeamManagerMemberId = s.HomeTeamManagerMemberId,
                AwayTeamCoachMemberId = s.AwayTeamCoachMemberId,
                AwayTeamManagerMemberId = s.AwayTeamManagerMemberId
            };
        }

        /// <summary>
        /// Converts a server team-sheet row. Every row is stored as active. Null captain,
        /// vice-captain and goalkeeper flags become false.
        /// </summary>
        internal SqliteFixtureMember MapSqlToSqliteFixtureMember(SqlServerFixtureMemberView s)
        {
            // The server MemberName and MemberSurname go into the local Name and Surname, the
            // reverse of MapSqliteToSqlServerFixtureMember. IsHomeTeam, PlayerNumber and the ids
            // are copied as they are. SyncRequired is not assigned here, so it keeps the local
            // type's default.
            return new SqliteFixtureMember
            {
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                CalendarSeasonId = s.CalendarSeasonId,
                FederationFixtureId = s.FederationFixtureId,
                FixtureMemberId = s.FixtureMemberId,
                IsActive = true,
                IsCaptain = s.IsCaptain ?? false,
                IsHomeTeam = s.IsHomeTeam,
                IsViceCaptain = s.IsViceCaptain ?? false,
                IsGoalKeeper = s.IsGoalKeeper ?? false,
                AffiliateMemberV1Id = s.AffiliateMemberV1Id,
                MemberId = s.MemberId,
                MemberCode = s.MemberCode,
                MemberFullname = s.MemberFullname,
                Name = s.MemberName,
                Surname = s.MemberSurname,
                PlayerNumber = s.PlayerNumber
            };
        }

        /// <summary>
        /// Downloaded officials are stored with SyncRequired false, so they are not uploaded again.
        /// A null federation member id becomes 0.
        /// </summary>
        internal SqliteFederationOfficial MapSqlToSqliteFederationOfficial(SqlServerFederationOfficialView s)
        {
            // IsUmpire and IsTechTable are copied as they are. LastChangeDateTime keeps the server
            // value, so the local row records when the server last changed it.
            return new SqliteFederationOfficial
            {
                FederationOfficialId = s.FederationOfficialId,
                AssociationFederationId = s.AssociationFederationId,
                FederationMemberV1Id = s.FederationMemberV1Id ?? 0,
                CalendarSeasonId = s.CalendarSeasonId,
                OfficialTypeId = s.OfficialTypeId,
                LastChangeDateTime = s.LastChangeDateTime,
                MemberEmail = s.MemberEmail,
                MemberName = s.MemberName,
                MemberSurname = s.MemberSurname,
                MemberFullname = s.MemberFullname,
                IsUmpire = s.IsUmpire,
                IsTechTable = s.IsTechTable,
                MemberId = s.MemberId,
                SyncRequired = false,
            };
        }

        // ---- SQLite → SQL Server fixture ----
        public SqlServerFederationFixture MapSqliteToSqlServerFederationFixture(SqliteFederationFixture sqliteFederationFixture)
        {
            // Assigns the same set of fields that MapSqlToSqliteFederationFixture reads from the
            // server, in a different order, so a download followed by an upload sends every
            // assigned value back. Nothing is defaulted, so a local null goes up as null.
            return new SqlServerFederationFixture
            {
                FederationFixtureId = sqliteFederationFixture.FederationFixtureId,
                CalendarSeasonId = sqliteFederationFixture.CalendarSeasonId,
                FixtureDateTime = sqliteFederationFixture.FixtureDateTime,
                AssociationFederationId = sqliteFederationFixture.AssociationFederationId,
                AffiliateLeagueId_Away = sqliteFederationFixture.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = sqliteFederationFixture.AffiliateLeagueId_Home,
                FederationVenueId = sqliteFederationFixture.FederationVenueId,
                TechTableAssociationMemberId = sqliteFederationFixture.TechTableAssociationMemberId,
                AwayUmpireAssociationMemberId = sqliteFederationFixture.AwayUmpireAssociationMemberId,
                HomeUmpireAssociationMemberId = sqliteFederationFixture.HomeUmpireAssociationMemberId,
                HomeUmpireAssociationMemberV1AssociationMemberV1Id = sqliteFederationFixture.HomeUmpireAssociationMemberV1AssociationMemberV1Id,
                FixtureTypeId = sqliteFederationFixture.FixtureTypeId,
                HomeLeagueId = sqliteFederationFixture.HomeLeagueId,
                HomeLeagueName = sqliteFederationFixture.HomeLeagueName,
                AwayLeagueId = sqliteFederationFixture.AwayLeagueId,
                AwayLeagueName = sqliteFederationFixture.AwayLeagueName,
                HomeAffiliateName = sqliteFederationFixture.HomeAffiliateName,
                AwayAffiliateName = sqliteFederationFixture.AwayAffiliateName,
                HomeAssociationFederationAffiliateId = sqliteFederationFixture.HomeAssociationFederationAffiliateId,
                HomeCoachAssociationFederationAffiliateId = sqliteFederationFixture.HomeCoachAssociationFederationAffiliateId,
                HomeManagerAffiliateMemberId = sqliteFederationFixture.HomeManagerAffiliateMemberId,
                FederationName = sqliteFederationFixture.FederationName,
                Remarks = sqliteFederationFixture.Remarks,
                FederationFixtureLeagueId = sqliteFederationFixture.FederationFixtureLeagueId,
                FederationFixtureLeagueName = sqliteFederationFixture.FederationFixtureLeagueName,
                FederationFixtureGenderId = sqliteFederationFixture.FederationFixtureGenderId,
                FixtureStatusId = sqliteFederationFixture.FixtureStatusId,
                CreatedDateTime = sqliteFederationFixture.CreatedDateTime,
                LastChangeDateTime = sqliteFederationFixture.LastChangeDateTime,
                GenderId = sqliteFederationFixture.GenderId,
                HomeMemberId = sqliteFederationFixture.HomeMemberId,
                AwayMemberId = sqliteFederationFixture.AwayMemberId,
                HomeUmpireFullname = sqliteFederationFixture.HomeUmpireFullname,
                AwayUmpireFullname = sqliteFederationFixture.AwayUmpireFullname,
                HomeUmpireMemberid = sqliteFederationFixture.HomeUmpireMemberid,
                AwayUmpireMemberid = sqliteFederationFixture.AwayUmpireMemberid,
                TechTableMemberId = sqliteFederationFixture.TechTableMemberId,
                FixtureStatus = sqliteFederationFixture.FixtureStatus,
                HomeTeamCoachMemberId = sqliteFederationFixture.HomeTeamCoachMemberId,
                HomeTeamManagerMemberId = sqliteFederationFixture.HomeTeamManagerMemberId,
                AwayTeamCoachMemberId = sqliteFederationFixture.AwayTeamCoachMemberId,
                AwayTeamManagerMemberId = sqliteFederationFixture.AwayTeamManagerMemberId,
            };
        }

        /// <summary>
        /// Creates a new local team-sheet entry from a league squad member for one fixture side.
        /// FixtureMemberId is left at its default so the local store can assign it. The row is
        /// marked SyncRequired because it exists only on the device until it is uploaded.
        /// </summary>
        public SqliteFixtureMember MapAffiliateLeagueMemberToSqliteFixtureMember(SqliteAffiliateLeagueMember member, int fixtureId, bool isHomeTeam, int leagueId)
        {
            // The fixture, side and league come from the arguments, not from the member. Traced:
            // fixtureId 12, isHomeTeam true and leagueId 4 give a home-side row for fixture 12
            // under league 4, whatever league the member row refers to. IsGoalKeeper is not
            // assigned, so it keeps the local type's default, while captain, vice-captain and
            // player number come from the squad row.
            return new SqliteFixtureMember
            {
                FederationFixtureId = fixtureId,
                IsHomeTeam = isHomeTeam,
                AffiliateLeagueV1Id = leagueId,
                AffiliateMemberV1Id = member.AffiliateMemberV1Id,
                MemberId = member.MemberId,
                Name = member.Name,
                Surname = member.Surname,
                MemberFullname = member.MemberFullname,
                MemberCode = member.MemberCode,
                CalendarSeasonId = member.CalendarSeasonId,
                IsActive = true,
                IsCaptain = member.IsCaptain,
                IsViceCaptain = member.IsViceCaptain,
                PlayerNumber = member.PlayerNumber,
                SyncRequired = true
            };
        }

        /// <summary>
        /// Converts a local team-sheet entry for upload. The local Name and Surname map to
        /// MemberName and MemberSurname on the server.
        /// </summary>
        public SqlServerFixtureMemberView MapSqliteToSqlServerFixtureMember(SqliteFixtureMember m)
        {
            // FixtureMemberId goes up as it is stored locally, so a row created on the device
            // sends whatever key the local store gave it. IsActive, SyncRequired and any action
            // are not set on the outgoing view.
            return new SqlServerFixtureMemberView
            {
                FixtureMemberId = m.FixtureMemberId,
                FederationFixtureId = m.FederationFixtureId,
                IsHomeTeam = m.IsHomeTeam,
                AffiliateLeagueV1Id = m.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = m.AffiliateMemberV1Id,
                MemberId = m.MemberId,
                CalendarSeasonId = m.CalendarSeasonId,
                MemberName = m.Name,
                MemberSurname = m.Surname,
                MemberFullname = m.MemberFullname,
                MemberCode = m.MemberCode,
                IsCaptain = m.IsCaptain,
                IsViceCaptain = m.IsViceCaptain,
                IsGoalKeeper = m.IsGoalKeeper,
                PlayerNumber = m.PlayerNumber
            };
        }
        /// <summary>
        /// Converts a local goal event for upload. The local RecordedAt becomes the server
        /// CreatedDateTime; the reverse mapping below reads it back from there.
        /// </summary>
        public SqlServerFixtureGoalEventView MapSqliteToSqlServerFixtureGoalEvent(SqliteFixtureGoalEvent e)
        {
            // No SyncRequired or Action value is set on the outgoing view; the event's ids, names,
            // goal type, time, awarding official and remark go up unchanged.
            return new SqlServerFixtureGoalEventView
            {
                FixtureGoalEventId = e.FixtureGoalEventId,
                FederationFixtureId = e.FederationFixtureId,
                FixtureMemberId = e.FixtureMemberId,
                MemberId = e.MemberId,
                MemberName = e.MemberName,
                MemberSurname = e.MemberSurname,
                MemberFullname = e.MemberFullname,
                AffiliateLeagueV1Id = e.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = e.AffiliateMemberV1Id,
                CalendarSeasonId = e.CalendarSeasonId,
                IsHomeTeam = e.IsHomeTeam,
                IsIncrement = e.IsIncrement,
                GoalTypeId = e.GoalTypeId,
                GoalType = e.GoalType,
                GoalTime = e.GoalTime,
                OfficialAwardedMemberId = e.OfficialAwardedMemberId,
                Remark = e.Remark,
                CreatedDateTime = e.RecordedAt
            };
        }

        // ---- SQL Server → SQLite fixture ----
        public SqliteFixtureGoalEvent MapSqlToSqliteFixtureGoalEvent(SqlServerFixtureGoalEventView s)
        {
            // Defaults fill server nulls: FixtureMemberId becomes 0, IsHomeTeam becomes false,
            // GoalType becomes "Goal" and RecordedAt becomes the current UTC time. Every
            // downloaded event gets Action "Add". Traced: an event uploaded with RecordedAt T
            // comes back with CreatedDateTime T and so RecordedAt T, but one whose CreatedDateTime
            // is null gets the time of this call instead.
            return new SqliteFixtureGoalEvent
            {
                FixtureGoalEventId = s.FixtureGoalEventId,
                FederationFixtureId = s.FederationFixtureId,
                FixtureMemberId = s.FixtureMemberId ?? 0,
                MemberId = s.MemberId,
                MemberName = s.MemberName,
                MemberSurname = s.MemberSurname,
                MemberFullname = s.MemberFullname,
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = s.AffiliateMemberV1Id,
                CalendarSeasonId = s.CalendarSeasonId,
                IsHomeTeam = s.IsHomeTeam ?? false,
                IsIncrement = s.IsIncrement,
                GoalTypeId = s.GoalTypeId,
                GoalType = s.GoalType ?? "Goal",
                GoalTime = s.GoalTime,
                OfficialAwardedMemberId = s.OfficialAwardedMemberId,
                Remark = s.Remark,
                RecordedAt = s.CreatedDateTime ?? DateTime.UtcNow,
                SyncRequired = false, // item came from server
                Action = "Add"
            };
        }

        /// <summary>
        /// A null GoalType text is stored as an empty string.
        /// </summary>
        internal SqliteGoalType MapSqlToSqliteGoalType(SqlServerGoalType sqlServerGoalType)
        {
            // GoalTypeId is read before the null-conditional operator is used, so a null argument
            // throws at that first read. For a non-null argument, a null GoalType text becomes "".
            return new SqliteGoalType
            {
                GoalTypeId = sqlServerGoalType.GoalTypeId,
                GoalType = sqlServerGoalType?.GoalType ?? string.Empty,
            };
        }

        // ---- SQL Server → SQLite fixture ----
        internal SqliteFixturePenaltyEvent MapSqlToSqliteFixturePenaltyEvent(object s)
        {
            // This is a hard cast, so a null argument gives null here, and the next property read
            // then throws.
            var value = (SqlServerFixturePenaltyEventView)s;

            // The hard cast also throws InvalidCastException when s is an object of another type.
            // The penalty type, remark and home-side flag are copied as they are, and downloaded
            // rows get SyncRequired false so they are not sent back.
            return new SqliteFixturePenaltyEvent
            {
                FixturePenaltyEventId = value.FixturePenaltyEventId,
                FederationFixtureId = value.FederationFixtureId,
                FixtureMemberId = value.FixtureMemberId,
                IsHomeTeam = value.IsHomeTeam,
                IsIncrement = value.IsIncrement,
                PenaltyType = value.PenaltyType,
                Remark = value.Remark,
                SyncRequired = false
            };
        }

        // ---- SQLite → SQL Server fixture ----
        public SqlServerFixturePenaltyEventView MapSqliteToSqlServerFixturePenaltyEvent(SqliteFixturePenaltyEvent e)
        {
            // SyncRequired null goes up as false. The "o" round-trip format writes the full date,
            // time and fractional seconds, plus a Z or an offset when the value's kind is Utc or
            // Local, so the text can be parsed back to the same instant.
            return new SqlServerFixturePenaltyEventView
            {
                FixturePenaltyEventId = e.FixturePenaltyEventId,
                FederationFixtureId = e.FederationFixtureId,
                FixtureMemberId = e.FixtureMemberId,
                IsHomeTeam = e.IsHomeTeam,
                IsIncrement = e.IsIncrement,
                PenaltyType = e.PenaltyType,
                Remark = e.Remark,
                SyncRequired = e.SyncRequired ?? false,
                RecordedAt = e.RecordedAt.ToString("o")         // preserve local time
            };
        }

        // ---- SQL Server → SQLite fixture ----

        internal SqliteCardOffence MapSqlToSqliteCardOffence(object s)
        {
            // A hard cast: an object of another type throws InvalidCastException, and a null s
            // passes the cast and then fails on the first property read below.
            var value = (SqlServerCardOffence)s;

            // The offence id is copied unchanged; a null offence text becomes "".
            return new SqliteCardOffence
            {
                CardOffenceId = value.CardOffenceId,
                CardOffence = value.CardOffence ?? string.Empty,
            };
        }

        /// <summary>
        /// Hard cast from object, as in the other object-typed mappers. The flag values are copied
        /// as they are.
        /// </summary>
        internal SqliteFeatureflag MapSqlToSqliteFeatureflag(object s)
        {
            // The same casting rule applies here: a wrong type throws at this line, and a null
            // fails at the first property read.
            var value = (SqlServerFeatureflag)s;

            // The code, description, enabled flag and creation time all keep the server values.
            return new SqliteFeatureflag
            {
                FeatureflagId = value.FeatureflagId,
                FeatureflagCode = value.FeatureflagCode,
                FeatureflagDescription = value.FeatureflagDescription,
                FeatureflagEnabled = value.FeatureflagEnabled,
                CreatedDateTime = value.CreatedDateTime
            };
        }

        /// <summary>
        /// Copies a server user view into the local user table; the server UserId becomes the local
        /// Id, and member code, names, user name and email are copied as they are.
        /// </summary>
        public static SqliteAspNetUser MapSqlToSqliteAspNetUser(SqlServerAspNetUserView s)
        {
            // No defaults are applied, so a null member code or email on the server stays null
            // locally.
            return new SqliteAspNetUser
            {
                Id = s.UserId,
                MemberId = s.MemberId,
                MemberCode = s.MemberCode,
                MemberName = s.MemberName,
                MemberSurname = s.MemberSurname,
                UserName = s.UserName,
                MemberEmail = s.MemberEmail,
            };
        }

        /// <summary>
        /// Converts a local penalty corner event for upload. The field set matches the reverse
        /// mapper below, so a round trip keeps every value.
        /// </summary>
        public SqlServerFixturePenaltyCornerEventView MapSqliteToSqlServerFixturePenaltyCornerEvent(SqliteFixturePenaltyCornerEvent s)
        {
            // CreatedDateTime goes up unchanged, unlike the goal and card uploads, which convert
            // their local time field. No sync flag or action is set on the outgoing view.
            return new SqlServerFixturePenaltyCornerEventView
            {
                FixturePenaltyCornerEventId = s.FixturePenaltyCornerEventId,
                FederationFixtureId = s.FederationFixtureId,
                CalendarSeasonId = s.CalendarSeasonId,
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                IsHomeTeam = s.IsHomeTeam,
                PenaltyCornerTime = s.PenaltyCornerTime,
                CreatedDateTime = s.CreatedDateTime,
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
            };
        }
        /// <summary>
        /// Downloaded penalty corners are not flagged for upload.
        /// </summary>
        public SqliteFixturePenaltyCornerEvent MapSqlToSqliteFixturePenaltyCornerEvent(SqlServerFixturePenaltyCornerEventView s)
        {
            // Each value assigned by the upload mapper is read back here, so a corner uploaded and
            // then downloaded returns with the same ids, time and side.
            return new SqliteFixturePenaltyCornerEvent
            {
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
                CalendarSeasonId = s.CalendarSeasonId,
                FederationFixtureId = s.FederationFixtureId,
                FixturePenaltyCornerEventId = s.FixturePenaltyCornerEventId,
                IsHomeTeam = s.IsHomeTeam,
                PenaltyCornerTime = s.PenaltyCornerTime,
                CreatedDateTime = s.CreatedDateTime,
                SyncRequired = false,
            };
        }

        /// <summary>
        /// Converts a local penalty stroke event for upload, including its Action value, so the
        /// server side can tell what kind of change was made.
        /// </summary>
        public SqlServerFixturePenaltyStrokeEvent MapSqliteToSqlServerFixturePenaltyStrokeEvent(SqliteFixturePenaltyStrokeEvent s)
        {
            // Member id, member full name, official, remark and both league ids go up with the
            // event, so the server row can hold everything the local row recorded.
            return new SqlServerFixturePenaltyStrokeEvent
            {
                FixturePenaltyStrokeEventId = s.FixturePenaltyStrokeEventId,
                FederationFixtureId = s.FederationFixtureId,
                CalendarSeasonId = s.CalendarSeasonId,
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                IsHomeTeam = s.IsHomeTeam,
                PenaltyStrokeTime = s.PenaltyStrokeTime,
                CreatedDateTime = s.CreatedDateTime,
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
                MemberId = s.MemberId,
                MemberFullname = s.MemberFullname,
                OfficialAwarded = s.OfficialAwarded,
                Remark = s.Remark,
                Action = s.Action,
            };
        }

        /// <summary>
        /// Alias that delegates to the mapper above, so both names always produce the same result.
        /// </summary>
        public SqlServerFixturePenaltyStrokeEvent ToSqlServerFixturePenaltyStrokeEvent(SqliteFixturePenaltyStrokeEvent s)
        {
            // Delegating rather than copying the field list keeps one place to change when the
            // stroke upload changes.
            return MapSqliteToSqlServerFixturePenaltyStrokeEvent(s);
        }

        /// <summary>
        /// Like the other server-to-local event mappers, this one sets SyncRequired to false, so
        /// rows pulled from the server are not queued for upload again. Official, remark and action are
        /// not copied from the server row.
        /// </summary>
        internal SqliteFixturePenaltyStrokeEvent MapSqlToSqliteFixturePenaltyStrokeEvent(SqlServerFixturePenaltyStrokeEvent s)
        {
            // MemberId and MemberFullname are read back, so a downloaded stroke still shows who
            // took it even though OfficialAwarded, Remark and Action are left unset.
            return new SqliteFixturePenaltyStrokeEvent
            {
                AffiliateLeagueId_Away = s.AffiliateLeagueId_Away,
                AffiliateLeagueId_Home = s.AffiliateLeagueId_Home,
                CalendarSeasonId = s.CalendarSeasonId,
                FederationFixtureId = s.FederationFixtureId,
                FixturePenaltyStrokeEventId = s.FixturePenaltyStrokeEventId,
                IsHomeTeam = s.IsHomeTeam,
                PenaltyStrokeTime = s.PenaltyStrokeTime,
                CreatedDateTime = s.CreatedDateTime,
                SyncRequired = false,
                MemberId = s.MemberId,
                MemberFullname = s.MemberFullname,
            };
        }

        /// <summary>
        /// Converts a server card event for local storage. The server card time is a TimeSpan and
        /// the local one is text holding whole minutes. Names, officials and the home and away
        /// league ids are not present on the server row, so they are filled with empty values here.
        /// </summary>
        internal SqliteFixtureCardEvent MapSqlToSqliteFixtureCardEvent(SqlServerFixtureCardEventView s)
        {
            // Traced card times: 90 minutes gives "90", 10 minutes 45 seconds gives "10" because
            // the cast truncates, and null gives "". RecordedAt falls back to the current UTC time
            // when the server text does not parse, and CreatedDateTime is stamped with the current
            // UTC time on every download. SyncRequired is copied from the server row rather than
            // forced to false.
            return new SqliteFixtureCardEvent
            {
                FixtureCardEventId = s.FixtureCardEventId,
                FederationFixtureId = s.FederationFixtureId,
                FixtureMemberId = s.FixtureMemberId,
                MemberId = s.MemberId,
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = s.AffiliateMemberV1Id,
                CalendarSeasonId = s.CalendarSeasonId,
                IsHomeTeam = s.IsHomeTeam,
                IsIncrement = s.IsIncrement,
                CardTime = s.CardTime.HasValue
                    ? ((int)s.CardTime.Value.TotalMinutes).ToString()
                    : string.Empty,
                MemberName = string.Empty, // not used in SQL Server
                MemberSurname = string.Empty, // not used in SQL Server
                MemberFullname = string.Empty, // not used in SQL Server
                Description = string.Empty, // not used in SQL Server
                Official = string.Empty, // not used in SQL Server
                OfficialAwarded = string.Empty, // not used in SQL Server
                AffiliateLeagueId_Home = 0, // not used in SQL Server
                AffiliateLeagueId_Away = 0, // not used in SQL Server
                Remark = s.Remark ?? string.Empty,
                RecordedAt = DateTime.TryParse(s.RecordedAt, out var dt) ? dt : DateTime.UtcNow,
                CreatedDateTime = DateTime.UtcNow, // not used in SQL Server
                SyncRequired = s.SyncRequired
            };
        }

        /// <summary>
        /// Converts a locally recorded card event for upload. The local card time is free text and
        /// the server holds a TimeSpan, so several text formats are accepted here.
        /// </summary>
        public SqlServerFixtureCardEventView MapSqliteToSqlServerFixtureCardEvent(SqliteFixtureCardEvent e)
        {
            // Traced card times: "15" parses as an int, giving 15 minutes. "1:30" fails the int
            // parse, reads as 1 hour 30 minutes and gives 90 minutes. "0:10:45" gives 10 minutes
            // because the cast truncates. "1.00:00:00" reads as one whole day with no hours,
            // minutes or seconds, so it gives 1 minute, not 1440. Null, "" and other unparsable
            // text give a null CardTime. A bare number like "2" never reaches the day rule because
            // the int parse catches it first.
            return new SqlServerFixtureCardEventView
            {
                FixtureCardEventId = e.FixtureCardEventId,
                FederationFixtureId = e.FederationFixtureId,
                FixtureMemberId = e.FixtureMemberId,
                MemberId = e.MemberId,
                AffiliateLeagueV1Id = e.AffiliateLeagueV1Id,
                AffiliateMemberV1Id = e.AffiliateMemberV1Id,
                CalendarSeasonId = e.CalendarSeasonId,
                IsHomeTeam = e.IsHomeTeam,
                IsIncrement = e.IsIncrement,
                CardTime = int.TryParse(e.CardTime, out var m)
                    ? TimeSpan.FromMinutes(m)
                    : TimeSpan.TryParse(e.CardTime, out var ts)
                        ? TimeSpan.FromMinutes(ts.Days > 0 && ts.Hours == 0 && ts.Minutes == 0 && ts.Seconds == 0
                            ? ts.Days // old-style "Days-only" payload
                            : (int)ts.TotalMinutes) // normal H:mm:ss payload
                        : (TimeSpan?)null,
                PenaltyType = e.PenaltyType,
                PenaltyTypeId = e.PenaltyTypeId,
                Remark = e.Remark,
                RecordedAt = e.RecordedAt.ToString("o"), // preserve local time
                SyncRequired = e.SyncRequired ?? false
            };
        }

        /// <summary>
        /// Mirrors the current-season member mapping into the all-members table, with the same
        /// defaults for member code and season id.
        /// </summary>
        internal WelvaDor.Data.Models.Sqlite.SqliteAllCurrentSeasonMember MapSqlToSqliteAllCurrentSeasonMember(WelvaDor.Data.Models.SqlServer.SqlServerCurrentSeasonMember sqlServerCurrentSeasonMember)
        {
            // The two current-season mappers share no code, so a field added to one is not carried
            // into the other and the two local tables can drift apart. Traced as in that mapper:
            // CalendarSeasonId null gives 0, and MemberCode null gives "".
            return new WelvaDor.Data.Models.Sqlite.SqliteAllCurrentSeasonMember
            {
                MemberId = sqlServerCurrentSeasonMember.MemberId,
                Name = sqlServerCurrentSeasonMember.Name,
                Surname = sqlServerCurrentSeasonMember.Surname,
                Email = sqlServerCurrentSeasonMember.Email,
                Cellphone = sqlServerCurrentSeasonMember.Cellphone,
                IdNumber = sqlServerCurrentSeasonMember.IdNumber,
                IsActive = sqlServerCurrentSeasonMember.IsActive,
                Gender = sqlServerCurrentSeasonMember.Gender,
                GenderId = sqlServerCurrentSeasonMember.GenderId,
                Race = sqlServerCurrentSeasonMember.Race,
                RaceId = sqlServerCurrentSeasonMember.RaceId,
                AssociationName = sqlServerCurrentSeasonMember.AssociationName,
                AssociationMemberCode = sqlServerCurrentSeasonMember.AssociationMemberCode,
                FederationName = sqlServerCurrentSeasonMember.FederationName,
                AffiliateName = sqlServerCurrentSeasonMember.AffiliateName,
                AffiliateDateJoined = sqlServerCurrentSeasonMember.AffiliateDateJoined,
                LeagueName = sqlServerCurrentSeasonMember.LeagueName,
                LeagueDescription = sqlServerCurrentSeasonMember.LeagueDescription,
                AssociationFederationAffiliateId = sqlServerCurrentSeasonMember.AssociationFederationAffiliateId,
                MemberFullname = sqlServerCurrentSeasonMember.MemberFullname,
                FederationMemberV1Id = sqlServerCurrentSeasonMember.FederationMemberV1Id,
                AffiliateMemberV1Id = sqlServerCurrentSeasonMember.AffiliateMemberV1Id,
                AssociationFederationId = sqlServerCurrentSeasonMember.AssociationFederationId,
                MemberCode = sqlServerCurrentSeasonMember.MemberCode ?? string.Empty,
                CalendarSeasonId = sqlServerCurrentSeasonMember.CalendarSeasonId ?? 0,
            };
        }

        /// <summary>
        /// Converts a server standings row for local storage. Any exception while building the row
        /// is caught and turns into a null result, so callers must skip or filter nulls instead of
        /// inserting them.
        /// </summary>
        internal SqliteLeagueStandings MapSqlToSqliteLeagueStandings(SqlServerLeagueStandings s)
        {
            // The try block wraps both the choice of ranking and the object creation, so a null
            // argument, which throws on the first property read, also comes back as null.
            try
            {
                // sql server has both Position and Ranking columns, take the value > 0 between them
                var ranking = s.Ranking > 0 ? s.Ranking : s.Position;

                // Traced: Ranking 2 with Position 5 stores 2 in both fields, and Ranking 0 with
                // Position 3 stores 3 in both. Both local columns get the same value, so the local
                // Position no longer holds the server's own Position when Ranking is positive.
                return new SqliteLeagueStandings
                {
                    AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                    CalendarSeasonId = s.CalendarSeasonId,
                    LeagueGenderId = s.LeagueGenderId,
                    LeagueId = s.LeagueId,
                    LeagueName = s.LeagueName,
                    AffiliateLeagueName = s.AffiliateLeagueName,
                    AffiliateId = s.AffiliateId,
                    AffiliateName = s.AffiliateName,
                    Position = ranking,
                    Ranking = ranking,
                    Played = s.Played,
                    Won = s.Won,
                    Drawn = s.Drawn,
                    Lost = s.Lost,
                    GoalsFor = s.GoalsFor,
                    GoalsAgainst = s.GoalsAgainst,
                    GoalDifference = s.GoalDifference,
                    Points = s.Points
                };
            }
            catch (Exception)
            {
                // The exception is dropped without logging, so a null here gives no hint of which
                // field failed.
                return null;
            }
        }

        /// <summary>
        /// The coach and manager full names are always null here because the server row has no name
        /// columns to fill them. Downloaded rows are not flagged for upload.
        /// </summary>
        internal SqliteAffiliateLeague MapSqlToSqliteAffiliateLeague(SqlServerAffiliateLeague s)
        {
            // CoachMemberId, ManagerMemberId and ByMemberId are copied, so those ids are the only
            // link from this local row to the coach, manager and acting member. The active flag,
            // date range, gender and season are copied as they are.
            return new SqliteAffiliateLeague
            {
                AffiliateLeagueV1Id = s.AffiliateLeagueV1Id,
                LeagueId = s.LeagueId,
                GenderId = s.GenderId,
                AffiliateLeagueName = s.AffiliateLeagueName,
                AssociationFederationAffiliateId = s.AssociationFederationAffiliateId,
                AffiliateLeagueDateFrom = s.AffiliateLeagueDateFrom,
                AffiliatLeagueDateTo = s.AffiliatLeagueDateTo,
                CalendarSeasonId = s.CalendarSeasonId,
                IsActive = s.IsActive,
                ByMemberId = s.ByMemberId,
                CoachMemberId = s.CoachMemberId,
                ManagerMemberId = s.ManagerMemberId,
                CoachFullname = null,
                ManagerFullname = null,
                SyncRequired = false
            };
        }
    }
}
