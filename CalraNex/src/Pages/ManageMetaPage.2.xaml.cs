/*
 * Connects the page model's request callbacks to platform prompts, action sheets and alerts, and
 * passes the user's answers back through the model's async commands. Renaming, creating,
 * recoloring and deleting a tag each go through a dialog first and are skipped when the input is
 * blank or the user declines. A messenger registration handles tag selection requests by listing
 * the received names and sending the chosen one back as a reply message.
 */
using CalraNex.Models;
using CalraNex.PageModels;
using CommunityToolkit.Mvvm.Messaging;

namespace CalraNex.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ManageMetaPage : ContentPage
{
    private readonly ManageMetaPageModel _pageModel;

    public ManageMetaPage(ManageMetaPageModel pageModel)
    {
        InitializeComponent();
        _pageModel = pageModel;
        BindingContext = pageModel;

        // Set up callbacks
        pageModel.EditTagRequested = async (tag) =>
        {
            // DisplayPromptAsync returns null on cancel, so a cancelled or blank entry leaves the
            // tag unchanged.
            string? newName = await DisplayPromptAsync("Edit Tag", $"Rename tag '{tag.Title}':", initialValue: tag.Title);
            if (!string.IsNullOrWhiteSpace(newName))
                await pageModel.RenameTagCommand.ExecuteAsync(new TagUpdateInfo(tag, newName, tag.Color));
        };

        pageModel.CreateTagRequested = async () =>
        {
            string? tagName = await DisplayPromptAsync("Create Tag", "Enter tag name:", placeholder: "tag name");
            if (!string.IsNullOrWhiteSpace(tagName))
                await pageModel.CreateTagCommand.ExecuteAsync(tagName);
        };

        pageModel.ShowTagActionsSelectionRequested = async () =>
        {
            // With no tag chosen for actions, no sheet is shown.
            if (pageModel.SelectedTagForActions == null) return;
            
            var options = new[] { "Rename Tag", "Change Color", "Delete Tag" };
            var action = await DisplayActionSheet("Tag Actions", "Cancel", null, options);

            // The chosen label is matched against the option strings, so renaming an option means
            // changing its comparison too; Cancel or dismissal matches nothing.
            if (action == "Rename Tag")
            {
                string? newName = await DisplayPromptAsync("Edit Tag", $"Rename tag '{pageModel.SelectedTagForActions.Title}':", initialValue: pageModel.SelectedTagForActions.Title);
                if (!string.IsNullOrWhiteSpace(newName))
                    await pageModel.RenameTagCommand.ExecuteAsync(new TagUpdateInfo(pageModel.SelectedTagForActions, newName, pageModel.SelectedTagForActions.Color));
            }
            else if (action == "Change Color")
            {
                // The selected tag is read again after each await rather than captured once.
                string? newColor = await DisplayPromptAsync("Change Color", $"Enter new color for '{pageModel.SelectedTagForActions.Title}' (e.g. #FF0000):", initialValue: pageModel.SelectedTagForActions.Color);
                // Recoloring reuses the rename command, with the title unchanged and the new
                // color; the entered text is not checked here.
                if (!string.IsNullOrWhiteSpace(newColor))
                    await pageModel.RenameTagCommand.ExecuteAsync(new TagUpdateInfo(pageModel.SelectedTagForActions, pageModel.SelectedTagForActions.Title, newColor));
            }
            else if (action == "Delete Tag")
            {
                // Deletion runs only after the user confirms.
                bool confirm = await DisplayAlert("Confirm Delete", $"Remove tag '{pageModel.SelectedTagForActions.Title}'? This will remove it from all characters.", "Delete", "Cancel");
                if (confirm)
                    await pageModel.DeleteTagCommand.ExecuteAsync(pageModel.SelectedTagForActions);
            }
        };

        // Subscribe to the message sent by the PageModel
        WeakReferenceMessenger.Default.Register<ShowTagSelectionMessage>(this, async (r, m) =>
        {
            string selection = await DisplayActionSheet("Select Tag", "Cancel", null, m.TagNames);
            // A dismissed sheet and Cancel both send no reply.
            if (selection != null && selection != "Cancel")
            {
                // Reply to the PageModel
                WeakReferenceMessenger.Default.Send(new TagSelectedMessage(selection));
            }
        });
    }
}
