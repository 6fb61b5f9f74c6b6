/*
 * Serves as a landing page with four tap handlers, each of which sends the user to a Shell route:
 * dashboard, officials, fixtures or pending uploads. Every handler awaits the navigation. If
 * navigation throws, the handler writes the full exception to the console and shows its message
 * through the injected alert service.
 */
using WelvaDor.Data.Services.Interfaces;

namespace CalraNex.Pages.TechTableAdmin
{
    public partial class TechTableAdminLandingPage : ContentPage
    {
        /// <summary>
        /// Alert service supplied by the constructor and used only when navigation fails.
        /// </summary>
        private readonly IAlertService _alertService;

        public TechTableAdminLandingPage(IAlertService alertService)
        {
            InitializeComponent();
            _alertService = alertService;
        }

        /// <summary>
        /// This is an async void event handler, so no caller can observe an exception from it; the
        /// catch below is the only place a failure is handled.
        /// </summary>
        private async void OnDashboardTapped(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("techtableadmindashboard");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TechTableAdminLandingPage] Navigate to dashboard failed: {ex}");
                // The user sees only ex.Message, while the console line above keeps the full
                // exception with its stack trace.
                await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
            }
        }

        private async void OnOfficialsTapped(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("federationofficials");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TechTableAdminLandingPage] Navigate to officials failed: {ex}");
                await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
            }
        }

        private async void OnFixturesTapped(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("sharedfixturesfixturepage");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TechTableDashboardPage] Navigate to fixtures failed: {ex}");
                await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
            }
        }

        private async void OnPendingUploadsTapped(object sender, EventArgs e)
        {
            try
            {
                await Shell.Current.GoToAsync("techtableadminpendinguploads");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[TechTableAdminLandingPage] Navigate to pending uploads failed: {ex}");
                await _alertService.ShowAsync("Navigation Error", ex.Message, "OK");
            }
        }
    }
}
