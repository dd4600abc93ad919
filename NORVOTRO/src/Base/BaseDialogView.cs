/*
 * WPF window base for dialogs that ties the Close and Save application commands, and the window's
 * own Closing event, to commands on its view model. Setting Context assigns DataContext and picks
 * up the view model's close and save providers. The command bindings and the Closing handler read
 * those providers each time they run. A close from the window frame runs the provider's close
 * command through the Closing handler, or cancels the close when that command cannot run. Close
 * detaches that handler first, so closing through it does not run the command.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using NORVOTRO.Interface.View;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.Base
{
    public class BaseDialogView : Window, IDialogView
    {
        /// <summary>
        /// A context that implements neither interface leaves any provider set by an earlier
        /// context in place. One object can serve as both providers.
        /// </summary>
        public object Context
        {
            set
            {
                this.DataContext = value;

                if (value is ICloseCommandProvider)
                {
                    this.CloseCommandProvider = (ICloseCommandProvider)value;
                }

                if (value is ISaveCommandProvider)
                {
                    this.SaveCommandProvider = (ISaveCommandProvider)value;
                }
            }
        }

        public ICloseCommandProvider CloseCommandProvider { get; set; }
        public ISaveCommandProvider SaveCommandProvider { get; set; }

        private bool CloseOnSave { get; set; }

        private bool _isClosing;

        /// <summary>
        /// Hides Window.Close rather than overriding it. The Close command binding and IDialogView
        /// callers reach this method, while a call through a Window reference goes to Window.Close
        /// and still runs the Closing handler.
        /// </summary>
        public void Close()
        {
            // Once detached, the handler stays off for this window, so the base close below never
            // runs the provider's close command.
            Closing -= this.BaseDialogView_Closing;
            // If the Closing handler already ran the close command and that command calls back
            // into Close, this flag skips base.Close, since WPF rejects Close while the window is
            // already closing.
            if (!_isClosing)
            {
                base.Close();
            }
        }

        void IDialogView.Show() => Show();

        bool? IDialogView.ShowDialog() => ShowDialog();

        protected BaseDialogView()
        {
            // Close is enabled only when DialogCanClose allows it, so a close command that cannot
            // run disables any controls bound to ApplicationCommands.Close.
            this.CommandBindings.Add(
                new CommandBinding(
                    ApplicationCommands.Close,
                    (sender, e) => this.Close(),
                    (sender, e) => e.CanExecute = this.DialogCanClose()));
            // With no provider, Save can still execute but does nothing. With a provider, it runs
            // SaveCommand with a null parameter, then closes only if CloseOnSave is set.
            this.CommandBindings.Add(
                new CommandBinding(
                    ApplicationCommands.Save,
                    (sender, e) => {
                        if (this.SaveCommandProvider != null)
                        {
                            this.SaveCommandProvider.SaveCommand.Execute(null);
                            if (CloseOnSave)
                            {
                                this.Close();
                            }
                        }
                    },
                    (sender, e) => { e.CanExecute = this.SaveCommandProvider == null || this.SaveCommandProvider.SaveCommand.CanExecute(null); }));

            this.Closing += this.BaseDialogView_Closing;
        }

        /// <summary>
        /// A missing provider or close command lets the window close untouched. Otherwise the flag
        /// is set before Execute, so a reentrant Close from the command is skipped.
        /// </summary>
        private void BaseDialogView_Closing(object sender, CancelEventArgs e)
        {
            if (this.CloseCommandProvider != null && this.CloseCommandProvider.CloseCommand != null)
            {
                if (this.CloseCommandProvider.CloseCommand.CanExecute(null))
                {
                    _isClosing = true;
                    this.CloseCommandProvider.CloseCommand.Execute(null);
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private bool DialogCanClose()
        {
            // With no provider or no close command, closing is always allowed.
            return this.CloseCommandProvider == null || this.CloseCommandProvider.CloseCommand == null || this.CloseCommandProvider.CloseCommand.CanExecute(null);
        }

        private const int GWL_STYLE = -16;
        private const int WS_SYSMENU = 0x80000;

        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Clears only the WS_SYSMENU bit of the window style, which removes the system menu and
        /// its title bar close button. The handle is zero until the window's source exists, so call
        /// this at SourceInitialized or later.
        /// </summary>
        protected void RemoveXCloseButton()
        {
            var hwnd = new WindowInteropHelper(this).Handle;
            SetWindowLong(hwnd, GWL_STYLE, GetWindowLong(hwnd, GWL_STYLE) & ~WS_SYSMENU);
        }
    }
}
