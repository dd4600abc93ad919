using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Interface.ViewModel;
using NORVOTRO.Model;
using NORVOTRO.Util;
using NORVOTRO.View.PickList;
using PagedDataHandler;

namespace NORVOTRO.ViewModel.PickList
{
    /// <summary>
    /// The lookups of the pick list search: each data handler supplies a page of a file's entries
    /// (IEN and name) in name order from the text asked for, and ExecuteCommand lets the user pick
    /// one in GetInputView.
    /// </summary>
    public static class GetInputViewEventHandlers
    {
        public static List<StringId> HospitalLocationsDataHandler(object sender, NeedDataEventArgs eventArgs)
        {
            return Page("44", eventArgs);
        }

        public static List<StringId> ClinicalStopsDataHandler(object sender, NeedDataEventArgs eventArgs)
        {
            return Page("40.7", eventArgs);
        }

        public static List<StringId> ProvidersDataHandler(object sender, NeedDataEventArgs eventArgs)
        {
            return Page("200", eventArgs);
        }

        public static List<StringId> ProviderClassesDataHandler(object sender, NeedDataEventArgs eventArgs)
        {
            return Page("7", eventArgs);
        }

        /// <summary>
        /// Rows "IEN^name" of the file, after (or before) StartFrom, at most MaxRows of them.
        /// </summary>
        private static List<StringId> Page(string file, NeedDataEventArgs eventArgs)
        {
            var results = RpcClient.CallList("BGOUTL DICPAGE", file, eventArgs.StartFrom, (int)eventArgs.Direction, eventArgs.MaxRows);
            return results.Select(r => new StringId(r.Piece("^", 1), r.Piece("^", 2))).ToList();
        }

        /// <summary>
        /// Shows the entries the data handler supplies, a page of rowCount at a time; returns true
        /// with the entry picked (OK or a double-click) in input, false when closed without one.
        /// </summary>
        public static bool ExecuteCommand(Window owner, string title, NeedDataHandler needDataHandler, int rowCount, ref StringId input)
        {
            StringId picked = null;
            var dlg = new GetInputView(owner, new PagedDataHandlerListView(needDataHandler, rowCount)) { Title = title };
            dlg.BtnOk.Command = new CommandRelay(item =>
                                                 {
                                                     picked = (StringId)item;
                                                     dlg.DialogResult = true;
                                                 },
                                                 item => item != null);
            if (dlg.ShowDialog() != true) return false;
            input = picked;
            return true;
        }
    }
}
