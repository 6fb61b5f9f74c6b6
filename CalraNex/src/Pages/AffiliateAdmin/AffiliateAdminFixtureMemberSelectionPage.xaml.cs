/*
 * MAUI page that hands its injected view model to its bindings, asks it to load members on each
 * navigation here, and mirrors the CollectionView's selection into the view model's
 * SelectedMembers list.
 */
using System.Linq;
using WelvaDor.Data.Models.Sqlite;
using CalraNex.ViewModels.AffiliateAdmin;
using Microsoft.Maui.Controls;

namespace CalraNex.Pages.AffiliateAdmin
{
    public partial class AffiliateAdminFixtureMemberSelectionPage : ContentPage
    {
        public AffiliateAdminFixtureMemberSelectionPage(AffiliateAdminFixtureMemberSelectionViewModel viewModel)
        {
            InitializeComponent();
            BindingContext = viewModel;
        }

        /// <summary>
        /// Runs on every arrival, including returns from pages pushed above this one, so members
        /// reload each time.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);

            AffiliateAdminFixtureMemberSelectionViewModel viewModel =
                BindingContext as AffiliateAdminFixtureMemberSelectionViewModel;
            if (viewModel != null)
            {
                await viewModel.LoadMembersAsync();
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            AffiliateAdminFixtureMemberSelectionViewModel viewModel =
                BindingContext as AffiliateAdminFixtureMemberSelectionViewModel;

            if (viewModel != null)
            {
                CollectionView collectionView = sender as CollectionView;
                if (collectionView != null)
                {
                    // Rebuilds the whole list on each change, so deselected items drop out; OfType
                    // skips any item that isn't a league member.
                    viewModel.SelectedMembers = collectionView.SelectedItems
                        .OfType<SqliteAffiliateLeagueMember>()
                        .ToList();
                }
            }
        }
    }
}
