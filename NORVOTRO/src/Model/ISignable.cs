/*
 * Describes an item that can be signed: whether signing is allowed, plus its signature group name,
 * identifier, text and group numbers.
 */
using System.Collections.Generic;

namespace NORVOTRO.Model
{
    public interface ISignable
    {
        bool CanSign();
        string SignatureGroupName { get; }
        string SignatureUID { get; }
        string SignatureText { get; }
        IEnumerable<int> SignatureGroups { get; }
    }
}
