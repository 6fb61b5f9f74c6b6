namespace CalraNex.Pages.TechTable;

using CalraNex.Configuration;
using CalraNex.Helpers;
using CalraNex.Models;
using CalraNex.PageModels;
using CalraNex.Services;
using System.Text.Json;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
}
