namespace NORVOTRO.Model
{
    /// <summary>
    /// A problem's status, valued by its one-letter server code, so a code without a name here
    /// still reads and writes back unchanged.
    /// </summary>
    public enum ProblemStatus
    {
        Active = 'A',
        Inactive = 'I',
        PersonalHx = 'P',
    }
}
