/*
 * One row of the Tag table; ToString gives the Title, so a control that shows the object shows its
 * name.
 */
namespace CalraNex.Models;

public class Tag
{
    public int ID { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Color { get; set; } = "#FF0000";

    public override string ToString() => Title;
}
