/*
 * Shows a dialog with a paged list for picking an item, where the list loads more rows as the user
 * scrolls. The constructor hands ItemsGrid to the paged data handler and attaches a scroll
 * handler. Each scroll is passed to the handler's ListView_Scroll until the handler reports the
 * whole list is cached. Double-clicking a selected row confirms it through the OK button's
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using PagedDataHandler;
using Frame = System.Windows.Controls.Frame;

namespace NORVOTRO.View.PickList
{
    public partial class GetInputView
    {
        private readonly PagedDataHandlerListView _pagedDataHandler;
        /// <summary>
        /// Kept in a field so the scroll handler can detach and reattach this same delegate
        /// instance.
        /// </summary>
        private readonly ScrollChangedEventHandler _itemGridScrollChangedEventHandler;

        public GetInputView(Window owner, PagedDataHandlerListView pagedDataHandler)
        {
            InitializeComponent();
            Owner = owner;
            _pagedDataHandler = pagedDataHandler;
            // The paged handler works on the grid itself, so this must be set before any scroll
            // event reaches it.
            _pagedDataHandler.ListView = ItemsGrid;

            _itemGridScrollChangedEventHandler = new ScrollChangedEventHandler(ItemsGrid_ScrollChanged);
            ItemsGrid.AddHandler(ScrollViewer.ScrollChangedEvent, _itemGridScrollChangedEventHandler);
        }

        private void ItemsGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element and stops at the grid, so clicks
            // on headers or empty space find no row and do nothing.
            for (var element = (DependencyObject) e.OriginalSource;
                element != null && !Equals(element, ItemsGrid);
                element = VisualTreeHelper.GetParent(element))
            {
                if (element.GetType() != typeof(ListViewItem)) continue;
                // Item was clicked on, determine if it was selected
                if (((ListViewItem)element).IsSelected)
                    // process double-click
                    BtnOk.Command.Execute(ItemsGrid.SelectedItem);

                // Stops at the first row found, whether or not it was selected.
                break;
            }
        }

        private void ItemsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ItemsGrid.SelectedItem != null)
                ItemsGrid.ScrollIntoView(ItemsGrid.SelectedItem);
        }

        private void BaseDialogView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ItemsGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_pagedDataHandler.EntireListCached)
                return;

            // While ListView_Scroll runs, the handler is detached, so scroll changes it raises
            // itself are not handled again. The finally block reattaches it even if the call
            // throws.
            ItemsGrid.RemoveHandler(ScrollViewer.ScrollChangedEvent, _itemGridScrollChangedEventHandler);

            try
            {
                _pagedDataHandler.ListView_Scroll(e);
            }
            finally
            {
                ItemsGrid.AddHandler(ScrollViewer.ScrollChangedEvent, _itemGridScrollChangedEventHandler);
            }
        }
    }
}
