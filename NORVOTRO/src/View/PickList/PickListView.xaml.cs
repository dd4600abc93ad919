/*
 * Handles mouse and checkbox events for the pick list dialog. While the mouse is over either list,
 * that list takes focus and shows a Cornsilk background, and leaving it restores the saved brush.
 * Ticking a row's checkbox marks its record selected and makes it the view model's current item.
 * Unticking resets the combo box held in the checkbox's Tag.
 */
using NORVOTRO.Base;
using NORVOTRO.ViewModel;
using NORVOTRO.ViewModel.PickList;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;


namespace NORVOTRO.View.PickList
{
    public partial class PickListView 
    {
        /// <summary>
        /// Both lists save their previous background in this one field, so each leave handler puts
        /// back the brush saved by the most recent enter.
        /// </summary>
        private Brush _oldColor;

        public PickListView()
        {
            InitializeComponent();  
        }
        /// <summary>
        /// Fetched through PickListViewModel.Get() on each access, not stored.
        /// </summary>
        private PickListViewModel VM => PickListViewModel.Get();
        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveXCloseButton();
		}

        private void SNOMEDPickList_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SNOMEDPickList.Focus();
            _oldColor = SNOMEDPickList.Background;
            SNOMEDPickList.Background = Brushes.Cornsilk;
        }

        private void SNOMEDPickList_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SNOMEDPickList.Background = _oldColor;
        }

        private void PickListItemsGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PickListItemsGrid.Focus();
            _oldColor = PickListItemsGrid.Background;
            PickListItemsGrid.Background = Brushes.Cornsilk;
        }

        private void PickListItemsGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PickListItemsGrid.Background = _oldColor;
        }

        private void CBItem_Click(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                // Checked comes before the binding writes the tick back, and the rules of
                // SelectedItem count the row as ticked.
                ((Model.ItemRecord)cb.DataContext).IsSelected = true;
                // The cast requires each checkbox's DataContext to be an ItemRecord.
                VM.SelectedItem = (Model.ItemRecord)cb.DataContext;
            }
		}

        private void CBItem_Unchecked(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                //reset field to default value
                var combobox = (ComboBox)cb.Tag;
                // The checkbox's Tag must hold the row's ComboBox. Index 0 is its first entry.
                combobox.SelectedIndex = 0;
            }
        }
    }
}
