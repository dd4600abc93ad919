/*
 * Tells whether a WinForms control has any part that Windows would repaint. The control is
 * invalidated, then GetUpdateRect reports whether its update region is non-empty, and that result
 * is the answer.
 */
namespace NORVOTRO.Util
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public static class VisibilityHelper
    {
        // Methods
        [DllImport("user32.dll")]
        private static extern bool GetUpdateRect(IntPtr hWnd, ref RECT rect, bool bErase);
        
        public static bool IsControlVisibleToUser(Control control)
        {
            RECT lpRect;
            // Invalidate marks the control for repainting first, so GetUpdateRect returns true
            // only when that pending update region is not empty.
            control.Invalidate();
            var bounds = control.Bounds;
            lpRect.Left = bounds.Left;
            lpRect.Right = bounds.Right;
            lpRect.Top = bounds.Top;
            lpRect.Bottom = bounds.Bottom;
            return GetUpdateRect(control.Handle, ref lpRect, false);
        }

        // Nested Types
        private struct RECT
        {
            // Fields
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            // Properties
            public int Width => this.Right - this.Left;

            public int Height => this.Bottom - this.Top;
        }
    }

}
