using CalraNex.Data;
using CalraNex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace CalraNex.PageModels;

/// <summary>
/// A new title and colour for a tag.
/// </summary>
public record TagUpdateInfo(Tag Tag, string Title, string Color);

/// <summary>
/// Lists the tags and creates, renames, recolours and deletes them. The page supplies the
/// prompts through the *Requested callbacks, and picks a tag for the actions through
/// ShowTagSelectionMessage / TagSelectedMessage.
/// </summary>
public partial class ManageMetaPageModel : ObservableObject
{
    private readonly TagRepository _tagRepository;

    [ObservableProperty]
    private List<Tag> _tags = [];

    [ObservableProperty]
    private Tag? _selectedTagForActions;

    public Func<Tag, Task>? EditTagRequested { get; set; }
    public Func<Task>? CreateTagRequested { get; set; }
    public Func<Task>? ShowTagActionsSelectionRequested { get; set; }

    public ManageMetaPageModel(TagRepository tagRepository)
    {
        _tagRepository = tagRepository;
        WeakReferenceMessenger.Default.Register<TagSelectedMessage>(this, (r, m) =>
        {
            SelectedTagForActions = Tags.FirstOrDefault(t => t.Title == m.TagName);
            ShowTagActionsSelectionRequested?.Invoke();
        });
    }

    [RelayCommand]
    private async Task Appearing() => Tags = await _tagRepository.ListAsync();

    [RelayCommand]
    private Task AddTag() => CreateTagRequested?.Invoke() ?? Task.CompletedTask;

    [RelayCommand]
    private Task EditTag(Tag tag) => EditTagRequested?.Invoke(tag) ?? Task.CompletedTask;

    /// <summary>
    /// Asks the page to pick a tag; its TagSelectedMessage answer opens the tag actions.
    /// </summary>
    [RelayCommand]
    private void SelectTag() =>
        WeakReferenceMessenger.Default.Send(new ShowTagSelectionMessage(Tags.Select(t => t.Title).ToArray()));

    [RelayCommand]
    private async Task CreateTag(string title)
    {
        await _tagRepository.SaveItemAsync(new Tag { Title = title.Trim() });
        await Appearing();
    }

    [RelayCommand]
    private async Task RenameTag(TagUpdateInfo update)
    {
        update.Tag.Title = update.Title.Trim();
        update.Tag.Color = update.Color.Trim();
        await _tagRepository.SaveItemAsync(update.Tag);
        await Appearing();
    }

    [RelayCommand]
    private async Task DeleteTag(Tag tag)
    {
        await _tagRepository.DeleteItemAsync(tag);
        SelectedTagForActions = null;
        await Appearing();
    }
}
