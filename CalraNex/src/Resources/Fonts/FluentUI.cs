namespace Fonts;

/// <summary>
/// Glyphs of the FluentUI icon font (FluentSystemIcons-Regular, registered as "FluentUI").
/// </summary>
public static class FluentUI
{
    public const string arrow_clockwise = "\ue0bd";
    public const string calendar = "\ue24f";
    public const string chevron_right = "\ue2d4";
    public const string list_ltr = "\uf5b9";
    public const string print = "\ue790";
    public const string search = "\ue9c3";
    public const string home = "\ue704";
    public const string person = "\ue7a6";
    public const string arrow_sort = "\ue148";
}
