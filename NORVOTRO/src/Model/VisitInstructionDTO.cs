namespace NORVOTRO.Model
{
    /// <summary>
    /// A visit instruction or OB note whose text was changed or entered, with the text it had
    /// before (none for a new one).
    /// </summary>
    public class VisitInstructionDTO
    {
        public VisitInstruction VisitInstruction { get; set; }
        public string PreviousText { get; set; }
    }
}
