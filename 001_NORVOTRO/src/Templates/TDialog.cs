using System.Windows.Forms;
using MSC.VC.Common;
using MSC.VC.Common.Service.Logging;
using MSC.VC.Common.VueCentric.Service;
namespace NORVOTRO.Templates
{
    /// <summary>
    /// Label that can be marked for exclusion.
    /// </summary>
    public class FieldLabel : Label
    {
        public bool Exclude { get; set; }
    }

    /// <summary>
    /// Panel tied to the template dialog entry it belongs to.
    /// </summary>
    public class FieldPanel : Panel
    {
        public TemplateDialogEntry FEntry;
    }

}
