/*
 * Maps one association membership of a member for a calendar season, with a code, an active flag
 * and a date range; the link id is the primary key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAssociationMember
    {
        [Key]
        [JsonPropertyName("associationMemberV1Id")]
        public int AssociationMemberV1Id { get; set; }

        [JsonPropertyName("memberId")]
        public int MemberId { get; set; }

        [JsonPropertyName("associationMemberDateFrom")]
        [Column(TypeName = "datetime2")]
        public DateTime AssociationMemberDateFrom { get; set; }

        [JsonPropertyName("associationMemberDateTo")]  
        [Column(TypeName = "datetime2")]
        public DateTime AssociationMemberDateTo { get; set; }

        [JsonPropertyName("associationId")]
        public int AssociationId { get; set; }

        [JsonPropertyName("calendarSeasonId")]
        public int CalendarSeasonId { get; set; }

        [JsonPropertyName("isActive")]
        public bool IsActive { get; set; }

        [JsonPropertyName("associationMemberCode")]
        [Column(TypeName = "nvarchar(max)")]
        public string AssociationMemberCode { get; set; } = string.Empty;
    }
}
