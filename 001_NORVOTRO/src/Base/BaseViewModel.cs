namespace NORVOTRO.Base
{
    /// <summary>
    /// The base of the view models: change notification for their bindings.
    /// </summary>
    public class BaseViewModel : BaseModel
    {
    }
}
