// Stands in for the platform head's screen and finger: prints the current page as text and carries out the user's
// commands (tap, type, pick, answer, go, back, show, menu, quit) on the app's controls, as the platform's input would.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;

namespace CalraNex.Headless;

public sealed class TextScreen(HeadlessApp app)
{
    const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
    bool _menuOpen;
    int _toastsShown;
    readonly Dictionary<string, int> _kinds = new(); // controls of each kind seen so far on the screen being walked

    /// <summary>One thing on the screen: how it prints, the names it answers to, and what tapping it does.</summary>
    sealed record Item(Element Element, string Line, string[] Names, Action? Tap, int Depth);

    public const string Help = "commands: tap <text|name>, type <name|placeholder> <text>, pick <picker> <item>, answer <button|text>, go <route>, back, show, menu, quit";

    /// <summary>Carries out one command line; returns false for quit.</summary>
    public bool Execute(string line)
    {
        var (verb, rest) = Split(line.Trim());
        var menu = _menuOpen;
        _menuOpen = verb == "menu";
        switch (verb)
        {
            case "": case "show": case "menu": break;
            case "quit": case "exit": return false;
            case "tap":
                var target = Find(rest, menu).FirstOrDefault(i => i.Tap != null);
                if (target == null) Say($"nothing to tap named \"{rest}\"");
                else target.Tap!();
                break;
            case "type": Type(rest); break;
            case "pick": Pick(rest); break;
            case "answer":
                if (app.Alerts.Count == 0) Say("no alert is open");
                else if (!app.Alerts[^1].Answer(rest)) Say($"the alert has no button \"{rest}\"");
                break;
            case "go": Run(Shell.Current?.GoToAsync(rest), $"go {rest}"); break;
            case "back": Back(); break;
            default: Say(Help); break;
        }
        return true;
    }

    /// <summary>The current page (and any open alert, and the flyout when asked) as text.</summary>
    public string Render()
    {
        var page = app.CurrentPage;
        var sb = new StringBuilder();
        var where = Shell.Current?.CurrentState?.Location?.ToString();
        sb.AppendLine($"=== {page.Title} ({page.GetType().Name}){(where is null ? "" : " at " + where)}");
        foreach (var item in Items(page).Where(i => i.Line != "")) sb.Append(' ', 2 + 2 * item.Depth).AppendLine(item.Line);
        if (_menuOpen)
        {
            sb.AppendLine("--- menu");
            foreach (var item in MenuItems()) sb.Append(' ', 2 + 2 * item.Depth).AppendLine(item.Line);
        }
        foreach (var popup in PopupExtensions.OpenPopups)
        {
            sb.AppendLine($"--- popup {popup.GetType().Name}");
            foreach (var item in PopupItems(popup)) sb.Append(' ', 2 + 2 * item.Depth).AppendLine(item.Line);
        }
        foreach (var toast in AlertMessages.Shown.Skip(_toastsShown)) sb.AppendLine($"~~~ {toast}");
        _toastsShown = AlertMessages.Shown.Count;
        foreach (var alert in app.Alerts)
            sb.AppendLine($"!!! {alert.Kind}: {alert.Title} {alert.Message}".TrimEnd())
              .AppendLine("    " + string.Join(" ", alert.Buttons.Select(b => $"[{b}]")));
        return sb.ToString();
    }

    static (string, string) Split(string s)
    {
        var i = s.IndexOf(' ');
        return i < 0 ? (s.ToLowerInvariant(), "") : (s[..i].ToLowerInvariant(), s[(i + 1)..].Trim());
    }

    static void Say(string text) => Console.WriteLine($"[head] {text}");

    void Run(Task? task, string what)
    {
        if (task == null) { Say($"cannot {what} here"); return; }
        task.ContinueWith(t => Say($"{what} failed: {t.Exception!.GetBaseException().Message}"), TaskContinuationOptions.OnlyOnFaulted);
    }

    // ----- what is on the screen

    List<Item> Items(Page page)
    {
        var items = new List<Item>();
        _kinds.Clear();
        foreach (var t in page.ToolbarItems) items.Add(new(t, $"[toolbar {t.Text}]", [t.Text], () => ((IMenuItemController)t).Activate(), 0));
        Walk(page is ContentPage { Content: { } c } ? c : page, 0, items);
        return items;
    }

