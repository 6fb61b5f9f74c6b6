using CalraNex.Data;
using CalraNex.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels;

/// <summary>
/// A new title and colour for a tag.
/// </summary>
public record TagUpdateInfo(Tag Tag, string Title, string Color);

/// <summary>
/// Lists the tags and creates, renames, recolours and deletes them. The page supplies the
/// prompts through the *Requested callbacks.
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
    }

    [RelayCommand]
    private async Task Appearing() => Tags = await _tagRepository.ListAsync();

    [RelayCommand]
    private Task AddTag() => CreateTagRequested?.Invoke() ?? Task.CompletedTask;

    [RelayCommand]
    private Task EditTag(Tag tag) => EditTagRequested?.Invoke(tag) ?? Task.CompletedTask;

    [RelayCommand]
    private Task TagActions(Tag tag)
    {
        SelectedTagForActions = tag;
        return ShowTagActionsSelectionRequested?.Invoke() ?? Task.CompletedTask;
    }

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
