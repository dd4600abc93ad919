using NORVOTRO.Base;
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// One problem of the dialog, with what the user chose for it at this visit.
    /// </summary>
    public class ProblemViewModel : BaseViewModel
    {
        public ProblemRecord Problem { get; set; }
        /// <summary>The POV of this problem that the dialog works on.</summary>
        public POVRecord ActivePOV { get; set; }
        public HealingRecord SelectedFractureHealing { get; set; }
        public string POVProviderText { get; set; }
        public bool IsPrimaryPOV { get; set; }
    }
}
