using System;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;

namespace NORVOTRO.ViewModel
{
    /// <summary>
    /// Dialog for entering provider text; CloseCallback receives the trimmed text on save and null
    /// on close.
    /// </summary>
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
                // Trimming here means whitespace-only input leaves the text empty, so Save stays
                // disabled; a null value would throw.
                _providerText = value.Trim();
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
                return GetCommand("SaveCommand", parameter =>
                {
                    if (CloseCallback != null) CloseCallback(ProviderText);
                }, parameter => (ProviderText.Length > 0));
            }
        }
    }
}
