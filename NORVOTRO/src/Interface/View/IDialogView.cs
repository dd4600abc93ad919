/*
 * Dialog view contract adding a close command provider, modeless Show, modal ShowDialog and Close
 * to IView.
 */
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.Interface.View
{
    public interface IDialogView : IView
    {
        ICloseCommandProvider CloseCommandProvider { get; set; }
        void Show();
        bool? ShowDialog();
        void Close();
    }
}
