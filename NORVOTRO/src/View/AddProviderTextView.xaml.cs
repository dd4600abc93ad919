using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// The provider text to add (AddProviderTextViewModel), at the place the view model gives.
    /// </summary>
    public partial class AddProviderTextView : BaseDialogView
    {
        public AddProviderTextView()
        {
            InitializeComponent();
        }
    }
}
