/*
 * Exercises the problem entry dialog through its view model the way a user would. Dialog builds a
 * ProblemViewModel whose CloseCallback stores the problem in _closed, so a non-null _closed means
 * the dialog closed with a problem. LookUp runs the SNOMED CT lookup through a queue of per-form
 * steps. Assertions check the exact RPC strings in the server log, the rows left in the data file,
 * and the questions put through the base class. Answer decides the user's reply to those
 * questions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using MSC.VC.Common;
using MSC.VC.Common.Service.Message;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>
    /// The problem entry dialog's jobs through ProblemViewModel (ProblemView's view model), the
    /// injury cause search's and the problem delete dialog's view models, on tests/data/problems.txt,
    /// the SNOMED CT search (SNOMEDCTSearch's DSNOMEDCTLookup) driven as a user does. The commands that open a
    /// WPF dialog (injury cause, delete) hold it in the same method, which does not load under Mono:
    /// the private methods they write through with the dialog's answer are called by reflection.
    /// </summary>
    public class ProblemViewTests : ProblemListTest
    {
        /// <summary>
        /// Stays null until the close callback runs, and is set to null again when the callback is
        /// passed null.
        /// </summary>
        private ProblemRecord _closed;

        private ProblemViewModel Dialog(ProblemRecord problem)
        {
            return new ProblemViewModel { Problem = problem, CloseCallback = p => _closed = p };
        }

        /// <summary>Enter in the hint box: the SNOMED CT search opens on the hint; the first term is chosen (its side too, if asked).</summary>
        private static void LookUp(ProblemViewModel vm, string hint, string side = null)
        {
            // The first step runs the command from the host form and closes the host. The second
            // moves to the first row of the results grid and presses Select.
            var steps = new List<Action<Form>>
            {
                host =>
                {
                    // Closing the host after the command returns ends the outer dialog once the
                    // lookup has been answered.
                    vm.GetSNOMEDCommand.Execute(hint);
                    host.Close();
                },
                lookup =>
                {
                    // Down moves onto the first result so that Select picks it.
                    Ui.Call(Ui.Find<UltraGrid>(lookup, "ugdSNOMEDResults"), "OnKeyDown", new KeyEventArgs(Keys.Down));
                    Ui.Press(lookup, "Select");
                }
            };
            // A third step is added only when a side is asked. Its radio button is named rad plus
            // the side, as in radRight.
            if (side != null)
                steps.Add(laterality =>
                {
                    Ui.Find<RadioButton>(laterality, "rad" + side).Checked = true;
                    Ui.Press(laterality, "Select");
                });
            Ui.ShowDialog(new Form(), steps.ToArray());
        }

        [Fact]
        public void ANewProblemIsAddedWithItsTermQualifiersStatusAndComments()
        {
            var vm = Dialog(new ProblemRecord { Visit = new Visit { IEN = 5001 } });
            // A new record is not in edit mode, and Save stays disabled until a term is looked up.
            Assert.False(vm.InEditMode);
            Assert.False(vm.SaveCommand.CanExecute(null));
            LookUp(vm, "common cold");
            Assert.Equal(("54150009", "90271018", "Common cold", ""), (vm.Problem.SNOMEDConceptID, vm.Problem.SNOMEDDescID, vm.Problem.SNOMEDDesc, vm.Problem.Laterality));
            vm.ProviderText = "Cold";
            vm.ClinicalCourses.Single(q => q.Term == "Acute").IsSelected = true;
            vm.SelectedSeverity = vm.Severities[0];
            Assert.Equal(ProblemStatus.Active, vm.Statuses.Single(s => s.IsChecked).ProblemStatus);
            vm.NewComment = "Since Monday ";
            vm.AddCommentCommand.Execute(null);
            // A comment typed on a problem not yet saved is kept, not sent.
            Assert.DoesNotContain(Log, c => c.StartsWith("BGOPRBN SET"));

            vm.SaveCommand.Execute(null);
            // Today's date in the form the qualifiers are sent with.
            string today = DateFunctions.DateToFMDateStr(DateTime.Today);
            // One BGOPROB SET call carries the problem and both qualifiers, each entered by user 1
            // today.
            Assert.Equal("101^0^5001^(P^0^^Cold^54150009^90271018^^^A^0^^^^5001,Q^C^Acute^424124008^1^" + today + "^0,Q^S^Mild^255604002^1^" + today + "^0)^^1",
                         LastCall("BGOPROB SET"));
            Assert.Same(vm.Problem, _closed);
            var saved = ProblemRepos.GetProblemRecord(vm.Problem.IEN);
            // The trailing space of the typed comment is gone on save, and the view model's
            // comment gets the saved CommentIEN.
            Assert.Equal(("Common cold", "J06.9", "Acute,Mild", "Since Monday"), (saved.SNOMEDDesc, saved.ICD, string.Join(",", saved.Qualifiers.Select(q => q.Term)), saved.Comments.Single().Narrative));
            Assert.Equal(saved.Comments.Single().CommentIEN, vm.Comments.Single().CommentIEN);
        }

        /// <summary>A problem given a side is saved only when the user goes on after seeing the patient's problems of the concept with another side.</summary>
        [Theory]
        [InlineData(InteractionResult.Yes, true)]
        [InlineData(InteractionResult.No, false)]
        public void AnEditedProblemIsSavedAfterTheLateralityCheck(InteractionResult answer, bool saved)
        {
            var vm = Dialog(ProblemRepos.GetProblemRecord(2));
            Assert.True(vm.InEditMode);
            // No status is checked, because problem 2's stored status C matches none of the
            // dialog's choices.
            Assert.Empty(vm.Statuses.Where(s => s.IsChecked));
            LookUp(vm, "knee", "Right");
            Assert.Equal("Right", vm.Problem.Laterality);
            vm.FindingSites.Single().IsSelected = true;
            vm.Statuses.Single(s => s.ProblemStatus == ProblemStatus.Inactive).IsChecked = true;
            // The reply to the Other laterality question decides the save. Yes writes status I,
            // side Right and the Knee finding site, and closes the dialog. No leaves the row with
            // status C, no side and no qualifiers, and the dialog stays open.
            Answer = answer;
            vm.SaveCommand.Execute(null);

            Assert.Equal("Other laterality: The patient already has:\r\nSelect/Edit: Knee pain, left\r\n\r\nSave Knee pain anyway?", Shown.Last());
            Assert.Equal(saved, _closed != null);
            var problem = Data.Find("problem", "ien", "2");
            Assert.Equal(saved ? "I|Right|F|Knee" : "C||", problem["status"] + "|" + problem["laterality"] + "|" + string.Join(",", problem.All("qualifier").Select(q => q.Split('|')[0] + "|" + q.Split('|')[1])));
        }

        /// <summary>A new problem of a concept the patient has is added only when the user goes on after seeing the problems it may duplicate.</summary>
        [Theory]
        [InlineData(InteractionResult.Yes, true)]
        [InlineData(InteractionResult.No, false)]
        public void ANewProblemIsAddedAfterTheDuplicateCheck(InteractionResult answer, bool added)
        {
            // The patient already has two rows of this knee pain concept, so Save first asks about
            // duplicates, and only Yes adds a third.
            var vm = Dialog(new ProblemRecord { Visit = new Visit { IEN = 5001 }, SNOMEDConceptID = "30989003", SNOMEDDescID = "51197012", SNOMEDDesc = "Knee pain" });
            Answer = answer;
            vm.SaveCommand.Execute(null);
            Assert.Equal("Possible duplicate: The patient already has:\r\nSelect/Edit: Knee pain\r\n\r\nSave Knee pain anyway?", Shown.Last());
            Assert.Equal(added, _closed != null);
            Assert.Equal(added ? 3 : 2, Data.Of("problem").Count(p => p["conceptid"] == "30989003"));
        }

        [Fact]
        public void AProblemsCommentsAreShownAddedAndDeleted()
        {
            var vm = Dialog(ProblemRepos.GetProblemRecord(1));
            Assert.Equal(new[] { "Uses inhaler daily" }, vm.Comments.Select(c => c.Narrative));
            // AddComment is disabled until text is typed. For a saved problem it sends BGOPRBN SET
            // at once and clears the box.
            Assert.False(vm.AddCommentCommand.CanExecute(null));
            vm.NewComment = "Spacer given";
            vm.AddCommentCommand.Execute(null);
            Assert.Equal(("N^1^4585^0^Spacer given", ""), (LastCall("BGOPRBN SET"), vm.NewComment));
            Assert.Equal(new[] { "Uses inhaler daily", "Spacer given" }, Data.Of("comment").Select(c => c["text"]));

            // Delete needs a selection. Deleting every comment empties both the view model's list
            // and the data file.
            Assert.False(vm.DeleteCommentsCommand.CanExecute(null));
            vm.SelectedComments = vm.Comments.ToList();
            vm.DeleteCommentsCommand.Execute(null);
            Assert.Empty(vm.Comments);
            Assert.Empty(Data.Of("comment"));
        }

        [Fact]
        public void TheInjuryCauseSearchFindsTheCausesForThePatientAndTheChosenOneIsTheInjurys()
        {
            var search = new InjuryCauseDialogViewModel { SearchTerm = " " };
            // A term of only spaces leaves Search disabled.
            Assert.False(search.SearchCommand.CanExecute(null));
            search.SearchTerm = "fall same";
            search.SearchCommand.Execute(null);
            var sent = LastCall("BGOICDLK ICDLKUP").Split('^');
            // Only the first seven characters of the date piece are compared, so anything after
            // the date is ignored.
            Assert.Equal(("fall same", "0", DateFunctions.DateToFMDateStr(DateTime.Today), "F", "1", "0"), (sent[0], sent[1], sent[2].Substring(0, 7), sent[3], sent[4], sent[5]));
            Assert.Equal(new[] { "1 Fall on same level from slipping W01.0XXA" }, search.Causes.Select(c => c.IEN + " " + c.SNOMEDDesc + " " + c.MappedICD));

            ItemRecord chosen = null;
            search.CloseCallback = c => chosen = c;
            // Save needs a selected cause, which it passes to the close callback.
            Assert.False(search.SaveCommand.CanExecute(null));
            search.SelectedCause = search.Causes[0];
            search.SaveCommand.Execute(null);
            var vm = Dialog(ProblemRepos.GetProblemRecord(2));
            // SetInjuryCause copies the cause's description and ICD onto the problem's injury and
            // ties it to visit 5001.
            Ui.Call(vm, "SetInjuryCause", chosen);
            Assert.Equal(("Fall on same level from slipping", "W01.0XXA", 5001), (vm.Problem.Injury.Cause, vm.Problem.Injury.Code, vm.Problem.Injury.VisitIEN));
        }

        [Fact]
        public void AProblemIsDeletedForTheReasonGivenAndTheDialogCloses()
        {
            var vm = Dialog(ProblemRepos.GetProblemRecord(3));
            // _closed is set first so the test can see the delete clear it.
            _closed = vm.Problem;
            var delete = new ProblemDeleteViewModel { Problem = vm.Problem };
            ProblemRecord confirmed = null;
            delete.CloseCallback = p => confirmed = p;
            // Save needs a reason, and Other needs its text. Checking Entered in error unchecks
            // Other, yet the typed reason is kept and sent.
            Assert.False(delete.SaveCommand.CanExecute(null));
            delete.OtherIsChecked = true;
            Assert.False(delete.SaveCommand.CanExecute(null));
            delete.OtherReason = "Merged";
            Assert.True(delete.SaveCommand.CanExecute(null));
            delete.EnteredInErrorIsChecked = true;
            Assert.False(delete.OtherIsChecked);
            delete.SaveCommand.Execute(null);
            Assert.Same(vm.Problem, confirmed);

            // The call carries E for entered in error along with the reason text. It removes the
            // row, passes null to the close callback and marks the view model as closing.
            Ui.Call(vm, "DeleteProblem", delete.DeleteType, delete.OtherReason);
            Assert.Equal("3^^E^Merged^3", LastCall("BGOPROB DEL"));
            Assert.Null(Data.Find("problem", "ien", "3"));
            Assert.Equal((null, true), (_closed, vm.IsClosing));
        }

        /// <summary>The grids' menus act on the grid last used: the knee's goal note is signed from the goal notes' menu, not from the care plans'.</summary>
        [Fact]
        public void TheGridsMenusActOnTheGridLastUsed()
        {
            var vm = Dialog(ProblemRepos.GetProblemRecord(2));
            // Fills the grids, including GoalNotes, which holds one note for problem 2.
            vm.RePopulateCVGs();
            vm.SelectedGoalNote = vm.GoalNotes.Single();
            // A selected goal note alone does not enable signing. SelectedGridColumn must name the
            // goal notes grid, GN, and switching it to CP disables signing again.
            Assert.False(vm.SignInstructionCommand.CanExecute(null));
            vm.SelectedGridColumn = "GN";
            Assert.True(vm.SignInstructionCommand.CanExecute(null));
            vm.SelectedGridColumn = "CP";
            Assert.False(vm.SignInstructionCommand.CanExecute(null));
        }
    }
}
