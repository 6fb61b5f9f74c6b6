/*
 * Records whether one affiliate-admin member-role entry, identified by member and role ids, has
 * been synced. It holds a nullable synced flag and the sync date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerSyncffiliateAdminMemberRolesToAspnetUserRole
{
    [Key]
    [JsonPropertyName("sqlServerSyncffiliateAdminMemberRolesToAspnetUserRoleId")]
    public int SqlServerSyncffiliateAdminMemberRolesToAspnetUserRoleId { get; set; }

    [JsonPropertyName("sqlServerAffiliateAdminMemberRoleId")]
    public int SqlServerAffiliateAdminMemberRoleId { get; set; }

    [JsonPropertyName("memberId")]
    public int MemberId { get; set; }

    /// <summary>
    /// RoleId is an int here, while SqlServerMemberRoleView keeps RoleId as a string.
    /// </summary>
    [JsonPropertyName("roleId")]
    public int RoleId { get; set; }

    /// <summary>
    /// The flag is nullable, so it can be true, false or unset.
    /// </summary>
    [JsonPropertyName("isSynced")]
    public bool? IsSynced { get; set; }

    /// <summary>
    /// DateSynced is filled with the UTC time of construction even when IsSynced is null or false.
    /// A date alone therefore does not prove that a sync happened.
    /// </summary>
    [JsonPropertyName("dateSynced")]
    public DateTime? DateSynced { get; set; } = DateTime.UtcNow;
}
