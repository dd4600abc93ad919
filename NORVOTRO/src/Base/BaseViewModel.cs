using System;
using System.Collections.Generic;
using System.Windows.Input;
using MSC.VC.Common;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.View;
using NORVOTRO.ViewModel;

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

        /// <summary>
        /// Asks the question about the item in the confirm dialog (ConfirmDialogView), with a comment
        /// box when getComment; true when it is answered OK. The comment typed comes back in comment.
        /// </summary>
        protected bool ConfirmMessage(string caption, string itemDesc, string question, out string comment, bool getComment)
        {
            var context = new ConfirmDialogViewModel { Title = caption, ItemDesc = itemDesc, Message = question, GetComment = getComment };
            var dlg = new ConfirmDialogView { Context = context };
            bool answer = false;
            context.CloseCallback = ok =>
                {
                    answer = ok;
                    dlg.Close();
                };
            dlg.ShowDialog();
            comment = context.Comment;
            return answer;
        }
    }
}
