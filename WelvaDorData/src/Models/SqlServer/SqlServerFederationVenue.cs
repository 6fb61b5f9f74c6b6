/*
 * Holds a federation venue with its name, which defaults to empty, and an optional active flag.
 */
using System.ComponentModel.DataAnnotations;

namespace WelvaDor.Data.Models.SqlServer;

public class SqlServerFederationVenue
{
	[Key]
	public int FederationVenueId { get; set; }
	public string FederationVenueName { get; set; } = string.Empty;
	public bool? IsActive { get; set; } 
}
