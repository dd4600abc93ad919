using System;
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using Xunit;

namespace Tests.NORVOTRO
{
    /// <summary>OB notes and a care plan's replacement and status through ProblemRepos (goal notes and visit instructions: CVGTests).</summary>
    public class InstructionTests : ProblemListTest
    {
        /// <summary>The problem's instructions as this build reads them: "type,status,signed" and "~text" lines.</summary>
        private static string[] ProblemData(long problem)
        {
            // Header lines are cut to their first, fifth and sixth pieces (type, status, signed,
            // as the asserts show); lines starting with ~ are text and kept as read.
            return ProblemRepos.GetCarePlanData(problem, 5)
                               .Select(l => l.StartsWith("~") ? l : l.Piece(1) + "," + l.Piece(5) + "," + l.Piece(6)).ToArray();
        }

        [Fact]
        public void OBNotesAreAddedSignedReplacedMarkedInErrorAndDeleted()
        {
            var ob = new VisitInstruction(InstructionType.OBNote) { VisitIEN = 5001, ProblemIEN = 1, PatientIEN = 101, Texts = { Value = "Fundal height 30 cm" } };
            // The reply's Code is the new note's IEN, which the sign call needs.
            ob.IEN = ProblemRepos.AddOBNote(ob).Code;
            Assert.True(ProblemRepos.SignOBNote(ob.IEN).StatusOk.Value);
            var draft = new VisitInstruction(InstructionType.OBNote) { VisitIEN = 5001, ProblemIEN = 1, PatientIEN = 101, Texts = { Value = "Draft" } };
            draft.IEN = ProblemRepos.AddOBNote(draft).Code;
            draft.Texts.Value = "Draft, edited";
            // The draft is replaced, marked in error, then deleted, in turn; after the delete it
            // is gone from the read-back below.
            Assert.True(ProblemRepos.ReplaceOBNote(draft).StatusOk.Value);
            Assert.True(ProblemRepos.SetOBNoteEnteredInError(draft, "", "Duplicate").StatusOk.Value);
            Assert.True(ProblemRepos.DeleteOBNote(draft).StatusOk.Value);

            // Only the care plan already on problem 1 and the signed OB note remain, both signed
            // (1).
            Assert.Equal(new[] { "C,A,1", "~Step up to a daily inhaled steroid.", "O,A,1", "~Fundal height 30 cm" }, ProblemData(1));
        }

        [Fact]
        public void ASignedCarePlanIsReplacedAndTheNewOnesStatusChanged()
        {
            // the signed care plan 1 is replaced by an edited one
            var plan = new PlanningInstruction
            {
                IType = InstructionType.CarePlan, PatientIEN = 101, ProblemIEN = 1, ProviderIEN = 1,
                Event = new DateTime(2026, 12, 14), Texts = { Value = "Daily inhaled steroid\r\nReview in 3 months" }
            };
            // Care plan 1 stays on the server, marked R and still signed.
            plan.IEN = ProblemRepos.ReplaceCarePlan(plan, 1).Code;
            Assert.True(ProblemRepos.ChangeCarePlanStatus(plan, "I", "Resolved").StatusOk.Value);
            // The new plan's two text lines come back as two ~ lines.
            Assert.Equal(new[] { "C,I,", "~Daily inhaled steroid", "~Review in 3 months", "C,R,1", "~Step up to a daily inhaled steroid." }, ProblemData(1));
            // The event is stored as a FileMan date: 2026 - 1700 = 326, then month and day, giving
            // 3261214.
            Assert.Equal("3261214", Data.Find("instruction", "ien", plan.IEN.ToString())["event"]);
        }
    }
}
