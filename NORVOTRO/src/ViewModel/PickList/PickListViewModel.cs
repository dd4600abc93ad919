/*
 * Drives a pick-list dialog for adding problems. The user picks a list, ticks items that are
 * checked against the patient's problem list, and returns them through CloseCallback. One shared
 * instance is kept and reused, so Init must run before each showing: it applies the security
 * check, stores the caller's problems and loads the lists. Selecting a list loads its items,
 * builds a grouped view and marks items already in use. Selecting an item enforces single-choice
 * or synonym rules. Save, SaveAsPOV and Close hand control back through the same callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using NORVOTRO.Base;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.View.PickList;
using NORVOTRO.Interface.ViewModel;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;

namespace NORVOTRO.ViewModel.PickList
{
    public class PickListViewModel : BaseViewModel, ICloseCommandProvider, ISaveCommandProvider
    {
        /// <summary>
        /// The single instance is created once by the static constructor. Its fields survive
        /// between dialogs, so values such as ShowAll carry over into the next Init.
        /// </summary>
        private static readonly PickListViewModel Instance;
        static PickListViewModel()
        {
            Instance = new PickListViewModel();
        }
        /// <summary>
        /// Callers reach the view model only through this accessor, so every dialog shares the same
        /// state.
        /// </summary>
        public static PickListViewModel Get()
        {
            return Instance;
        }

        /// <summary>
        /// Static and rewritten by every Init, so it reflects the security check of the latest
        /// initialization only.
        /// </summary>
        public static bool CanManagePickList { get; set; }

        public void Init(string title, bool singlePLItem, ObservableCollection<ProblemRecord> listproblems)
        {
            // A non-empty result explains why the user cannot make modifications. It is shown as a
            // message, turns off managing the pick lists, and does not stop the rest of Init.
            string s = InitSecurity("BGO DISABLE POV EDITING", "BGOZ VPOV EDIT");
            if (s != "")
                ShowMessage(s, "Security Check");

            // Passed to the repository as the mode. The ShowAll setter and the reload after
            // managing lists also pass 0.
            var mode = 0;

            Warning = "";
            Title = title;
            SinglePLItem = singlePLItem;
            Problems = listproblems;
            // The wait cursor lasts only for the load. The selection below loads its items under
            // its own busy cursor.
            using (new BusyCursor(Cursors.Wait))
            {
                PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle, mode: mode, showAll: ShowAll);
            }
            // Setting SelectedPickList runs its setter, which loads the items and flags in-use
            // problems. Errors from that chain are reported here rather than ending Init, so
            // CanManagePickList is still assigned below. An empty result leaves the previous
            // selection in place, because the setter ignores null.
            try
            {
                if (PickLists != null)
                    SelectedPickList = PickLists.FirstOrDefault();
            }
            catch (Exception e)
            {
                MessageService.ErrorMessage(e);
            }

            // Set after every Init from the security check: only a user who may make
            // modifications manages the pick lists.
            CanManagePickList = s == "";
        }

        public bool SinglePLItem { get; set; }
        /// <summary>
        /// Inverse of SinglePLItem, for bindings that need the opposite flag.
        /// </summary>
        public bool NotSinglePLItem { get { return (!SinglePLItem); } }

        /// <summary>
        /// Reference to Problems ViewModel list
        /// </summary>
        public ObservableCollection<ProblemRecord> Problems { get; set; }

        #region ObservableCollection<PickListRecord> PickLists
        private ObservableCollection<PickListRecord> _pickLists;
        /// <summary>
        /// Returns the list of quickpick buttons
        /// </summary>
        public ObservableCollection<PickListRecord> PickLists
        {
            get { return _pickLists; }
            set
            {
                _pickLists = value;
                NotifyPropertyChanged("PickLists");
            }
        }
        #endregion

        #region int ItemsCount {get;set;}
        private int _itemsCount;
        /// <summary>
        /// Returns the count of picklist items
        /// </summary>
        public int ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                _itemsCount = value;
                NotifyPropertyChanged("ItemsCount");
            }
        }
        #endregion

        #region bool ShowAll {get;set;}
        private bool _showAll;
        /// <summary>
        /// Gets/Sets whether all picklists are loaded
        /// </summary>
        public bool ShowAll
        {
            get { return _showAll; }
            set
            {
                _showAll = value;
                // Changing this flag reloads the pick lists at once with mode 0, but it does not
                // change SelectedPickList, so the items shown still belong to the earlier
                // selection.
                PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle, mode: 0, showAll: _showAll);
            }
        }
        #endregion

        #region ObservableCollection<ItemRecord> PickListItems;
        private ObservableCollection<ItemRecord> _pickListItems = new ObservableCollection<ItemRecord>();
        /// <summary>
        /// Returns the list of picklist items
        /// </summary>
        public ObservableCollection<ItemRecord> PickListItems
        {
            get { return _pickListItems; }
            set
            {
                _pickListItems = value;
                // ItemsCount is derived here, so assigning a null collection would throw before
                // any notification is raised.
                ItemsCount = _pickListItems.Count;
                NotifyPropertyChanged("PickListItems");
            }
        }
        #endregion

        #region PickListRecord SelectedPickList{get;set;}
        PickListRecord _selectedPickList;
        /// <summary>
        /// Returns the currently selected quick pick record
        /// </summary>
        public PickListRecord SelectedPickList
        {
            get { return _selectedPickList; }
            set
            {
                // A null assignment, such as a cleared selection in the view, is ignored, and the
                // current list and its items stay as they are.
                if (value != null)
                {
                    _selectedPickList = value;
                    using (new BusyCursor(Cursors.Wait))
                    {
                        // Each selection replaces the items with a freshly loaded collection,
                        // identified by the record's SIEN.
                        PickListItems = PickListRepos.LoadPickListItems(_selectedPickList.Record.SIEN, securityKeyRequired: false);
                        PickListSortedView = CollectionViewSource.GetDefaultView(PickListItems);
                        // Items are grouped by their Group property in the view the window binds
                        // to.
                        PickListSortedView.GroupDescriptions.Add(new PropertyGroupDescription("Group"));
                        // Runs after the items are loaded. It needs Problems to be set (Init does
                        // this), because it calls Any on that collection.
                        FlagInUseProblems(Problems);
                        NotifyPropertyChanged("SelectedPickList");
                    }
                }
            }
        }
        #endregion

        #region ICollectionView PickListSortedView {get;set;}
        private ICollectionView _pickListSortedView;
        /// <summary>
        /// Returns a sorted view of the active pickListItems
        /// </summary>
        public ICollectionView PickListSortedView
        {
            get { return _pickListSortedView; }
            set
            {
                _pickListSortedView = value;
                NotifyPropertyChanged("PickListSortedView");
            }
        }
        #endregion

        #region ItemRecord SelectedItem {get;set;}
        private ItemRecord _selectedItem;
        /// <summary>
        /// Gets/Sets the selected picklist item
        /// </summary>
        public ItemRecord SelectedItem
        {
            get 
            {
                return _selectedItem;
            }

            set 
            {
                // Null is ignored, so clearing the selection in the view never changes the ticked
                // items.
                if (value != null)
                {
                    _selectedItem = value;

                    if (SinglePLItem)
                    {
                        // Counts the items ticked at this moment, including the new one if it is
                        // ticked. For example, with A ticked and B newly ticked, cnt is 2, so the
                        // warning is set. The warning stays until a later selection recomputes it.
                        int cnt = (PickListItems.Count(p => p.IsSelected));
                        Warning = (cnt > 1) ? "WARNING: Only one PickList Item may be selected." : "";

                        // Finds every other ticked item whose concept differs from the new one. In
                        // the example above, A is unticked and only B stays selected. Ticked items
                        // with the same concept are kept.
                        var list = PickListItems.Where(p => (p.IsSelected && p.SNOMEDConceptID != _selectedItem.SNOMEDConceptID));

                        // A Where query is never an array, so ToArray runs and the filter is
                        // evaluated once, before any IsSelected is changed in the loop.
                        var toBeUpdated = list as ItemRecord[] ?? list.ToArray();
                        if (toBeUpdated.Any())
                        {
                            foreach (ItemRecord ply in toBeUpdated)
                                ply.IsSelected = false;
                        }
                    }
                    else
                    {
                        // In multi-select mode, ticked items that share the new item's concept ID
                        // are synonyms. More than one of them means the new tick duplicates a
                        // concept.
                        List<ItemRecord> list = PickListItems.Where(p => (p.IsSelected && p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID)).ToList();
                        if (list.Count > 1)
                        {
                            // The message names the first and last synonym found. Then the newly
                            // selected item is unticked, so the earlier tick stays.
                            ItemRecord item1 = list.FirstOrDefault();
                            ItemRecord item2 = list.Last();
                            if (item1 != null)
                                ShowMessage("The selected items (" + item1.SNOMEDDesc + " and " + item2.SNOMEDDesc + ") are Synonyms and only one may be selected.",
                                            "Concept ID match for selected items");
                            _selectedItem.IsSelected = false;
                        }
                    }

                    // Looks for a problem with the same concept but a different description. It
                    // runs for both modes and after any untick above.
                    var found = Problems.FirstOrDefault(p => (p.SNOMEDConceptID == _selectedItem.SNOMEDConceptID && p.SNOMEDDescID != _selectedItem.SNOMEDDescID));
                    if (found != null)
                    {
                        string stemp;
                        // The message shows the provider text, or the SNOMED description when that
                        // text is empty. The text returned through stemp is not used.
                        bool bAnswer =
                            ConfirmMessage("Concept ID match found in Problem List",
                                            found.SNOMEDDesc + " - already exists in the Problem List with description - " + (found.ProviderText == "" ? found.SNOMEDDesc : found.ProviderText),
                                             "Do you want to change the problem description to - " + _selectedItem.SNOMEDDesc + " ?", out stemp, false);
                        // Accepting marks the item InUse so the caller can treat it as a change of
                        // description. Declining unticks it.
                        if (bAnswer)
                            _selectedItem.InUse = true;
                        else
                            _selectedItem.IsSelected = false;
                    }
                }
            }
        }
        #endregion

        #region string _warning
        private string _warning;
        public string Warning
        {
            get { return _warning; }
            set
            {
                _warning = value;
                NotifyPropertyChanged("Warning");
            }
        }
        #endregion

        #region private void FlagInUseProblems(ObservableCollection<ProblemRecord> problems)
        /// <summary>
        /// Marks the picklist items that are already in the patients problem list
        /// </summary>
        /// <param name="problems"></param>
        private void FlagInUseProblems(ObservableCollection<ProblemRecord> problems)
        {
            // Unticks every item and sets InUse only when a problem matches both the concept ID
            // and the description ID. A problem with the same concept but another description
            // leaves InUse false; the SelectedItem setter handles that case.
            foreach (ItemRecord pl in PickListItems)
            {
                pl.IsSelected = false;
                // Copied into a local so the lambda captures this iteration's item.
                ItemRecord safepl = pl;
                pl.InUse = problems.Any(p => p.SNOMEDConceptID == safepl.SNOMEDConceptID && p.SNOMEDDescID == safepl.SNOMEDDescID);
            }
        }
        #endregion

        #region public string InitSecurity(string sDisableParam="", string sFunctionKey="")
        /*
         * RPC: BGOUTL CHKSEC
         *  Input:  sParameter = 'sKeyList|sClassList|sRPList|sFunctionKey^sDisableParam'
         * 
         *  sFunctionKey: name of a key which, if present on the user, allows access to disabled functions
         *  sDisableParam: name of the parameter that will prevent modifications
         * 
         *  Output:  sResult: 'LCPair1|LCPair2|LCPair3|LCPair4^LCPair5~LCPair6'
         */

        public string InitSecurity(string sDisableParam = "", string sFunctionKey = "")
        {
            // Builds one request for the server-side check and turns the reply into either an
            // empty string, when modifications are allowed, or a sentence giving the reason.
            string sCheckVals, sKeyVals, sParmVals;
            bool bOKKL, bOKUC, bOKRP, bOKFC;
            string sDisUC, sIn;

            string LP1, LP2, LP3, LP4, LP5;

            LP1 = "PROVIDER";               //keys
            LP2 = "BGOZ CAC";               //user class
            LP3 = "BGOZ VIEW ONLY";         //other checks
            LP4 = sFunctionKey;             // e.g. BGOZ NUR TIU EDIT

            LP5 = sDisableParam;            // e.g. (param name)^(user class)

            // With the values passed from Init, sIn becomes "PROVIDER|BGOZ CAC|BGOZ VIEW ONLY|BGOZ
            // VPOV EDIT^BGO DISABLE POV EDITING".
            sIn = LP1 + "|" + LP2 + "|" + LP3 + "|" + LP4 + "^" + LP5;

            sCheckVals = RpcClient.CallString("BGOUTL CHKSEC", sIn);
            // The part before '^' holds the key results as '|'-separated flags, and the part after
            // it holds the parameter results separated by '~'. A flag passes only when it is
            // exactly "1".
            sKeyVals = sCheckVals.Piece("^", 1);
            sParmVals = sCheckVals.Piece("^", 2);

            bOKKL = false;
            if (sKeyVals.Piece("|", 1) == "1") bOKKL = true;

            // Reset before each check, so HasCACKey always reflects the latest call.
            // ManageQuickPickCommand later reads it to choose how to load lists.
            PickListRepos.HasCACKey = false;
            if (sKeyVals.Piece("|", 2) == "1") PickListRepos.HasCACKey = true;

            bOKUC = false;
            if (sKeyVals.Piece("|", 3) == "1") bOKUC = true;

            bOKRP = false;
            // With no function key given, this check does not pass, so only the PROVIDER key
            // decides.
            if (sKeyVals.Piece("|", 4) == "1") bOKRP = true;

            bOKFC = false;
            // The first '~' piece shows whether the disable parameter applies directly to the
            // user.
            if (sParmVals.Piece("~", 1) == "1") bOKFC = true;

            // The second '~' piece holds a user class name. Any non-empty value blocks editing
            // when the earlier checks pass.
            sDisUC = sParmVals.Piece("~", 2);

            // Reasons are checked in a fixed order: the view-only key, then missing keys, then the
            // parameter on the user, then the user class. The first one that applies decides the
            // message.
            if (bOKUC) sIn = "You have the 'BGOZ VIEW ONLY' security key";
            else if (!bOKKL && !bOKRP)
            {
                if (sFunctionKey == "") sIn = "You do not have the 'PROVIDER' key";
                else sIn = "You do not have either the 'PROVIDER' or the '" + sFunctionKey + "' security keys";
            }
            else if (bOKFC) sIn = "You have been assigned the '" + sDisableParam + "' parameter";
            else if (sDisUC != "") sIn = "You are a member of the user class '" + sDisUC + "' which has been assigned the '" + sDisableParam + "' parameter";
            else
            {
                return "";
            }

            return sIn + ", thus you cannot make modifications.";
        }
        #endregion

        #region ManageQuickPickCommand

        public ICommand ManageQuickPickCommand
        {
            get
            {
                return GetCommand("ManageQuickPickCommand",
                          _ =>
                          {
                              bool bFound;
                              // With the CAC key, lists are loaded through the positional
                              // overload. Without it, only by the user's handle. The result goes
                              // into the backing field, so no change notification is raised at
                              // this point.
                              _pickLists = PickListRepos.HasCACKey ? PickListRepos.LoadPickLists(0, 0, 0, PickListRepos.HasCACKey, 0, false) : PickListRepos.LoadPickLists(Context.User.Handle);

                              if (_pickLists != null)
                              {
                                  // The current selection is kept when a loaded list has the same
                                  // Record.Str. Otherwise the first loaded list is used. Writing
                                  // the backing field does not reload items.
                                  bFound = _selectedPickList != null && _pickLists.Any(pl => pl.Record.Str == _selectedPickList.Record.Str);
                                  if (!bFound && _pickLists.Count > 0) _selectedPickList = _pickLists[0];
                              }

                              var qpmvm = new QuickPickManagerViewModel
                              {
                                  PickLists = _pickLists,
                                  SelectedPickList = _selectedPickList
                              };

                              var dlg = new QuickPickManagerView
                                  {
                                      Context = qpmvm
                                  };

                              // Runs when the manager dialog finishes. It closes the dialog and,
                              // only when a record is returned, reloads the lists through the
                              // property (with updateNuxtab set). Then it reselects the list with
                              // the same SIEN, falling back to the first list. Selecting through
                              // the property reloads and reflags the items.
                              qpmvm.CloseCallback = pr =>
                              {
                                  dlg.Close();
                                  bFound = false;
                                  if (pr != null)
                                  {
                                      using (new BusyCursor(Cursors.Wait))
                                          PickLists = PickListRepos.LoadPickLists(Context.Encounter.Location, Context.User.Handle, mode: 0, showAll: ShowAll, updateNuxtab: true);

                                      foreach (PickListRecord pl in PickLists)
                                      {
                                          if (pl.Record.SIEN == pr.Record.SIEN)
                                          {
                                              SelectedPickList = pl;
                                              bFound = true;
                                              break;
                                          }
                                      }
                                      if (!bFound && PickLists.Count > 0)
                                          SelectedPickList = PickLists[0];
                                  }
                              };

                              // Shown modally, so the command returns only after the callback
                              // above has run.
                              dlg.ShowDialog();
                          },
                          _ => true);
            }
        }
        #endregion

        #region CloseCommand
        public System.Windows.Input.ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand",
                                  _ =>
                                  {
                                      // IsClosing is set before the callback, so code reached
                                      // through the callback can tell a close from a save.
                                      IsClosing = true;
                                      if (CloseCallback != null)
                                      {
                                          // Passing null tells the caller that no items were
                                          // chosen.
                                          CloseCallback(null);
                                      }
                                  },
                                  _ => true);
            }
        }

        public bool IsClosing { get; private set; }

        /// <summary>
        /// Shared by Close, Save and SaveAsPOV. A null argument means close, and a list means the
        /// ticked items.
        /// </summary>
        public System.Action<List<ItemRecord>> CloseCallback { get; set; }
        #endregion

        #region SaveCommand
        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                return GetCommand("SaveCommand",
                                  cp =>
                                  {
                                      if (CloseCallback != null)
                                      {
                                          // Only ticked items are returned, and the callback
                                          // receives a materialized list. If no callback is set,
                                          // the command does nothing.
                                          var selectedPLItems = PickListItems.Where(p => p.IsSelected);
                                          var listToBeUpdated = selectedPLItems.ToList();
                                          CloseCallback(listToBeUpdated);
                                      }
                                  },
                                  _ => CanEnableSave);
            }
        }

        public System.Windows.Input.ICommand SaveAsPOVCommand
        {
            get
            {
                return GetCommand("SaveAsPOVCommand",
                                  cp =>
                                  {
                                      if (CloseCallback != null)
                                      {
                                          var selectedPLItems = PickListItems.Where(p => p.IsSelected);
                                          var listToBeUpdated = selectedPLItems.ToList();
                                          foreach (ItemRecord plitem in listToBeUpdated)
                                          {
                                              // Every returned item is flagged to be used as a POV
                                              // before the callback gets the list.
                                              plitem.SetToPOV = true;
                                          }
                                          CloseCallback(listToBeUpdated);
                                      }
                                  },
                                  _ => (SelectedPickList != null && SelectedPickList.CanUseAsPOV && CanEnableSave));
            }
        }
        #endregion

        /// <summary>
        /// Returns whether the save and saveAsPOV button should be enabled
        /// </summary>
        private bool CanEnableSave
        {
            get
            {
                // No items means nothing can be saved.
                if (PickListItems == null) return false;

                var selectedItems = PickListItems.Where(pl => pl.IsSelected);
                var items = selectedItems as ItemRecord[] ?? selectedItems.ToArray();

                // Needs at least one ticked item, and each ticked item that requires laterality
                // must have a non-empty laterality concept ID. For example, with two ticked items
                // where one requires laterality and its ID is empty, the result is false.
                return (items.Any() &&
                        items.All(item => !item.RequireLaterality || item.LateralityInfo.SNOMEDConceptID.Length != 0));
            }
        }
    }
}
