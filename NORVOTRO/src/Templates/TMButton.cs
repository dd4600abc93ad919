/*
 * A Button subclass that carries its owning Template and a list of selectable strings, along with
 * a default index that starts at -1 and a DisplayHeight taken from the button's height when it is
 * constructed. ShowInfo dumps these fields in two lines, the list last.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Collections.Generic;
using NORVOTRO.Util;

namespace NORVOTRO.Templates
{
    public class TMButton : Button
    {
        public Template Template;
        /// <summary>
        /// Captured once in the constructor; later resizing, including AutoSize, does not update it
        /// unless it is assigned again.
        /// </summary>
        public int DisplayHeight;
        public List<string> SelectableItems;
        /// <summary>
        /// -1 means no item is chosen by default.
        /// </summary>
        public int DefaultIndex;

        public TMButton(Template t, Font font)
        {
            SelectableItems = new List<string>();
            Template = t;
            Font = font;
            AutoSize = true;
            DisplayHeight = Height;
            this.Visible = true;
            DefaultIndex = -1;
        }

        public string ShowInfo()
        {
            StringBuilder info = new StringBuilder(string.Format("TMButton ({0},{1}) Font={2} Template={3} AutoSize={4} Width={5}, displayHeight={6} Visible={7} defaultIndex={8}\r\n",
                        Location.X, Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", Font.FontFamily.Name, Font.Style, Font.SizeInPoints)), 
                                                Template, AutoSize, Width, DisplayHeight, this.Visible, DefaultIndex));
            info.Append("    SelectableItems={ ");
            // Each string is quoted and followed by a space; an empty list prints as
            // SelectableItems={ }.
            foreach (string s in SelectableItems) info.Append(StringExtensions.AddQuotes(s) + " ");
            info.Append("}");
            return info.ToString();

        }
    }
}
