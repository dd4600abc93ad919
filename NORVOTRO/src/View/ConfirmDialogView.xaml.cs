using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// A message to confirm with OK or Cancel (ConfirmDialogViewModel), with a comment when asked for.
    /// </summary>
    public partial class ConfirmDialogView : BaseDialogView
    {
        public ConfirmDialogView()
        {
            InitializeComponent();
        }
    }
}
