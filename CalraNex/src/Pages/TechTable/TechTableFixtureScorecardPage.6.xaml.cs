/*
 * Page that reads a club id from the navigation query, passes it to its page model, and rebuilds
 * ScorecardGrid each time it appears. The rebuild first adds eight fixed-width columns and 70
 * auto-height rows. The slot step then builds a 7×10 list of numbered pairs, replaces the columns
 * with widths derived from the grid's current width, and adds rows only if fewer than needed
 * exist.
 */
using CalraNex.PageModels;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CalraNex.Pages.TechTable;

public partial class TechTableFixtureScorecardPage : ContentPage, IQueryAttributable
{
    public FederationAdminProvisionMemberPageModel viewModel { get; set; }

    private string? _clubIdText;
    public string? ClubIdText
    {
        get => _clubIdText;
        set
        {
            _clubIdText = value;
            ClubId = value; // just forward to the other property
        }
    }

    private string? _clubId;
    public string? ClubId
    {
        get => _clubId;
        set
        {
            _clubId = value;
            _hasClubId = !string.IsNullOrWhiteSpace(value);
        }
    }

    /// <summary>
    /// Null until ClubId is first set, so before then both HasClubId and HasNoClubId read false; a
    /// whitespace-only id counts as absent.
    /// </summary>
    private bool? _hasClubId;
    public bool HasClubId => _hasClubId == true;
    public bool HasNoClubId => _hasClubId == false;

    public TechTableFixtureScorecardPage()
    {
        InitializeComponent();
        BindingContext = viewModel = new FederationAdminProvisionMemberPageModel();
    }

    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        if (query.TryGetValue("clubId", out var value) && value?.ToString() is string text)
            ClubIdText = text;

        // Runs even when this query has no clubId, so a value kept from an earlier navigation is
        // passed to the page model again.
        if (ClubIdText is string cid)
            viewModel.ClubId = cid;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        PopulateScorecardGrid();
    }

    /// <summary>
    /// Grid-based 70-slot round-robin matrix.
    /// 7 groups × 10 slots-per-group = 70 slots.
    /// </summary>
    private void PopulateScorecardGrid()
    {
        // Clearing first means each appearance rebuilds from scratch instead of stacking children,
        // rows and columns onto the previous build.
        ScorecardGrid.Children.Clear();
        ScorecardGrid.RowDefinitions.Clear();
        ScorecardGrid.ColumnDefinitions.Clear();

        // Set up column definitions
        var colDefs = new[] { 44.0, 40, 40, 40, 40, 40, 40, 40 };
        foreach (var cw in colDefs)
            ScorecardGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(cw)));

        // Set up 70 row definitions
        for (int r = 0; r < 70; r++)
            ScorecardGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // That call replaces the columns just added with width-derived ones, while the 70 rows
        // stay.
        PopulateScorecardGridSlots();
    }

    /// <summary>Builds the 7×10=70 slot layout and sizes the grid accordingly.</summary>
    private void PopulateScorecardGridSlots()
    {
        var slotAssignments = new List<(int Row, int Col, int P1, int P2)>();

        // Standard 7-group layout
        int totalTeams = 70;
        // Row r and column c give P1 = r*10+1 and P2 = r*10+c+1; for example, row 2, column 3
        // gives 21 and 24, and column 0 pairs a number with itself.
        for (int row = 0; row < 7; row++)
            for (int col = 0; col < 10; col++)
                slotAssignments.Add((row, col, row * 10 + 1, row * 10 + col + 1));

        // --- Calculate optimal column widths ---
        int tierCols = 8;
        // ceil(70/7.0) is 10, which tierCols caps at 8, so eight team columns follow one tier
        // column.
        int teamCols = Math.Min(tierCols, (int)Math.Ceiling(totalTeams / 7.0));

        // Default container width if Width is not set
        double containerWidth = ScorecardGrid.Width > 0 ? ScorecardGrid.Width : 800;
        double availableWidth = containerWidth - 4; // Subtract margins
        double proportionalColWidth = availableWidth / (teamCols + 1);

        // Apply minimum width for readability
        double tierColWidth = Math.Max(60, Math.Min(proportionalColWidth * 1.5, 100));
        double teamColWidth = Math.Max(40, Math.Min(proportionalColWidth, 80));

        int[] colDefs = new int[teamCols + 1];
        colDefs[0] = (int)tierColWidth;
        for (int i = 1; i <= teamCols; i++) colDefs[i] = (int)teamColWidth;

        ScorecardGrid.ColumnDefinitions.Clear();
        foreach (var cw in colDefs) ScorecardGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(cw)));

        int totalRows = slotAssignments.Max(s => s.Row) + 1;
        // totalRows is 7 here, below the 70 rows already present, so this loop adds none.
        for (int r = ScorecardGrid.RowDefinitions.Count; r < totalRows; r++)
            ScorecardGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
    }
}
