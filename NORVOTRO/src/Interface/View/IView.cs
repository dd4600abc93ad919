/*
 * Views receive their view model only through the write-only Context property.
 */
namespace NORVOTRO.Interface.View
{
    public interface IView
    {
        object Context { set; }
    }
}
