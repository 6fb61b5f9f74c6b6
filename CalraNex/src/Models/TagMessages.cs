namespace CalraNex.Models;

/// <summary>
/// Asks the page to let the user pick one of the tag names.
/// </summary>
public record ShowTagSelectionMessage(string[] TagNames);

/// <summary>
/// The page's answer to <see cref="ShowTagSelectionMessage"/>: the chosen tag name.
/// </summary>
public record TagSelectedMessage(string TagName);
