using System.Collections.ObjectModel;
using System.Windows.Controls;
using NORVOTRO.Model;

using static PagedDataHandler.PagedDataConstants;

namespace PagedDataHandler
{
    /// <summary>
    /// Fills a ListView a page at a time from a NeedDataHandler: the first page when the list view is
    /// given, the next one (after the last row's text) each time it is scrolled to its end, until a
    /// page comes back short.
    /// </summary>
    public class PagedDataHandlerListView
    {
        private readonly NeedDataHandler _needDataHandler;
        private readonly int _maxRows;
        private readonly ObservableCollection<StringId> _rows = new ObservableCollection<StringId>();

        public PagedDataHandlerListView(NeedDataHandler needDataHandler, int maxRows)
        {
            _needDataHandler = needDataHandler;
            _maxRows = maxRows;
        }

        public bool EntireListCached { get; private set; }

        public ListView ListView
        {
            set
            {
                value.ItemsSource = _rows;
                AddPage("");
            }
        }

        public void ListView_Scroll(ScrollChangedEventArgs e)
        {
            if (e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
                AddPage(_rows.Count == 0 ? "" : _rows[_rows.Count - 1].Str);
        }

        private void AddPage(string startFrom)
        {
            var page = _needDataHandler(this, new NeedDataEventArgs(startFrom, Direction.Down, null, _maxRows));
            foreach (var row in page)
                _rows.Add(row);
            EntireListCached = page.Count < _maxRows;
        }
    }
}
