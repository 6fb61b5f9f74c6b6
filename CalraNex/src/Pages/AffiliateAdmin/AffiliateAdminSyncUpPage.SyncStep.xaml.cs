/*
 * Adds a private nested type to the page's partial class; it holds no state and has only an empty
 * constructor.
 */
using Microsoft.Maui.Graphics;
using System.Text.Json;
using CalraNex.Services;
using Microsoft.Maui.ApplicationModel;
using System.Net.Http.Json;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
    /// <summary>
    /// Being private and sealed, only code inside this page can create it, and no type can derive
    /// from it.
    /// </summary>
    private sealed class SyncStep
    {
        public SyncStep()
        {
        }
    }
}
