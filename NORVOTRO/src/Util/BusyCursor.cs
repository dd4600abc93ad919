namespace NORVOTRO.Util
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// Provides support for using a busy cursor in a 'using' / IDisposable block.
    /// Placing the cursor in a stack to support multiple levels of cursor changes.
    /// </summary>
    public class BusyCursor : IDisposable
    {
        /// <summary>
        /// The stack is static and shared by every BusyCursor, so nested using blocks must be
        /// disposed in reverse order of creation, on the UI thread.
        /// </summary>
        private static readonly Stack<Cursor> SStack = new Stack<Cursor>();

        public BusyCursor(Cursor changeToCursor)
        {
            SStack.Push(changeToCursor);
            Mouse.OverrideCursor = changeToCursor;
        }

        /// <summary>
        /// Dispose method called when using IDisposable pattern to keep track of when to reset the cursor.
        /// </summary>
        public void Dispose()
        {
            // Pop assumes a matching constructor ran; disposing twice or out of order throws on an
            // empty stack or restores the wrong cursor.
            SStack.Pop();

            // When the outermost BusyCursor is disposed the stack is empty and null clears the
            // override, returning to normal cursors.
            Mouse.OverrideCursor = SStack.Count > 0 ? SStack.Peek() : null;
        }
    }
}
