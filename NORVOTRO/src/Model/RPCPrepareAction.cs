/*
 * Four actions numbered 1 to 4; no member has the default value 0.
 */
namespace NORVOTRO.Model
{
    public enum RPCPrepareAction
    {
        Add = 1,
        JustShow = 2,
        Noaction = 3,
        Delete = 4,
    }
}
