// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win): the shared look
// settings (Appearance and its enums), DefaultableBoolean and the selection-manager interface that
// the grid and the other controls use. Only the members the projects call are here.
using System.Drawing;

namespace Infragistics.Win
{
    /// <summary>A three-state flag: Default leaves the choice to the control.</summary>
    public enum DefaultableBoolean
    {
        Default,
        True,
        False
    }

    /// <summary>How a control draws a border.</summary>
    public enum UIElementBorderStyle
    {
        Default,
        Solid,
        Dotted
    }

    /// <summary>How column headers are drawn.</summary>
    public enum HeaderStyle
    {
        Default,
        WindowsXPCommand
    }

    /// <summary>Direction of a two-colour background.</summary>
    public enum GradientStyle
    {
        Default,
        None,
        Vertical,
        Horizontal
    }

    /// <summary>The area a gradient is spread over.</summary>
    public enum GradientAlignment
    {
        Default,
        Element,
        Container
    }

    /// <summary>How text that does not fit is cut.</summary>
    public enum TextTrimming
    {
        Default,
        EllipsisCharacter
    }

    /// <summary>
    /// A set of look settings. An unset colour is Color.Empty, and the control then uses its own
    /// default colour.
    /// </summary>
    public class Appearance
    {
        public Color BackColor { get; set; }

        public Color BackColor2 { get; set; }

        public Color ForeColor { get; set; }

        public Color BorderColor { get; set; }

        public GradientStyle BackGradientStyle { get; set; }

        public GradientAlignment BackGradientAlignment { get; set; }

        public TextTrimming TextTrimming { get; set; }

        /// <summary>The text's alignment across; the dialogs set "Left", the controls' own alignment.</summary>
        public string TextHAlignAsString { get; set; }

        /// <summary>Forgets the back colour, so the control's default is used again.</summary>
        public void ResetBackColor()
        {
            BackColor = Color.Empty;
        }

        /// <summary>The back colour, or the given default when none is set.</summary>
        internal Color BackColorOr(Color fallback)
        {
            return BackColor.IsEmpty ? fallback : BackColor;
        }

        /// <summary>The fore colour, or the given default when none is set.</summary>
        internal Color ForeColorOr(Color fallback)
        {
            return ForeColor.IsEmpty ? fallback : ForeColor;
        }

        /// <summary>The border colour, or the given default when none is set.</summary>
        internal Color BorderColorOr(Color fallback)
        {
            return BorderColor.IsEmpty ? fallback : BorderColor;
        }
    }

    /// <summary>Something a selection manager can select, such as a grid row.</summary>
    public interface ISelectableItem
    {
    }

    /// <summary>A control that keeps a selection with a pivot item for keyboard and range selection.</summary>
    public interface ISelectionManager
    {
        /// <summary>Makes the item the starting point of later keyboard and range selection.</summary>
        void SetPivotItem(ISelectableItem item, bool isRangeSelect);
    }
}
