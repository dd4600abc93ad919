/*
 * Six object kinds numbered 0 to 5, ending with Other.
 */
namespace NORVOTRO.Util.Refresh
{
    public enum ObjectType
    {
        Problem = 0,
        POV = 1,
        PIP = 2,
        REP = 3,
        Education = 4,
        Other = 5,
    }
}
