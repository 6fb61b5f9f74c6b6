/*
 * Holds the view state for scoring one fixture at the tech table. It keeps the injected data,
 * sync, PDF and alert services, the member ids of the officials and team staff, and observable
 * properties for the score, walkover, sign-off and four chakkas with their start and end times. A
 * countdown timer, a flash timer and a hooter player drive the live clock. Computed properties
 * then turn that state into what the view shows. They decide which chakka button may start, since
 * each needs the one before it ended, no running timer and no sign-off. They also give button and
 * card colours, clock text and official and staff names, which fall back to names stored on the
 * fixture.
 */
using WelvaDor.Data.Context;
using WelvaDor.Data.Models;
using WelvaDor.Data.Models.Sqlite;
using WelvaDor.Data.Services;
using WelvaDor.Data.Services.Interfaces;
using WelvaDor.Data.Services.Sqlite.Interface;
using WelvaDor.Data.Services.SqlServer.Interface;
using CalraNex.Services;
using CalraNex.Services.Interfaces;
using CalraNex.Services.Sync;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using System.Runtime.ExceptionServices;
using WelvaDor.Data.Services.SqlServer;

namespace CalraNex.ViewModels.TechTable
{
    public partial class TechTableFixtureScorecardViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Goal, penalty corner, penalty stroke and card event services come in pairs, one for
        /// SQLite and one for SQL Server.
        /// </summary>
        private readonly ISqliteFederationFixtureService _fixtureService;
        private readonly ISqliteCalendarSeasonService _calendarSeasonService;
        private readonly ISqliteFixtureMemberService _fixtureMemberService;
        private readonly IDbContextFactory<SqliteDbContext> _dbContextFactory;
        private readonly ISqlServerFixtureGoalEventService _sqlServerFixtureGoalEventService;
        private readonly ISqliteFixtureGoalEventService _sqliteFixtureGoalEventService;
        private readonly ISqliteFixturePenaltyCornerEventService _sqlitePenaltyCornerService;
        private readonly ISqlServerFixturePenaltyCornerEventService _sqlServerPenaltyCornerService;
        private readonly ISqliteFixturePenaltyStrokeEventService _sqlitePenaltyStrokeService;
        private readonly ISqlServerFixturePenaltyStrokeEventService _sqlServerPenaltyStrokeService;
        private readonly ISqliteFixtureCardEventService _sqliteCardEventService;
        private readonly ISqlServerFixtureCardEventService _sqlServerCardEventService;
        private readonly MapperService _mapperService;
        private readonly ISqliteGoalTypeService _goalTypeService;
        private readonly ISqliteCardOffenceService _cardOffenceService;
        private readonly IScorecardPdfService _pdfService;
        private readonly ISqliteEntityUpdateService _sqliteEntityUpdateService;
        private readonly ISqliteFeatureflagService _featureflagService;
        private readonly IConnectivityService _connectivityService;
        private readonly IDataSyncUpService _dataSyncUpService;
        private readonly DataSyncFacade _dataSyncFacade;
        private readonly IAlertService _alertService;
        private readonly ISqliteMemberOtpService _memberOtpService;
        private readonly ISqliteFederationOfficialService _federationOfficialService;
        /// <summary>
        /// The nullable ids stay null until a member is assigned to that role for this fixture.
        /// </summary>
        private int _federationFixtureId;
        private int? _techTableMemberId;
        private int? _umpire1MemberId, _umpire2MemberId;
        private string? _umpire1FullName, _umpire2FullName;
        private string _techTableIdLastFour;
        private int? _homeCoachMemberId;
        private int? _homeManagerMemberId;
        private int? _awayCoachMemberId;
        private int? _awayManagerMemberId;

        public event EventHandler? TimerDrawableInvalidated;

        /// <summary>
        /// When this is false, every IsChakkaNTimeUp flag stays false even while IsTimeUp is true.
        /// </summary>
        [ObservableProperty]
        private bool _enableChakkaStopwatch;

        [ObservableProperty]
        private int _fixtureId;

        /// <summary>
        /// Setting Fixture also raises a change for FixtureDateText, which reads the fixture's
        /// date.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(FixtureDateText))]
        private SqliteFederationFixture? _fixture;

        [ObservableProperty]
        private bool _isBusy;

        /// <summary>
        /// Sign-off raises IsNotSignedOff and IsEditingAllowed. The chakka enable flags need
        /// IsNotSignedOff, so signing off disables all four buttons.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNotSignedOff))]
        [NotifyPropertyChangedFor(nameof(IsEditingAllowed))]
        private bool _isSignedOff;

        [ObservableProperty]
        private bool _isWalkOver;

        [ObservableProperty]
        private int _walkOverWinnerIndex;

        [ObservableProperty]
        private int _homeScore;

        [ObservableProperty]
        private int _awayScore;

