/*
 * Pairs a card offence id with its text, mapped to the JSON names cardOffenceId and cardOffence.
 */
using System.Text.Json.Serialization;

namespace WelvaDor.Data.Models.SqlServer
{
    public class SqlServerCardOffence
    {
        [JsonPropertyName("cardOffenceId")]
        public int CardOffenceId { get; set; }

        [JsonPropertyName("cardOffence")]
        public string CardOffence { get; set; }
    }
}
