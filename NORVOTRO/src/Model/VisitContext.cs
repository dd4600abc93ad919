namespace NORVOTRO.Model
{
    /// <summary>
    /// The visit a dialog works on, handed in by its caller.
    /// </summary>
    public class VisitContext
    {
        public Visit Visit { get; set; }
    }
}
