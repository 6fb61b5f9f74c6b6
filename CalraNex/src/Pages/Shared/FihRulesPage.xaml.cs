using CalraNex.Services;
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Pages.Shared;

/// <summary>
/// Shows the FIH rules document the settings name and opens it.
/// </summary>
public partial class FihRulesPage : ContentPage
{
    private readonly IDocumentService _documentService;
    private readonly IAlertService _alertService;

    public FihRulesPage(IDocumentService documentService, IAlertService alertService)
    {
        InitializeComponent();
        _documentService = documentService;
        _alertService = alertService;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // The binding changes only on success. On failure the message is shown and the page
            // keeps its previous context.
            BindingContext = await _documentService.GetFihRulesInfoAsync();
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// This is an async void event handler with no caller to receive errors, so they are caught and
    /// shown here.
    /// </summary>
    private async void OnOpenClicked(object? sender, EventArgs e)
    {
        try
        {
            await _documentService.OpenFihRulesAsync();
        }
        catch (Exception ex)
        {
            await _alertService.ShowAsync("Error", ex.Message, "OK");
        }
    }
}