        [ObservableProperty]
        private bool _isChakkaOneActive;

        [ObservableProperty]
        private bool _isChakkaTwoActive;

        [ObservableProperty]
        private bool _isChakkaThreeActive;

        [ObservableProperty]
        private bool _isChakkaFourActive;

        /// <summary>
        /// Each chakka has a start and an end time. Once a chakka's end time is set, its own button
        /// stays disabled and the next chakka's button can be enabled.
        /// </summary>
        [ObservableProperty]
        private DateTime? _chakkaOneStartedAt;

        [ObservableProperty]
        private DateTime? _chakkaOneEndedAt;

        [ObservableProperty]
        private DateTime? _chakkaTwoStartedAt;

        [ObservableProperty]
        private DateTime? _chakkaTwoEndedAt;

        [ObservableProperty]
        private DateTime? _chakkaThreeStartedAt;

        [ObservableProperty]
        private DateTime? _chakkaThreeEndedAt;

        [ObservableProperty]
        private DateTime? _chakkaFourStartedAt;

        [ObservableProperty]
        private DateTime? _chakkaFourEndedAt;

        /// <summary>
        /// _activeChakkaNumber picks which chakka card shows the clock and the time-up state. Only
        /// the values 1 to 4 match a card, so the default 0 matches none.
        /// </summary>
        private IDispatcherTimer? _chakkaTimer;
        private IDispatcherTimer? _flashTimer;
        private IAudioPlayer? _chakkaHooterPlayer;
        private bool _flashState;
        private int _activeChakkaNumber;

        /// <summary>
        /// Each change to the remaining time also raises ChakkaTimerText.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(ChakkaTimerText))]
        private TimeSpan _chakkaTimeRemaining;

        [ObservableProperty]
        private bool _isChakkaTimerRunning;

        [ObservableProperty]
        private bool _isChakkaTimerVisible;

        [ObservableProperty]
        private bool _isTimeUp;

        [ObservableProperty]
        private bool _flashVisible;

