namespace CalraNex.Services;

/// <summary>
/// Provides the user's currently-active calendar season so season-scoped
/// queries and UI can read it from one place.
/// </summary>
public interface ICurrentSessionService
{
    /// <summary>The active calendar season id.</summary>
    int CurrentCalendarSeasonId { get; }

    /// <summary>
    /// Loads the active season for the signed-in user.
    /// </summary>
    Task LoadAsync();
}
