/*
 * A RadioButton subclass with no caption that keeps a reference to its owning Template and records
 * its height at construction in DisplayHeight. ShowInfo produces a one-line diagnostic dump like
 * the other template controls.
 */
using System.Drawing;
using System.Windows.Forms;
using NORVOTRO.Util;

namespace NORVOTRO.Templates
{
    public class TMRadioButton : RadioButton
    {
        public Template Template;
        public int DisplayHeight;

        public TMRadioButton(Template t, Font font)
        {
            Font = font;
            Template = t;
            Text = "";
            AutoSize = true;
            // Width 7 is given with empty text, but because AutoSize is already true the control
            // may size itself.
            Width = 7;
            // A snapshot taken here that does not follow later size changes.
            DisplayHeight = Height;
        }

        public string ShowInfo()
        {
            return string.Format("TMRadioButton ({0},{1}) Font={2} Template={3} Text={4} AutoSize={5} Width={6}, displayHeight={7}",
                            Location.X, Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", Font.FontFamily.Name, Font.Style, Font.SizeInPoints)), 
                                                    Template, StringExtensions.AddQuotes(Text), 
                                                    AutoSize, Width, DisplayHeight);

        }
    }
}