    List<Item> PopupItems(Popup popup)
    {
        var items = new List<Item>();
        _kinds.Clear();
        if (popup.Content is { } content) Walk(content, 0, items);
        return items;
    }

    List<Item> MenuItems()
    {
        var items = new List<Item>();
        _kinds.Clear();
        if (Shell.Current is not { } shell) return items;
        if (shell.FlyoutHeader is Element header) Walk(header, 0, items);
        foreach (var group in ((IShellController)shell).GenerateFlyoutGrouping())
            foreach (var e in group)
            {
                var text = e is BaseShellItem b ? b.Title : (e as MenuItem)?.Text;
                items.Add(new(e, $"[menu {text}]", [text ?? "", (e as BaseShellItem)?.Route ?? ""], () => ((IShellController)shell).OnFlyoutItemSelected(e), 0));
            }
        if (shell.FlyoutFooter is Element footer) Walk(footer, 0, items);
        return items;
    }

    static string Name(Element e) => e.StyleId ?? e.AutomationId ?? "";

    void Walk(Element e, int depth, List<Item> items)
    {
        if (e is VisualElement { IsVisible: false }) return;
        var name = Name(e);
        var tap = Tapper(e);
        // A control is reached by its name, else by its kind and place among those of its kind on the screen ("entry #3").
        var kind = e switch
        {
            Entry or Editor or SearchBar => e.GetType().Name.ToLowerInvariant(), Picker => "picker", DatePicker => "date",
            TimePicker => "time", Switch => "switch", CheckBox => "checkbox", ImageButton => "imagebutton", _ => null,
        };
        var nth = kind == null ? "" : $"{kind} #{_kinds[kind] = _kinds.GetValueOrDefault(kind) + 1}";
        var shown = name == "" ? nth : $"{kind} {name}";
        switch (e)
        {
            case Label l:
                var text = l.FormattedText is { } f ? string.Concat(f.Spans.Select(s => s.Text)) : l.Text;
                if (string.IsNullOrWhiteSpace(text)) return;
                if (text.All(c => c is >= '\uE000' and <= '\uF8FF' || char.IsWhiteSpace(c))) // an icon-font glyph
                {
                    if (tap != null && name != "") items.Add(new(e, $"[{name}]", [name], tap, depth));
                }
                else items.Add(new(e, text.Trim(), [text.Trim(), name], tap, depth));
                return;
            case Button { Text: null or "" } when name == "": return; // a see-through button laid over labels: tapped through them
            case Button b: items.Add(new(e, $"[button {b.Text ?? name}]{Off(b)}", [b.Text ?? "", name], tap, depth)); return;
            case ImageButton: items.Add(new(e, $"[{shown}]", [name, nth], tap, depth)); return;
            case Entry or Editor or SearchBar:
                var input = (InputView)e;
                items.Add(new(e, $"[{shown}] \"{input.Placeholder}\": {(input is Entry { IsPassword: true } ? new string('*', input.Text?.Length ?? 0) : input.Text)}",
                    [name, input.Placeholder ?? "", nth], null, depth));
                return;
            case Picker p: items.Add(new(e, $"[{shown}] {p.Title}: {(p.SelectedIndex < 0 ? "-" : p.Items[p.SelectedIndex])} (of {string.Join(", ", p.Items)})", [name, p.Title ?? "", nth], null, depth)); return;
            case DatePicker d: items.Add(new(e, $"[{shown}] {d.Date:yyyy-MM-dd}", [name, nth], null, depth)); return;
            case TimePicker t: items.Add(new(e, $"[{shown}] {t.Time:hh\\:mm}", [name, nth], null, depth)); return;
            case Switch s: items.Add(new(e, $"[{shown}] {(s.IsToggled ? "on" : "off")}", [name, nth], () => s.IsToggled = !s.IsToggled, depth)); return;
            case CheckBox c: items.Add(new(e, $"[{shown}] {(c.IsChecked ? "x" : " ")}", [name, nth], () => c.IsChecked = !c.IsChecked, depth)); return;
            case RadioButton r: items.Add(new(e, $"[radio {r.Content ?? name}] {(r.IsChecked ? "(o)" : "( )")}", [r.Content?.ToString() ?? "", name], () => r.IsChecked = true, depth)); return;
            case ActivityIndicator a: if (a.IsRunning) items.Add(new(e, "(busy)", [name], null, depth)); return;
            case ItemsView list: Rows(list, name, depth, items); return;
        }
        if (tap != null && name != "") items.Add(new(e, $"[{name}]", [name], tap, depth));
        foreach (var child in Children(e)) Walk(child, depth, items);
    }

