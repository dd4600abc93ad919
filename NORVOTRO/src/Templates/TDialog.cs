/*
 * Defines WinForms controls that carry template field data: a label with an exclude flag, a
 * hyperlink label that opens its URL on click, and a panel that holds its TemplateDialogEntry.
 */
using System.Windows.Forms;
using MSC.VC.Common;
using MSC.VC.Common.Service.Logging;
namespace NORVOTRO.Templates
{
    public class FieldLabel : Label
    {
        public bool Exclude { get; set; }
    }

    /// <summary>
    /// Label of a hyperlink field: shown as a link, it opens its URL when clicked.
    /// </summary>
    public class WebLabel : FieldLabel
    {
        private string _url;

        public void Init(string url)
        {
            _url = url;
            ForeColor = System.Drawing.Color.Blue;
            // Replaces the style with underline alone, so a bold font loses its bold.
            Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Underline);
            Cursor = Cursors.Hand;
        }

        protected override void OnClick(System.EventArgs e)
        {
            base.OnClick(e);
            if (!string.IsNullOrEmpty(_url)) System.Diagnostics.Process.Start(_url);
        }
    }

    public class FieldPanel : Panel
    {
        public TemplateDialogEntry FEntry;
    }

}
