/*
 * Hosts the prenatal pick list component on a form against the RPC server loaded from
 * prenatal.txt, then checks what it shows and which requests it sends. Host starts the server,
 * applies record edits through Change, adds the component and hands the form with a chain of steps
 * to Ui.ShowDialog. The steps run in turn; the delete tests use the later ones on windows that the
 * earlier ones open, and Done closes the form at the end. Assertions read the list through Shown
 * and the server's request log, whose last entry is the most recent request with "^"-separated
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GARRALIN.PN.EHR.PrenatalPickList;
using Infragistics.Win.UltraWinListView;
using Stubs.Server;
using Xunit;

namespace Tests.PrenatalPickList
{
    /// <summary>The prenatal pick list as the shell hosts it, on tests/data/prenatal.txt (patient 101, visit 5001).</summary>
    public class PrenatalPickListTests
    {
        /// <summary>
        /// Resolved from the test binaries' folder so the data is found wherever the tests run.
        /// </summary>
        private static readonly string DataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "prenatal.txt");

        private static List<string> Log
        {
            // Reads the log of the server that Start created last, so it is valid only after Host
            // or Start.
            get { return RpcServer.Current.Log; }
        }

        /// <summary>Starts the server on the data with the changes, hosts the component on a form and runs the steps.</summary>
        private static void Host(string changes, params Action<Form>[] steps)
        {
            RpcServer.Start(DataFile);
            // The changes go in before the component is created, so its first load sees them.
            Change(changes);
            using (var form = new Form { Size = new Size(800, 360) })
            {
                // The component is the form's only control; Component relies on it being at index
                // 0.
                form.Controls.Add(new PrenatalPickListComponent { Dock = DockStyle.Fill });
                Ui.ShowDialog(form, steps);
            }
        }

        /// <summary>"kind.key=value;...": sets the key of the data's first record of the kind.</summary>
        private static void Change(string changes)
        {
            // Empty pieces are skipped, so an empty string changes nothing and a trailing ";" does
            // no harm.
            foreach (var change in changes.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // "session.visit=" gives an empty value, which sets the key to an empty string.
                string[] kv = change.Split('=');
                // The kind is everything before the first dot and the key everything after it, so
                // "pick list.name" gives kind "pick list" and key "name".
                int dot = kv[0].IndexOf('.');
                // Only the first record of that kind is changed.
                RpcServer.Current.Data.First(kv[0].Substring(0, dot))[kv[0].Substring(dot + 1)] = kv[1];
            }
        }

        private static PrenatalPickListComponent Component(Form f)
        {
            return (PrenatalPickListComponent)f.Controls[0];
        }

        private static UltraListView List(Form f)
        {
            return Ui.Find<UltraListView>(f, "ulvPickList");
        }

        private static string Shown(UltraListViewItem item)
        {
            // Only fully checked items get the mark; an indeterminate state shows as unmarked.
            return (item.CheckState == CheckState.Checked ? "[x]" : "") + item.Text;
        }

        /// <summary>The check list's items as shown, checked ones marked "[x]".</summary>
        private static string Shown(Form f)
        {
            return string.Join(",", List(f).Items.Select(Shown));
        }

        /// <summary>A step that checks the main form, then closes it.</summary>
        private static Action<Form> Done(Action<Form> check)
        {
            // Closing the form ends the dialog, so a Done step must come last.
            return f => { check(f); f.Close(); };
        }

        /// <summary>A step that presses the buttons (or checks the radio buttons) of the given texts, "+" between them.</summary>
        private static Action<Form> Press(string texts)
        {
            return f =>
            {
                // The texts are pressed in turn on the same window, so "Duplicate+OK" picks a
                // reason and then confirms it.
                foreach (string text in texts.Split('+'))
                {
                    // First throws if no button has the text, which fails the step.
                    var button = All(f).OfType<ButtonBase>().First(b => b.Text == text);
                    if (button is RadioButton)
                        ((RadioButton)button).Checked = true;
                    else
                        ((Button)button).PerformClick();
                }
            };
        }

        private static IEnumerable<Control> All(Control c)
        {
            // Depth first: each control comes before its descendants, and they come before its
            // next sibling.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        /// <summary>
        /// Each row gives the data changes, whether the check list is enabled, whether the pick
        /// list box is enabled and the items shown; "can edit=1" and sex M turn both off and show
        /// nothing, a locked visit keeps only browsing and shows nothing, and "can edit=2",
        /// differing EDDs or an empty visit keep the items but turn ticking off.
        /// </summary>
        [Theory]
        [InlineData("", true, true, "Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins")]
        [InlineData("patient.can edit=2", false, true, "Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins")]
        [InlineData("patient.can edit=1", false, false, "")]
        [InlineData("patient.sex=M", false, false, "")]
        [InlineData("visit.locked=1", false, true, "")]
        [InlineData("patient.definitive edd=2026-05-01;patient.prlist edd=2026-05-08", false, true, "Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins")]
        [InlineData("patient.definitive edd=2026-05-01;patient.prlist edd=2026-05-01", true, true, "Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins")]
        [InlineData("session.visit=", false, true, "Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins")]
        public void LoadingSetsWhatMayBeDoneForThePatient(string changes, bool tickable, bool browsable, string shown)
        {
            Host(changes, Done(f =>
            {
                Assert.Equal(tickable, List(f).Enabled);
                Assert.Equal(browsable, Ui.Find<ListBox>(f, "lbPickLists").Enabled);
                Assert.Equal(shown, Shown(f));
            }));
        }

        [Fact]
        public void WithNoLocalSessionThePanelLoadsDisabled()
        {
            RpcServer.Start(DataFile);
            using (var form = new Form { Size = new Size(800, 360) })
            {
                // The component's first child is cast to a local consumer and its session cleared
                // before the form is shown, so loading runs with no session.
                var component = new PrenatalPickListComponent { Dock = DockStyle.Fill };
                ((GalvoZa.BMXNet.WinForm.LocalConsumer)component.Controls[0]).LocalSession = null;
                form.Controls.Add(component);
                Ui.ShowDialog(form, Done(f =>
                {
                    Assert.False(List(f).Enabled);
                    Assert.False(Ui.Find<ListBox>(f, "lbPickLists").Enabled);
                }));
            }
        }

        [Fact]
        public void ChoosingAPickListShowsItsEntries()
        {
            Host("", Done(f =>
            {
                var lists = Ui.Find<ListBox>(f, "lbPickLists");
                // Choosing the list by its exact name loads it, and the log's last entry is that
                // list's request.
                lists.SelectedIndex = lists.FindStringExact("Complications");
                Assert.Equal("[x]Preeclampsia", Shown(f));
                Assert.Equal("BJPN GET PICK LIST^2^101", Log.Last());
            }));
        }

        [Fact]
        public void ARefreshFollowsThePickListsAsTheServerChangesThem()
        {
            Host("", Done(f =>
            {
                // Events fired on this session reach the component, as the reloads after each fire
                // show.
                var shell = new CIA_CSS.CSS_Server().Session;
                // Renaming the first pick list and firing the PIP event makes the component reload
                // and show the new name.
                Change("pick list.name=First trimester");
                shell.FireEvent("PCC.101.PIP", "");
                Assert.Equal("First trimester", Ui.Find<ListBox>(f, "lbPickLists").Text);
                Assert.Equal("Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins", Shown(f));
                // With every pick list record removed and the event fired again, ticking an item
                // still sends SET PROB TO PIP.
                foreach (var list in RpcServer.Current.Data.Of("pick list"))
                    RpcServer.Current.Data.Remove(list);
                shell.FireEvent("PCC.101.PIP", "");
                List(f).Items.First(i => i.Text == "Anemia").CheckState = CheckState.Checked;
                Assert.Equal("[x]Anemia", Shown(List(f).Items.First(i => i.Text == "Anemia")));
                Assert.Equal("BJPN SET PROB TO PIP^5001^1^^", Log.Last());
            }));
        }

        [Fact]
        public void ShowAllListsEveryEntry()
        {
            // This change leaves only Anemia shown until Show all is checked, which also turns the
            // pick list box off.
            Host("pick list.entry=1", Done(f =>
            {
                Assert.Equal("Anemia", Shown(f));
                Ui.Find<CheckBox>(f, "cbShowAll").Checked = true;
                Assert.Equal("Anemia,[x]Edema,[x]Nausea,[x]Preeclampsia,Twins", Shown(f));
                Assert.False(Ui.Find<ListBox>(f, "lbPickLists").Enabled);
            }));
        }

        [Fact]
        public void SortingByFrequencyPutsTheMostUsedFirst()
        {
            Host("", Done(f =>
            {
                Ui.Find<CheckBox>(f, "cbFreqRank").Checked = true;
                // The order comes from the usage counts in the data, not from the names.
                Assert.Equal("[x]Nausea,Anemia,[x]Preeclampsia,[x]Edema,Twins", Shown(f));
            }));
        }

        [Fact]
        public void TheScrollBarSetsTheNumberOfColumns()
        {
            Host("", Done(f =>
            {
                // A scroll value of 7 gives three columns.
                Ui.Find<VScrollBar>(f, "vsbColumn").Value = 7;
                Assert.Equal("3", Ui.Find<TextBox>(f, "txtColumn").Text);
                // Integer division: the column width is the list width divided by the column
                // count.
                Assert.Equal(List(f).Width / 3, List(f).ViewSettingsList.ColumnWidth);
            }));
        }

        [Fact]
        public void HoveringAnItemShowsItsFullName()
        {
            Host("", Done(f =>
            {
                var label = Ui.Find<Label>(f, "lblSNOMEDFullDescription");
                var item = List(f).Controls[1];
                // Moves the real cursor over the list's second child, 30 pixels in and halfway
                // down.
                Cursor.Position = item.PointToScreen(new Point(30, item.Height / 2));
                // Pumps messages up to 40 times, 25 ms apart, so the hover label has about one
                // second to fill.
                for (int i = 0; i < 40 && label.Text == ""; i++) { Application.DoEvents(); Thread.Sleep(25); }
                Assert.Equal("Edema of pregnancy (disorder)", label.Text);
                // Moving to the form's corner must clear the label within the same one-second
                // budget.
                Cursor.Position = f.PointToScreen(new Point(5, 5));
                for (int i = 0; i < 40 && label.Text != ""; i++) { Application.DoEvents(); Thread.Sleep(25); }
                Assert.Equal("", label.Text);
            }));
        }

        /// <summary>
        /// Changes the data after loading, ticks or unticks the item, answers each window that opens
        /// with the presses ("," between windows), then checks the item and the last request.
        /// </summary>
        [Theory]
        // Ticking adds the problem unless it is on the lists already
        [InlineData("Anemia", "", "", "[x]Anemia", "BJPN SET PROB TO PIP^5001^1^^1")]
        [InlineData("Twins", "", "OK", "[x]Twins", "BJPN SET PROB TO PIP^5001^3^1^1")]
        [InlineData("Twins", "", "Cancel", "Twins", "BJPN CHECK FOR PROBLEM^101^^5001^3")]
        [InlineData("Twins", "problem.pip=A", "OK", "Twins", "BJPN CHECK FOR PROBLEM^101^^5001^3")]
        // Unticking deletes the problem or inactivates it
        [InlineData("Nausea", "", "Yes,Yes,Duplicate+OK", "Nausea", "BJPN PICK LIST PRB DELETE^5001^2^D^^1")]
        [InlineData("Nausea", "", "Yes,No,Entered in Error+OK", "Nausea", "BJPN PICK LIST PRB DELETE^5001^2^E^^")]
        [InlineData("Nausea", "", "No", "[x]Nausea", "BJPN GET PICK LIST^1^101")]
        [InlineData("Nausea", "", "Yes,Yes,Cancel", "[x]Nausea", "BJPN CAN DELETE^2^101")]
        [InlineData("Preeclampsia", "", "Yes,Yes", "Preeclampsia", "BJPN PICK LIST TOGGLE STATUS^4^101")]
        [InlineData("Edema", "", "Yes,OK", "[x]Edema", "BJPN CAN DELETE^5^101")]
        // Refused changes and a stub visit leave the item as the server has it
        [InlineData("Anemia", "visit.locked=1", "OK", "Anemia", "BJPN SET PROB TO PIP^5001^1^^1")]
        [InlineData("Nausea", "visit.locked=1", "Yes,Yes,Duplicate+OK,OK", "[x]Nausea", "BJPN PICK LIST PRB DELETE^5001^2^D^^1")]
        [InlineData("Anemia", "session.visit=5002", "", "[x]Anemia", "BJPN SET PROB TO PIP^5002^1^^1")]
        [InlineData("Anemia", "session.visit=5002;session.location=", "OK", "Anemia", "BJPN GET PICK LIST^1^101")]
        public void TickingOrUntickingAnItemChangesItsProblemAsTheServerAllows(string term, string changes, string presses, string shown, string lastCall)
        {
            // The row's changes are applied just before the state flips, so they affect the
            // request this tick sends but not the first load.
            Action<Form> tick = f =>
            {
                Change(changes);
                var item = List(f).Items.First(i => i.Text == term);
                item.CheckState = item.CheckState == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
            };
            var check = Done(f =>
            {
                Assert.Equal(shown, Shown(List(f).Items.First(i => i.Text == term)));
                Assert.Equal(lastCall, Log.Last());
            });
            // Each comma-separated group becomes one Press step for one window, so
            // "Yes,Yes,Duplicate+OK" gives three steps: Yes, Yes, then Duplicate and OK.
            var windows = presses.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Press);
            // With no presses no window opens, so tick and check are joined by delegate addition
            // into one step that runs tick and then check; otherwise it is tick, one step per
            // window, then check.
            Host("", presses == "" ? new[] { tick + check } : new[] { tick }.Concat(windows).Concat(new[] { check }).ToArray());
        }

        [Fact]
        public void TheDeleteReasonOtherNeedsItsText()
        {
            // Unticking Nausea opens two windows answered Yes, and then the reason window that the
            // next step works on.
            Host("", f => List(f).Items.First(i => i.Text == "Nausea").CheckState = CheckState.Unchecked, Press("Yes"), Press("Yes"), f =>
            {
                var ok = Ui.Find<Button>(f, "btnSave");
                Ui.Find<RadioButton>(f, "radOther").Checked = true;
                // OK stays disabled while Other is chosen without text.
                Assert.False(ok.Enabled);
                Ui.Find<TextBox>(f, "tbOther").Text = "wrong patient";
                // The count goes down from the reason's limit: "wrong patient" is 13 characters,
                // leaving 147 of 160.
                Assert.Equal("147 characters left", Ui.Find<Label>(f, "lblOtherLength").Text);
                ok.PerformClick();
            }, Done(f => Assert.Equal("BJPN PICK LIST PRB DELETE^5001^2^O^wrong patient^1", Log.Last())));
        }

        [Fact]
        public void PendingReturnsCancelWhenAListenerVetoes()
        {
            RpcServer.Start(DataFile);
            // No form is needed, since Pending is called directly through each event interface.
            using (var component = new PrenatalPickListComponent())
            {
                bool veto = false;
                // The handler reads veto at each call, so changing veto changes the answer without
                // subscribing again.
                component.ContextChanging += (s, e) => e.Cancel = veto;
                // Pending gives an empty string when no listener cancels and "Cancel" when one
                // does, through the patient and the encounter interface alike.
                Assert.Equal("", ((CSS_Patient.ICSS_PatientEvents)component).Pending(false));
                veto = true;
                Assert.Equal("Cancel", ((CSS_Patient.ICSS_PatientEvents)component).Pending(false));
                Assert.Equal("Cancel", ((CSS_Encounter.ICSS_EncounterEvents)component).Pending(false));
            }
        }

        [Fact]
        public void ACommittedPatientChangeMovesThePanelAndItsEventsToTheNewPatient()
        {
            Host("", Done(f =>
            {
                bool changed = false;
                Component(f).ContextChanged += (s, e) => changed = e.IsPatientChange;
                // The session's patient is changed in the data first, so Committed picks up
                // patient 102.
                Change("session.patient=102");
                ((CSS_Patient.ICSS_PatientEvents)Component(f)).Committed();
                Assert.True(changed);
                // The new patient has no ticked items.
                Assert.Equal("Anemia,Edema,Nausea,Preeclampsia,Twins", Shown(f));
                // Counting the log first lets the assertions below show that an event for the old
                // patient sends nothing and one for the new patient starts with CAN EDIT PIP for
                // 102.
                int calls = Log.Count;
                var shell = new CIA_CSS.CSS_Server().Session;
                shell.FireEvent("PCC.101.PIP", "");
                Assert.Equal(calls, Log.Count);
                shell.FireEvent("PCC.102.PIP", "");
                Assert.Equal("BJPN CAN EDIT PIP^102", Log[calls]);
            }));
        }
    }
}
