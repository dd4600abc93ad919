using System.Collections.Generic;
using System.Linq;
using BEHESigService;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;
using NORVOTRO.ViewModel;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The POV grid's cell menu (POVChildMenuViewModel) and the care plan dialog (CVGViewModel) on
    /// tests/data/pov.txt's knee pain (problem 2: the user's goal note 1 "Walk daily" and visit
    /// instruction 2 "Ice the knee", not signed), against the server stand-in; each write is undone
    /// through the POV dialog's Rollback (RPCChangeManager). The menu's commands that open a dialog
    /// hold a WPF window in the same method, which does not load under Mono: the private methods
    /// they write through with the dialog's answer are called (by reflection) as they call them.
    /// </summary>
    public class CVGTests : ProblemListTest
    {
        public CVGTests() : base("pov.txt") { }

        private POVViewModel _pov;
        private ProblemViewModel _knee;

        /// <summary>The POV dialog on every problem, and the menu of the knee's cell, the cell's instruction selected (POVView does this).</summary>
        private POVChildMenuViewModel Menu(string cellName, string cellText = null)
        {
            _pov = OpenPOV();
            _knee = _pov.ProblemViewModels[1];
            _knee.SelectedGoalNote = _knee.GoalNotes.FirstOrDefault(g => g.Texts.Value == cellText);
            _knee.SelectedVisitInstruction = _knee.VisitInstructions.FirstOrDefault(v => v.Texts.Value == cellText);
            return new POVChildMenuViewModel(_pov, _knee) { CellName = cellName };
        }

        /// <summary>The knee's instructions on the server: "type status signed: text".</summary>
        private static string[] Instructions()
        {
            return Data.Of("instruction").Where(i => i["problem"] == "2")
                       .Select(i => i["type"] + " " + i["status"] + " " + i["signed"] + ": " + string.Join("/", i.All("text"))).ToArray();
        }

        /// <summary>Add: the care plan dialog saves its four notes, queues them for signature, and the row shows them; declined, they leave the queue and the dialog stays.</summary>
        [Theory]
        [InlineData(InteractionResult.Yes, true)]
        [InlineData(InteractionResult.No, false)]
        public void TheCarePlanDialogSavesItsFourNotesQueuesThemForSignatureAndTheRowShowsThem(InteractionResult answer, bool closes)
        {
            var menu = Menu("OBNote");
            bool closed = false;
            var cvg = new CVGViewModel(_knee) { Problem = _knee.Problem, SelectedColumn = "OB", CloseCallback = p => closed = p != null };
            int written = _pov.ChangeManager.RescindableActions.Count;
            cvg.VI.Texts.Value = "Elevate the leg ";
            cvg.OB.Texts.Value = "Fundal height 30 cm";
            cvg.GN.Texts.Value = "Walk without pain";
            cvg.CP.Texts.Value = "Physiotherapy\r\nReview in 6 weeks";
            Answer = answer;
            cvg.SaveCommand.Execute(null);

            Assert.Equal(new[] { "G A : Walk daily", "V A : Ice the knee", "V A : Elevate the leg", "C A : Physiotherapy/Review in 6 weeks", "G A : Walk without pain", "O A : Fundal height 30 cm" }, Instructions());
            Assert.Equal("Review / Sign: Sign these items?\r\n\r\nCVG Visit Instruction: Elevate the leg\r\nCVG OB Note: Fundal height 30 cm\r\nCVG Goal Note: Walk without pain\r\nCVG Care Plan: Physiotherapy\r\nReview in 6 weeks", Shown.Last());
            var esig = (ESigService)Context.Session.FindServiceByProgID("BEHESigService.ESigService");
            Assert.Equal((closes, false), (closed, esig.Exist(838, cvg.OB.SignatureUID)));
            Ui.Call(menu, "Added", cvg, written);
            Assert.Equal(new[] { "Walk without pain", "Physiotherapy\r\nReview in 6 weeks", "Elevate the leg", "Fundal height 30 cm" },
                         new[] { _knee.ProviderInfo.InUnitGoalNotes[0].Texts, _knee.ProviderInfo.InUnitCarePlans[0].Texts, _knee.ProviderInfo.InUnitVisitInstructions[0].Texts, _knee.ProviderInfo.InUnitOBNotes[0].Texts }.Select(t => t.Value));

            Rollback(_pov);
            Assert.Equal(new[] { "G A : Walk daily", "V A : Ice the knee" }, Instructions());
            Assert.Equal("Walk daily", _knee.ProviderInfo.InUnitGoalNotes[0].Texts.Value);
        }

        /// <summary>Replace: an unsigned goal note is changed, a signed one (signed through the menu) replaced by a new one; the undo brings the old text back.</summary>
        [Theory]
        [InlineData(false, "G A : Walk twice daily")]
        [InlineData(true, "G R 1: Walk daily,G A : Walk twice daily")]
        public void AGoalNoteIsReplacedAndTheUndoBringsItBack(bool signed, string replaced)
        {
            var menu = Menu("Goal", "Walk daily");
            if (signed)
            {
                Assert.True(menu.ExecuteSignCommand.CanExecute(null));
                menu.ExecuteSignCommand.Execute(null);
                Assert.Equal("Review / Sign: Sign these items?\r\n\r\nCVG Goal Note: Walk daily", Shown.Last());
                _knee.SelectedGoalNote = _knee.GoalNotes[0];
            }
            Ui.Call(menu, "Replace", "Walk twice daily");
            Assert.Equal(replaced, string.Join(",", Instructions().Where(i => i.StartsWith("G"))));
            Assert.Equal("Walk twice daily", _knee.ProviderInfo.InUnitGoalNotes[0].Texts.Value);

            Rollback(_pov);
            Assert.Equal("G A " + (signed ? "1" : "") + ": Walk daily", Instructions()[0]);
            Assert.Equal(new[] { "G", "V" }, Instructions().Select(i => i.Substring(0, 1)));
        }

        /// <summary>Replace on a signed visit instruction: the server refuses it and the cell keeps its text.</summary>
        [Fact]
        public void ASignedVisitInstructionIsNotReplaced()
        {
            var menu = Menu("Visit", "Ice the knee");
            menu.ExecuteSignCommand.Execute(null);
            _knee.SelectedVisitInstruction = _knee.VisitInstructions[0];
            Ui.Call(menu, "Replace", "Ice twice daily");
            Assert.Equal(("V A 1: Ice the knee", "Ice the knee"), (Instructions()[1], _knee.ProviderInfo.InUnitVisitInstructions[0].Texts.Value));
        }

        /// <summary>Inactivate and delete (by the author when not signed, else marked in error for a reason), and their undo; the goal note may be another author's (the user then has none), or have two lines.</summary>
        [Theory]
        [InlineData("Goal", "Walk daily", "Inactivate", "G I : Walk daily", "G A : Walk daily")]
        [InlineData("Goal", "Walk daily", "Inactivate", "G I : Walk daily", "G A : Walk daily", "2")]
        [InlineData("Goal", "Walk daily\r\nto the park", "Inactivate", "G I : Walk daily/to the park", "G A : Walk daily to the park")]
        [InlineData("Goal", "Walk daily", "Delete", "", "G A : Walk daily")]
        [InlineData("Goal", "Walk daily", "MarkInError", "G E : Walk daily", "G A : Walk daily")]
        [InlineData("Visit", "Ice the knee", "MarkInError", "V E : Ice the knee", "V E : Ice the knee,V A : Ice the knee")]
        public void AnInstructionIsInactivatedOrDeletedAndTheUndoRestoresIt(string cell, string text, string action, string after, string undone, string goalAuthor = "1")
        {
            Data.Find("instruction", "ien", "1")["author"] = goalAuthor;
            if (text.Contains("\r\n")) Data.Find("instruction", "ien", "1").Add("text", "to the park");
            var menu = Menu(cell, text);
            if (action == "Inactivate") Ui.Call(menu, "Inactivate", "Resolved");
            else Ui.Call(menu, "Delete", action == "MarkInError", "E", "");
            Assert.Equal(after, string.Join(",", Instructions().Where(i => i[0] == cell[0])));
            if (action == "Inactivate") Assert.Equal("Resolved", Data.Find("instruction", "ien", "1")["comment"]);
            else Assert.Empty(cell == "Goal" ? _knee.ProviderInfo.InUnitGoalNotes : (System.Collections.IList)_knee.ProviderInfo.InUnitVisitInstructions);

            Rollback(_pov);
            Assert.Equal(undone, string.Join(",", Instructions().Where(i => i[0] == cell[0])));
        }

        /// <summary>Save when the store refuses a goal note or care plan (signed meanwhile): the error is told, nothing is queued for signature and the dialog stays.</summary>
        [Theory]
        [InlineData("G", 836)]
        [InlineData("C", 837)]
        public void ANoteTheStoreRefusesIsToldNotQueuedAndTheDialogStays(string type, int signatureType)
        {
            var stored = Data.Add("instruction");
            foreach (var kv in new[] { "ien=3", "type=" + type, "patient=101", "problem=2", "event=3261210", "author=1", "status=A", "text=Rest" })
                stored[kv.Split('=')[0]] = kv.Split('=')[1];
            Menu("Goal");
            bool closed = false;
            var cvg = new CVGViewModel(_knee) { Problem = _knee.Problem, CloseCallback = p => closed = true };
            var note = _knee.GoalNotes.Concat(_knee.CarePlans).Single(p => p.IEN == 3).Clone();
            if (type == "G") cvg.GN = note; else cvg.CP = note;
            note.Texts.Value = "Rest and elevate";
            stored["signed"] = "1";
            cvg.SaveCommand.Execute(null);

            var esig = (ESigService)Context.Session.FindServiceByProgID("BEHESigService.ESigService");
            Assert.Equal(("AddCarePlan error: A signed instruction cannot be changed Code: -1", false, false), (Shown.Last(), esig.Exist(signatureType, note.SignatureUID), closed));
        }

        /// <summary>Treatment/Regimen on the knee, which has no education: the treatments ticked are written, the problem read again and the details rebuilt.</summary>
        [Fact]
        public void TheCarePlanDialogAddsATreatmentToAProblemWithNoEducation()
        {
            Menu("Treatment");
            var cvg = new CVGViewModel(_knee) { Problem = _knee.Problem };
            var ticked = new TreatmentSelectViewModel { Problem = cvg.Problem }.Treatments.Where(t => t.SNOMEDDesc == "Inhaled steroid").Take(1).ToList();
            foreach (var t in ticked) { t.IsSelected = true; t.ProblemIEN = 2; t.VisitIEN = 5001; }
            Ui.Call(cvg, "ProcessTreatments", ticked);
            cvg.Problem = _pov.MVM.LoadProblem(cvg.Problem);
            Assert.Equal(("Physical therapy\r\nInhaled steroid", ""), (cvg.TreatmentDetail.Value, cvg.EducationDetail.Value));
        }

        /// <summary>The provider text dialog keeps the text as typed (the view updates it on each keystroke) and saves it trimmed; blanks alone leave Save disabled.</summary>
        [Fact]
        public void TheProviderTextDialogSavesTheTextTypedTrimmed()
        {
            string saved = null;
            var vm = new AddProviderTextViewModel { ProviderText = "  ", CloseCallback = t => saved = t };
            Assert.False(vm.SaveCommand.CanExecute(null));
            vm.ProviderText = "Left ";
            Assert.Equal("Left ", vm.ProviderText);
            vm.SaveCommand.Execute(null);
            Assert.Equal("Left", saved);
        }

        /// <summary>The problem's provider text is added, replaced or deleted, and the undo writes the old one back.</summary>
        [Theory]
        [InlineData("Add", "Left knee pain")]
        [InlineData("Replace", "Left knee pain")]
        [InlineData("Delete", "")]
        public void TheProviderTextIsSetAndTheUndoWritesTheOldOneBack(string action, string text)
        {
            var menu = Menu("ProviderText");
            if (action == "Add") _knee.ProviderText = "";
            if (action == "Delete") menu.DeleteProviderTextCommand.Execute(null);
            else Ui.Call(menu, "SetProviderText", text, action == "Add" ? RPCAction.Add : RPCAction.Replace);
            Assert.Equal((text, text), (Data.Find("problem", "ien", "2")["text"], _knee.POVProviderText));

            Rollback(_pov);
            Assert.Equal(action == "Add" ? "" : "Sore knee", Data.Find("problem", "ien", "2")["text"]);
        }
    }
}
