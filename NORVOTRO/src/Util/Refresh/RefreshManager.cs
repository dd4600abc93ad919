/*
 * Matches refresh events arriving from the session against saves and deletes the application
 * announced beforehand, and holds registered external components back from handling those events
 * in the meantime. Callers announce a change with a Notify method, which records an expected
 * RefreshRequest and may unsubscribe deferred components; the matching Cancel method removes that
 * expectation if the save fails. NotifyOfEvent pops the matching expectation or builds an external
 * request, and queues it as pending. ProcessRefresh then takes the distinct pending requests,
 * resubscribes the deferred components, replays what they missed and returns the requests. All
 * state sits in static lists shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORVOTRO.Model;
using NORVOTRO.Model.Repository;
using NORVOTRO.ViewModel;
using CIA_CSS;
using MSC.VC.Common.Service.Logging;
using MSC.VC.Common.VueCentric;


namespace NORVOTRO.Util.Refresh
{
    public static class RefreshManager
    {
        /// <summary>
        /// Requests announced by Notify methods and not yet matched by an incoming event or
        /// cancelled; adds carry IEN 0 until matched.
        /// </summary>
        private static readonly List<RefreshRequest> ExpectedEvents = new List<RefreshRequest>();
        /// <summary>
        /// Every event received since the last ProcessRefresh or Reset, expected or external, in
        /// arrival order; repeats are dropped only when ProcessRefresh takes them.
        /// </summary>
        private static readonly List<RefreshRequest> AllPendingRefreshes = new List<RefreshRequest>();

        /// <summary>
        /// The names are rebuilt from the current Context handles on each read, so they follow the
        /// active encounter and patient; a patient handle of 42 gives "PCC.42.PRB".
        /// </summary>
        private static string Event_VISIT_POV => string.Format("VISIT.{0}.POV", Context.Encounter.Handle);
        private static string Event_PCC_POV => string.Format("PCC.{0}.POV", Context.Patient.Handle);
        private static string Event_PCC_Problem => string.Format("PCC.{0}.PRB", Context.Patient.Handle);

        private static string Event_PCC_Education => string.Format("PCC.{0}.PED", Context.Patient.Handle);

        /// <summary>
        /// Expected requests are always built with SourceIsExternal false, so this is true exactly
        /// when no announced change is still waiting for its event.
        /// </summary>
        public static bool AllExpectedEventsReceived => ExpectedEvents.Where(x => !x.SourceIsExternal).Count() == 0;

        public static int PendingRefreshCount => AllPendingRefreshes.Count;

        #region public interface (non-service)
        /// <summary>
        /// Names that do not resolve to a known object type go straight to the deferred components
        /// and are never queued; all others are queued as pending, and those no announcement
        /// accounts for are also forwarded.
        /// </summary>
        public static void NotifyOfEvent(string eventType, string eventStub)
        {
            var type = GetObjectType(eventType);

            if (type == ObjectType.Other)
            {
                // did not even come from a refreshable record!
                ExternalEventManager.ForwardUnexpectedEvent(eventType, eventStub);
                return;
            }

            // The IEN comes from piece 1 of the stub and the operation code from piece 3, each
            // with -1 passed as the fallback.
            var id = GetIen(eventStub);
            var op = GetOperation(eventStub);
            var req = PopExpectedOrCreate(type, op, id, eventType, eventStub);
            AllPendingRefreshes.Add(req);
            if (req.SourceIsExternal)
            {
                ExternalEventManager.ForwardUnexpectedEvent(eventType, eventStub);
                if (type == ObjectType.Education)
                {
                    // there seems to be a timing issue for education records
                    // sometimes, when the education state is refreshed, it fails to return
                    // data that has been mere microseconds before saved to the database, so
                    // this flag acts as a stale-data bypass.
                    ProblemRepos.EducationDataIsStale = true;
                }
            }
        }

        public static List<RefreshRequest> ProcessRefresh()
        {
            // Distinct relies on RefreshRequest.Equals and GetHashCode, so the same event received
            // twice yields one request; clearing right after copying puts later arrivals into the
            // next batch.
            var reqs = AllPendingRefreshes.Distinct().ToList();
            AllPendingRefreshes.Clear();
            // Resubscribes each disconnected component and replays the deduplicated events to it
            // before the list goes back to the caller.
            ExternalEventManager.ReenableEventHandlers(reqs);
            return reqs;
        }

        /// <summary>
        /// The getters are invoked whenever the names are needed, so their results can follow the
        /// current patient or encounter; registering a progId again replaces its earlier
        /// registration.
        /// </summary>
        public static void RegisterForRefreshDeferral(string progId, params Func<string>[] eventNameGetters)
        {
            ExternalEventManager.RegisterComponent(progId, eventNameGetters);
        }

        /// <summary>
        /// Reconnects disconnected components and replays the pending events before both lists are
        /// emptied.
        /// </summary>
        public static void Reset()
        {
            ExternalEventManager.ReenableEventHandlers(AllPendingRefreshes);
            AllPendingRefreshes.Clear();
            ExpectedEvents.Clear();
        }
        #endregion

        #region private methods

        /// <summary>
        /// Takes the first expected entry with the same object type and operation whose IEN equals
        /// the event's, or, for an Add, any event IEN other than 0. The event name is not compared,
        /// so a POV event under either the VISIT or the PCC name takes the first fitting POV entry.
        /// Example: an expected Add of a PRB record with IEN 0 and an Add event with IEN 512 match,
        /// and the request leaves with IEN 512. With no match a new external request is built.
        /// </summary>
        private static RefreshRequest PopExpectedOrCreate(ObjectType type, Operation action, long ien, string evType, string evStub)
        {
            for (var i = 0; i < ExpectedEvents.Count; i++)
            {
                var r = ExpectedEvents[i];
                if (r.TargetType == type && ((r.IEN == ien) || (r.OperationType == Operation.Add && ien != 0)) && r.OperationType == action)
                {
                    // record has been dealt with
                    ExpectedEvents.RemoveAt(i);

                    // if this event was to add a new record, we need to assign the IEN, as the event 
                    // data immediately doesn't reflect that change
                    if (action == Operation.Add)
                        r.IEN = ien;
                    // The incoming name and stub replace the announced ones, so replay and
                    // deduplication see the event as it arrived.
                    r.EventType = evType;
                    r.EventStub = evStub;
                    return r;
                }
            }

            return RefreshRequest.FromExternal(evType, evStub);
        }

        private static void ExpectEvent(string eventName, Operation action, long ien)
        {
            var objType = GetObjectType(eventName);
            if (action == Operation.Delete && ien == 0)
            {
                // not sure why this would ever happen, given that this is called on deletion, but 
                // just in case...
                LogService.Debug($"Received request to delete {objType} record with IEN=0. Ignored");
                return;
            }

            var evt = new RefreshRequest(objType, action, ien, eventName);
            ExpectedEvents.Add(evt);
            // Disconnects each still-connected component whose names prefix more than one expected
            // event, so a lone expected event leaves every component subscribed. Saving one POV
            // record adds a PCC and a VISIT POV entry, and a component registered for both names
            // is unsubscribed after the second.
            ExternalEventManager.DisableEventHandlers(ExpectedEvents);
        }

        /// <summary>
        /// Removes only the first entry with the same IEN, event name and operation, and does
        /// nothing when none matches; it does not resubscribe disconnected components.
        /// </summary>
        private static void CancelEvent(string eventName, Operation op, long ien)
        {
            for (var i = 0; i < ExpectedEvents.Count; i++)
            {
                var r = ExpectedEvents[i];
                if ((r.IEN == ien) && r.EventType == eventName && r.OperationType == op)
                {
                    ExpectedEvents.RemoveAt(i);
                    return;
                }
            }
        }

        private static long GetIen(string eventStub) => eventStub.Piece(1).ToLongDef(-1);

        private static Operation GetOperation(string eventStub) => (Operation)eventStub.Piece(3).ToIntDef(-1);

        /// <summary>
        /// Requires exactly two dots, then maps the upper-cased text after the last dot:
        /// "PCC.42.prb" gives Problem, while "PCC.PRB", a name with three dots or an unlisted code
        /// gives Other.
        /// </summary>
        public static ObjectType GetObjectType(string eventName)
        {
            if (eventName.Count(x => x == '.') != 2)
                return ObjectType.Other;

            string code = eventName.Substring(eventName.LastIndexOf('.') + 1).ToUpper();
            switch (code)
            {
                case "POV":
                    return ObjectType.POV;
                case "PRB":
                    return ObjectType.Problem;
                case "PIP":
                    return ObjectType.PIP;
                case "PED":
                    return ObjectType.Education;
                case "REP":
                    return ObjectType.REP;
            }

            return ObjectType.Other;
        }
        #endregion

        #region record-level Refresh interface
        /// <summary>
        /// A comment change is announced as an Edit under its problem's PRB event, for saves and
        /// deletes alike.
        /// </summary>
        public static void NotifySaving(CommentRecord comment)
        {
            ExpectEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }

        public static void CancelSaving(CommentRecord comment)
        {
            CancelEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }

        public static void NotifyDeleting(CommentRecord comment)
        {
            ExpectEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }

        public static void CancelDeleting(CommentRecord comment)
        {
            CancelEvent(Event_PCC_Problem, Operation.Edit, comment.ProblemIEN);
        }

        /// <summary>
        /// IEN 0 marks a record not yet stored and is expected as an Add; the Cancel methods derive
        /// the operation the same way so their lookup finds the entry.
        /// </summary>
        public static void NotifySaving(EducationRecord ed)
        {
            ExpectEvent(Event_PCC_Education, ed.IEN == 0 ? Operation.Add : Operation.Edit, ed.IEN);
        }

        public static void NotifySaving(EducationRecord[] eds)
        {
            foreach (var e in eds)
                NotifySaving(e);
        }

        public static void CancelSaving(EducationRecord ed)
        {
            CancelEvent(Event_PCC_Education, ed.IEN == 0 ? Operation.Add : Operation.Edit, ed.IEN);
        }

        public static void CancelSaving(EducationRecord[] eds)
        {
            foreach (var e in eds)
                CancelSaving(e);
        }

        public static void NotifyDeleting(EducationRecord ed)
        {
            ExpectEvent(Event_PCC_Education, Operation.Delete, ed.IEN);
        }

        public static void CancelDeleting(EducationRecord ed)
        {
            CancelEvent(Event_PCC_Education, Operation.Delete, ed.IEN);
        }

        public static void NotifySaving(ProblemRecord prob)
        {
            ExpectEvent(Event_PCC_Problem, prob.IEN == 0 ? Operation.Add : Operation.Edit, prob.IEN);
        }

        public static void CancelSaving(ProblemRecord prob)
        {
            CancelEvent(Event_PCC_Problem, prob.IEN == 0 ? Operation.Add : Operation.Edit, prob.IEN);
        }

        public static void NotifyDeleting(ProblemRecord prob)
        {
            ExpectEvent(Event_PCC_Problem, Operation.Delete, prob.IEN);
        }

        public static void CancelDeleting(ProblemRecord prob)
        {
            CancelEvent(Event_PCC_Problem, Operation.Delete, prob.IEN);
        }

        /// <summary>
        /// Each POV change is expected under both the PCC and the VISIT name, so one save yields
        /// two expected events and the matching Cancel removes both.
        /// </summary>
        public static void NotifySaving(POVRecord pov)
        {
            var op = pov.POVIEN == 0 ? Operation.Add : Operation.Edit;
            ExpectEvent(Event_PCC_POV, op, pov.POVIEN);
            ExpectEvent(Event_VISIT_POV, op, pov.POVIEN);
        }

        public static void CancelSaving(POVRecord pov)
        {
            var op = pov.POVIEN == 0 ? Operation.Add : Operation.Edit;
            CancelEvent(Event_PCC_POV, op, pov.POVIEN);
            CancelEvent(Event_VISIT_POV, op, pov.POVIEN);
        }

        /// <summary>
        /// With no POV records the problem's own POVIEN is announced; otherwise one PCC and one
        /// VISIT event per record, so three records give six expected events.
        /// </summary>
        public static void NotifySaving(ProblemViewModel pvm, IEnumerable<POVRecord> povs)
        {
            List<long> povIens = !povs.Any() ? new List<long> { pvm.Problem.POVIEN } : povs.Select(x => x.POVIEN).ToList();
            foreach (var povIen in povIens)
            {
                var op = povIen == 0 ? Operation.Add : Operation.Edit;
                ExpectEvent(Event_PCC_POV, op, povIen);
                ExpectEvent(Event_VISIT_POV, op, povIen);
            }
        }

        /// <summary>
        /// Undoes NotifySaving only from the failed record onward: recordWithError gives the POV
        /// IEN in piece 1 and the problem IEN in piece 3, and records listed before the first one
        /// matching both keep their expected events. Records with POV IENs 10, 11 and 0 on problem
        /// 5 and an error naming 11 and 5 cancel the entries for 11 and 0 only; with no match
        /// nothing is cancelled.
        /// </summary>
        public static void CancelSaving(ProblemViewModel pvm, IEnumerable<POVRecord> povs, string recordWithError)
        {
            if (!povs.Any())
            {
                var op = pvm.Problem.POVIEN == 0 ? Operation.Add : Operation.Edit;
                CancelEvent(Event_PCC_POV, op, pvm.Problem.POVIEN);
                CancelEvent(Event_VISIT_POV, op, pvm.Problem.POVIEN);
                return;
            }

            var povIen = recordWithError.Piece(1).ToLongDef(-1);
            var problemIen = recordWithError.Piece(3).ToLongDef(-1);
            bool stopCancel = false;
            foreach (var pov in povs)
            {
                if (pov.POVIEN == povIen && pov.ProblemIEN == problemIen)
                    stopCancel = true;

                if (stopCancel)
                {
                    var op = pov.POVIEN == 0 ? Operation.Add : Operation.Edit;
                    CancelEvent(Event_PCC_POV, op, pov.POVIEN);
                    CancelEvent(Event_VISIT_POV, op, pov.POVIEN);
                }
            }
        }

        public static void NotifyDeleting(POVRecord pov)
        {
            ExpectEvent(Event_PCC_POV, Operation.Delete, pov.POVIEN);
            ExpectEvent(Event_VISIT_POV, Operation.Delete, pov.POVIEN);
        }

        public static void CancelDeleting(POVRecord pov)
        {
            CancelEvent(Event_PCC_POV, Operation.Delete, pov.POVIEN);
            CancelEvent(Event_VISIT_POV, Operation.Delete, pov.POVIEN);
        }

        #endregion

        #region ExternalEventManager
        // helper class to manage disabling and re-enabling external event handlers
        private class EventDeferrer
        {

            public string ProgId { get; private set; }
            /// <summary>
            /// True from Disconnect until the next reconnect; while set, events under this
            /// component's names are held back instead of forwarded.
            /// </summary>
            public bool Disconnected { get; private set; } = false;

            public IEnumerable<Func<string>> EventNameGetters { get; private set; }

            /// <summary>
            /// COM objects found for ProgId at disconnect time; they are released on reconnect and
            /// looked up afresh on the next Disconnect.
            /// </summary>
            public List<ICSS_SessionEvents> ExternalHandlers { get; private set; } =
                new List<ICSS_SessionEvents>();

            public EventDeferrer(string progId, IEnumerable<Func<string>> eventNameGetters)
            {
                ProgId = progId;
                EventNameGetters = eventNameGetters;
            }

            /// <summary>
            /// FindObjectByProgID is called with the previous result to step through each session
            /// object with this ProgId until it returns null; earlier references are released first
            /// so the list holds only this pass.
            /// </summary>
            private void ReinitializeHandlers()
            {
                ReleaseExternalEventhandlers();

                object component = null;

                do
                {
                    component = Context.Session.FindObjectByProgID(ProgId, component);
                    if (component != null)
                        ExternalHandlers.Add((ICSS_SessionEvents)component);
                }
                while (component != null);
            }

            /// <summary>
            /// Resubscribes each held handler to every name, then replays what it missed: one
            /// matching event is sent with its own type and stub, several collapse into a single
            /// "REFRESH" call with an empty stub, none sends nothing. With null input only the
            /// subscriptions are restored.
            /// </summary>
            public void ReconnectAndRefresh(IEnumerable<RefreshRequest> eventsReceived = null)
            {
                if (Disconnected)
                {
                    if (eventsReceived == null)
                        eventsReceived = new List<RefreshRequest>();

                    // Matches by prefix against the current result of each getter; the query is
                    // lazy and is re-run for each handler.
                    var shouldRefresh = eventsReceived.Where(x => EventNameGetters.Any(eventName => x.EventType.StartsWith(eventName())));

                    foreach (var handler in ExternalHandlers)
                    {
                        foreach (var eventName in EventNameGetters.Select(x => x()))
                        {
                            Context.Session.EventSubscribe(eventName, handler);
                        }

                        if (shouldRefresh.Any())
                        {
                            if (shouldRefresh.Count() == 1)
                            {
                                var evt = shouldRefresh.Last();
                                handler.EventCallback(evt.EventType, evt.EventStub);
                            }
                            else
                            {
                                handler.EventCallback("REFRESH", "");
                            }
                        }
                    }
                }

                // Clearing the flag before releasing keeps ReleaseExternalEventhandlers from
                // calling back into this method.
                Disconnected = false;
                ReleaseExternalEventhandlers();
            }

            /// <summary>
            /// Unsubscribes each found object from every name, keeping only the last exception. The
            /// flag is set even when a call fails, so the release below runs ReconnectAndRefresh,
            /// resubscribes the handlers and leaves the component connected before the error is
            /// logged.
            /// </summary>
            public void Disconnect()
            {
                Exception ex = null;
                if (!Disconnected)
                {
                    ReinitializeHandlers();
                    foreach (var handler in ExternalHandlers)
                    {
                        try
                        {
                            foreach (var eventName in EventNameGetters.Select(x => x()))
                            {
                                Context.Session.EventUnsubscribe(eventName, handler);
                            }
                        }
                        catch (Exception e)
                        {
                            ex = e;
                        }
                    }

                    Disconnected = true;
                }

                if (ex != null)
                {
                    ReleaseExternalEventhandlers();
                    LogService.Error(ex);
                }
            }

            /// <summary>
            /// While disconnected the handlers are resubscribed first; each COM reference is then
            /// released and removed even when ReleaseComObject throws, which is only logged.
            /// </summary>
            public void ReleaseExternalEventhandlers()
            {
                if (Disconnected)
                {
                    ReconnectAndRefresh();
                }
                while (ExternalHandlers.Count > 0)
                {
                    var handler = ExternalHandlers[0];
                    try
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(handler);
                    }
                    catch (Exception e)
                    {
                        LogService.Error("Failed disconnecting ICSS_SessionEvents handler", e);
                    }
                    ExternalHandlers[0] = null;
                    handler = null;
                    ExternalHandlers.RemoveAt(0);
                }
            }

            /// <summary>
            /// Acts only while disconnected: events under this component's own names are kept for
            /// the replay on reconnect, and any other event goes to each held handler directly.
            /// </summary>
            public void ForwardUnexpectedEvent(string eventType, string eventData)
            {
                if (Disconnected)
                {
                    if (EventNameGetters.Any(x => eventType.StartsWith(x.Invoke())))
                        return;

                    foreach (var handler in ExternalHandlers)
                    {
                        handler.EventCallback(eventType, eventData);
                    }
                }
            }

            /// <summary>
            /// Counts requests whose event name starts with any of this component's names;
            /// DisableEventHandlers disconnects when the count exceeds one.
            /// </summary>
            public int EventsSubscribedTo(IEnumerable<RefreshRequest> events)
            {
                return events.Count(x => EventNameGetters.Any(evtType => x.EventType.StartsWith(evtType())));
            }
        }

        // helper class to manage event deferral for collection of registered external handlers
        private static class ExternalEventManager
        {
            /// <summary>
            /// Holds at most one deferrer per progId, since RegisterComponent removes the old one
            /// first.
            /// </summary>
            static readonly List<EventDeferrer> RegisteredHandlers = new List<EventDeferrer>();

            public static void RegisterComponent(string progId, IEnumerable<Func<string>> eventNameGetters)
            {
                UnregisterComponent(progId);
                RegisteredHandlers.Add(new EventDeferrer(progId, eventNameGetters));
            }

            /// <summary>
            /// Each deferrer for the progId is reconnected without replay and its handlers released
            /// before it is removed.
            /// </summary>
            public static void UnregisterComponent(string progId)
            {
                var handlers = RegisteredHandlers.Where(x => x.ProgId == progId);
                foreach (var handler in handlers)
                {
                    handler.ReconnectAndRefresh();
                    handler.ReleaseExternalEventhandlers();
                }

                RegisteredHandlers.RemoveAll(x => x.ProgId == progId);
            }

            public static void DisableEventHandlers(IEnumerable<RefreshRequest> receivedRequests)
            {
                var subbedHandlers = RegisteredHandlers.Where(x => !x.Disconnected);
                foreach (var handler in subbedHandlers)
                {
                    if (handler.EventsSubscribedTo(receivedRequests) > 1)
                    {
                        handler.Disconnect();
                    }
                }
            }

            /// <summary>
            /// Every component gets the same list and replays only the entries under its own names;
            /// connected ones just drop any held references.
            /// </summary>
            public static void ReenableEventHandlers(IEnumerable<RefreshRequest> receivedEvents)
            {
                foreach (var handler in RegisteredHandlers)
                {
                    handler.ReconnectAndRefresh(receivedEvents);
                }
            }

            public static void ForwardUnexpectedEvent(string eventType, string eventData)
            {
                foreach (var handler in RegisteredHandlers)
                {
                    handler.ForwardUnexpectedEvent(eventType, eventData);
                }
            }
        }
        #endregion
    }
}