        /// <summary>
        /// Each staff name raises its side's joined display and Has flag, so the staff line appears
        /// or hides as the names change.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HomeAssignedPersonnelDisplay))]
        [NotifyPropertyChangedFor(nameof(HasHomeAssignedPersonnel))]
        private string? _homeCoachFullname;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(HomeAssignedPersonnelDisplay))]
        [NotifyPropertyChangedFor(nameof(HasHomeAssignedPersonnel))]
        private string? _homeManagerFullname;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(AwayAssignedPersonnelDisplay))]
        [NotifyPropertyChangedFor(nameof(HasAwayAssignedPersonnel))]
        private string? _awayCoachFullname;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(AwayAssignedPersonnelDisplay))]
        [NotifyPropertyChangedFor(nameof(HasAwayAssignedPersonnel))]
        private string? _awayManagerFullname;

        [ObservableProperty]
        private string? _homeLeagueName;

        [ObservableProperty]
        private string? _awayLeagueName;

        [ObservableProperty]
        private string? _techTablePersonName;

        /// <summary>
        /// A missing time shows as "--:--". A set time is formatted as hours, minutes and seconds,
        /// so 14:05:09 shows as "14:05:09".
        /// </summary>
        public string Q1StartedText =>
            _chakkaOneStartedAt.HasValue
                ? _chakkaOneStartedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q1EndedText =>
            _chakkaOneEndedAt.HasValue
                ? _chakkaOneEndedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q2StartedText =>
            _chakkaTwoStartedAt.HasValue
                ? _chakkaTwoStartedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q2EndedText =>
            _chakkaTwoEndedAt.HasValue
                ? _chakkaTwoEndedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q3StartedText =>
            _chakkaThreeStartedAt.HasValue
                ? _chakkaThreeStartedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q3EndedText =>
            _chakkaThreeEndedAt.HasValue
                ? _chakkaThreeEndedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q4StartedText =>
            _chakkaFourStartedAt.HasValue
                ? _chakkaFourStartedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        public string Q4EndedText =>
            _chakkaFourEndedAt.HasValue
                ? _chakkaFourEndedAt.Value.ToString("HH:mm:ss")
                : "--:--";

        /// <summary>
        /// Chakka one needs no earlier chakka. It is enabled only while the card is not signed off,
        /// no timer runs, it is not active and it has not ended.
        /// </summary>
        public bool IsChakkaOneEnabled =>
            IsNotSignedOff
            && !IsChakkaTimerRunning
            && !IsChakkaOneActive
            && !_chakkaOneEndedAt.HasValue;

        /// <summary>
        /// Chakkas two to four also need the previous chakka's end time. For example, after chakka
        /// one ends with the timer stopped, only chakka two becomes enabled.
        /// </summary>
        public bool IsChakkaTwoEnabled =>
            IsNotSignedOff
            && !IsChakkaTimerRunning
            && _chakkaOneEndedAt.HasValue
            && !IsChakkaTwoActive
            && !_chakkaTwoEndedAt.HasValue;

        public bool IsChakkaThreeEnabled =>
            IsNotSignedOff
            && !IsChakkaTimerRunning
            && _chakkaTwoEndedAt.HasValue
            && !IsChakkaThreeActive
            && !_chakkaThreeEndedAt.HasValue;

        public bool IsChakkaFourEnabled =>
            IsNotSignedOff
            && !IsChakkaTimerRunning
            && _chakkaThreeEndedAt.HasValue
            && !IsChakkaFourActive
            && !_chakkaFourEndedAt.HasValue;

        /// <summary>
        /// An active chakka takes its own colour first. An ended chakka and one that is not enabled
        /// share the same colour, and only an enabled chakka that has not started gets the third
        /// colour.
        /// </summary>
        public Color ChakkaOneButtonColor =>
            IsChakkaOneActive
                ? Color.FromArgb("#EAB308")
                : _chakkaOneEndedAt.HasValue
                    ? Color.FromArgb("#9CA3AF")
                    : IsChakkaOneEnabled
                        ? Color.FromArgb("#16A34A")
                        : Color.FromArgb("#9CA3AF");

        public Color ChakkaTwoButtonColor =>
            IsChakkaTwoActive
                ? Color.FromArgb("#EAB308")
                : _chakkaTwoEndedAt.HasValue
                    ? Color.FromArgb("#9CA3AF")
                    : IsChakkaTwoEnabled
                        ? Color.FromArgb("#16A34A")
                        : Color.FromArgb("#9CA3AF");

        public Color ChakkaThreeButtonColor =>
            IsChakkaThreeActive
                ? Color.FromArgb("#EAB308")
                : _chakkaThreeEndedAt.HasValue
                    ? Color.FromArgb("#9CA3AF")
                    : IsChakkaThreeEnabled
                        ? Color.FromArgb("#16A34A")
                        : Color.FromArgb("#9CA3AF");

        public Color ChakkaFourButtonColor =>
            IsChakkaFourActive
                ? Color.FromArgb("#EAB308")
                : _chakkaFourEndedAt.HasValue
                    ? Color.FromArgb("#9CA3AF")
                    : IsChakkaFourEnabled
                        ? Color.FromArgb("#16A34A")
                        : Color.FromArgb("#9CA3AF");

        /// <summary>
        /// The format shows only the minutes part (0–59) and seconds, so 7 minutes 30 seconds shows
        /// as "07:30".
        /// </summary>
        public string ChakkaTimerText => ChakkaTimeRemaining.ToString(@"mm\:ss");

        /// <summary>
        /// Elapsed time is _chakkaDuration minus the remaining time. For example, a 15:00 duration
        /// with 04:20 left gives 10:40.
        /// </summary>
        public TimeSpan ChakkaElapsed => _chakkaDuration - ChakkaTimeRemaining;

        /// <summary>
        /// The clock appears on a card only when the timer is visible and that card's number is the
        /// active chakka.
        /// </summary>
        public bool IsChakkaOneTimerVisible => IsChakkaTimerVisible && _activeChakkaNumber == 1;

        public bool IsChakkaTwoTimerVisible => IsChakkaTimerVisible && _activeChakkaNumber == 2;

        public bool IsChakkaThreeTimerVisible => IsChakkaTimerVisible && _activeChakkaNumber == 3;

        public bool IsChakkaFourTimerVisible => IsChakkaTimerVisible && _activeChakkaNumber == 4;

        /// <summary>
        /// Time-up needs the stopwatch to be enabled, the time to be up and this chakka to be the
        /// active one.
        /// </summary>
        public bool IsChakkaOneTimeUp => EnableChakkaStopwatch && IsTimeUp && _activeChakkaNumber == 1;

        public bool IsChakkaTwoTimeUp => EnableChakkaStopwatch && IsTimeUp && _activeChakkaNumber == 2;

        public bool IsChakkaThreeTimeUp => EnableChakkaStopwatch && IsTimeUp && _activeChakkaNumber == 3;

        public bool IsChakkaFourTimeUp => EnableChakkaStopwatch && IsTimeUp && _activeChakkaNumber == 4;

        public int ActiveChakkaNumber => _activeChakkaNumber;

        /// <summary>
        /// On time-up the active card switches between two colours as FlashVisible toggles.
        /// Otherwise it shows an active or an idle colour. Unlike the time-up flags, this check
        /// ignores EnableChakkaStopwatch.
        /// </summary>
        public Color ChakkaOneCardColor => IsTimeUp && _activeChakkaNumber == 1
            ? (FlashVisible ? Color.FromArgb("#DC2626") : Color.FromArgb("#1C1C1E"))
            : (IsChakkaOneActive ? Color.FromArgb("#16A34A") : Color.FromArgb("#334155"));

        public Color ChakkaTwoCardColor => IsTimeUp && _activeChakkaNumber == 2
            ? (FlashVisible ? Color.FromArgb("#DC2626") : Color.FromArgb("#1C1C1E"))
            : (IsChakkaTwoActive ? Color.FromArgb("#16A34A") : Color.FromArgb("#334155"));

        public Color ChakkaThreeCardColor => IsTimeUp && _activeChakkaNumber == 3
            ? (FlashVisible ? Color.FromArgb("#DC2626") : Color.FromArgb("#1C1C1E"))
            : (IsChakkaThreeActive ? Color.FromArgb("#16A34A") : Color.FromArgb("#334155"));

        public Color ChakkaFourCardColor => IsTimeUp && _activeChakkaNumber == 4
            ? (FlashVisible ? Color.FromArgb("#DC2626") : Color.FromArgb("#1C1C1E"))
            : (IsChakkaFourActive ? Color.FromArgb("#16A34A") : Color.FromArgb("#334155"));

        public event EventHandler<int>? BreakTimerRequested;

        /// <summary>
        /// A null official gives an empty string. A blank full name falls back to the name and
        /// surname joined and trimmed, so a name with no surname has no trailing space.
        /// </summary>
        private string ResolveOfficialName(SqliteFederationOfficial? o) =>
            o == null ? string.Empty :
            string.IsNullOrWhiteSpace(o.MemberFullname)
                ? $"{o.MemberName} {o.MemberSurname}".Trim()
                : o.MemberFullname;

        /// <summary>
        /// The MemberId.HasValue check stops an official with no id from matching a fixture with no
        /// umpire id, since null == null is true for int?. If no matching official gives a
        /// non-empty name, the fixture's stored umpire name is used, then an empty string.
        /// </summary>
        public string HomeUmpireDisplay =>
            ResolveOfficialName(Officials.FirstOrDefault(o => o.MemberId.HasValue && o.MemberId == Fixture?.HomeUmpireMemberid))
            is { Length: > 0 } n
                ? n
                : Fixture?.HomeUmpireFullname ?? string.Empty;

        /// <summary>
        /// This flag is true when either the resolved name or the stored fallback has text.
        /// </summary>
        public bool HasHomeUmpireAssigned => !string.IsNullOrWhiteSpace(HomeUmpireDisplay);

        /// <summary>
        /// The away umpire is resolved the same way as the home umpire, using the fixture's away
        /// umpire id and stored name.
        /// </summary>
        public string AwayUmpireDisplay =>
            ResolveOfficialName(Officials.FirstOrDefault(o => o.MemberId.HasValue && o.MemberId == Fixture?.AwayUmpireMemberid))
            is { Length: > 0 } n
                ? n
                : Fixture?.AwayUmpireFullname ?? string.Empty;

        public bool HasAwayUmpireAssigned => !string.IsNullOrWhiteSpace(AwayUmpireDisplay);

        /// <summary>
        /// Blank names are dropped before joining. Coach and manager give "Coach / Manager", one
        /// name gives just that name, and none gives an empty string, which makes
        /// HasHomeAssignedPersonnel false.
        /// </summary>
        public string HomeAssignedPersonnelDisplay
        {
            get
            {
                var names = new[] { HomeCoachFullname, HomeManagerFullname }
                    .Where(n => !string.IsNullOrWhiteSpace(n));
                return string.Join(" / ", names);
            }
        }

        public bool HasHomeAssignedPersonnel => !string.IsNullOrWhiteSpace(HomeAssignedPersonnelDisplay);

        /// <summary>
        /// The away staff line uses the same rule as the home staff line.
        /// </summary>
        public string AwayAssignedPersonnelDisplay
        {
            get
            {
                var names = new[] { AwayCoachFullname, AwayManagerFullname }
                    .Where(n => !string.IsNullOrWhiteSpace(n));
                return string.Join(" / ", names);
            }
        }

        public bool HasAwayAssignedPersonnel => !string.IsNullOrWhiteSpace(AwayAssignedPersonnelDisplay);

        /// <summary>
        /// These flags read the collections' current Count when the getter runs.
        /// </summary>
        public bool HasNoHomeGoalEvents => HomeGoalEvents.Count == 0;

        public bool HasNoAwayGoalEvents => AwayGoalEvents.Count == 0;

        public bool HasStatusMessage => !string.IsNullOrWhiteSpace(StatusMessage);

        /// <summary>
        /// There are two spaces between the date and the time. A null Fixture makes the whole chain
        /// null, so the text is empty.
        /// </summary>
        public string FixtureDateText => Fixture?.FixtureDateTime.ToString("dd MMM yyyy  HH:mm") ?? string.Empty;
    }
}
