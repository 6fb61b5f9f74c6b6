/*
 * Holds an icon value and its description, and both may be null.
 */
namespace CalraNex.Models;

public class IconData
{
    public string? Icon { get; set; }
    public string? Description { get; set; }
}
