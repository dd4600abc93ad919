/*
 * ICommand that hands execution and availability to two delegates given at construction, so a view
 * model can expose a command without writing a class for it.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace NORVOTRO.Interface.ViewModel
{
    public class CommandRelay : ICommand
    {
        readonly Action<object> _executeMethod;
        readonly Predicate<object> _canExecuteMethod;

        public CommandRelay(Action<object> executeMethod, Predicate<object> canExecuteMethod)
        {
            this._executeMethod = executeMethod;
            this._canExecuteMethod = canExecuteMethod;
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // A null predicate makes the command always executable.
            if (this._canExecuteMethod != null)
                return this._canExecuteMethod(parameter);
            return true;
        }

        /// <summary>
        /// Handlers join CommandManager.RequerySuggested, so WPF re-queries CanExecute whenever it
        /// suggests a requery, not on a per-command signal.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            this._executeMethod(parameter);
        }
    }
}
