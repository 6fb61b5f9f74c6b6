/*
 * Declares inside the page a private, sealed, partial nested class amt that has a public
 * parameterless constructor with an empty body.
 */
using Microsoft.Maui.Controls;
using CalraNex.Services;
using CalraNex.Data;
using CalraNex.Models;
using System.Net.Http.Json;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    private sealed partial class amt
    {
        public amt()
        {
        }
    }
}
