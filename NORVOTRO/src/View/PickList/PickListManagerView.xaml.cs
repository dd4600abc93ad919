/*
 * Sets up a pick list manager dialog. Double-clicking the grid runs the Edit button's command, and
 * RemoveXCloseButton is called on load.
 */
using System.Windows;
using System.Windows.Input;
using Frame = System.Windows.Controls.Frame;

namespace NORVOTRO.View.PickList
{
    public partial class PickListManagerView
    {
		public PickListManagerView()
        {
            InitializeComponent();
        }

		private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveXCloseButton();
        }

        private void PickListGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The parameter is null, so the command does not get the clicked row from this call.
            BtnEdit.Command.Execute(null);
        }
    }
}
