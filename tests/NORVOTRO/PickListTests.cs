/*
 * Drives the pick list dialog's view models, the quick pick manager, query and merge view models,
 * and the search lookups' data handlers against data read from picklist.txt. Open prepares the
 * view model returned by PickListViewModel.Get much as its setup would and then calls Select.
 * Select writes the private selected-list field and invokes the private FlagInUseProblems by
 * reflection, so no grouping is built. Tick then copies a row click. Open resets Warning,
 * SinglePLItem, Problems and ShowAll every time, and the first test puts ShowAll back, because Get
 * hands back the same object across tests. Messages the view models raise end up in the base
 * class's Shown list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel.PickList;
using PagedDataHandler;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The pick list dialog's view models against the server stand-in on tests/data/picklist.txt
    /// (user 1 at location 11; list 1 "General Clinic" there, list 2 "Respiratory" for the user).
    /// Init and the SelectedPickList setter set a WPF busy cursor and group the items in a WPF view,
    /// so they do not load under Mono: Select does what the setter does beside that; the commands that
    /// open QuickPickManagerView, GetInputView and the confirm dialog are followed through the code.
    /// </summary>
    public class PickListTests : ProblemListTest
    {
        /// <summary>
        /// Passing the file name makes the base constructor start RpcServer on data/picklist.txt
        /// rather than problems.txt. xUnit builds a new instance for each test, so every test
        /// starts the server on that file again.
        /// </summary>
        public PickListTests() : base("picklist.txt") { }

        /// <summary>
        /// Reflection flags for the private instance members that Select reaches past the public
        /// surface to use.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        /// <summary>The shared view model as Init leaves it (security aside), on the first list.</summary>
        private static PickListViewModel Open(bool singlePLItem)
        {
            var vm = PickListViewModel.Get();
            // Clears any warning a previous test's ticks left on the same view model.
            vm.Warning = "";
            vm.SinglePLItem = singlePLItem;
            // Only active problems are passed (false). FlagInUseProblems compares the items
            // against these, and that is how Knee pain and Asthma come out InUse in the first
            // test.
            vm.Problems = new ObservableCollection<ProblemRecord>(ProblemRepos.GetProblemRecords(false));
            vm.ShowAll = false;
            // While ShowAll is false, PickLists[0] is General Clinic.
            Select(vm, vm.PickLists[0]);
            return vm;
        }

        /// <summary>What selecting a list does: its items are loaded and flagged against the problems.</summary>
        private static void Select(PickListViewModel vm, PickListRecord list)
        {
            // Writing the backing field skips the SelectedPickList setter, which would set the
            // busy cursor and build the grouped view.
            typeof(PickListViewModel).GetField("_selectedPickList", Private).SetValue(vm, list);
            // The loaded items replace the previous list's, so any ticks made before are gone.
            // securityKeyRequired is false because InitSecurity is not run here.
            vm.PickListItems = PickListRepos.LoadPickListItems(list.Record.SIEN, securityKeyRequired: false);
            // Needs vm.Problems to be set first, as Open does, since they are the collection the
            // items are flagged against.
            typeof(PickListViewModel).GetMethod("FlagInUseProblems", Private).Invoke(vm, new object[] { vm.Problems });
        }

        /// <summary>What ticking a row's box does (PickListView.CBItem_Click).</summary>
        private static void Tick(PickListViewModel vm, string desc)
        {
            // Single throws if the description is missing or repeated, so each name a test ticks
            // must be unique on the current list.
            var item = vm.PickListItems.Single(i => i.SNOMEDDesc == desc);
            // The tick is set before SelectedItem, in the click handler's order, so the view
            // model's reaction to the selection already sees this item ticked.
            item.IsSelected = true;
            vm.SelectedItem = item;
        }

        /// <summary>
        /// Descriptions of the ticked items, in list order, which is the order the assertions
        /// expect.
        /// </summary>
        private static IEnumerable<string> Picked(PickListViewModel vm)
        {
            return vm.PickListItems.Where(i => i.IsSelected).Select(i => i.SNOMEDDesc);
        }

        /// <summary>
        /// Record.Str is the name each list is shown by.
        /// </summary>
        private static IEnumerable<string> Names(IEnumerable<PickListRecord> lists)
        {
            return lists.Select(l => l.Record.Str);
        }

        /// <summary>
        /// Each item is flattened to description|group|freq|laterality|in-use. With ShowAll false
        /// only the location's list and the user's list appear. Turning it on adds Dental and My
        /// Favourites, and both expected arrays are in alphabetical order.
        /// </summary>
        [Fact]
        public void TheLocationsAndUsersListsAreShownEveryListWithShowAllAndItemsOnTheProblemListAreInUse()
        {
            var vm = Open(false);
            Assert.Equal(new[] { "General Clinic", "Respiratory" }, Names(vm.PickLists));
            Assert.Equal(new[] { "High blood pressure|Cardiovascular|0|False|False", "Hypertension|Cardiovascular|7|False|False",
                                 "Knee pain|Musculoskeletal|3|True|True", "Sprain of ankle|Musculoskeletal|0|True|False", "Asthma|Respiratory|12|False|True" },
                         vm.PickListItems.Select(i => string.Join("|", i.SNOMEDDesc, i.Group, i.Freq, i.RequireLaterality, i.InUse)));
            Assert.Equal(5, vm.ItemsCount);

            vm.ShowAll = true;
            Assert.Equal(new[] { "Dental", "General Clinic", "My Favourites", "Respiratory" }, Names(vm.PickLists));
            // Put back because the next test gets this same view model.
            vm.ShowAll = false;
        }

        /// <summary>
        /// In single-item mode, ticking High blood pressure after Sprain of ankle unticks the ankle
        /// and sets Warning. Hypertension then stays ticked beside High blood pressure, because the
        /// two are synonyms of one concept.
        /// </summary>
        [Fact]
        public void OneItemKeepsOnlyItsSynonymsTickedAndManyItemsRefuseASecondSynonym()
        {
            var vm = Open(true);
            Tick(vm, "Sprain of ankle");
            Tick(vm, "High blood pressure");
            Tick(vm, "Hypertension");
            Assert.Equal(new[] { "High blood pressure", "Hypertension" }, Picked(vm));
            Assert.Equal("WARNING: Only one PickList Item may be selected.", vm.Warning);

            // In multi-item mode the synonym is the one refused: Hypertension is unticked and the
            // reason goes through MessageService, so it reaches Shown as caption: text.
            vm = Open(false);
            Tick(vm, "High blood pressure");
            Tick(vm, "Hypertension");
            Tick(vm, "Sprain of ankle");
            Assert.Equal(new[] { "High blood pressure", "Sprain of ankle" }, Picked(vm));
            Assert.Equal(new[] { "Concept ID match for selected items: The selected items (High blood pressure and Hypertension) are Synonyms and only one may be selected." }, Shown);

            // Selecting the list again reloads its items, so every tick is dropped.
            Select(vm, vm.PickLists[0]);
            Assert.Empty(Picked(vm));
        }

        /// <summary>
        /// Sprain of ankle requires laterality, so Save stays disabled until the ticked item's
        /// LateralityInfo has a concept ID. General Clinic allows POVs, so SaveAsPOV returns the
        /// pick with SetToPOV true.
        /// </summary>
        [Fact]
        public void SaveNeedsAPickWithItsLateralityAndReturnsThePicksSetAsPOVsOnlyFromAListThatAllowsIt()
        {
            var vm = Open(false);
            List<ItemRecord> returned = null;
            vm.CloseCallback = items => returned = items;
            Assert.False(vm.SaveCommand.CanExecute(null));
            Tick(vm, "Sprain of ankle");
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.PickListItems.Single(i => i.IsSelected).LateralityInfo.SNOMEDConceptID = "7771000";
            Assert.True(vm.SaveAsPOVCommand.CanExecute(null));
            vm.SaveAsPOVCommand.Execute(null);
            Assert.Equal(new[] { "44465007|7771000|True" }, returned.Select(i => i.SNOMEDConceptID + "|" + i.LateralityInfo.SNOMEDConceptID + "|" + i.SetToPOV));

            // On Respiratory, SaveAsPOV is disabled while Save is enabled, and Save returns the
            // pick with SetToPOV false.
            Select(vm, vm.PickLists[1]);
            Tick(vm, "Chronic bronchitis");
            Assert.Equal((true, false), (vm.SaveCommand.CanExecute(null), vm.SaveAsPOVCommand.CanExecute(null)));
            vm.SaveCommand.Execute(null);
            Assert.Equal(new[] { "63480004|False" }, returned.Select(i => i.SNOMEDConceptID + "|" + i.SetToPOV));
            // Close calls the callback with null, which resets returned.
            vm.CloseCommand.Execute(null);
            Assert.Null(returned);
        }

        [Theory]
        [InlineData("PROVIDER", "", "", false, "")]
        [InlineData("PROVIDER|BGOZ CAC", "", "", true, "")]
        [InlineData("BGOZ VPOV EDIT", "", "", false, "")]
        [InlineData("", "", "", false, "You do not have either the 'PROVIDER' or the 'BGOZ VPOV EDIT' security keys")]
        [InlineData("PROVIDER|BGOZ VIEW ONLY", "", "", false, "You have the 'BGOZ VIEW ONLY' security key")]
        [InlineData("PROVIDER", "USR", "1", false, "You have been assigned the 'BGO DISABLE POV EDITING' parameter")]
        [InlineData("PROVIDER", "CLS", "NURSE", false, "You are a member of the user class 'NURSE' which has been assigned the 'BGO DISABLE POV EDITING' parameter")]
        [InlineData("BGOZ VPOV EDIT", "", "", false, "You do not have the 'PROVIDER' key", "")]
        public void TheSecurityCheckTellsWhyTheUserCannotEditAndWhetherTheUserHasTheCACKey(string keys, string entity, string value, bool cac, string why, string functionKey = "BGOZ VPOV EDIT")
        {
            // Clears the user's keys before adding the row's. Split on an empty string yields one
            // empty entry, so the no-keys row adds a single empty key.
            var user = Data.Find("user", "ien", "1");
            user["key"] = null;
            foreach (var key in keys.Split('|')) user.Add("key", key);
            // Rows without an entity leave BGO DISABLE POV EDITING unset.
            if (entity.Length > 0)
            {
                var parameter = Data.Add("parameter");
                parameter["name"] = "BGO DISABLE POV EDITING";
                parameter["entity"] = entity;
                parameter["value"] = value;
            }
            // The expected text is the row's reason with ", thus you cannot make modifications."
            // appended, or an empty string when editing is allowed. Comparing the BGOZ VPOV EDIT
            // row with the last one shows that with an empty function key, holding BGOZ VPOV EDIT
            // no longer takes the place of PROVIDER.
            Assert.Equal(why.Length == 0 ? "" : why + ", thus you cannot make modifications.", PickListViewModel.Get().InitSecurity("BGO DISABLE POV EDITING", functionKey));
            // Read after InitSecurity has run with this row's keys.
            Assert.Equal(cac, PickListRepos.HasCACKey);
        }

        [Fact]
        public void TheQuickPickManagerShowsTheUsersOwnListsOrEveryListWithTheCACKeyAndReturnsTheListChosen()
        {
            // the lists ManageQuickPickCommand hands the manager without and with the CAC key
            Assert.Equal(new[] { "My Favourites" }, Names(PickListRepos.LoadPickLists(Context.User.Handle)));
            // The same four lists ShowAll shows, in the same order.
            var qpm = new QuickPickManagerViewModel { PickLists = PickListRepos.LoadPickLists(0, 0, 0, true, 0, false) };
            Assert.Equal(4, qpm.PickLists.Count);

            // Index 1 is General Clinic here because Dental comes first. Setting SelectedPickList
            // loads its items, whose frequencies match the dialog test's first list.
            qpm.SelectedPickList = qpm.PickLists[1];
            Assert.Equal(new[] { 0, 7, 3, 0, 12 }, qpm.PickListItems.Select(i => i.Freq));
            PickListRecord chosen = null;
            qpm.CloseCallback = list => chosen = list;
            qpm.SaveCommand.Execute(null);
            Assert.Equal("General Clinic", chosen.Record.Str);
            // Close reports null, so the list chosen by Save is cleared.
            qpm.CloseCommand.Execute(null);
            Assert.Null(chosen);
        }

        [Theory]
        [InlineData("", "", "", false, false)]
        [InlineData("GENERAL CLINIC", "", "", false, true)]
        [InlineData("", "PRIMARY CARE", "", false, false)]
        [InlineData("", "PRIMARY CARE", "", true, true)]
        public void ASearchNeedsALocationProviderOrClassOrElseAClinicWithAList(string location, string clinic, string provider, bool list, bool canSave)
        {
            var query = new PickListQueryViewModel
                        {
                            HospitalLocation = new StringId("1", location),
                            ClinicStop = new StringId("1", clinic),
                            Provider = new StringId("1", provider),
                            MaxHits = -5,
                            SelectedPickList = list ? PickListRepos.LoadPickLists(0, 0, 0, true, 0, false)[0] : null
                        };
            // Save is disabled with no criteria and enabled by a location alone, while a clinic
            // stop alone also needs a pick list. A MaxHits of -5 is expected to come back as 500
            // in QueryRecord.
            Assert.Equal((canSave, 500), (query.SaveCommand.CanExecute(null), query.QueryRecord.MaxHits));
        }

        [Fact]
        public void AMergeNeedsTwoDifferentLists()
        {
            var lists = PickListRepos.LoadPickLists(0, 0, 0, true, 0, false);
            // From and To being the same list keeps Save disabled.
            var merge = new PickListMergeViewModel { FromPickList = lists[0], ToPickList = lists[0] };
            Assert.False(merge.SaveCommand.CanExecute(null));
            merge.ToPickList = lists[1];
            string merged = null;
            // Close passes null as the from list, which is what sets merged back to null.
            merge.CloseCallback = (from, to) => merged = from == null ? null : from.Record.Str + ">" + to.Record.Str;
            merge.SaveCommand.Execute(null);
            Assert.Equal("Dental>General Clinic", merged);
            merge.CloseCommand.Execute(null);
            Assert.Null(merged);
        }

        [Fact]
        public void TheSearchsLookupsSupplyAPageOfTheFilesEntriesAfterTheTextAskedFor()
        {
            var first = GetInputViewEventHandlers.HospitalLocationsDataHandler(null, new NeedDataEventArgs("", PagedDataConstants.Direction.Down, null, 2));
            // The last argument is the page size. The first page holds DENTAL and EYE CLINIC, and
            // asking again from EYE CLINIC gives only GENERAL CLINIC, so the text asked for is not
            // repeated.
            var next = GetInputViewEventHandlers.HospitalLocationsDataHandler(null, new NeedDataEventArgs(first.Last().Str, PagedDataConstants.Direction.Down, null, 2));
            Assert.Equal(new[] { "12 DENTAL", "13 EYE CLINIC", "11 GENERAL CLINIC" }, first.Concat(next).Select(s => s.SIEN + " " + s.Str));
            // A page size of 44 is larger than either file, so each call returns every provider or
            // clinic stop, in name order.
            Assert.Equal(new[] { "DOCTOR,DAN", "PROVIDER,PAT" }, GetInputViewEventHandlers.ProvidersDataHandler(null, new NeedDataEventArgs("", PagedDataConstants.Direction.Down, null, 44)).Select(s => s.Str));
            Assert.Equal(new[] { "CARDIOLOGY", "PRIMARY CARE" }, GetInputViewEventHandlers.ClinicalStopsDataHandler(null, new NeedDataEventArgs("", PagedDataConstants.Direction.Down, null, 44)).Select(s => s.Str));
        }
    }
}
