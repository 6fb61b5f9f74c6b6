/*
 * A task in a project. ProjectID is excluded from JSON, so the owning project comes from nesting
 * under Project.Tasks.
 */
using System.Text.Json.Serialization;

namespace CalraNex.Models;

public class ProjectTask
{
    public int ID { get; set; }
    public string Title { get; set; } = string.Empty;
    public bool IsCompleted { get; set; }
    [JsonIgnore]
    public int ProjectID { get; set; }
}
