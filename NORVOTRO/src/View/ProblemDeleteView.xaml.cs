using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Asks for the reason a problem is deleted (ProblemDeleteViewModel).
    /// </summary>
    public partial class ProblemDeleteView : BaseDialogView
    {
        public ProblemDeleteView()
        {
            InitializeComponent();
        }
    }
}
