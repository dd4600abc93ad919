// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win.UltraWinEditors): the
// date editor (UltraDateTimeEditor), built on the Windows Forms DateTimePicker.
using System.ComponentModel;
using System.Windows.Forms;

namespace Infragistics.Win.UltraWinEditors
{
    /// <summary>
    /// A date box with a drop-down calendar. DateTime and Value (the DateTimePicker's) both hold
    /// the chosen date and time.
    /// </summary>
    public class UltraDateTimeEditor : DateTimePicker, ISupportInitialize
    {
        public UltraDateTimeEditor()
        {
            Format = DateTimePickerFormat.Short;
        }

        public System.DateTime DateTime
        {
            get { return Value; }
            set { Value = value; }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}
