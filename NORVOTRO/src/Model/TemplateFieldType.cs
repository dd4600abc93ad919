/*
 * Field kinds 0 to 10, hidden from COM. DfSizeOf is 11, which equals the number of members before
 * it.
 */
using System.Runtime.InteropServices;

namespace NORVOTRO.Model
{
    [ComVisible(false)]
    public enum TemplateFieldType
    {
        DftUnknown = 0,
        DftEditBox = 1,
        DftComboBox = 2,
        DftButton = 3,
        DftCheckBoxes = 4,
        DftRadioButtons = 5,
        DftDate = 6,
        DftNumber = 7,
        DftHyperlink = 8,
        DftWP = 9,
        DftText = 10,
        DfSizeOf = 11,
    }
}
