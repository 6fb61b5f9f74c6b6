/*
 * Shows official members in a data grid, passes each cell tap to the page model to toggle that
 * member's selection, and clears the grid's selection whenever the model raises MembersReloaded.
 * The page listens for that event only while it is on screen.
 */
using CalraNex.PageModels;
using Microsoft.Extensions.Logging;
using Syncfusion.Maui.DataGrid;

namespace CalraNex.Pages.TechTableAdmin;

public partial class TechTableAdminOfficialMemberSelectPage : ContentPage
{
    private readonly FederationAdminOfficialMemberSelectPageModel _model;

    public TechTableAdminOfficialMemberSelectPage(FederationAdminOfficialMemberSelectPageModel model)
    {
        InitializeComponent();
        _model        = model;
        BindingContext = _model;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Removing the handler before adding it keeps it attached once when the page appears
        // repeatedly.
        _model.MembersReloaded -= OnMembersReloaded;
        _model.MembersReloaded += OnMembersReloaded;
        await _model.InitialiseAsync();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _model.MembersReloaded -= OnMembersReloaded;
    }

    private void OnMembersReloaded(object? sender, EventArgs e)
    {
        dataGrid.ClearSelection();
    }

    private void OnMemberCellTapped(object? sender, DataGridCellTappedEventArgs e)
    {
        // Taps on rows whose data is not a FederationOfficialMemberSelectItem are ignored.
        if (e.RowData is FederationOfficialMemberSelectItem item)
            _model.ToggleSelection(item);
    }
}
