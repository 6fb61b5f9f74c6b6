/*
 * Code-behind for the project detail page. The constructor subscribes to Loaded and Unloaded, sets
 * the initial validation display and border style, and stores the popup, toast and user services
 * in ObjServices. ObjServices.Unloaded starts true, becomes false on Loaded and true again on
 * Unloaded, so it follows whether the page is in the visual tree. Focus handlers swap styles, and
 * the back button is routed through Callback.
 */
using WelvaDor.Data.Pagination;
using CalraNex.Models;
using CalraNex.PageModels;
using CalraNex.Services;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core.Extensions;
using Syncfusion.Maui.Toolkit.Expander;

namespace CalraNex.Pages;

public partial class ProjectDetailPage : ContentPage
{
    public ProjectDetailPage(IProjectService IntProService
                            , IProjectTaskService IntProTakService
                            , ICategoryService IntProCatService
                            , ITagService IntProTagService
                            , IProjectTagService IntProjTagService
                            , IIconService IntPrIconService
                            , IPopupService IntProPUService
                            , IToastService IntProDTService
                            , IHttpClientFactory IntProHCF
                            , ISPUserService IntProUService
                            )
    {
        InitializeComponent();

        // Subscribing in the constructor means both handlers run for every load and unload of this
        // page instance.
        this.Unloaded += ProjectDetailPage_Unloaded;
        this.Loaded += ProjectDetailPage_Loaded;
        // Empty text means no validation error is shown at start.
        ValidationErrorText.Text = ""; // default is all OK
        NameBdr.Style = Resources["NormalBorderStyle"] as Style;
        BottomSheet.Content.PlaceholderText = CalraNex.Pages.Controls.AddNote.NotePlcHldr.AddTaskPlcHldrInen;

        ObjServices.PUService = IntProPUService;
        ObjServices.TService = IntProDTService;
        ObjServices.Unloaded = true;
        ObjServices.UserService = IntProUService;
    }

    private void ProjectDetailPage_Loaded(object sender, EventArgs e)
    {
        ObjServices.Unloaded = false;
        ((ICustomBottomSheetPopup)Handler).BottomSheetLayout = BottomSheet;
    }
    private void ProjectDetailPage_Unloaded(object sender, EventArgs e)
    {
        ObjServices.Unloaded = true;
    }

    #region Events
    /// <summary>
    /// The sender is treated as a Frame, which gets the highlighted style while the top labels
    /// become 16pt bold.
    /// </summary>
    private void Entry_Focused(object? sender, FocusEventArgs e)
    {
        (sender as Frame).Style = Resources["BorderHighlightedStyle"] as Style;
        TopText.FontSize = 16;
        SizeStyleTop.Style = Resources["NormalLabelStyle"] as Style;
        TopText.FontAttributes = FontAttributes.Bold;
        SizeStyleTry.FontAttributes = FontAttributes.Bold;
    }

    private void Entry_Unfocused(object? sender, FocusEventArgs e)
    {
        (sender as Frame).Style = Resources["NormalBorderStyle"] as Style;
        ValidationErrorLabelStackName.IsVisible = false;
    }

    /// <summary>
    /// Unlike Entry_Focused, this gives SizeStyleTop the one-row style and also resets the three
    /// category labels.
    /// </summary>
    private void Project_SetFocus()
    {
        TopText.FontSize = 16;
        SizeStyleTop.Style = Resources["OneRowLabelStyle"] as Style;
        TopText.FontAttributes = FontAttributes.Bold;
        SizeStyleTry.FontAttributes = FontAttributes.Bold;

        CatName.Style = Resources["NormalLabelStyle"] as Style;
        FullCatDet.Style = Resources["NormalLabelStyle"] as Style;
        CatDetails.Style = Resources["NormalLabelStyle"] as Style;

    }

    bool UserIdOrCrm;
    /// <summary>
    /// Returning true marks the back press as handled, so the default navigation does not run and
    /// Callback.RedirectionAction decides where to go.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        Callback.RedirectionAction(UserIdOrCrm);
        return true;
    }
    #endregion
}
