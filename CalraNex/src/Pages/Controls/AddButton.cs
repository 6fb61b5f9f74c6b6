namespace CalraNex.Pages.Controls;

/// <summary>
/// The round "+" button a list page puts in its bottom-right corner to add an item.
/// </summary>
public class AddButton : Button
{
    public AddButton()
    {
        Text = "+";
        FontSize = 24;
        WidthRequest = 56;
        HeightRequest = 56;
        CornerRadius = 28;
        Margin = new Thickness(20);
        HorizontalOptions = LayoutOptions.End;
        VerticalOptions = LayoutOptions.End;
    }
}
