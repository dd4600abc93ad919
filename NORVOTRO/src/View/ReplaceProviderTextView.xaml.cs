/*
 * Shows the view model's old provider text in the original box and a copy, with each CRLF turned
 * into a space, in the focused editable box.
 */
namespace NORVOTRO.View
{
    using System.Windows;

    using NORVOTRO.Base;
    using NORVOTRO.ViewModel;
    
    /// <summary>
    /// Interaction logic for ReplaceProviderText.xaml
    /// </summary>
    public partial class ReplaceProviderTextView : BaseDialogView
    {
        private ReplaceProviderTextViewModel _rvm;

        public ReplaceProviderTextView()
        {
            this.InitializeComponent();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
            this._rvm = (ReplaceProviderTextViewModel)this.DataContext;
            this.OriginalTextBox.Text = this._rvm.OldText;
            this.ReplacingTextBox.Text = this.OriginalTextBox.Text.Replace("\r\n", " ");
            this.ReplacingTextBox.Focus();
            // A zero-length selection at the end leaves the caret after the last character with
            // nothing selected.
            this.ReplacingTextBox.Select(this.ReplacingTextBox.Text.Length, 0);
        }
    }
}
