using CalraNex.PageModels;
using Microsoft.Maui.Controls;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;

namespace CalraNex.Pages.TechTable
{
    public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
    {

    }
}
