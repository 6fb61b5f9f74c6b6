/*
 * Adds the member's full name and cellphone to every inherited column, and serializes with the
 * inherited JSON names plus these two.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerAffiliateLeagueMemberView : SqlServerAffiliateLeagueMember
    {
        [JsonPropertyName("memberFullname")]
        public string MemberFullname { get; set; }   

        [JsonPropertyName("cellphone")]
        public string Cellphone { get; set; }
    }
}
