using Microsoft.Maui.Controls;
using System.Reflection;

namespace CalraNex.Behaviors;

/// <summary>
/// Shows the Windows hand/pointer cursor when the user hovers over the attached element.
/// Only affects Windows — no-ops on other platforms via compiled platform guards.
/// Attach to any View that should feel clickable (SfButton, Border, Label…).
/// </summary>
public class HandCursorBehavior : Behavior<View>
{
    private PointerGestureRecognizer? _recognizer;

    protected override void OnAttachedTo(View view)
    {
        base.OnAttachedTo(view);
        _recognizer = new PointerGestureRecognizer();
        _recognizer.PointerEntered += OnPointerEntered;
        _recognizer.PointerExited  += OnPointerExited;
        view.GestureRecognizers.Add(_recognizer);
    }

    protected override void OnDetachingFrom(View view)
    {
        base.OnDetachingFrom(view);
        if (_recognizer != null)
        {
            _recognizer.PointerEntered -= OnPointerEntered;
            _recognizer.PointerExited  -= OnPointerExited;
            view.GestureRecognizers.Remove(_recognizer);
            _recognizer = null;
        }
    }

    private void OnPointerEntered(object? _, PointerEventArgs e) => SetCursor(e, isHovering: true);
    private void OnPointerExited (object? _, PointerEventArgs e) => SetCursor(e, isHovering: false);

    private static void SetCursor(PointerEventArgs e, bool isHovering)
    {
#if WINDOWS
        var uiElement = e.PlatformArgs?.Sender as Microsoft.UI.Xaml.UIElement;
        if (uiElement != null)
        {
            var shape  = isHovering
                ? Microsoft.UI.Input.InputSystemCursorShape.Hand
                : Microsoft.UI.Input.InputSystemCursorShape.Arrow;
            var cursor = Microsoft.UI.Input.InputSystemCursor.Create(shape);
            typeof(Microsoft.UI.Xaml.UIElement)
                .GetProperty("ProtectedCursor", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(uiElement, cursor);
        }
#endif
    }
}
