/*
 * Lets a view model switch a progress animation on or off through one property.
 */
namespace NORVOTRO.Interface.Util
{
    public interface IProgressAnimationNotifier
    {
        bool ShowProgressAnimation { get; set; }
    }
}
