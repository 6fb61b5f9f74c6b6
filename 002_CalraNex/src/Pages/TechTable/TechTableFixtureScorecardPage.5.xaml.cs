using CalraNex.Models;
using CalraNex.Services;
using CalraNex.Services.ApiClients;
using CalraNex.Services.Audio;
using CalraNex.Services.Security;
using CalraNex.Services.SignalR;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    private sealed partial class TechTableVoteSlotRow
    {
    }
}
