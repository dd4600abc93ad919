using System;
using System.Collections.Generic;
using System.Windows.Input;
using MSC.VC.Common;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.Base
{
    /// <summary>
    /// The base of the view models: change notification for their bindings, a dialog title, one
    /// command object per command name, and the message box the view models show.
    /// </summary>
    public class BaseViewModel : BaseModel
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        /// <summary>
        /// The command of that name, made from the delegates on first use; a null canExecute means
        /// the command can always run.
        /// </summary>
        protected ICommand GetCommand(string name, Action<object> execute, Predicate<object> canExecute = null)
        {
            ICommand command;
            if (!_commands.TryGetValue(name, out command))
            {
                command = new CommandRelay(execute, canExecute);
                _commands[name] = command;
            }
            return command;
        }

        public static void ShowMessage(string message, string caption)
        {
            Utility.ShowInfo(message, caption);
        }
    }
}
