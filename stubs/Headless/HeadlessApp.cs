// Stands in for the platform head (what WinUI/Android do for a MAUI app): installs the dispatcher and Essentials,
// builds the app through its MauiProgram, creates its window, sends the window/page lifecycle and shows the page
// alerts (DisplayAlert/ActionSheet/Prompt) as open alerts that the user answers.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace CalraNex.Headless;

/// <summary>An alert, action sheet or prompt the app shows; <see cref="Answer"/> completes it.</summary>
public sealed class OpenAlert(string kind, string? title, string? message, IReadOnlyList<string> buttons, Func<string, bool> answer)
{
    public string Kind => kind;
    public string? Title => title;
    public string? Message => message;
    public IReadOnlyList<string> Buttons => buttons;
    /// <summary>Presses a button (or, for a prompt, enters the text and accepts); false when no button matches.</summary>
    public bool Answer(string text) => answer(text);
}

public sealed class HeadlessApp
{
    const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

    public HeadlessDispatcher Dispatcher { get; }
    public MauiApp MauiApp { get; }
    public Application Application { get; }
    public Window Window { get; }
    public List<OpenAlert> Alerts { get; } = new();
    readonly IMauiContext _context;

    HeadlessApp(HeadlessDispatcher dispatcher, MauiApp mauiApp)
    {
        Dispatcher = dispatcher;
        MauiApp = mauiApp;
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        Application = (Application)app;
        Application.Current = Application;

        // As a platform does: an application scope, its scoped initializers, then the window from an activation state.
        var scope = mauiApp.Services.CreateScope();
        foreach (var init in scope.ServiceProvider.GetServices<IMauiInitializeScopedService>()) init.Initialize(scope.ServiceProvider);
        var context = new MauiContext(new AlertServices(scope.ServiceProvider, this));
        var window = app.CreateWindow(new ActivationState(context));
        Window = (Window)window;
        _context = context;
        Window.Handler = new HeadlessHandler(context); // elements find the app's services through their window's handler
        Application.DescendantAdded += (_, e) => Enable(e.Element);
        Enable(Window.Page);
        PresentShell();
        window.Created();
        window.Activated();
        typeof(Window).GetMethod("SendWindowAppearing", Internal)!.Invoke(Window, null);
    }

    /// <summary>Starts the app on the current thread, which becomes its main (UI) thread, and lets start-up settle.</summary>
    public static HeadlessApp Start(string dataFolder, Func<MauiApp> createMauiApp)
    {
        var dispatcher = new HeadlessDispatcher();
        DispatcherProvider.SetCurrent(dispatcher);
        SynchronizationContext.SetSynchronizationContext(dispatcher);
        HeadlessEssentials.Install(dataFolder, dispatcher, createMauiApp.Method.DeclaringType!.Assembly);
        DependencyService.Register<IFontNamedSizeService, NamedFontSizes>(); // as a platform registers its own, for FontSize="Large" & co.
        var head = new HeadlessApp(dispatcher, createMauiApp());
        head.Settle();
        return head;
    }

    /// <summary>Runs posted work and timers until the app has been quiet for a short while.</summary>
    public void Settle() => Settle(int.TryParse(Environment.GetEnvironmentVariable("HEADLESS_QUIET_MS"), out var ms) ? ms : 500);

    public void Settle(int quietMs)
    {
        var deadline = Environment.TickCount64 + 30000;
        do Dispatcher.RunUntilIdle(quietMs);
        while ((ShowCurrentPage() || Busy(CurrentPage)) && Environment.TickCount64 < deadline);
    }

    // A page still busy (a running activity indicator or refresh, or IsBusy) is waited for, as a user would.
    static bool Busy(Element e) => e is not VisualElement { IsVisible: false }
        && (e is Page { IsBusy: true } or ActivityIndicator { IsRunning: true } or RefreshView { IsRefreshing: true }
            || ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().Any(Busy));

    // What a platform does when a page comes on screen: its shell content gets made, it gets a "handler"
    // (so alerts it queued are shown) and it appears. True when something was done.
    bool ShowCurrentPage()
    {
        var created = PresentShell();
        var page = CurrentPage;
        var appearing = !(bool)typeof(Page).GetProperty("HasAppeared", Internal)!.GetValue(page)!;
        if (appearing) typeof(Page).GetMethod("SendAppearing", Internal)!.Invoke(page, null);
        return created || appearing;
    }

    // Pages put on screen get a handler on a platform; here they are only marked as such (VisualElement.IsPlatformEnabled),
    // which lets the alerts and actions they queue until then go ahead.
    static void Enable(Element? e)
    {
        if (e is Page) typeof(VisualElement).GetProperty("IsPlatformEnabled", Internal)!.SetValue(e, true);
    }

