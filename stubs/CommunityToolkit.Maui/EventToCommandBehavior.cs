// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior: runs Command when the named event fires.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    static readonly MethodInfo handlerMethod = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic)!;

    EventInfo? eventInfo;
    Delegate? handler;

    public string? EventName { get => (string?)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        eventInfo = bindable.GetType().GetRuntimeEvent(EventName ?? string.Empty)
            ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: no event '{EventName}' on {bindable.GetType().Name}");
        handler = handlerMethod.CreateDelegate(eventInfo.EventHandlerType!, this);
        eventInfo.AddEventHandler(bindable, handler);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        eventInfo?.RemoveEventHandler(bindable, handler);
        eventInfo = null;
        handler = null;
        base.OnDetachingFrom(bindable);
    }

    /// <summary>
    /// CommandParameter is passed even when it is null, and the event args never reach the command.
    /// When no CommandParameter is given, CommunityToolkit.Maui passes the event args instead,
    /// through EventArgsConverter when one is set.
    /// </summary>
    void OnEvent(object? sender, EventArgs e)
    {
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}
