/*
 * Sets up a dialog that gives CboGroup keyboard focus as soon as it is built and calls
 * RemoveXCloseButton once it has loaded.
 */
using System.Windows;
using Frame = System.Windows.Controls.Frame;
using NORVOTRO.ViewModel.PickList;
using NORVOTRO.Model;
using System.Windows.Controls;

namespace NORVOTRO.View.PickList
{
    public partial class GroupEditView
    {
        public GroupEditView()
        {
            InitializeComponent();
            CboGroup.Focus();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            RemoveXCloseButton();
        }
    }
}
