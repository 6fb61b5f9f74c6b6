/*
 * Root object holding the project list, which starts empty rather than null.
 */
using System.Collections.Generic;

namespace CalraNex.Models;

public class ProjectsJson
{
    public List<Project> Projects { get; set; } = new();
}
