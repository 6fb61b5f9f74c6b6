using CalraNex.Models;
using CalraNex.Services;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    private sealed partial class TechTableVoteSlotRow
    {
    }
}