    /// <summary>The page the user sees: the top modal page, else the window's page down through Shell/navigation/tabs/flyout.</summary>
    public Page CurrentPage
    {
        get
        {
            var modals = Window.Navigation.ModalStack;
            return Visible(modals.Count > 0 ? modals[^1] : Window.Page!);
        }
    }

    // A platform's shell renderer gives the shell and its current item and section handlers, and asks the current
    // ShellContent for its page (made from its template, through DI). True when a page was made.
    bool PresentShell()
    {
        if (Window.Page is not Shell shell) return false;
        foreach (var part in new Element?[] { shell, shell.CurrentItem, shell.CurrentItem?.CurrentItem })
            if (part is { Handler: null }) part.Handler = new HeadlessHandler(_context);
        return shell.CurrentPage == null && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content && content.GetOrCreateContent() != null;
    }

    static Page Visible(Page page) => page switch
    {
        Shell { CurrentPage: { } p } => Visible(p),
        NavigationPage { CurrentPage: { } p } => Visible(p),
        TabbedPage { CurrentPage: { } p } => Visible(p),
        FlyoutPage { Detail: { } p } => Visible(p),
        _ => page,
    };

    // The sizes (in device-independent units) the named font sizes stand for on this head's screen.
    sealed class NamedFontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small or NamedSize.Caption => 12, NamedSize.Medium => 16,
            NamedSize.Large or NamedSize.Subtitle => 20, NamedSize.Title => 24, NamedSize.Header => 28, _ => 14,
        };
    }

    // Page.DisplayAlert & co. reach the platform through the window's AlertManager (internal), which subscribes with
    // the delegates it finds as keyed services under these keys in the window's MauiContext: the head answers them.
    sealed class AlertServices(IServiceProvider services, HeadlessApp head) : IKeyedServiceProvider
    {
        public object? GetService(Type serviceType) => services.GetService(serviceType);
        public object? GetKeyedService(Type serviceType, object? serviceKey) => serviceKey switch
        {
            "Microsoft.Maui.Controls.DisplayAlert" => new Func<Page, AlertArguments, Task<bool>>((_, a) =>
                head.Show<bool>("alert", a.Title, a.Message, [a.Accept, a.Cancel], b => b == a.Accept)),
            "Microsoft.Maui.Controls.DisplayActionSheet" => new Func<Page, ActionSheetArguments, Task<string?>>((_, a) =>
                head.Show<string?>("choose", a.Title, null, [.. a.Buttons, a.Destruction, a.Cancel], b => b)),
            "Microsoft.Maui.Controls.DisplayPrompt" => new Func<Page, PromptArguments, Task<string?>>((_, a) =>
                head.Show<string?>("prompt", a.Title, $"{a.Message} [{a.Placeholder}] {a.InitialValue}".Trim(), [a.Accept, a.Cancel], b => b == a.Cancel ? null : b, prompt: true)),
            _ => (services as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey),
        };
        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}");
    }

    Task<T> Show<T>(string kind, string? title, string? message, string?[] buttons, Func<string, T> result, bool prompt = false)
    {
        var done = new TaskCompletionSource<T>();
        var shown = buttons.Where(b => !string.IsNullOrEmpty(b)).Select(b => b!).ToList();
        OpenAlert? alert = null;
        alert = new OpenAlert(kind, title, message, shown, text =>
        {
            var button = shown.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            if (button == null && !prompt) return false;
            Alerts.Remove(alert!);
            done.SetResult(result(button ?? text));
            return true;
        });
        Alerts.Add(alert);
        return done.Task;
    }

    // The handler a platform gives the window and the shell's parts: it only carries the app's services (MauiContext)
    // and finishes the stack navigations a shell section asks of it, as a platform's would once its page is shown.
    sealed class HeadlessHandler(IMauiContext context) : IViewHandler
    {
        public object? PlatformView => null;
        public object? ContainerView => null;
        public bool HasContainer { get; set; }
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        public IMauiContext? MauiContext { get; private set; } = context;
        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        public void UpdateValue(string property) { }
        public void Invoke(string command, object? args = null)
        {
            if (command == nameof(IStackNavigation.RequestNavigation) && VirtualView is IStackNavigation stack && args is NavigationRequest request)
                Application.Current!.Dispatcher.Dispatch(() => stack.NavigationFinished(request.NavigationStack));
        }
        public void DisconnectHandler() => VirtualView = null;
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }
    }
}
