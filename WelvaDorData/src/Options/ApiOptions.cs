/*
 * Holds the API base address as a settable value that starts with a built-in default.
 */
namespace WelvaDor.Data.Options;

public class ApiOptions
{
    public string BaseUrl { get; set; } = "https://www.fixtures-hub.example/api";
}
