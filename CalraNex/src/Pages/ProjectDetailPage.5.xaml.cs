/*
 * Creates a task view for a data template and binds its completion command to the page model found
 * higher in the visual tree.
 */
using CalraNex.PageModels;
using CalraNex.Pages.Controls;

namespace CalraNex.Pages;

public partial class ProjectDetailPage : ContentPage
{
	private object LoadDataTemplate()
	{
		TaskView view = new TaskView();

		view.SetBinding(
			TaskView.TaskCompletedCommandProperty,
			new Binding(
				nameof(ProjectDetailPageModel.TaskCompletedCommand),
				source: new RelativeBindingSource(
					RelativeBindingSourceMode.FindAncestorBindingContext,
					typeof(ProjectDetailPageModel))));

		return view;
	}
}
