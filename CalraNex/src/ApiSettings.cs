/*
 * Plain holder of three API address strings, each defaulting to empty.
 */
namespace CalraNex;

public class ApiSettings
{
    public string BaseUrl { get; set; } = string.Empty;
    public string LocalBaseUrl { get; set; } = string.Empty;
    public string ProductionUrl { get; set; } = string.Empty;
}
