// Stand-in for Syncfusion.Maui.Expander (SfExpander): a plain MAUI view that shows its Header and,
// while IsExpanded, its Content; tapping the header toggles IsExpanded.
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Syncfusion.Maui.Expander;

public enum ExpanderIconPosition { Start, End, None }

[ContentProperty(nameof(Content))]
public class SfExpander : VerticalStackLayout
{
    public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(SfExpander),
        propertyChanged: (b, _, n) => ((SfExpander)b).headerHost.Content = (View?)n);

    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfExpander),
        propertyChanged: (b, _, n) => ((SfExpander)b).contentHost.Content = (View?)n);

    public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SfExpander), false,
        BindingMode.TwoWay, propertyChanged: (b, _, _) => ((SfExpander)b).UpdateState());

    public static readonly BindableProperty HeaderIconPositionProperty = BindableProperty.Create(nameof(HeaderIconPosition),
        typeof(ExpanderIconPosition), typeof(SfExpander), ExpanderIconPosition.End, propertyChanged: (b, _, _) => ((SfExpander)b).UpdateState());

    readonly ContentView headerHost = new();
    readonly ContentView contentHost = new() { IsVisible = false };
    readonly Label icon = new() { VerticalOptions = LayoutOptions.Center, Margin = new Thickness(8, 0) };

    public SfExpander()
    {
        var header = new Grid { ColumnDefinitions = { new(GridLength.Auto), new(GridLength.Star), new(GridLength.Auto) } };
        header.Add(headerHost, 1);
        header.Add(icon, 2);
        header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => IsExpanded = !IsExpanded) });
        Children.Add(header);
        Children.Add(contentHost);
        UpdateState();
    }

    public View? Header { get => (View?)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

    public ExpanderIconPosition HeaderIconPosition
    {
        get => (ExpanderIconPosition)GetValue(HeaderIconPositionProperty);
        set => SetValue(HeaderIconPositionProperty, value);
    }

    void UpdateState()
    {
        contentHost.IsVisible = IsExpanded;
        icon.Text = IsExpanded ? "▾" : "▸";
        icon.IsVisible = HeaderIconPosition != ExpanderIconPosition.None;
        Grid.SetColumn(icon, HeaderIconPosition == ExpanderIconPosition.Start ? 0 : 2);
    }
}

/// <summary>The name FixturePage.xaml uses for the expander.</summary>
public class Expander : SfExpander
{
}
