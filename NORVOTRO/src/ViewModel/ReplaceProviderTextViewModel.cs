namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Replaces a problem's provider text: OldText is shown, and the new text (ProviderText, which
    /// the caller starts at the old one) goes to CloseCallback on save, null on close.
    /// </summary>
    public class ReplaceProviderTextViewModel : AddProviderTextViewModel
    {
        public string OldText { get; set; }
    }
}
