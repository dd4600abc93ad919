/*
 * Exercises two pieces of static state against the test session: the refresh manager, which holds
 * back events for a component registered for deferral and replays them as one batch, and the
 * signing queue, which keeps saved items per signer until they are reviewed, signed or removed. In
 * the first test the dialog listener forwards the events it receives to the refresh manager, so
 * the manager's buffer fills as events fire. The second test depends on the order of calls: save,
 * enqueue, review, sign, then remove.
 */
using System.Collections.Generic;
using System.Linq;
using BEHESigService;
using CIA_CSS;
using MSC.VC.Common.Service.Message;
using MSC.VC.Common.VueCentric;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.Util;
using NORVOTRO.Util.Refresh;
using Xunit;

namespace Tests.NORVOTRO
{
    public class RefreshAndSigningTests : ProblemListTest
    {
        /// <summary>A component the shell sends events to; it keeps them as "type stub".</summary>
        private class Component : ICSS_SessionEvents
        {
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Defaults to a no-op so EventCallback can call it without a null check; the first
            /// test replaces it to forward events to the refresh manager.
            /// </summary>
            public System.Action<string, string> OnEvent = (t, s) => { };
            /// <summary>
            /// Records the event before forwarding it, so Events holds it even if the forwarding
            /// call throws.
            /// </summary>
            public void EventCallback(string eventType, string eventStub) { Events.Add(eventType + " " + eventStub); OnEvent(eventType, eventStub); }
            public void RPCCallback(int handle, string data) { }
            public void RPCCallbackError(int handle, int errorCode, string errorText) { }
        }

        [Fact]
        public void OwnSavesAreNotForwardedExternalEventsAreAndADeferredComponentGetsOneRefresh()
        {
            // The manager is static, so resetting first keeps deferrals or buffered events from
            // other tests out of the batch this test asserts.
            RefreshManager.Reset();
            // the dialog's own listener hands the session's events to the refresh manager
            var dialog = new Component { OnEvent = RefreshManager.NotifyOfEvent };
            var education = new Component();
            Context.Session.AddObject(ProgIdConstants.Education, education);
            Context.Session.EventSubscribe("PCC.101", dialog);
            Context.Session.EventSubscribe("PCC.101.PED", education);
            // The callback names the event type to hold back for the Education component until
            // ProcessRefresh runs.
            RefreshManager.RegisterForRefreshDeferral(ProgIdConstants.Education, () => "PCC.101.PED");
            try
            {
                var topics = new[] { new EducationRecord { Topic = "MEDICATIONS" }, new EducationRecord { Topic = "LIFESTYLE ADAPTATION" } };
                // This save raises the program's own education events, which the batch below lists
                // with SourceIsExternal false.
                Assert.True(ProblemRepos.AddVisitEducation(ProblemRepos.GetProblemRecord(1), topics, 5001, "GOOD", null, 0).StatusOk.Value);
                Context.Session.FireEvent("PCC.101.PRB", "9^^1");
                Context.Session.FireEvent("PCC.101.PED", "77^^0");
                // Only the problem event reaches the education component; its own type's event is
                // held back by the deferral.
                Assert.Equal(new[] { "PCC.101.PRB 9^^1" }, education.Events);

                // The batch keeps arrival order, own-save events first and then the two fired
                // ones, and the deferred component gets a single REFRESH with an empty stub
                // instead of each event.
                var refreshed = RefreshManager.ProcessRefresh();
                Assert.Equal(new[] { "PCC.101.PED 2^^0 False", "PCC.101.PED 3^^0 False", "PCC.101.PRB 9^^1 True", "PCC.101.PED 77^^0 True" },
                             refreshed.Select(r => r.EventType + " " + r.EventStub + " " + r.SourceIsExternal));
                Assert.Equal(new[] { "PCC.101.PRB 9^^1", "REFRESH " }, education.Events);
                // After processing, an event of the deferred type reaches the component directly
                // again.
                Context.Session.FireEvent("PCC.101.PED", "78^^0");
                Assert.Equal("PCC.101.PED 78^^0", education.Events.Last());
            }
            finally
            {
                // Unsubscribing in finally keeps these components from receiving events that later
                // tests fire on the shared session.
                Context.Session.EventUnsubscribe("PCC.101", dialog);
                Context.Session.EventUnsubscribe("PCC.101.PED", education);
                RefreshManager.Reset();
            }
        }

        [Fact]
        public void SigningQueuesASavedInstructionOnceAndSignsItOnReview()
        {
            var esig = (ESigService)Context.Session.FindServiceByProgID("BEHESigService.ESigService");
            var vi = new VisitInstruction(InstructionType.VisitIns) { VisitIEN = 5001, ProblemIEN = 1, PatientIEN = 101, Texts = { Value = "Rest" } };
            // The instruction has no IEN yet, so this enqueue records nothing.
            Signing.Enqueue(vi, 835);
            Assert.False(esig.Exist(835, vi.SignatureUID));
            // Saving sets the IEN from the result code; after that the enqueue for 835 is
            // recorded, while the one for 838 is not.
            vi.IEN = ProblemRepos.AddVisitInstruction(vi).Code;
            Signing.Enqueue(vi, 835);
            Signing.Enqueue(vi, 838);
            Assert.Equal((true, false), (esig.Exist(835, vi.SignatureUID), esig.Exist(838, vi.SignatureUID)));

            Answer = InteractionResult.No;
            // Declining the review leaves the item queued, but declining Sign for that item takes
            // it off the queue.
            Assert.False(Signing.Review());
            Assert.True(esig.Exist(835, vi.SignatureUID));
            Assert.False(Signing.Sign(vi));
            Assert.False(esig.Exist(835, vi.SignatureUID));

            Signing.Enqueue(vi, 835);
            Answer = InteractionResult.Yes;
            Assert.True(Signing.Sign(vi));
            Assert.False(esig.Exist(835, vi.SignatureUID));
            // The prompt lists the item by its type label and its text.
            Assert.Contains("Review / Sign: Sign these items?\r\n\r\nCVG Visit Instruction: Rest", Shown);
            Signing.Enqueue(vi, 835);
            // Remove takes a queued item off without signing it.
            Signing.Remove(vi);
            Assert.False(esig.Exist(835, vi.SignatureUID));
        }
    }
}
