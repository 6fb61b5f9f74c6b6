/*
 * Static accessors for four LeagueStatRow properties: the name, matches played, goals scored and
 * penalties awarded. Each property has a getter that returns its value paired with a flag, a
 * setter, and a Source method that hands back the row itself as object. A null row is handled the
 * same way everywhere: getters return the tuple default and setters do nothing.
 */
using CalraNex.Models;

namespace CalraNex.Pages;

public partial class MemberLandingPage : ContentPage
{
private sealed partial class LeagueStatRowBindings
{
  /// <summary>
  /// On a null row this returns (null, false), so the flag, not the string, tells a missing row
  /// apart from a row whose name is null or empty.
  /// </summary>
  private static (string, bool) GetLeagueName(LeagueStatRow? row)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return default;
    var leagueName = leagueStatRow.LeagueName;
    var flag = true;
    return (leagueName, flag);
  }

  /// <summary>
  /// A null row makes the assignment a silent no-op rather than an exception.
  /// </summary>
  private static void SetLeagueName(LeagueStatRow? row, string value)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return;
    leagueStatRow.LeagueName = value;
  }

  /// <summary>
  /// Returns the row boxed as object; a null row comes back as null.
  /// </summary>
  private static object LeagueNameSource(LeagueStatRow? row) => (object) row;

  /// <summary>
  /// On a null row this returns (0, false), so a zero count with the flag true is a real value from
  /// the row.
  /// </summary>
  private static (int, bool) GetMatchesPlayed(LeagueStatRow? row)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return default;
    var matchesPlayed = leagueStatRow.MatchesPlayed;
    var flag = true;
    return (matchesPlayed, flag);
  }

  private static void SetMatchesPlayed(LeagueStatRow? row, int value)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return;
    leagueStatRow.MatchesPlayed = value;
  }

  private static object MatchesPlayedSource(LeagueStatRow? row) => (object) row;

  private static (int, bool) GetGoalsScored(LeagueStatRow? row)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return default;
    var goalsScored = leagueStatRow.GoalsScored;
    var flag = true;
    return (goalsScored, flag);
  }

  private static void SetGoalsScored(LeagueStatRow? row, int value)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return;
    leagueStatRow.GoalsScored = value;
  }

  private static object GoalsScoredSource(LeagueStatRow? row) => (object) row;

  private static (int, bool) GetPenaltiesAwarded(LeagueStatRow? row)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return default;
    var penaltiesAwarded = leagueStatRow.PenaltiesAwarded;
    var flag = true;
    return (penaltiesAwarded, flag);
  }

  private static void SetPenaltiesAwarded(LeagueStatRow? row, int value)
  {
    LeagueStatRow? leagueStatRow = row;
    if (row == null)
      return;
    leagueStatRow.PenaltiesAwarded = value;
  }

  private static object PenaltiesAwardedSource(LeagueStatRow? row) => (object) row;
}
}
