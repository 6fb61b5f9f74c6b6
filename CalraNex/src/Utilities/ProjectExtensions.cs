/*
 * Returns true for a null project or one whose ID is 0; a false result tells the compiler the
 * project is not null.
 */
using CalraNex.Models;
using System.Diagnostics.CodeAnalysis;
namespace CalraNex.Utilities;

public static class ProjectExtensions
{
    public static bool IsNullOrNew([NotNullWhen(false)] this Project project)
    {
        return project == null || project.ID == 0;
    }
}
