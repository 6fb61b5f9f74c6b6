using CalraNex.Models;
using CalraNex.PageModels;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls.Internals;
using System.ComponentModel;

namespace CalraNex.Pages;

public partial class ProjectDetailPage : ContentPage
{
#if LEFT_OUT_REPEAT // a repeat of the page's constructor (ProjectDetailPage.xaml.cs, the one DI uses); it names a logger that exists nowhere
	public ProjectDetailPage()
	{
		InitializeComponent();
		_logger = LoggingService.CreateLogger<ProjectDetailPage>();
	}
#endif

	private static object? GetAppResource(string key)
	{
		// Returns null when there is no running application or the key is absent.
		if (Application.Current?.Resources is { } resources && resources.TryGetValue(key, out var value))
			return value;
		return null;
	}

	private static DataTemplate CreateIconTemplate() => new DataTemplate(() =>
	{
		var grid = new Grid
		{
			RowDefinitions =
			{
				new RowDefinition(GridLength.Auto),
				new RowDefinition(new GridLength(4))
			},
			RowSpacing = (double)GetAppResource("size60")!
		};

		// Each template instance gets its own name scope, so the Setter TargetName values resolve
		// to this item's indicator and names don't collide across items.
		var scope = new NameScope();
		NameScope.SetNameScope(grid, scope);

		var iconImage = new Label
		{
			FontFamily = "FluentUI",
			FontSize = 24,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			StyleId = "IconImage"
		};
		iconImage.SetBinding(Label.TextProperty, nameof(IconData.Icon));
		iconImage.SetBinding(SemanticProperties.DescriptionProperty, nameof(IconData.Description));
		SemanticProperties.SetHint(iconImage, "Icon representing the type of task . Tap to select");
		// The first colour applies in the light theme and the second in the dark theme.
		iconImage.SetAppTheme(Label.TextColorProperty, GetAppResource("DarkOnLightBackground"), GetAppResource("LightOnDarkBackground"));
		((INameScope)scope).RegisterName("IconImage", iconImage);

		var selectedIndicator = new BoxView
		{
			Color = GetAppResource("Primary") as Color,
			HeightRequest = 4,
			HorizontalOptions = LayoutOptions.Fill,
			StyleId = "SelectedIndicator"
		};
		// This places the indicator in the fixed 4-unit row beneath the icon.
		Grid.SetRow(selectedIndicator, 1);
		((INameScope)scope).RegisterName("SelectedIndicator", selectedIndicator);

		var normalState = new VisualState { Name = "Normal" };
		normalState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
		normalState.Setters.Add(new Setter { TargetName = "SelectedIndicator", Property = VisualElement.IsVisibleProperty, Value = false });

		var selectedState = new VisualState { Name = "Selected" };
		selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Transparent });
		selectedState.Setters.Add(new Setter { Property = VisualElement.BackgroundProperty, Value = Brush.Transparent });
		selectedState.Setters.Add(new Setter { TargetName = "SelectedIndicator", Property = VisualElement.IsVisibleProperty, Value = true });

		var commonStates = new VisualStateGroup { Name = "CommonStates" };
		commonStates.States.Add(normalState);
		commonStates.States.Add(selectedState);
		// The group must sit on the template's root so that selection can switch between "Normal"
		// and "Selected".
		VisualStateManager.GetVisualStateGroups(grid).Add(commonStates);

		grid.Children.Add(iconImage);
		grid.Children.Add(selectedIndicator);
		return grid;
	});
}
