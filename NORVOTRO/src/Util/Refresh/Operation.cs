/*
 * Three kinds of change, numbered 0 to 2: add, edit and delete.
 */
namespace NORVOTRO.Util.Refresh
{
    public enum Operation
    {
        Add = 0,
        Edit = 1,
        Delete = 2,
    }
}
