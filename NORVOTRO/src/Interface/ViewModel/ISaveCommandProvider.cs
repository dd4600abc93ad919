/*
 * Exposes a save command that BaseDialogView runs for ApplicationCommands.Save.
 */
using System.Windows.Input;

namespace NORVOTRO.Interface.ViewModel
{
    public interface ISaveCommandProvider
    {
        ICommand SaveCommand { get; }
    }
}
