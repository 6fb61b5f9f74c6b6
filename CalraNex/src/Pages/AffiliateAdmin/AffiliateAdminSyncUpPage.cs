/*
 * Content page with no logic beyond building its components when it is constructed.
 */
using WelvaDor.Data.Models.Sqlite;
using CalraNex.PageModels;

namespace CalraNex.Pages.AffiliateAdmin;

public partial class AffiliateAdminSyncUpPage : ContentPage
{
  public AffiliateAdminSyncUpPage () => InitializeComponent ();
}
