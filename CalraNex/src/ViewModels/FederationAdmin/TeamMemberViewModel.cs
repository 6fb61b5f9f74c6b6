/*
 * Two plain option types each pair a numeric id with a display name, which defaults to empty
 * rather than null.
 */
using CalraNex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.ViewModels.FederationAdmin;

public class LeagueOption
{
    public int LeagueId { get; set; }
    public string LeagueName { get; set; } = string.Empty;
}

public class GenderOption
{
    public int GenderId { get; set; }
    public string GenderName { get; set; } = string.Empty;
}
