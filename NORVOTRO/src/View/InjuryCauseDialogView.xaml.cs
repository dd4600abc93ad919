/*
 * Code-behind for the injury cause dialog: it only initializes its XAML components, and its Loaded
 * handler does nothing.
 */
using System.Windows;

using System.Windows.Controls;

using NORVOTRO.Base;
using NORVOTRO.ViewModel;

namespace NORVOTRO.View
{
	/// <summary>
	/// Interaction logic for InjuryCauseDialogView.xaml
	/// </summary>
	public partial class InjuryCauseDialogView : BaseDialogView
	{


        public InjuryCauseDialogView()
        {
            this.InitializeComponent();
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e) {
        }

      

    }
}
