/*
 * Exercises the SNOMED CT search dialog and the ICD-9 lookup dialog the way a user does, through
 * control clicks, key events and menu items, on the RPC server loaded from tests/data/snomed.txt.
 * Each test opens one dialog with a fresh RemoteSession and hands Ui.ShowDialog one handler per
 * form that comes up: the dialog itself, and any laterality dialog or message box it opens. Many
 * tests then check the exact RPC strings in RpcServer.Current.Log and the values the dialog leaves
 * on its public properties. The broken-connection case compiles and runs a separate program,
 * because that failure ends the process.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GalvoZa.BMXNet;
using GalvoZa.SNOMEDCTSearch;
using Infragistics.Win.Misc;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Microsoft.CSharp;
using Stubs.Server;
using Xunit;

namespace Tests.SNOMEDCTSearch
{
    /// <summary>The SNOMED CT search and the ICD-9 to SNOMED CT lookup, driven as a user does, on tests/data/snomed.txt.</summary>
    public class LookupTests
    {
        /// <summary>
        /// Resolved against the test assembly's base directory, so the data file has to be copied
        /// next to the test binaries.
        /// </summary>
        private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "snomed.txt");
        /// <summary>
        /// The leading spaces are part of the expected label text: the description label shows the
        /// default status and then this suffix with no separator.
        /// </summary>
        private const string LateralityRequired = "            * Laterality Required";

        /// <summary>
        /// xUnit makes a new instance of the class for every test, so the server is started on the
        /// data file again before each one, and each test reads RpcServer.Current.Log from that
        /// start.
        /// </summary>
        public LookupTests()
        {
            RpcServer.Start(Data);
        }

        [Fact]
        public void SearchFindsTheProblemListThenAllSnomedOnTheChosenDate()
        {
            using (var lookup = Lookup("knee"))
            {
                // This count becomes the last field of the first search call ("...|25") before any
                // radio button is touched.
                lookup.NumberofRecords = "25";
                var result = Ui.ShowDialog(lookup, f =>
                {
                    var grid = Grid(f);
                    var knee = grid.Rows[0];
                    // The first search runs on the problem-list subset, so it finds only the two
                    // knee pain concepts; the ALL search below finds four.
                    Assert.Equal(new[] { "Pain in knee (finding)", "Chronic pain in knee (finding)" }, Column(grid.Rows, "PRB_TRM"));
                    Assert.Equal(new[] { "PRB_TRM", "ISA", "MAPPED_ICD" },
                        grid.DisplayLayout.Bands["AllData"].Columns.Cast<UltraGridColumn>().Where(c => !c.Hidden).Select(c => c.Key));
                    // The grid shows multi-valued cells with newline separators: the ISA text ends
                    // with one, and the two mapped codes are joined by one.
                    Assert.Equal("is a Pain in limb (finding)\n", Cell(knee, "ISA"));
                    Assert.Equal("M25.561\nM25.562", Cell(knee, "MAPPED_ICD"));
                    Assert.Equal(new[] { "Knee pain", "Gonalgia" }, ChildColumn(grid, knee, "SYNONYMS", 2));
                    Choose(grid, knee);
                    // Selecting the row fills the description label from that concept's data; this
                    // concept needs laterality, so the suffix is present.
                    Assert.Equal("Default Status: Episodic" + LateralityRequired, Ui.Find<Label>(f, "lblDescription").Text);

                    Ui.Find<RadioButton>(f, "radResults100").Checked = true;
                    // The chosen date and the 100 from the radio button only reach the server on
                    // the next search, the fourth log entry's date and count fields.
                    Ui.Find<UltraDateTimeEditor>(f, "udteSearchDate").DateTime = new DateTime(2009, 6, 1);
                    Ui.Press(f, "ALL SNOMED");
                    Assert.Equal(new[] { "Pain in knee (finding)", "Chronic pain in knee (finding)", "Fracture of knee (disorder)", "Knee problem (finding)" },
                        Column(grid.Rows, "PRB_TRM"));
                    Ui.Press(f, "Cancel");
                });
                // Three calls in order: the subset list at load, the problem-list search with
                // today's date and 25 rows, then the ALL search with 2009-06-01 and 100 rows.
                Assert.Equal(new[]
                {
                    "BSTS GET SUBSET LIST^|||1",
                    "BSTS SNOMED SEARCH^knee|F||GARRALIN Problem List|" + DateTime.Today.ToShortDateString() + "|25",
                    "BSTS SNOMED SEARCH^knee|F||ALL|" + new DateTime(2009, 6, 1).ToShortDateString() + "|100"
                }, RpcServer.Current.Log);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.Null(lookup.ConceptID);
                // NumberofRecords keeps the last radio choice even though the dialog was
                // cancelled.
                Assert.Equal("100", lookup.NumberofRecords);
            }
        }

        [Fact]
        public void LockedSubsetsFromTheCallerAreTheOnlyOnesSearched()
        {
            using (var lookup = Lookup("knee"))
            {
                // The caller's default subset is given in lower case, while the search call
                // asserted below carries "Orthopedics".
                lookup.DefaultSubset = new ArrayList { "orthopedics" };
                lookup.SelectedSubset = new ArrayList { "Orthopedics:1" };
                Ui.ShowDialog(lookup, f =>
                {
                    var list = Ui.Find<ListBox>(f, "lstSubset");
                    Assert.Equal(new object[] { "Orthopedic problems" }, list.Items.Cast<DataRowView>().Select(r => r["DISPLAY_SUBSETS"]));
                    Assert.False(list.Enabled);
                    Assert.False(Ui.Find<UltraButton>(f, "ubtnIHSSNOMED").Enabled);
                    // Only two rows come back because the search is limited to the one locked
                    // subset.
                    Assert.Equal(new[] { "Pain in knee (finding)", "Fracture of knee (disorder)" }, Column(Grid(f).Rows, "PRB_TRM"));
                    Ui.Press(f, "Cancel");
                });
                // Unlike the unlocked case, whose subset-list call ends in "|||1", this call
                // leaves the last field empty.
                Assert.Equal("BSTS GET SUBSET LIST^|||", RpcServer.Current.Log[0]);
                Assert.StartsWith("BSTS SNOMED SEARCH^knee|F||Orthopedics|", RpcServer.Current.Log[1]);
                // The dialog empties the caller's own ArrayLists, so a caller that wants to reuse
                // them has to keep copies.
                Assert.Empty(lookup.DefaultSubset);
                Assert.Empty(lookup.SelectedSubset);
            }
        }

        [Fact]
        public void DefaultSubsetsNotOnTheServerListNoneAndTheAllButtonSearchesAll()
        {
            using (var lookup = Lookup("knee"))
            {
                lookup.DefaultSubset = new ArrayList { "Cardiology" };
                Ui.ShowDialog(lookup, f =>
                {
                    // "Cardiology" is not in the server's subset list, so the list box shows
                    // nothing.
                    Assert.Empty(Ui.Find<ListBox>(f, "lstSubset").Items);
                    Ui.Press(f, "ALL SNOMED");
                    Ui.Press(f, "Cancel");
                });
                // Log[0] is the subset list and Log[1] the search at load, so Log[2] is the call
                // made by the ALL SNOMED press.
                Assert.StartsWith("BSTS SNOMED SEARCH^knee|F||ALL|", RpcServer.Current.Log[2]);
            }
        }

        [Fact]
        public void TheSubsetListFiltersTheResultsAndKeepsLockedSubsets()
        {
            using (var lookup = Lookup("knee"))
            {
                // Two subsets are selected and no default is set, so the server search runs on ALL
                // (Log[1] below) and the list box filters the results in the grid.
                lookup.SelectedSubset = new ArrayList { "Orthopedics:1", "GARRALIN Problem List" };
                Ui.ShowDialog(lookup, f =>
                {
                    var list = Ui.Find<ListBox>(f, "lstSubset");
                    var grid = Grid(f);
                    Assert.Equal(new[] { "Pain in knee (finding)", "Chronic pain in knee (finding)", "Fracture of knee (disorder)" }, Column(grid.Rows, "PRB_TRM"));
                    // SetSelected(1, false) has no effect: item 1 stays selected, while clearing
                    // item 0 removes "Chronic pain in knee" from the shown rows.
                    list.SetSelected(1, false);
                    Assert.True(list.GetSelected(1));
                    list.SetSelected(0, false);
                    Assert.Equal(new[] { "Pain in knee (finding)", "Fracture of knee (disorder)" }, Column(grid.Rows, "PRB_TRM"));
                    Ui.Press(f, "Cancel");
                });
                Assert.StartsWith("BSTS SNOMED SEARCH^knee|F||ALL|", RpcServer.Current.Log[1]);
            }
        }

        [Fact]
        public void SynonymsExpandAndCollapseByButtonAndMenu()
        {
            using (var lookup = Lookup("knee"))
            {
                Ui.ShowDialog(lookup, f =>
                {
                    var grid = Grid(f);
                    // Row objects are captured once so their Expanded state can be read after each
                    // action without looking them up again.
                    var rows = grid.Rows.Cast<UltraGridRow>().ToList();
                    Ui.Press(f, "Expand All");
                    Assert.Equal(new[] { true, true }, rows.Select(r => r.Expanded));
                    Ui.Press(f, "Collapse All");
                    Assert.Equal(new[] { false, false }, rows.Select(r => r.Expanded));

                    // rows[1] is selected so that the "Selected" items act on the second row only:
                    // Expand Selected gives false,true and Collapse Selected after Expand All
                    // gives true,false.
                    Choose(grid, rows[1]);
                    var menu = RightClick(lookup, grid);
                    Assert.Equal(new[] { "Expand Selected", "Expand All", "Collapse Selected", "Collapse All" }, menu.Items.Cast<ToolStripItem>().Select(i => i.Text));
                    menu.Items[0].PerformClick();
                    Assert.Equal(new[] { false, true }, rows.Select(r => r.Expanded));
                    RightClick(lookup, grid).Items[1].PerformClick();
                    Assert.Equal(new[] { true, true }, rows.Select(r => r.Expanded));
                    // The toggle button's caption follows the grid state changed from the menu: it
                    // reads "Collapse All" once every row is expanded and "Expand All" once every
                    // row is collapsed.
                    Assert.Equal("Collapse All", Ui.Find<UltraButton>(f, "ubtnExpandAll").Text);
                    RightClick(lookup, grid).Items[2].PerformClick();
                    Assert.Equal(new[] { true, false }, rows.Select(r => r.Expanded));
                    RightClick(lookup, grid).Items[3].PerformClick();
                    Assert.Equal(new[] { false, false }, rows.Select(r => r.Expanded));
                    Assert.Equal("Expand All", Ui.Find<UltraButton>(f, "ubtnExpandAll").Text);

                    // Synonym mode shows flat rows, so the expand button is hidden and a
                    // right-click brings up no visible menu.
                    Ui.Find<RadioButton>(f, "radSynonym").Checked = true;
                    Assert.False(Ui.Find<UltraButton>(f, "ubtnExpandAll").Visible);
                    Assert.False(RightClick(lookup, grid).Visible);
                    Ui.Press(f, "Cancel");
                });
            }
        }

        /// <summary>
        /// The number of Down presses picks the row whose description is returned; every case
        /// returns concept 102 with the same ICD code, status and flags, and only the description
        /// ID and term vary.
        /// </summary>
        [Theory]
        [InlineData(false, 1, "1021", "Asthma")]
        [InlineData(false, 3, "1022", "Bronchial asthma")]
        [InlineData(true, 2, "1022", "Bronchial asthma")]
        public void SelectReturnsTheChosenTermOfTheConcept(bool synonymMode, int downs, string descriptionId, string description)
        {
            using (var lookup = Lookup("asthma"))
            {
                Ui.ShowDialog(lookup, f =>
                {
                    if (synonymMode)
                    {
                        Ui.Find<RadioButton>(f, "radSynonym").Checked = true;
                        // Switching to synonym mode runs a fresh search with the GARRALIN SNOMED
                        // button before any row is chosen.
                        Ui.Press(f, "GARRALIN SNOMED");
                    }
                    else
                    {
                        Ui.Press(f, "Expand All");
                    }
                    for (int i = 0; i < downs; i++)
                        Ui.Call(Grid(f), "OnKeyDown", new KeyEventArgs(Keys.Down));
                    Ui.Press(f, "Select");
                });
                // Asthma needs episodicity (1) and no laterality (0), so no laterality dialog
                // comes up in this test.
                Assert.Equal(new object[] { "102", descriptionId, description, "J45.909", "Chronic", 1, 0 },
                    new object[] { lookup.ConceptID, lookup.DescriptionID, lookup.Description, lookup.ICD, lookup.DefaultStatus, lookup.RequireEpisodicity, lookup.DisplayLaterality });
            }
        }

        [Fact]
        public void AConceptNeedingLateralityAsksForTheSideAndCancelKeepsTheLookupOpen()
        {
            using (var lookup = Lookup("knee"))
            {
                bool openAfterCancel = false;
                Form cancelled = null;
                // The third and fourth handlers answer the two laterality dialogs, one for each
                // Select press, in the order they open.
                Ui.ShowDialog(lookup,
                    f =>
                    {
                        Choose(Grid(f), Grid(f).Rows[0]);
                        Ui.Press(f, "Select");
                        // Read between the two presses: cancelling the laterality dialog must
                        // leave the lookup visible so Select can be pressed again.
                        openAfterCancel = f.Visible;
                        Ui.Press(f, "Select");
                    },
                    side =>
                    {
                        cancelled = side;
                        Ui.Press(side, "Cancel");
                    },
                    side =>
                    {
                        Ui.Find<RadioButton>(side, "radRight").Checked = true;
                        Ui.Press(side, "Select");
                    });
                Assert.True(openAfterCancel);
                // The lookup holds the laterality dialog in the static
                // DSNOMEDCTLookup.m_Laterality; both the cancelled one and that field's form have
                // to be disposed.
                Assert.True(cancelled.IsDisposed && DSNOMEDCTLookup.m_Laterality.IsDisposed);
                // The ICD codes shown in the grid as "M25.561\nM25.562" come back joined by "^",
                // and the side chosen becomes a pair of internal codes and a pair of display
                // words, each joined by "|".
                Assert.Equal(new object[] { "101", "1011", "Knee pain", "M25.561^M25.562", 1, "272741003|24028007", "Laterality|Right" },
                    new object[] { lookup.ConceptID, lookup.DescriptionID, lookup.Description, lookup.ICD, lookup.DisplayLaterality, lookup.InternalLateralityValues, lookup.ExternalLateralityValues });
            }
        }

        [Theory]
        [InlineData(0, "101", "1011", "Knee pain")]
        [InlineData(2, "105", "1051", "Chronic knee pain")]
        public void Icd9LookupReturnsTheMappedConceptOrARelatedOne(int downs, string conceptId, string descriptionId, string description)
        {
            using (var lookup = new ICD9ToSNOMEDCTLookup { SNOMEDCTRemoteSession = new RemoteSession(), SearchValue = "719.46" })
            {
                Ui.ShowDialog(lookup, f =>
                {
                    var grid = Grid(f);
                    var knee = grid.Rows[0];
                    Assert.Equal(new[] { "Knee pain" }, Column(grid.Rows, "PREF_TRM"));
                    Assert.Equal("719.46", Cell(knee, "ICD9"));
                    Assert.Equal(new[] { "Parent (IsA)", "Child" }, ChildColumn(grid, knee, "RELATION", 2));
                    Assert.Equal(new[] { "Pain in limb (finding)", "Chronic knee pain" }, ChildColumn(grid, knee, "TERM", 2));
                    Choose(grid, knee);
                    Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Right));
                    for (int i = 0; i < downs; i++)
                        Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Down));
                    Ui.Press(f, "Select");
                });
                Assert.Equal(new[] { conceptId, descriptionId, description, "719.46" },
                    new[] { lookup.ConceptID, lookup.DescriptionID, lookup.Description, lookup.SearchValue });
                // The ICD-9 code is sent as the first field; Log[0] is a call made before the
                // search.
                Assert.StartsWith("BSTS ICD9 TO SNOMED^719.46||", RpcServer.Current.Log[1]);
            }
        }

        [Theory]
        [InlineData("snomed", "", "Please enter search text, before clicking either GARRALIN SNOMED or ALL SNOMED buttons.")]
        [InlineData("snomed", "knee^", "The \"^\" character is not allowed in the search criteria, please remove this character and try again.")]
        [InlineData("snomed", "knee|x", "The \"|\" character is not allowed in the search criteria, please remove this character and try again.")]
        [InlineData("icd9", "", "Please enter search text, before clicking the Find button.")]
        [InlineData("icd9", "719^", "The \"^\" character is not allowed in the search criteria, please remove this character and try again.")]
        public void SearchTextIsCheckedBeforeAnyCall(string dialog, string text, string message)
        {
            using (var lookup = Open(dialog, null))
            {
                string shown = null;
                Ui.ShowDialog(lookup,
                    f =>
                    {
                        Ui.Find<TextBox>(f, "txtSearch").Text = text;
                        // The ICD-9 dialog searches with its Find... button; the SNOMED dialog is
                        // checked through the GARRALIN SNOMED button.
                        Ui.Press(f, dialog == "icd9" ? "Find..." : "GARRALIN SNOMED");
                        Ui.Press(f, "Cancel");
                    },
                    box =>
                    {
                        shown = Ui.MessageText(box);
                        Ui.Press(box, "OK");
                    });
                Assert.Equal(message, shown);
                Assert.Single(RpcServer.Current.Log);
            }
        }

        [Fact]
        public void AOneWordSearchForAllResultsIsConfirmedOnce()
        {
            using (var lookup = Lookup(null))
            {
                var shown = new List<string>();
                Ui.ShowDialog(lookup,
                    f =>
                    {
                        Ui.Find<TextBox>(f, "txtSearch").Text = "knee";
                        Ui.Find<RadioButton>(f, "radResultsALL").Checked = true;
                        // Three presses on a one-word ALL search: the first warning is cancelled
                        // and nothing is sent, the second is accepted and the search runs, and the
                        // third runs with no warning, giving two warnings and two calls.
                        Ui.Press(f, "ALL SNOMED");
                        Ui.Press(f, "ALL SNOMED");
                        Ui.Press(f, "ALL SNOMED");
                        Ui.Press(f, "Cancel");
                    },
                    box =>
                    {
                        shown.Add(Ui.MessageText(box));
                        Ui.Press(box, "Cancel");
                    },
                    box =>
                    {
                        shown.Add(Ui.MessageText(box));
                        Ui.Press(box, "OK");
                    });
                Assert.Equal(2, shown.Count(m => m.StartsWith("Warning:  Searching on one word could return a large result set")));
                // Choosing ALL results sends 1000000 as the row count field.
                Assert.Equal(2, RpcServer.Current.Log.Count(c => c.StartsWith("BSTS SNOMED SEARCH^knee|F||ALL|") && c.EndsWith("|1000000")));
            }
        }

        [Theory]
        [InlineData(0, "Please select a SNOMED to return.")]
        [InlineData(2, "Please select only 1 SNOMED to return.")]
        public void ReturningNeedsExactlyOneSelectedRow(int selected, string message)
        {
            using (var lookup = Lookup("knee"))
            {
                string shown = null;
                Ui.ShowDialog(lookup,
                    f =>
                    {
                        var grid = Grid(f);
                        grid.Focus();
                        // Take(0) selects nothing and Take(2) selects the first two rows, giving
                        // the two messages of the test cases.
                        foreach (UltraGridRow row in grid.Rows.Cast<UltraGridRow>().Take(selected))
                            row.Selected = true;
                        // Enter on the grid returns the selection the same way Select does, so the
                        // row-count check applies to it too.
                        Ui.Call(grid, "OnKeyPress", new KeyPressEventArgs('\r'));
                        Ui.Press(f, "Cancel");
                    },
                    box =>
                    {
                        shown = Ui.MessageText(box);
                        Ui.Press(box, "OK");
                    });
                Assert.Equal(message, shown);
                Assert.Null(lookup.ConceptID);
            }
        }

        [Theory]
        [InlineData("snomed", "knee")]
        [InlineData("icd9", "719.46")]
        public void AFailedCallIsReportedAndTheLookupStaysOpen(string dialog, string search)
        {
            // A concept record whose "from" field is not a date is added before the dialog opens,
            // so the search made at load fails with the message checked below.
            RpcServer.Current.Data.Add("concept")["from"] = "someday";
            using (var lookup = Open(dialog, search))
            {
                string shown = null;
                int rows = -1;
                // The handlers follow the order the forms appear: the failure message box comes up
                // before the lookup is shown.
                Ui.ShowDialog(lookup,
                    box =>
                    {
                        shown = Ui.MessageText(box);
                        Ui.Press(box, "OK");
                    },
                    f =>
                    {
                        rows = Grid(f).Rows.Count;
                        Ui.Press(f, "Cancel");
                    });
                Assert.StartsWith("A problem was encountered while trying to locate a record for the given search text.\n\nRPC Call Failed: BSTS ", shown);
                Assert.Equal(0, rows);
            }
        }

        /// <summary>Opens the lookup on a closed session in a program of its own, which answers the message box.</summary>
        private const string BrokenConnectionProgram = @"
            class BrokenConnection
            {
                static void Main(string[] args)
                {
                    Stubs.Server.RpcServer.Start(args[1]);
                    var session = new GalvoZa.BMXNet.RemoteSession();
                    session.Close();
                    System.Windows.Forms.Form lookup = args[0] == ""icd9""
                        ? (System.Windows.Forms.Form)new GalvoZa.SNOMEDCTSearch.ICD9ToSNOMEDCTLookup { SNOMEDCTRemoteSession = session }
                        : new GalvoZa.SNOMEDCTSearch.DSNOMEDCTLookup { SNOMEDCTRemoteSession = session };
                    // Answers the message box, the one window besides the lookup, whenever it comes up.
                    var timer = new System.Windows.Forms.Timer { Interval = 50 };
                    timer.Tick += (s, e) =>
                    {
                        foreach (System.Windows.Forms.Form box in System.Windows.Forms.Application.OpenForms)
                        {
                            if (box == lookup || !box.Visible) continue;
                            timer.Stop();
                            System.Console.WriteLine(Tests.Ui.MessageText(box));
                            // Mono finalizes the forms at exit, and an owned form would lay its owner out
                            // again after the display is gone.
                            box.Owner = null;
                            Tests.Ui.Press(box, ""OK"");
                            return;
                        }
                    };
                    timer.Start();
                    lookup.ShowDialog();
                }
            }";

        /// <summary>
        /// The program built from BrokenConnectionProgram runs in its own process because this
        /// failure ends the program with exit code 1 instead of leaving the dialog open.
        /// </summary>
        [Theory]
        [InlineData("snomed")]
        [InlineData("icd9")]
        public void ABrokenConnectionIsReportedAndEndsTheProgram(string dialog)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string exe = Path.Combine(dir, "BrokenConnection.exe");
            // The framework assemblies are named alone, while the ones built with the tests are
            // given by full path from the base directory.
            var references = new[] { "System.dll", "System.Windows.Forms.dll" }
                .Concat(new[] { "Stubs.dll", "GalvoZa.SNOMEDCTSearch.dll", "Tests.dll" }.Select(a => Path.Combine(dir, a))).ToArray();
            var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters(references, exe) { GenerateExecutable = true }, BrokenConnectionProgram);
            Assert.False(compiled.Errors.HasErrors);
            // The child gets the test assembly's config file under its own name, so it runs with
            // the same settings as the tests.
            File.Copy(Path.Combine(dir, "Tests.dll.config"), exe + ".config", true);
            // This process holds a display connection first: were the child the X server's only
            // client, the server would reset as it exits, and the next child could find no display.
            new Control().Dispose();
            // The arguments are the dialog kind and the quoted data path, which the program reads
            // as args[0] and args[1].
            var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + dialog + " \"" + Data + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (var program = Process.Start(start))
            {
                // Standard output is read to the end before waiting, so a child that fills the
                // pipe cannot block on a reader that is still waiting for it to exit.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                // The child prints the text of the message box it answers, so the output is that
                // one message.
                Assert.Equal("It appears that the network connection to the server has been broken.", output.Trim());
                Assert.Equal(1, program.ExitCode);
            }
        }

        private static DSNOMEDCTLookup Lookup(string search)
        {
            // Laterality is switched on for every SNOMED search test, which is what brings up the
            // laterality dialog for the knee concept.
            return new DSNOMEDCTLookup { SNOMEDCTRemoteSession = new RemoteSession(), SearchValue = search, EnableLaterality = true };
        }

        /// <summary>
        /// Returns the ICD-9 dialog for "icd9" and the SNOMED search dialog for anything else, both
        /// with a new session.
        /// </summary>
        private static Form Open(string dialog, string search)
        {
            if (dialog == "icd9")
                return new ICD9ToSNOMEDCTLookup { SNOMEDCTRemoteSession = new RemoteSession(), SearchValue = search };
            return Lookup(search);
        }

        private static UltraGrid Grid(Form f)
        {
            return Ui.Find<UltraGrid>(f, "ugdSNOMEDResults");
        }

        private static string Cell(UltraGridRow row, string column)
        {
            // Convert.ToString turns a null or DBNull cell into an empty string, so missing values
            // compare as "".
            return Convert.ToString(row.GetCellValue(row.Band.Columns[column]));
        }

        /// <summary>The column's values in the rows shown.</summary>
        private static string[] Column(RowsCollection rows, string column)
        {
            // Hidden rows are skipped, which is how client-side subset filtering shows up as
            // shorter arrays in the assertions.
            return rows.Cast<UltraGridRow>().Where(r => !r.Hidden).Select(r => Cell(r, column)).ToArray();
        }

        /// <summary>The column's values in the row's first child rows, as the user goes through them: the row expanded with the right arrow, down, and back with the left arrow.</summary>
        private static string[] ChildColumn(UltraGrid grid, UltraGridRow row, string column, int count)
        {
            Choose(grid, row);
            Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Right));
            var values = Enumerable.Range(0, count).Select(i =>
            {
                Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Down));
                // The value is read from the first selected row, so each Down has to move the
                // selection to the next child row.
                return Cell(grid.Selected.Rows[0], column);
            }).ToArray();
            Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Left));
            return values;
        }

        /// <summary>Moves down the grid with the arrow key, as the user does, until the row is selected.</summary>
        private static void Choose(UltraGrid grid, UltraGridRow row)
        {
            // Stops after 20 presses; if the row is never reached it returns quietly and the
            // test's later assertions fail instead.
            for (int i = 0; i < 20 && !row.Selected; i++)
                Ui.Call(grid, "OnKeyDown", new KeyEventArgs(Keys.Down));
        }

        /// <summary>Right-clicks the grid and returns the menu the toolbars manager shows.</summary>
        private static ContextMenuStrip RightClick(DSNOMEDCTLookup lookup, UltraGrid grid)
        {
            // A right-button mouse-up at (5, 5) is what makes the toolbars manager build the
            // grid's context menu; its Menu member is then read back.
            Ui.Call(grid, "OnMouseUp", new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0));
            return (ContextMenuStrip)Ui.Call(lookup.utbmSNOMED, "Menu");
        }
    }
}
