using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace CalraNex
{
    public partial class AppShell
    {
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Auto),
                        new ColumnDefinition(GridLength.Star)
                    },
                    Padding = new Thickness(10, 5),
                    InputTransparent = true
                };

                var icon = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    InputTransparent = true
                };
                icon.SetBinding(Image.SourceProperty, new Binding("IconImageSource"));

                var iconFrame = new Frame
                {
                    Content = icon,
                    BackgroundColor = Colors.Black,
                    Padding = new Thickness(8),
                    CornerRadius = 8f,
                    HasShadow = false,
                    WidthRequest = 40,
                    HeightRequest = 40,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 10, 0),
                    InputTransparent = true
                };
                Grid.SetColumn(iconFrame, 0);
                grid.Children.Add(iconFrame);

                var title = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16,
                    InputTransparent = true
                };
                Grid.SetColumn(title, 1);
                title.SetBinding(Label.TextProperty, new Binding("Text"));
                title.SetValue(Label.TextColorProperty, FindResource("LightOnDarkBackground"));
                grid.Children.Add(title);

                return grid;
            });
        }

        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
