// Stand-in for Syncfusion.Maui.DataGrid (SfDataGrid): a plain MAUI view listing the rows of ItemsSource
// under a header, one cell a column by its MappingName; tapping a row (or TapRow) raises CellTapped.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.DataGrid;

public enum DataGridSelectionMode { None, Single }

public enum AutoGenerateColumnsMode { None }

public enum ColumnWidthMode { None, Fill }

public class DataGridStyle
{
    public Color HeaderRowTextColor { get; set; } = Colors.Black;
    public Color HeaderRowBackground { get; set; } = Colors.LightGray;
    public Color RowTextColor { get; set; } = Colors.Black;
    public Color RowBackground { get; set; } = Colors.White;
    public Color AlternateRowBackground { get; set; } = Colors.White;
    public Color SelectionBackground { get; set; } = Colors.LightBlue;
    public Color SelectedRowTextColor { get; set; } = Colors.Black;
}

public class DataGridTextColumn
{
    public string MappingName { get; set; } = string.Empty;
    public string HeaderText { get; set; } = string.Empty;
    public double Width { get; set; } = double.NaN;
}

public class DataGridCellTappedEventArgs(object? rowData) : EventArgs
{
    public object? RowData { get; } = rowData;
}

public class SfDataGrid : ContentView
{
    public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid),
        propertyChanged: (b, _, n) => ((SfDataGrid)b).rows.ItemsSource = n as IEnumerable);

    public static readonly BindableProperty SelectedRowProperty = BindableProperty.Create(nameof(SelectedRow), typeof(object), typeof(SfDataGrid),
        defaultBindingMode: BindingMode.TwoWay, propertyChanged: (b, _, n) => ((SfDataGrid)b).rows.SelectedItem = n);

    readonly Grid header = new();
    readonly CollectionView rows = new() { SelectionMode = Microsoft.Maui.Controls.SelectionMode.Single };
    DataGridStyle defaultStyle = new();
    ColumnWidthMode columnWidthMode;

    public SfDataGrid()
    {
        Columns.CollectionChanged += (_, _) => Rebuild();
        var body = new Grid { RowDefinitions = { new(GridLength.Auto), new(GridLength.Star) } };
        body.Add(header, 0, 0);
        body.Add(rows, 0, 1);
        Content = body;
        Rebuild();
    }

    public event EventHandler<DataGridCellTappedEventArgs>? CellTapped;

    public object? ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
    public object? SelectedRow { get => GetValue(SelectedRowProperty); set => SetValue(SelectedRowProperty, value); }
    public ObservableCollection<DataGridTextColumn> Columns { get; } = new();
    /// <summary>
    /// This stub defaults to Single, so TapRow selects the tapped row unless None is set;
    /// Syncfusion's SfDataGrid defaults to None.
    /// </summary>
    public DataGridSelectionMode SelectionMode { get; set; } = DataGridSelectionMode.Single;
    /// <summary>
    /// Stored but never read, and the enum here has only None: columns come only from Columns,
    /// whereas Syncfusion's SfDataGrid generates columns from the item properties by default.
    /// </summary>
    public AutoGenerateColumnsMode AutoGenerateColumnsMode { get; set; }
    public ColumnWidthMode ColumnWidthMode { get => columnWidthMode; set { columnWidthMode = value; Rebuild(); } }
    public DataGridStyle DefaultStyle { get => defaultStyle; set { defaultStyle = value; Rebuild(); } }

    /// <summary>What a tap on the row showing <paramref name="rowData"/> does: selects it and raises CellTapped.</summary>
    public void TapRow(object? rowData)
    {
        if (SelectionMode != DataGridSelectionMode.None)
            SelectedRow = rowData;
        CellTapped?.Invoke(this, new DataGridCellTappedEventArgs(rowData));
    }

    public void ClearSelection() => SelectedRow = null;

    void Rebuild()
    {
        header.Children.Clear();
        header.ColumnDefinitions = Widths();
        header.BackgroundColor = DefaultStyle.HeaderRowBackground;
        for (var i = 0; i < Columns.Count; i++)
            header.Add(new Label { Text = Columns[i].HeaderText, TextColor = DefaultStyle.HeaderRowTextColor, FontAttributes = FontAttributes.Bold, Padding = 6 }, i);
        rows.ItemTemplate = new DataTemplate(CreateRow);
    }

    ColumnDefinitionCollection Widths() => new(Columns.Select(c => new ColumnDefinition(
        !double.IsNaN(c.Width) ? new GridLength(c.Width) : ColumnWidthMode == ColumnWidthMode.Fill ? GridLength.Star : GridLength.Auto)).ToArray());

    View CreateRow()
    {
        var row = new Grid { ColumnDefinitions = Widths(), BackgroundColor = DefaultStyle.RowBackground };
        for (var i = 0; i < Columns.Count; i++)
        {
            var cell = new Label { TextColor = DefaultStyle.RowTextColor, Padding = 6 };
            cell.SetBinding(Label.TextProperty, Columns[i].MappingName);
            row.Add(cell, i);
        }
        var tap = new TapGestureRecognizer { Command = new Command(TapRow) };
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, Binding.SelfPath);
        row.GestureRecognizers.Add(tap);
        VisualStateManager.SetVisualStateGroups(row, new VisualStateGroupList
        {
            new VisualStateGroup
            {
                Name = "CommonStates",
                States =
                {
                    new VisualState { Name = "Normal", Setters = { new Setter { Property = BackgroundColorProperty, Value = DefaultStyle.RowBackground } } },
                    new VisualState { Name = "Selected", Setters = { new Setter { Property = BackgroundColorProperty, Value = DefaultStyle.SelectionBackground } } },
                },
            },
        });
        return row;
    }
}
