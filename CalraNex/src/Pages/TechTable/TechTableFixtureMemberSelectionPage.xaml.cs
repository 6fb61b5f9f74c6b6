/*
 * A page that lets the user toggle members on a list: the injected view model becomes the binding
 * context, members load when the page is navigated to, and each tap goes to the view model's
 * toggle command.
 */
namespace CalraNex.Pages.TechTable
{
    using CalraNex.ViewModels.AffiliateAdmin;
    using WelvaDor.Data.Models.Sqlite;

    public partial class TechTableFixtureMemberSelectionPage : ContentPage
    {
        public TechTableFixtureMemberSelectionPage(TechTableFixtureMemberSelectionViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);

            if (BindingContext is TechTableFixtureMemberSelectionViewModel viewModel)
            {
                await viewModel.LoadMembersAsync();
            }
        }

        private void OnMemberSelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            if (BindingContext is not TechTableFixtureMemberSelectionViewModel viewModel)
            {
                return;
            }

            var selected = e.CurrentSelection.FirstOrDefault() as CalraNex.Models.SelectableMember;
            // Clearing the selection below raises this handler again with an empty selection, so
            // this null check keeps that second call from toggling anything.
            if (selected != null)
            {
                viewModel.ToggleSelectionCommand.Execute(selected);
            }

            if (sender is CollectionView collectionView)
            {
                // Resetting the selection lets a second tap on the same member raise the event
                // again and toggle it back.
                collectionView.SelectedItem = null;
            }
        }
    }
}
