/*
 * Keeps the dialog centred on the same point whenever its size changes.
 */
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using System.Windows;
using System.Windows.Controls;
using NORVOTRO.Base;
using NORVOTRO.Templates;
using NORVOTRO.Util;

namespace NORVOTRO.View
{
    /// <summary>
    /// TreatmentSelectView.xaml 的互動邏輯
    /// </summary>
    public partial class TreatmentSelectView : BaseDialogView
    {
        public TreatmentSelectView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shifts the window by half the size change: height growing from 200 to 300 moves Top up
        /// by 50.
        /// </summary>
        private void BaseDialogView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.HeightChanged) Top += (e.PreviousSize.Height - e.NewSize.Height) / 2;
            if (e.WidthChanged) Left += (e.PreviousSize.Width - e.NewSize.Width) / 2;
        }
    }
}
