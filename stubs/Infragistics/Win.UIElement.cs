// Stand-in for the Infragistics Windows Forms controls (Infragistics.Win): the UI element under the
// mouse that a control names in its MouseEnterElement / MouseLeaveElement events, and those events'
// arguments and handler.
using System;

namespace Infragistics.Win
{
    /// <summary>A part of a control on the screen, standing for the object it shows (its context).</summary>
    public class UIElement
    {
        private readonly object _context;

        public UIElement(object context)
        {
            _context = context;
        }

        /// <summary>The object this element shows, if it is of the given type; else null.</summary>
        public object GetContext(Type type)
        {
            return type.IsInstanceOfType(_context) ? _context : null;
        }
    }

    public class UIElementEventArgs : EventArgs
    {
        public UIElementEventArgs(UIElement element)
        {
            Element = element;
        }

        public UIElement Element { get; private set; }
    }

    public delegate void UIElementEventHandler(object sender, UIElementEventArgs e);
}
