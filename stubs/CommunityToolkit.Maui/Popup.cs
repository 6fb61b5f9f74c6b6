// Stand-in for CommunityToolkit.Maui's Popup and PopupExtensions (v1-v11 API): a popup is an
// Element holding one view; ShowPopupAsync lists it in OpenPopups until Close(result) ends its task.
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Behaviors")]

namespace CommunityToolkit.Maui.Views;

[ContentProperty(nameof(Content))]
public class Popup : Element
{
    public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
        propertyChanged: (b, o, n) =>
        {
            var popup = (Popup)b;
            if (o is View old) popup.RemoveLogicalChild(old);
            if (n is View view) popup.AddLogicalChild(view);
        });

    public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

    public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
        BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

    TaskCompletionSource<object?>? result;

    public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

    public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }

    public bool CanBeDismissedByTappingOutsideOfPopup
    {
        get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
        set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
    }

    public void Close(object? result = null)
    {
        PopupExtensions.OpenPopups.Remove(this);
        this.result?.TrySetResult(result);
    }

    internal Task<object?> Open()
    {
        result = new TaskCompletionSource<object?>(TaskCreationOptions.RunContinuationsAsynchronously);
        PopupExtensions.OpenPopups.Add(this);
        return result.Task;
    }
}

public static class PopupExtensions
{
    /// <summary>The popups on screen, last shown last; a platform head reads and drives them from here.</summary>
    public static ObservableCollection<Popup> OpenPopups { get; } = new();

    /// <summary>
    /// Unlike the toolkit, which presents the popup on the platform's screen, this only parents it
    /// to the page and adds it to OpenPopups, where the head prints and drives it. Cancelling the
    /// token closes it with a null result.
    /// </summary>
    public static async Task<object?> ShowPopupAsync<TPopup>(this Page page, TPopup popup, CancellationToken token = default)
        where TPopup : Popup
    {
        popup.Parent = page;
        using var registration = token.Register(() => popup.Close());
        return await popup.Open();
    }
}
