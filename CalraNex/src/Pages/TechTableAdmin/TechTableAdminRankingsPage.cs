using CalraNex.PageModels.Shared;
using CalraNex.Pages.Shared;

namespace CalraNex.Pages.TechTableAdmin;

/// <summary>
/// The tech-table admin's rankings: the league standings (position, points, goal difference),
/// shown through the standings page and its model.
/// </summary>
public class TechTableAdminRankingsPage : LeagueStandingsPage
{
    public TechTableAdminRankingsPage(LeagueStandingsPageModel model) : base(model)
    {
        Title = "Rankings";
    }
}
