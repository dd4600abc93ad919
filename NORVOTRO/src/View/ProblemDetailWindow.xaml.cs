/*
 * Code-behind for a dialog window that only loads its XAML content in the constructor.
 */
using System.Windows.Controls;
using NORVOTRO.Base;

namespace NORVOTRO.View
{
    /// <summary>
    /// Interaction logic for ProblemDetailWindow.xaml
    /// </summary>
    public partial class ProblemDetailWindow : BaseDialogView
    {
        public ProblemDetailWindow()
        {
            InitializeComponent();
        }
    }
}
