/*
 * Delegate that answers a NeedDataEventArgs request with a list of StringId items.
 */
using System.Collections.Generic;
using NORVOTRO.Model;

namespace PagedDataHandler
{
    public delegate List<StringId> NeedDataHandler(object sender, NeedDataEventArgs eventArgs);
}