    static string Off(VisualElement e) => e.IsEnabled ? "" : " (disabled)";

    static IEnumerable<Element> Children(Element e)
    {
        var children = ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>().ToList();
        if (children.Count > 0 || e.GetType().Namespace!.StartsWith("Microsoft.Maui")) return children;
        // Stand-in controls that keep their parts in properties (e.g. an expander's Header/Content).
        return e.GetType().GetProperties().Where(p => typeof(View).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
            .Select(p => p.GetValue(e)).OfType<Element>().ToList();
    }

    // A list's rows are made from its template, as a platform's list would, and parented to the list so that
    // bindings to the page (RelativeSource) work; the row prints as the text of its labels.
    // A row keeps its view from one print to the next, as on a screen (a new view would set its pickers again).
    static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View?>> RowViews = new();

    void Rows(ItemsView list, string name, int depth, List<Item> items)
    {
        var source = list.ItemsSource?.Cast<object>().ToList() ?? [];
        var shown = RowViews.GetOrCreateValue(list);
        var kept = new Dictionary<object, View?>(ReferenceEqualityComparer.Instance);
        RowViews.AddOrUpdate(list, kept);
        items.Add(new(list, $"[list {name}] {source.Count} rows", [name], null, depth));
        if (source.Count == 0 && list.EmptyView is { } empty)
        {
            if (empty is Element ev) Walk(ev, depth + 1, items);
            else items.Add(new(list, empty.ToString()!, [], null, depth + 1));
        }
        foreach (var row in source)
        {
            // Every item gets a view, built from the template and kept for each list between
            // prints. A platform list, by contrast, makes views only for the rows in sight and
            // recycles them.
            var view = kept[row] = shown.TryGetValue(row, out var old) ? old : RowView(list, row);
            var parts = new List<Item>();
            if (view != null) Walk(view, 0, parts);
            var text = view == null ? row.ToString()! : string.Join(" | ", parts.Select(p => p.Line));
            Action? tap = view == null ? null : Tapper(view);
            if (tap == null && list is SelectableItemsView { SelectionMode: not SelectionMode.None } sel)
                tap = () => { if (sel.SelectionMode == SelectionMode.Single) sel.SelectedItem = row; else sel.SelectedItems.Add(row); };
            items.Add(new(list, "- " + text, [text, .. parts.Where(p => p.Tap == null || p.Element == view).SelectMany(p => p.Names)], tap, depth + 1));
            foreach (var part in parts.Where(p => p.Element != view && (p.Tap != null || p.Element is InputView or Picker or DatePicker or TimePicker))) // buttons, entries and pickers inside a row
                items.Add(part with { Line = "", Depth = depth + 2 });
        }
    }

    static View? RowView(ItemsView list, object row)
    {
        var template = list.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(row, list) : list.ItemTemplate;
        if (template?.CreateContent() is not View view) return null;
        view.BindingContext = row;
        view.Parent = list;
        return view;
    }

    // What tapping an element does: a button's click, a tap gesture on it, or (for a label) on the nearest ancestor that has one.
    static Action? Tapper(Element e)
    {
        if (e is IButton button and VisualElement { IsEnabled: true }) return button.Clicked;
        // Only the first TapGestureRecognizer fires, and only once, whatever its
        // NumberOfTapsRequired or Buttons. A platform instead fires each recognizer that matches
        // the touch.
        if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } g)
            return () => typeof(TapGestureRecognizer).GetMethod("SendTapped", Internal)!.Invoke(g, [v, null]);
        return null;
    }

    // ----- finding things by text or name

    IEnumerable<Item> Find(string query, bool menu)
    {
        var all = (menu ? MenuItems() : []).Concat(PopupExtensions.OpenPopups.Reverse().SelectMany(PopupItems)).Concat(Items(app.CurrentPage)).ToList();
        if (!menu) all.AddRange(MenuItems().Where(i => i.Element is BaseShellItem or MenuItem));
        // A label with no tap of its own taps through the nearest tappable ancestor.
        var tappable = all.Select(i => i.Tap != null || i.Element is ItemsView ? i : i with { Tap = AncestorTap(i.Element) }).ToList();
        return tappable.Where(i => i.Names.Any(n => string.Equals(n, query, StringComparison.OrdinalIgnoreCase)))
            .Concat(tappable.Where(i => i.Names.Any(n => n.Contains(query, StringComparison.OrdinalIgnoreCase))));
    }

    static Action? AncestorTap(Element e)
    {
        for (var p = e.Parent; p != null && p is not Page; p = p.Parent)
            if ((Tapper(p) ?? (p as Layout)?.OfType<Button>().Where(b => string.IsNullOrEmpty(b.Text) && b.IsVisible).Select(Tapper).FirstOrDefault()) is { } tap)
                return tap;
        return null;
    }

    // "type"/"pick" take a control's name, placeholder/title or kind and place ("entry #3"), which may have spaces: the longest matching prefix wins.
    (Element Control, string Text)? Control(string args, string what, Func<Element, bool> fits)
    {
        var controls = PopupExtensions.OpenPopups.Reverse().SelectMany(PopupItems).Concat(Items(app.CurrentPage)).Where(i => fits(i.Element)).ToList();
        var words = args.Split(' ');
        for (var n = words.Length; n > 0; n--)
        {
            var key = string.Join(' ', words[..n]);
            var c = controls.FirstOrDefault(c => c.Names.Any(x => string.Equals(x, key, StringComparison.OrdinalIgnoreCase)));
            if (c != null) return (c.Element, string.Join(' ', words[n..]));
        }
        Say($"no {what} named \"{args}\"");
        return null;
    }

    void Type(string args)
    {
        if (Control(args, "inputview", e => e is InputView) is not var (control, text)) return;
        var input = (InputView)control;
        ((IView)input).IsFocused = true;
        // The whole text is set in one step, so TextChanged fires once rather than once per
        // keystroke as with a platform keyboard. Completed, or the search press, is then always
        // sent, which a platform does only when the user presses return.
        input.Text = text;
        switch (input)
        {
            case Entry entry: entry.SendCompleted(); break;
            case Editor editor: editor.SendCompleted(); break;
            case SearchBar search: ((ISearchBarController)search).OnSearchButtonPressed(); break;
        }
        ((IView)input).IsFocused = false;
    }

    void Pick(string args)
    {
        if (Control(args, "picker", e => e is Picker or DatePicker or TimePicker) is not var (control, choice)) return;
        switch (control)
        {
            case Picker p:
                var items = p.Items.ToList();
                var i = items.FindIndex(x => string.Equals(x, choice, StringComparison.OrdinalIgnoreCase));
                if (i < 0) i = items.FindIndex(x => x.Contains(choice, StringComparison.OrdinalIgnoreCase));
                if (i < 0) Say($"\"{choice}\" is not one of {string.Join(", ", items)}"); else p.SelectedIndex = i;
                break;
            case DatePicker d when DateTime.TryParse(choice, CultureInfo.InvariantCulture, out var date): d.Date = date; break;
            case TimePicker t when TimeSpan.TryParse(choice, CultureInfo.InvariantCulture, out var time): t.Time = time; break;
            default: Say($"cannot pick \"{choice}\" there"); break;
        }
    }

    void Back()
    {
        var modals = app.Window.Navigation.ModalStack;
        if (PopupExtensions.OpenPopups.LastOrDefault() is { } popup)
        {
            if (popup.CanBeDismissedByTappingOutsideOfPopup) popup.Close(); else Say("the popup stays open");
        }
        else if (modals.Count > 0) { if (!modals[^1].SendBackButtonPressed()) Run(app.Window.Navigation.PopModalAsync(), "back"); }
        else if (!app.Window.Page!.SendBackButtonPressed()) Say("nothing to go back to");
    }
}
