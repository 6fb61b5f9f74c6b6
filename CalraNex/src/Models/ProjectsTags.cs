/*
 * Pairs a ProjectID with a TagID, so each row links one project to one tag.
 */
namespace CalraNex.Models;

public class ProjectsTags
{
    public int ID { get; set; }
    public int ProjectID { get; set; }
    public int TagID { get; set; }
}
