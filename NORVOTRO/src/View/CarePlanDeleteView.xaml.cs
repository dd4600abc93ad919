using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Confirms deleting an instruction (CarePlanDeleteViewModel); for one to mark entered in error,
    /// asks for the reason.
    /// </summary>
    public partial class CarePlanDeleteView : BaseDialogView
    {
        public CarePlanDeleteView()
        {
            InitializeComponent();
        }
    }
}
