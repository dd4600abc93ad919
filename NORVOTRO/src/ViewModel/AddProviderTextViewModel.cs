/*
 * Holds the text typed into a small entry dialog and reports the outcome through CloseCallback:
 * the trimmed text on Save, or null on Close.
 */
using System;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    public class AddProviderTextViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        public double Left { get; set; }
        public double Top { get; set; }
        private string _providerText = "";

        public string ProviderText
        {
            get { return _providerText; }
            set
            {
                // Kept as typed: the view updates it on each keystroke, and a trimmed value read
                // back would drop the space just typed. Save trims it.
                _providerText = value;
                NotifyPropertyChanged("ProviderText");
            }
        }

        public Action<string> CloseCallback { get; set; }

        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", _ =>
                {
                    // IsClosing is set only here, so a caller can tell a Close from a Save; Save
                    // leaves it false.
                    IsClosing = true;
                    if (CloseCallback != null) CloseCallback(null);
                }, _ => true);
            }
        }

        public bool IsClosing { get; private set; }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                // Save is enabled only when the text has something besides whitespace, so the
                // callback never receives an empty string; for example "  abc " is passed on as
                // "abc".
                return GetCommand("SaveCommand", parameter =>
                {
                    if (CloseCallback != null) CloseCallback(ProviderText.Trim());
                }, parameter => (ProviderText.Trim().Length > 0));
            }
        }
    }
}
