/*
 * A project with its category, tasks and tags, shaped for JSON. CategoryID is ignored in JSON, so
 * the link travels as the nested Category object.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CalraNex.Models;

public class Project
{
    public int ID { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Icon { get; set; } = string.Empty;

    public Category? Category { get; set; }
    [JsonIgnore]
    public int CategoryID { get; set; }

    /// <summary>
    /// Both lists start empty, so a new project never begins with null collections.
    /// </summary>
    public List<ProjectTask> Tasks { get; set; } = new();
    public List<Tag>         Tags  { get; set; } = new();

    public override string ToString()
    {
        return this.Name ?? "";
    }
}
