/*
 * Holds one row of a role–menu group–menu link combination. It carries the role, the group's names
 * and description, and the link's name, icon, path and sort order. The class therefore flattens
 * menu data per role into a single object for JSON.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerRoleMenuGroupLinksView
{
    /// <summary>
    /// Starts every string except RoleId as empty, so those fields are not null even though their
    /// types allow it. RoleId stays null until set. When System.Text.Json deserializes, this
    /// constructor runs first, so any key missing from the payload keeps the default set here.
    /// </summary>
    public SqlServerRoleMenuGroupLinksView()
    {
        RoleName = string.Empty;
        MenuGroupName = string.Empty;
        MenuGroupDisplayName = string.Empty;
        MenuDescription = string.Empty;
        SqlServerMenuLinkName = string.Empty;
        SqlServerMenuLinkIcon = string.Empty;
        SqlServerMenuLinkPath = string.Empty;
        // The sort order starts at 5 rather than 0. A row whose JSON lacks
        // "sqlServerMenuLinkSortOrder" therefore sorts with value 5.
        SqlServerMenuLinkSortOrder = 5;
    }
    [JsonPropertyName("roleId")]
    public string? RoleId { get; set; }
    [JsonPropertyName("roleName")]
    public string? RoleName { get; set; }
    /// <summary>
    /// The group and link ids are ints with no default set, so they read 0 when missing.
    /// </summary>
    [JsonPropertyName("sqlServerMenuGroupId")]
    public int SqlServerMenuGroupId { get; set; }
    [JsonPropertyName("menuGroupName")]
    public string? MenuGroupName { get; set; }
    [JsonPropertyName("menuGroupDisplayName")]
    public string? MenuGroupDisplayName { get; set; }  
    [JsonPropertyName("menuDescription")]
    public string? MenuDescription { get; set; }
    [JsonPropertyName("sqlServerMenuLinkId")]
    public int SqlServerMenuLinkId { get; set; }
    [JsonPropertyName("sqlServerMenuLinkName")]
    public string? SqlServerMenuLinkName { get; set; }
    [JsonPropertyName("sqlServerMenuLinkIcon")]
    public string? SqlServerMenuLinkIcon { get; set; }
    [JsonPropertyName("sqlServerMenuLinkPath")]
    public string? SqlServerMenuLinkPath { get; set; }
    [JsonPropertyName("sqlServerMenuLinkSortOrder")]
    public int SqlServerMenuLinkSortOrder { get; set; }
}
