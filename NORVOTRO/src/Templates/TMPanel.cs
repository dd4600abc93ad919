/*
 * A FlowLayoutPanel tied to a single Template that cannot be replaced, starting hidden and sizing
 * itself to its children. ShowInfo dumps its position, font, template and size.
 */
using System.Windows.Forms;
using System.Drawing;
using NORVOTRO.Util;

namespace NORVOTRO.Templates 
{
    public class TMPanel : FlowLayoutPanel
    {
        public readonly Template Template;
        /// <summary>
        /// Not assigned here, so it reads 0 until set from outside.
        /// </summary>
        public int DisplayHeight;
        
        public TMPanel(Template t, Font font)
        {
            Template = t;
            Font = font;
            AutoSize = true;
            // Starts hidden, so it appears only when something sets Visible to true.
            this.Visible = false;

        }

        public string ShowInfo()
        {

            return string.Format("TMPanel ({0},{1}) Font={2} Template={3} AutoSize={4} Width={5} DisplayHeight={6}",
                                    Location.X, Location.Y, StringExtensions.AddBraces(string.Format("{0} {1} {2}", Font.FontFamily.Name, Font.Style, Font.SizeInPoints)),
                                    Template, AutoSize, Width, DisplayHeight);
                
                                    
        }
        
    }
}
