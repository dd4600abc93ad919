using NORVOTRO.Model;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// What an undo command works on: the instruction to write back, and for a replaced care plan
    /// or goal note the IEN of its replacement.
    /// </summary>
    public class CVGCommandParameter
    {
        public PlanningInstruction TargetPI { get; set; }
        public VisitInstruction TargetVI { get; set; }
        public VisitInstruction TargetOB { get; set; }
        public long CarePlanIEN { get; set; }
        public long GoalNoteIEN { get; set; }
    }
}
