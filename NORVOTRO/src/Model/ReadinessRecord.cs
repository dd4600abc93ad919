/*
 * A readiness-to-learn choice, as ProblemRecord.ReadinessToLearn holds it.
 */
namespace NORVOTRO.Model
{
    public class ReadinessRecord
    {
        public int IEN { get; set; }
        public string Term { get; set; }
    }
}
