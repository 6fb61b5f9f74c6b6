/*
 * Loads current-season members for a fixed set of affiliate ids through the SQLite member service
 * and exposes them as VirtualMembers, optionally narrowed by FilterText. The constructor builds
 * its own member service from the injected SQL Server and SQLite services and starts an unfiltered
 * load. RefreshCommand reloads with the current FilterText and replaces the collection's contents.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Sqlite;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace CalraNex.PageModels
{
    public class AffiliateAdminMembersViewModel
    {
        private readonly SqliteCurrentSeasonMemberService _memberService;
        private readonly SqlServerCurrentSeasonMemberService _sqlServerCurrentSeasonMemberService;
        private readonly SqliteCrudService<SqliteCurrentSeasonMember> _sqliteCrudService;

        public ObservableCollection<SqliteCurrentSeasonMember> VirtualMembers { get; }

        public string FilterText { get; set; } = string.Empty;

        public bool IsChecking { get; set; }

        public ICommand RefreshCommand { get; }

        public AffiliateAdminMembersViewModel(
            SqlServerCurrentSeasonMemberService sqlServerCurrentSeasonMemberService,
            SqliteCrudService<SqliteCurrentSeasonMember> sqliteCrudService,
            SqliteAffiliateLeagueMemberService affiliateLeagueMemberService)
        {
            _sqlServerCurrentSeasonMemberService = sqlServerCurrentSeasonMemberService;
            _sqliteCrudService = sqliteCrudService;
            // The member service is assembled here from the injected services and a new
            // MapperService.
            var mapper = new MapperService();
            _memberService = new SqliteCurrentSeasonMemberService(
                _sqlServerCurrentSeasonMemberService,
                _sqliteCrudService,
                affiliateLeagueMemberService,
                mapper);

            RefreshCommand = new Command(async () => await RefreshMembersAsync());

            VirtualMembers = new ObservableCollection<SqliteCurrentSeasonMember>();

            // The returned task is not awaited, so the constructor returns before the first load
            // finishes and VirtualMembers fills in afterwards.
            InitializeMembersAsync();
        }

        private async Task InitializeMembersAsync()
        {
            var members = await GetFilteredMembersAsync(string.Empty);
            foreach (var member in members)
            {
                VirtualMembers.Add(member);
            }
        }

        private async Task RefreshMembersAsync()
        {
            IsChecking = true;

            var members = await GetFilteredMembersAsync(FilterText);
            // The new list is fetched before Clear, so the old items stay visible while the query
            // runs.
            VirtualMembers.Clear();
            foreach (var member in members)
            {
                VirtualMembers.Add(member);
            }
            IsChecking = false;
        }

        private async Task<IEnumerable<SqliteCurrentSeasonMember>> GetFilteredMembersAsync(string filter)
        {
            // The ids are fixed, not taken from the signed-in user; members whose affiliate id is
            // null count as 0 and are dropped by the Where below.
            var affiliateIds = new List<int> { 11, 12, 13, 14 };
            var allAffMembers = await _memberService.GetSqliteCurrentSeasonMembersAsync(affiliateIds.ToList());
            IOrderedEnumerable<SqliteCurrentSeasonMember> filteredMembers = allAffMembers
                    .Where(m => affiliateIds.Contains(m.AssociationFederationAffiliateId ?? 0))
                    .OrderBy(m => m.AffiliateName);

            // Apply filter for name, surname or affiliate
            if (!string.IsNullOrWhiteSpace(filter))
            {
                // A member matches when its name, surname or affiliate name contains the filter,
                // ignoring case; a null field counts as no match. The result is ordered by
                // affiliate name again.
                filteredMembers = filteredMembers
                    .Where(m => ((m.Name?.Contains(filter, StringComparison.OrdinalIgnoreCase)
                        ?? false) || (m.Surname?.Contains(filter, StringComparison.OrdinalIgnoreCase)
                        ?? false) || (m.AffiliateName?.Contains(filter, StringComparison.OrdinalIgnoreCase) ?? false)))
                    .OrderBy(m => m.AffiliateName);
            }

            // The query is deferred, so filtering and sorting run only when callers enumerate the
            // result in their foreach.
            return filteredMembers;
        }
    }
}
