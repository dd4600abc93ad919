/*
 * Supplies a page of StringId items, given a starting text, a direction and a maximum row count.
 */
using System.Collections.Generic;
using NORVOTRO.Model;

namespace PagedDataHandler
{
    public interface IDataPageRetriever
    {
        IList<StringId> SupplyPageOfData(string fromText, PagedDataConstants.Direction direction, int maxRows);
    }
}
