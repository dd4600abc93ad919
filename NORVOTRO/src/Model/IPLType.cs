namespace NORVOTRO.Model
{
    /// <summary>
    /// What a recorded server action wrote: the kind of instruction, or its text.
    /// </summary>
    public enum IPLType
    {
        VisitInstruction,
        OBNote,
        PlanningInstruction,
        InstructionText,
    }
}
