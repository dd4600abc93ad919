/*
 * Holds the state of the quick pick manager dialog: the pick lists, the selected list with its
 * loaded items, and the grid's selected rows. Each setter raises a change notification so that
 * bindings refresh. Choosing a list reloads its items from the repository. The owner learns how
 * the dialog ended only through CloseCallback, so it must set it before either command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NORVOTRO.Base;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;

namespace NORVOTRO.ViewModel.PickList
{
    /// <summary>
    /// View model for the quick pick manager: the pick lists the user may manage, the items of the
    /// selected one with how often each was picked, and the rows selected in its grid. Save hands the
    /// selected list to CloseCallback, Close hands null.
    /// </summary>
    public class QuickPickManagerViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// May be left null; both commands check it before calling.
        /// </summary>
        public Action<PickListRecord> CloseCallback { get; set; }

        private ObservableCollection<PickListRecord> _pickLists;
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                NotifyPropertyChanged("PickLists");
            }
        }

        private PickListRecord _selectedPickList;
        /// <summary>
        /// Selecting a list loads its items.
        /// </summary>
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                _selectedPickList = value;
                // The items are replaced before the SelectedPickList notification, so a handler of
                // that notification already sees the new list's items. Clearing the selection
                // gives an empty collection rather than null, so a bound grid always has a
                // collection. Items load by the list's SIEN with no security key required.
                PickListItems = value == null ? new ObservableCollection<ItemRecord>() : PickListRepos.LoadPickListItems(value.Record.SIEN, securityKeyRequired: false);
                NotifyPropertyChanged("SelectedPickList");
            }
        }

        private ObservableCollection<ItemRecord> _pickListItems = new ObservableCollection<ItemRecord>();
        public ObservableCollection<ItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                NotifyPropertyChanged("PickListItems");
            }
        }

        /// <summary>
        /// Starts as an empty collection rather than null, like PickListItems.
        /// </summary>
        private ObservableCollection<ItemRecord> _selectedItems = new ObservableCollection<ItemRecord>();
        public ObservableCollection<ItemRecord> SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems = value;
                NotifyPropertyChanged("SelectedItems");
            }
        }

        private ItemRecord _selectedItem;
        public ItemRecord SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                _selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Only CloseCommand sets this; Save leaves it false, so the owner can tell the two ways of
        /// ending apart.
        /// </summary>
        public bool IsClosing { get; private set; }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                                  _ =>
                                  {
                                      // This is set before the callback runs, so code run by the
                                      // callback already sees IsClosing true.
                                      IsClosing = true;
                                      if (CloseCallback != null) CloseCallback(null);
                                  },
                                  _ => true);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                // The command can run only while a list is selected, so the callback gets a list
                // here and null only from Close.
                return GetCommand("SaveCommand",
                                  _ =>
                                  {
                                      if (CloseCallback != null) CloseCallback(SelectedPickList);
                                  },
                                  _ => SelectedPickList != null);
            }
        }
    }
}
