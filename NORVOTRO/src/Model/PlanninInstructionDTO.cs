namespace NORVOTRO.Model
{
    /// <summary>
    /// A care plan or goal note whose text was changed, with the text it had before.
    /// </summary>
    public class PlanninInstructionDTO
    {
        public PlanningInstruction PlanningInstruction { get; set; }
        public string PreviousText { get; set; }
    }
}
