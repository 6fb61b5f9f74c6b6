/*
 * Maps one row that links an association member to a federation for a calendar season, with a
 * validity window and an active flag. JsonPropertyName gives each property a camelCase JSON name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFederationMember
{
    [Key]
    [JsonPropertyName("federationMemberV1Id")] public int FederationMemberV1Id { get; set; }
    [JsonPropertyName("associationMemberV1Id")] public int AssociationMemberV1Id { get; set; }
    [JsonPropertyName("associationFederationId")] public int AssociationFederationId { get; set; }
    /// <summary>
    /// Both date bounds are stored as datetime2 and neither is nullable, so every row carries an
    /// end date.
    /// </summary>
    [JsonPropertyName("federationMemberDateFrom")]
    [Column(TypeName = "datetime2")]
    public DateTime FederationMemberDateFrom { get; set; }
    [JsonPropertyName("federationMemberDateTo")]
    [Column(TypeName = "datetime2")]
    public DateTime FederationMemberDateTo { get; set; }
    [JsonPropertyName("calendarSeasonId")] public int CalendarSeasonId { get; set; }
    [JsonPropertyName("isActive")] public bool IsActive { get; set; }
    /// <summary>
    /// Defaults to an empty string, so a new instance never holds null here.
    /// </summary>
    [JsonPropertyName("associationMemberCode")]
    [Column(TypeName = "nvarchar(max)")]
    public string AssociationMemberCode { get; set; } = string.Empty;
}
