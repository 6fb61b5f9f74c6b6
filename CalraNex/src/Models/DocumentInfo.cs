/*
 * Holds a document's URL, title and description, each defaulting to an empty string.
 */
namespace CalraNex.Models;

public class DocumentInfo
{
    public string Url { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
}
