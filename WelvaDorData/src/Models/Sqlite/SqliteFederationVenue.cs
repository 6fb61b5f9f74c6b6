/*
 * A venue row with an active flag and a name that defaults to empty rather than null.
 */
using System.ComponentModel.DataAnnotations;
namespace WelvaDor.Data.Models.Sqlite;

public class SqliteFederationVenue
{
    [Key]
    public int FederationVenueId { get; set; }
    public string FederationVenueName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
}
