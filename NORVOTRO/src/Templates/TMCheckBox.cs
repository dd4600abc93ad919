/*
 * A CheckBox subclass with no caption that keeps a reference to its owning Template and records
 * its height at construction in DisplayHeight. ShowInfo returns a one-line dump of the position,
 * font, template and size.
 */
using System.Drawing;
using System.Windows.Forms;
using NORVOTRO.Util;

namespace NORVOTRO.Templates
{
    public class TMCheckBox : CheckBox
    {
        public Template Template;
        public int DisplayHeight;

        public TMCheckBox(Template t, Font font)
        {
            Font = font;
            Template = t;
            Text = "";
            AutoSize = true;
            // Width 7 is set with empty text, but since AutoSize is already true the control may
            // resize itself.
            Width = 7;
            // A snapshot, so it does not follow later size changes.
            DisplayHeight = Height;
        }

        public string ShowInfo()
        {
            return string.Format("TMCheckBox ({0},{1}) Font={2} Template={3} Text={4} AutoSize={5} Width={6}, displayHeight={7}",
                                    Location.X, Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", Font.FontFamily.Name, Font.Style, Font.SizeInPoints)), 
                                                            Template, StringExtensions.AddQuotes(Text), 
                                                            AutoSize, Width, DisplayHeight
                                    );

        }
    }
}
