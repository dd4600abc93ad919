/*
 * Sets up a pick list import dialog. Selecting a row in PickListItemsGrid scrolls that row into
 * view, and RemoveXCloseButton is called on load.
 */
using System.Windows;
using Frame = System.Windows.Controls.Frame;
using System.Windows.Controls;
using NORVOTRO.ViewModel;
using NORVOTRO.Model;

namespace NORVOTRO.View.PickList
{
    public partial class PickListImportView
    {
		public PickListImportView()
        {
            InitializeComponent();
        }

        private void PickListItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection gives null, and that case is skipped.
            if (PickListItemsGrid.SelectedItem != null)
                PickListItemsGrid.ScrollIntoView(PickListItemsGrid.SelectedItem);
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveXCloseButton();
        }

    }
}
