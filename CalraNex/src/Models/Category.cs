/*
 * A category with a title and a hex colour string. ToString returns Title, so the object shows as
 * its title wherever it is turned into text.
 */
using System.Text.Json.Serialization;

namespace CalraNex.Models;

public class Category
{
    public int ID { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Color { get; set; } = "#FF0000"; // Red

    [JsonIgnore]
    public Microsoft.Maui.Controls.Brush ColorBrush
    {
        // Builds a new brush from Color on every read. It is excluded from JSON, so only the hex
        // string is serialized.
        get => new Microsoft.Maui.Controls.SolidColorBrush(Microsoft.Maui.Graphics.Color.FromArgb(Color));
    }

    public override string ToString()
    {
        return this.Title ?? "";
    }
}
