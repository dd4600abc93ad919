/*
 * Flags enum in which TcBoth equals TcActive | TcInactive, since 1 | 2 = 3.
 */
using System;

namespace NORVOTRO.Model
{
    [Flags]
    public enum TemplateChildren
    {
        TcNone = 0,
        TcActive = 1,
        TcInactive = 2,
        TcBoth = 3,
    }
}
