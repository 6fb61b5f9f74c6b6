// Stand-in for Syncfusion.Maui.Toolkit.Chips.SfChip: a plain MAUI view showing its Text, with a check
// mark in CheckMarkColor while IsChecked.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Syncfusion.Maui.Toolkit.Chips;

public class SfChip : ContentView
{
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfChip),
        propertyChanged: (b, _, n) => ((SfChip)b).text.Text = (string?)n);

    public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfChip), false,
        BindingMode.TwoWay, propertyChanged: (b, _, n) => ((SfChip)b).checkMark.IsVisible = (bool)n);

    public static readonly BindableProperty CheckMarkColorProperty = BindableProperty.Create(nameof(CheckMarkColor), typeof(Color), typeof(SfChip), Colors.Black,
        propertyChanged: (b, _, n) => ((SfChip)b).checkMark.TextColor = (Color)n);

    readonly Label text = new();
    readonly Label checkMark = new() { Text = "✓", IsVisible = false, TextColor = Colors.Black };

    public SfChip()
    {
        Padding = new Thickness(10, 4);
        Content = new HorizontalStackLayout { Spacing = 4, Children = { checkMark, text } };
    }

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public bool IsChecked { get => (bool)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    public Color CheckMarkColor { get => (Color)GetValue(CheckMarkColorProperty); set => SetValue(CheckMarkColorProperty, value); }
}
