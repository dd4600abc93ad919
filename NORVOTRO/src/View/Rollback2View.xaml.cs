using System.Windows;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// The POV dialog's changes already written (POVViewModel.ChangeManager.RescindableActions):
    /// Undo rolls back those ticked, Keep leaves them.
    /// </summary>
    public partial class Rollback2View : BaseDialogView
    {
        public Rollback2View()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
