/*
 * Describes one official registered with a federation for a season, and serves as both the table
 * mapping and the JSON shape. Each stored property has a camelCase JsonPropertyName, so payloads
 * use those names whatever the serializer's naming policy. Two computed flags turn the nullable
 * umpire and tech-table markers into plain booleans and are kept out of the table.
 */
using System;
using WelvaDor.Data.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFederationOfficial : ISyncableEntity
{
    [Key]
    [JsonPropertyName("federationOfficialId")]
    public int FederationOfficialId { get; set; }
    
    [JsonPropertyName("associationFederationId")]
    public int AssociationFederationId { get; set; }
    
    [JsonPropertyName("federationMemberV1Id")]
    public int FederationMemberV1Id { get; set; }
    
    [JsonPropertyName("calendarSeasonId")]
    public int CalendarSeasonId { get; set; }
    
    [JsonPropertyName("officialTypeId")]
    public int? OfficialTypeId { get; set; }
    
    [JsonPropertyName("lastChangeDateTime")]
    public DateTime? LastChangeDateTime { get; set; }
    
    [JsonPropertyName("memberEmail")]
    public string? MemberEmail { get; set; }
    
    [JsonPropertyName("memberName")]
    public string? MemberName { get; set; }
    
    [JsonPropertyName("memberSurname")]
    public string? MemberSurname { get; set; }
    
    [JsonPropertyName("memberFullname")]
    public string? MemberFullname { get; set; }
    
    [JsonPropertyName("isUmpire")]
    public bool? IsUmpire { get; set; }
    
    [JsonPropertyName("isTechTable")]
    public bool? IsTechTable { get; set; }
    
    [JsonPropertyName("memberId")]
    public int? MemberId { get; set; }

    /// <summary>
    /// Null reads as false here: IsUmpire null gives false and IsUmpire true gives true, and
    /// NotMapped keeps the result out of the table.
    /// </summary>
    [NotMapped]
    public bool IsUmpireVisible => IsUmpire ?? false;

    [NotMapped]
    public bool IsTechTableVisible => IsTechTable ?? false;
 
    /// <summary>
    /// These sync columns have no JsonPropertyName, so in JSON they take the serializer's default
    /// naming for the property name.
    /// </summary>
    [Column("SyncRequired")]
    public bool? SyncRequired { get; set; }
    
    [Column("IsSyncToSqlServerSuccess")]
    public bool? IsSyncToSqlServerSuccess { get; set; }     
    
    [Column("IsDelete")]
    public bool? IsDelete  { get; set; }  
}
