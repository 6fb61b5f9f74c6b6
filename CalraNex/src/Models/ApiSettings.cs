/*
 * Holds three URL strings for the API, each defaulting to empty rather than null.
 */
namespace CalraNex.Models;

public class ApiSettings
{
    public string BaseUrl { get; set; } = string.Empty; 
    public string LocalBaseUrl { get; set; } = string.Empty;
    public string ProductionUrl { get; set; } = string.Empty;
}
