/*
 * A Label subclass that auto-sizes to its given text and font, remembers its owning Template, and
 * stores its height at construction in DisplayHeight. ShowInfo returns a one-line diagnostic dump.
 */
using System.Drawing;
using System.Windows.Forms;
using NORVOTRO.Util;


namespace NORVOTRO.Templates
{
    public class TMLabel : Label
    {
        public Template Template;
        public int DisplayHeight;
        
        public TMLabel(Template t, string txt, Font font)
        {
            Template = t;
            Font = font;
            AutoSize = true;
            Text = txt;
            // Read after Text and Font are set, but it is not refreshed if either changes later.
            DisplayHeight = Height;

        }

        public string ShowInfo()
        {

            return string.Format("TMLabel ({0},{1}) Font={2} Template={3} Text={4} AutoSize={5} Width={6} DisplayHeight={7}",
                            Location.X, Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", Font.FontFamily.Name, Font.Style, Font.SizeInPoints)), 
                            Template, StringExtensions.AddQuotes(Text), AutoSize, Width, DisplayHeight);
        }
    }

}
