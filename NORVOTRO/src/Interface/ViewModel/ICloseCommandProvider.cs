/*
 * Exposes a close command and a closing state; BaseDialogView consults the command when closing.
 */
using System.Windows.Input;

namespace NORVOTRO.Interface.ViewModel
{
    public interface ICloseCommandProvider
    {
        ICommand CloseCommand { get; }
        bool IsClosing { get; }
    }
}
