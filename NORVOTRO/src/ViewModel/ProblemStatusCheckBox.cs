/*
 * Pairs a ProblemStatus with a checked flag, so a status can be shown and toggled as a check box
 * entry.
 */
using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    public class ProblemStatusCheckBox
    {
        public ProblemStatus ProblemStatus { get; set; }

        public bool IsChecked { get; set; }

        public ProblemStatusCheckBox(ProblemStatus problemStatus, bool checkState)
        {
            this.ProblemStatus = problemStatus;
            this.IsChecked = checkState;
        }

        /// <summary>
        /// Leaves ProblemStatus at its type's default value.
        /// </summary>
        public ProblemStatusCheckBox(bool checkState)
        {
            this.IsChecked = checkState;
        }
    }
}
