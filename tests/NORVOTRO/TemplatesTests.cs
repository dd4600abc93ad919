/*
 * Drives the note template engine end to end: template lookup and text retrieval through
 * TemplateRepo, field definitions loaded and cached by TemplateField, dialog entries built on a
 * panel from text holding field markers, and resolution of the entered values back into note text.
 * The field ID counter and the entry cache both live in the static TemplateField.UDlgEntries. The
 * constructor clears it so each test builds its entries afresh. Tests build markers with Fld, read
 * the created controls out of FControls in marker order, set their values, and then resolve the
 * same text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using MSC.VC.Controls;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Templates;
using NORVOTRO.Util;
using Stubs.Server;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The note template engine against the server stand-in on tests/data/templates.txt (patient 101
    /// at visit 5001, user 1). TemplateView (a WPF window) is left out: a dialog entry is built on a
    /// Windows Forms panel as the view builds it, and its text resolved as the view's GetText does.
    /// </summary>
    public class TemplatesTests : ProblemListTest
    {
        /// <summary>
        /// Passing the file name to the base points the server at the templates data for every test
        /// in this class.
        /// </summary>
        public TemplatesTests() : base("templates.txt")
        {
            // UDlgEntries is static; clearing it drops entries cached by earlier tests, so
            // GetDialogEntry builds new ones here.
            TemplateField.UDlgEntries.Clear();
        }

        /// <summary>A field marker with the next field ID, as TemplateView.AssignFieldIDs writes it.</summary>
        private static string Fld(string name)
        {
            // Each call takes a new ID, so the order of Fld calls decides which field gets which
            // ID, and two markers for one name still differ.
            return "{FLD:" + TemplateField.UDlgEntries.GetNewFieldID() + name + "}";
        }

        [Fact]
        public void TheTemplateIdIsLookedUpAmongTheChildrenOfTheUsersRoots()
        {
            // Template 30, group 10 and its child 100 are found, while 40 and 11 give an empty
            // string rather than null.
            Assert.Equal("30^T^A^My exam^^^^0", TemplateRepo.TemplateIDInfo("30"));
            Assert.Equal("10^G^A^Asthma visit^^1^^3^1", TemplateRepo.TemplateIDInfo("10"));
            Assert.Equal("100^T^A^Asthma follow-up^^^^0", TemplateRepo.TemplateIDInfo("100"));
            Assert.Equal("", TemplateRepo.TemplateIDInfo("40"));
            Assert.Equal("", TemplateRepo.TemplateIDInfo("11"));
        }

        [Fact]
        public void TheTemplateTextIsSentWithThePatientAndVisitToHaveItsObjectsFilledIn()
        {
            TemplateRepo.GetTemplateText(new[] { "Asthma review for |PATIENT NAME| on |VISIT DATE|.^@=00101;0;10;;0^@@^", "<@>^@=0010;0;11;10;1^@@^" });
            // The boilerplate lines are sent comma-joined inside parentheses after the patient and
            // visit pieces; the request is read from the log with the RPC name cut off.
            Assert.Equal("101^11;3261214.093;A;5001^(Asthma review for |PATIENT NAME| on |VISIT DATE|.^@=00101;0;10;;0^@@^,<@>^@=0010;0;11;10;1^@@^)",
                         Log.Last().Substring("TIU TEMPLATE GETTEXT^".Length));
        }

        /// <summary>
        /// Each row gives a field's type, edit default, items joined with "|" and required flag as
        /// the data defines them; a combo item may hold a field marker, as RELIEVER's do.
        /// </summary>
        [Theory]
        [InlineData("COMPLAINT", TemplateFieldType.DftEditBox, "cough", "", false)]
        [InlineData("RELIEVER", TemplateFieldType.DftComboBox, "", "none|{FLD:PUFFS} puffs daily|{FLD:PUFFS} puffs at night", false)]
        [InlineData("SIDE", TemplateFieldType.DftButton, "", "left|right|both", false)]
        [InlineData("SYMPTOMS", TemplateFieldType.DftCheckBoxes, "", "wheeze|night waking|chest tightness", true)]
        [InlineData("TREND", TemplateFieldType.DftRadioButtons, "", "better|worse", false)]
        [InlineData("ONSET", TemplateFieldType.DftDate, "3261100", "", false)]
        [InlineData("PUFFS", TemplateFieldType.DftNumber, "2", "", false)]
        [InlineData("GUIDE", TemplateFieldType.DftHyperlink, "Asthma guide", "", false)]
        [InlineData("ADVICE", TemplateFieldType.DftText, "", "Review inhaler technique.", false)]
        [InlineData("PLAN", TemplateFieldType.DftWP, "", "Continue inhaled steroid.", false)]
        public void AFieldsDefinitionLoads(string name, TemplateFieldType type, string editDefault, string items, bool required)
        {
            var field = TemplateField.GetTemplateField(name, false);
            Assert.Equal((type, editDefault, items, required), (field.FldType, field.EditDefault, string.Join("|", field.Items), field.Required));
            // A second lookup returns the same instance, so definitions are cached after the first
            // load and a change to a loaded field is seen by later lookups.
            Assert.Same(field, TemplateField.GetTemplateField(name, false));
        }

        [Fact]
        public void AnUnknownFieldLoadsNothing()
        {
            // An unknown name gives null, not an empty field, so callers must check for null.
            Assert.Null(TemplateField.GetTemplateField("NO SUCH FIELD", false));
            Assert.Equal("http://localhost/asthma", TemplateField.GetTemplateField("GUIDE", false).URL);
        }

        /// <summary>A form holding the main panel the dialog entries are built on, as TemplateView's.</summary>
        private static Panel MainPanel()
        {
            // Showing the form creates the controls' handles before an entry is built on the
            // panel; each test closes the form in finally.
            var form = new Form { Width = 900, Height = 600 };
            var main = new Panel { Parent = form, Dock = DockStyle.Fill };
            form.Show();
            return main;
        }

        /// <summary>
        /// Four template lines with field names between bars; the third is well over 80 characters,
        /// so resolving it has to wrap.
        /// </summary>
        private static readonly string[] Source =
        {
            "|RELIEVER| of reliever; complaint |COMPLAINT| on the |SIDE| side, worse when cold.",
            "Symptoms |SYMPTOMS| trend |TREND|",
            "Onset |ONSET|, next review |NEXT|, |PUFFS| puffs a day. The patient tells that |X| minutes of exercise bring the symptoms on, and that rest eases them.",
            "See |GUIDE|. |ADVICE| |O2|Plan: |PLAN|Seen."
        };

        /// <summary>The source lines with each |NAME| a field marker.</summary>
        private static List<string> TemplateLines()
        {
            // Splitting on "|" puts field names at odd indexes, text before the first bar being
            // index 0, so "a |B| c" splits into "a ", "B", " c" and rejoins with B replaced by its
            // marker.
            return Source.Select(l => string.Join("", l.Split('|').Select((part, i) => i % 2 == 1 ? Fld(part) : part))).ToList();
        }

        [Fact]
        public void ADialogEntryCreatesItsFieldsControlsAndLaysThemOutWithinTheWidth()
        {
            var main = MainPanel();
            try
            {
                // Text between markers becomes FControls entries whose Control is null, which is
                // why the assertions filter on Control.
                var entry = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", TemplateLines().ToStr());
                // Controls follow marker order: SYMPTOMS and TREND together give five check boxes,
                // PUFFS gets a Panel, X a TextBox, and O2 creates no control.
                Assert.Equal(new[] { "TvcComboBox", "TextBox", "TemplateFieldButton", "TvcCheckBox", "TvcCheckBox", "TvcCheckBox", "TvcCheckBox", "TvcCheckBox",
                                     "TvcDateCombo", "TvcDateBox", "Panel", "TextBox", "WebLabel", "FieldLabel", "RichTextBox" },
                             entry.FControls.Where(c => c.Control != null).Select(c => c.Control.GetType().Name));
                // FControls[1] is the combo because index 0 is the empty text before the first
                // marker; embedded markers are stripped from the item captions.
                Assert.Equal(new[] { "none", " puffs daily", " puffs at night" }, ((ComboBox)entry.FControls[1].Control).Items.Cast<string>());
                // Text that starts a source line carries a pilcrow, and the required SYMPTOMS
                // field adds an asterisk to the text before it.
                Assert.Contains(entry.FControls, c => c.Text == "¶Symptoms *");

                // The available width scales with the panel's font size.
                int width = (int)(main.Font.Size * 80);
                var panel = entry.GetPanel(width, main);
                Assert.InRange(panel.Width, 1, width);
                var labels = panel.Controls.Cast<Control>().Where(c => c.GetType() == typeof(Label)).Select(c => c.Text);
                // The even parts are the literal text; their words must reappear in order across
                // the plain Label controls, with asterisks dropped, so the layout loses or splits
                // no word.
                var words = Source.SelectMany(l => l.Split('|').Where((part, i) => i % 2 == 0)).SelectMany(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                Assert.Equal(words, labels.SelectMany(s => s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w != "*"));
            }
            finally { main.FindForm().Close(); }
        }

        [Fact]
        public void ADialogEntryUnderACheckedRowIsBuiltOnceAndCutsAWordWiderThanTheRow()
        {
            var main = MainPanel();
            try
            {
                // A 200-character word cannot fit the row width, so the layout has to cut it.
                var word = new string('x', 200);
                var text = "Complaint " + Fld("COMPLAINT") + " " + word;
                var entry = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", text);
                // The same ID and text give back the cached entry instead of building another.
                Assert.Same(entry, TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", text));

                int width = (int)(main.Font.Size * 80);
                var panel = entry.GetPanel(width, new TvcCheckBox { Checked = true });
                Assert.InRange(panel.Width, 1, width);
                var labels = panel.Controls.Cast<Control>().Where(c => c.GetType() == typeof(Label)).Select(c => c.Text).ToList();
                // The two spaces are the one after "Complaint" and the one before the word, with
                // the edit control between them; the cut pieces join back to the whole word.
                Assert.Equal("Complaint  " + word, string.Concat(labels));
                // A later call with another owner returns the same panel and adds no labels, so
                // the panel is built only once.
                Assert.Same(panel, entry.GetPanel(width, main));
                Assert.Equal(labels.Count, panel.Controls.Cast<Control>().Count(c => c.GetType() == typeof(Label)));
            }
            finally { main.FindForm().Close(); }
        }

        [Fact]
        public void AButtonShowsItsDefaultItemAndOneWithoutItemsKeepsTheTextAfterIt()
        {
            var main = MainPanel();
            try
            {
                // DOSE shows its default item as its text; WHEN has no items, so its text stays
                // empty while the "." after it remains.
                var entry = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", "Dose " + Fld("DOSE") + " when " + Fld("WHEN") + ".");
                Assert.Equal(new[] { "Dose ", "as needed", " when ", "", "." }, entry.FControls.Select(c => c.Control == null ? c.Text : c.Control.Text));
                // Building the itemless button shows no message.
                Assert.Empty(Shown);
            }
            finally { main.FindForm().Close(); }
        }

        [Fact]
        public void TheFilledInFieldsResolveToTheNoteText()
        {
            var main = MainPanel();
            try
            {
                var text = TemplateLines().ToStr();
                var entry = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", text);
                // The indexes below follow the layout test's order: 0 RELIEVER, 1 COMPLAINT, 2
                // SIDE, 3 to 5 SYMPTOMS, 6 and 7 TREND, 8 ONSET, 9 NEXT, 10 PUFFS, 11 X, 14 PLAN.
                var controls = entry.FControls.Select(c => c.Control).Where(c => c != null).ToList();
                // checking the row enables its fields
                foreach (var c in controls) c.Enabled = true;
                ((ComboBox)controls[0]).SelectedIndex = 1;
                // The two clicks that follow leave SIDE showing "both", as the note shows.
                controls[1].Text = "wheeze at night";
                ((Button)controls[2]).PerformClick();
                ((Button)controls[2]).PerformClick();
                ((CheckBox)controls[3]).Checked = ((CheckBox)controls[5]).Checked = true;
                // TREND's first box is already checked; checking the second one next leaves only
                // "worse" in the note.
                Assert.True(((CheckBox)controls[6]).Checked);
                ((CheckBox)controls[7]).Checked = true;
                ((TvcDateCombo)controls[8]).FMDate = 3261000;
                // The number field is a panel holding a NumericUpDown, so the value is set on that
                // child.
                controls[10].Controls.OfType<NumericUpDown>().Single().Value = 4;
                controls[11].Text = "10";
                ((RichTextBox)controls[14]).Lines = new[] { "Continue inhaled steroid.", "Review in 3 months." };

                // the chosen item keeps its embedded field; lines over 80 characters are wrapped
                Assert.Equal("{FLD:PUFFS} puffs daily of reliever; complaint wheeze at night on the both\r\n" +
                             "side, worse when cold.\r\n" +
                             "Symptoms wheeze, chest tightness trend worse\r\n" +
                             "Onset Oct 2026, next review Dec 21, 2026, 4 puffs a day. The patient tells that\r\n" +
                             "10 minutes of exercise bring the symptoms on, and that rest eases them.\r\n" +
                             "See Asthma guide. Review inhaler technique. Plan: Continue inhaled steroid.\r\n" +
                             "Review in 3 months.Seen.\r\n\r\n",
                             TemplateField.ResolveTemplateFields(text, false, false, true));
            }
            finally { main.FindForm().Close(); }
        }

        [Fact]
        public void ALongLineWhoseValueHoldsAnUnclosedFieldMarkerIsWrapped()
        {
            var main = MainPanel();
            try
            {
                var text = "Complaint " + Fld("COMPLAINT") + ", worse when cold and at night, better with rest and the reliever.";
                var edit = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", text).FControls.Single(c => c.Control != null).Control;
                edit.Text = "cough {FLD:";
                string note = null;
                // Resolving on a background thread with a five-second Join makes a hang fail the
                // assertion instead of blocking the run, and the process can still end if the
                // thread does not.
                var worker = new Thread(() => note = TemplateField.ResolveTemplateFields(text, false)) { IsBackground = true };
                worker.Start();
                Assert.True(worker.Join(5000));
                // The unclosed marker comes out as literal text; the line up to "the" is 77
                // characters and adding " reliever." would make 87, so it wraps there.
                Assert.Equal("Complaint cough {FLD:, worse when cold and at night, better with rest and the\r\nreliever.\r\n", note);
            }
            finally { main.FindForm().Close(); }
        }
    
        /// <summary>
        /// The care plan dialog's template menu on the example's data, as TemplateSelectionCommand runs
        /// it: the menu item's parameter is a "template id^name" line and the note group, the id finds
        /// the template, and the callback adds its text, fields filled in, to the note of the group.
        /// </summary>
        [Fact]
        public void ATemplateFromTheCarePlanMenuAddsItsTextWithTheFieldValuesToTheNote()
        {
            // Switches the server to the example data for the rest of this test.
            RpcServer.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "example.txt"));
            // GetTemplates gives one "id^name" line for the CARE group; appending "^CP" makes the
            // menu parameter, with the note group as its third piece.
            var parameter = ProblemRepos.GetTemplates("CARE").Single() + "^CP";
            Assert.Equal(("Asthma care plan", "CP"), (parameter.Piece("^", 2), parameter.Piece("^", 3)));
            var template = TemplateRepo.TemplateIDInfo(parameter.Piece("^", 1));
            // The id from the first piece finds the template, whose first four pieces give its id,
            // type, status and name.
            Assert.Equal("20^T^A^Asthma care plan", template.Piece("^", 1, 4));

            // the dialog's row: the template's text with its objects filled in and its fields given IDs
            var text = Regex.Replace(TemplateRepo.GetTemplateText(TemplateRepo.GetTemplateBoilerplate("20")).ToStr(), "{FLD:",
                                     m => m.Value + TemplateField.UDlgEntries.GetNewFieldID());
            var main = MainPanel();
            try
            {
                // In this template's marker order the number panel comes first, then the combo.
                var controls = TemplateField.UDlgEntries.GetDialogEntry(main, "DLG1", text).FControls.Select(c => c.Control).Where(c => c != null).ToList();
                foreach (var c in controls) c.Enabled = true;
                controls[0].Controls.OfType<NumericUpDown>().Single().Value = 4;
                ((ComboBox)controls[1]).SelectedIndex = 2;
                var note = new PlanningInstruction();
                // Trimming drops the line break that resolution ends its text with before the text
                // is added as a row.
                note.Texts.AddRow(TemplateField.ResolveTemplateFields(text, false, false, true).Trim());
                Assert.Equal("Asthma care plan for DOE,JANE:\r\nReliever 4 puffs when needed; review in 6 weeks.", note.Texts.Value);
            }
            finally { main.FindForm().Close(); }
        }
    }
}
