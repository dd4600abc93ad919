/*
 * Keeps the quick pick view model's SelectedItems in step with the grid's multi-row selection.
 * Every selection change rebuilds the collection and marks the view model's current item selected.
 * A button drops zero-frequency rows from the selection.
 */
using System.Windows;
using System.Windows.Controls;
using Frame = System.Windows.Controls.Frame;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using NORVOTRO.Model;
using NORVOTRO.ViewModel.PickList;
using System.Collections;

namespace NORVOTRO.View.PickList
{
    public partial class QuickPickManagerView
    {
	    public QuickPickManagerView()
        {
            InitializeComponent();
        }


        private void btnZeroFreq_Click(object sender, RoutedEventArgs e)
        {

            ArrayList selectedItems = new ArrayList();
            // Copies the selection first, because removing rows while looping over SelectedItems
            // itself would change the collection being iterated. For example, if the selected rows
            // have Freq 3, 0 and 5, only the rows with 3 and 5 stay selected.
            selectedItems.AddRange(ItemsGrid.SelectedItems);
            foreach (var rec in selectedItems)
            {
                var item = (ItemRecord)rec;
                if (item.Freq == 0)
                    ItemsGrid.SelectedItems.Remove(rec);
            }
        }
        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveXCloseButton();
        }

        private void ItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A new collection is built on every change, so the view model gets a fresh snapshot
            // and not a live view of the grid's selection.
            var records = new ObservableCollection<NORVOTRO.Model.ItemRecord>();
            foreach (var rec in ItemsGrid.SelectedItems)
                records.Add((NORVOTRO.Model.ItemRecord)rec);

            ((QuickPickManagerViewModel)DataContext).SelectedItems = records;
            // With no rows selected, IsSelected is not set on anything.
            if(records.Count > 0)
            {
                ((QuickPickManagerViewModel)DataContext).SelectedItem.IsSelected = true;
            }
            ItemsGrid.Focus();

        }
    }
}
