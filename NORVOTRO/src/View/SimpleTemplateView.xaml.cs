/*
 * Code-behind for a dialog view derived from BaseDialogView; its layout and behaviour come from
 * its XAML and base class.
 */
using NORVOTRO.Base;
using NORVOTRO.Templates;
using System.Windows;
using NORVOTRO.Util;
using System.Windows.Controls;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Templates;
using MSC.VC.Common;
using NORVOTRO.Util;
using NORVOTRO.Model;
using MSC.VC.Controls;

namespace NORVOTRO.View
{
    /// <summary>
    /// SimpleTemplateView.xaml 的互動邏輯
    /// </summary>
    public partial class SimpleTemplateView : BaseDialogView
    {
        public SimpleTemplateView()
        {
            // Builds the controls declared in the matching XAML.
            InitializeComponent();
        }
    }
}
