/*
 * Extension methods that turn a standard WinForms control into a one-line text dump for
 * diagnostics. Each dump gives the control's location, its font (family, style and point size
 * joined by spaces and passed through StringExtensions.AddBraces), and its AutoSize, Width and
 * Height. Type-specific fields are added where they matter: text, current value, or a combo box's
 * item list. Nothing is changed on the control; each method only reads properties and returns a
 * string.
 */
using System.Text;
using System.Windows.Forms;
using NORVOTRO.Util;


namespace NORVOTRO.Templates
{
    public static class ControlExtentions
    {
        /// <summary>
        /// Builds the header line with string.Format and then appends the item list after a CRLF,
        /// so the result spans two lines.
        /// </summary>
        public static string ShowInfo(this ComboBox c)
        {
            // The DefaultIndex label shows the live SelectedIndex, which is -1 when nothing is
            // selected.
            StringBuilder info = new StringBuilder(string.Format("ComboBox ({0},{1}) Font={2} AutoSize={3} Width={4}, Height={5} Visible={6} DefaultIndex={7}\r\n",
                                                        c.Location.X, c.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", c.Font.FontFamily.Name, c.Font.Style, c.Font.SizeInPoints)),
                                                        c.AutoSize, c.Width, c.Height, c.Visible, c.SelectedIndex
                                                        ));
            info.Append("    Items={ ");
            // Each item is cast to string by the foreach, so a combo box holding non-string items
            // throws InvalidCastException here; each quoted item is followed by one space, giving
            // for example Items={ "a" "b" }.
            foreach (string s in c.Items) info.Append(StringExtensions.AddQuotes(s) + " ");
            info.Append("}");
            return info.ToString();

        }

        /// <summary>
        /// Same layout as the Label, TextBox and CheckBox dumps, with Text passed through
        /// StringExtensions.AddQuotes so that empty or space-filled text stays visible.
        /// </summary>
        public static string ShowInfo(this RadioButton rb)
        {
            return string.Format("RadioButton ({0},{1}) Font={2} Text={3} AutoSize={4} Width={5} Height={6}",
                                        rb.Location.X, rb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", rb.Font.FontFamily.Name, rb.Font.Style, rb.Font.SizeInPoints)),
                                        StringExtensions.AddQuotes(rb.Text), rb.AutoSize, rb.Width, rb.Height 
                                        );
        }

        public static string ShowInfo(this Label lb)
        {
            return string.Format("Label ({0},{1}) Font={2} Text={3} AutoSize={4} Width={5} Height={6}",
                            lb.Location.X, lb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", lb.Font.FontFamily.Name, lb.Font.Style, lb.Font.SizeInPoints)),
                            StringExtensions.AddQuotes(lb.Text), lb.AutoSize, lb.Width, lb.Height
                                        );

        }

        public static string ShowInfo(this TextBox tb)
        {
            return string.Format("TextBox ({0},{1}) Font={2} Text={3} AutoSize={4} Width={5} Height={6}",
                            tb.Location.X, tb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", tb.Font.FontFamily.Name, tb.Font.Style, tb.Font.SizeInPoints)),
                            StringExtensions.AddQuotes(tb.Text), tb.AutoSize, tb.Width, tb.Height
                                        );

        }

        public static string ShowInfo(this CheckBox cb)
        {
            return string.Format("CheckBox ({0},{1}) Font={2} Text={3} AutoSize={4} Width={5} Height={6}",
                                                cb.Location.X, cb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", cb.Font.FontFamily.Name, cb.Font.Style, cb.Font.SizeInPoints)),
                                                StringExtensions.AddQuotes(cb.Text), cb.AutoSize, cb.Width, cb.Height
                                                );
        }

        /// <summary>
        /// Both Text and Value are reported because the box's displayed text and its decimal Value
        /// are separate properties.
        /// </summary>
        public static string ShowInfo(this NumericUpDown cb)
        {
            return string.Format("NumericUpDown ({0},{1}) Font={2} Text={3} AutoSize={4} Width={5} Height={6} Value={7}",
                                                cb.Location.X, cb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", cb.Font.FontFamily.Name, cb.Font.Style, cb.Font.SizeInPoints)),
                                                StringExtensions.AddQuotes(cb.Text), cb.AutoSize, cb.Width, cb.Height, cb.Value
                                                );
        }

        /// <summary>
        /// Text is not included, so the dump shows only geometry and font.
        /// </summary>
        public static string ShowInfo(this GroupBox gb)
        {
            return string.Format("GroupBox ({0},{1}) Font={2} AutoSize={3} Width={4} Height={5}",
                                                        gb.Location.X, gb.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", gb.Font.FontFamily.Name, gb.Font.Style, gb.Font.SizeInPoints)),
                                                        gb.AutoSize, gb.Width, gb.Height
                                                        );

        }

        /// <summary>
        /// Value is a DateTime, formatted by string.Format with the current culture's default date
        /// and time pattern.
        /// </summary>
        public static string ShowInfo(this DateTimePicker dp)
        {
            return string.Format("DateTimePicker ({0},{1}) Font={2} AutoSize={3} Width={4} Height={5} Value={6}",
                                                        dp.Location.X, dp.Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", dp.Font.FontFamily.Name, dp.Font.Style, dp.Font.SizeInPoints)),
                                                        dp.AutoSize, dp.Width, dp.Height, dp.Value
                                                        );

        }
    }
}
