/*
 * Page-model contract with an async command to open a ProjectTask and a busy flag.
 */
using CalraNex.Models;
using CommunityToolkit.Mvvm.Input;

namespace CalraNex.PageModels;

public interface IProjectTaskPageModel
{
    IAsyncRelayCommand<ProjectTask> NavigateToTaskCommand { get; }
    bool IsBusy { get; }
}
