// Stand-in for the EHR desktop shell's context library (MSC.VC.Common.VueCentric): the current
// patient, encounter, user and site, the shell's session (its host time, the components and
// services it hosts, its event subscriptions) and its RPC client. The shell is a host program that
// is not rebuilt here: the context is read from the server stand-in's data file ([session] names
// the user, patient, visit and location; [visit] and [location] records give the rest), and every
// RPC goes to Stubs.Server.RpcServer.Current. The server's data-change events reach the session's
// subscribers, as the shell passes them on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BEHESigService;
using CIA_CSS;
using Stubs.Server;

namespace MSC.VC.Common.VueCentric
{
    public static class Context
    {
        public static PatientContext Patient { get; } = new PatientContext();
        public static EncounterContext Encounter { get; } = new EncounterContext();
        public static UserContext User { get; } = new UserContext();
        public static SiteContext Site { get; } = new SiteContext();
        public static Session Session { get; } = new Session();

        /// <summary>A value of the data file's [session] record ("" when there is none).</summary>
        internal static string Current(string key)
        {
            return RpcServer.Current == null ? "" : RpcServer.Current.Context(key);
        }

        /// <summary>A value of the data file's record of the kind and IEN ("" when there is none).</summary>
        internal static string Field(string kind, string ien, string key)
        {
            var record = RpcServer.Current.Data.Find(kind, "ien", ien);
            return record == null ? "" : record[key];
        }

        internal static int Number(string text)
        {
            int n;
            return int.TryParse(text, out n) ? n : 0;
        }
    }

    public class PatientContext
    {
        public int Handle { get { return Context.Number(Context.Current("patient")); } }

        /// <summary>The patient's sex, M or F (the [patient] record's sex).</summary>
        public string Sex { get { return Context.Field("patient", Context.Current("patient"), "sex"); } }
    }

    public class UserContext
    {
        public int Handle { get { return Context.Number(Context.Current("user")); } }

        /// <summary>The user's name (the [user] record's name).</summary>
        public string Name { get { return Context.Field("user", Context.Current("user"), "name"); } }
    }

    public class SiteContext
    {
        public string FacilityID { get { return Context.Current("site"); } }
    }

    public class EncounterContext
    {
        public int Handle { get { return Context.Number(Context.Current("visit")); } }

        public int Location { get { return Context.Number(Context.Current("location")); } }

        /// <summary>The name of the location (its [location] record's name).</summary>
        public string LocationName { get { return Context.Field("location", Context.Current("location"), "name"); } }

        /// <summary>The visit's identity for the server: "location;FM date;service category".</summary>
        public string VisitStr
        {
            get
            {
                var visit = RpcServer.Current.Data.Find("visit", "ien", Context.Current("visit"));
                return visit == null ? "" : Location + ";" + visit["date"] + ";A";
            }
        }

        public string VisitID { get { return Context.Current("visit"); } }

        /// <summary>The visit's provider (its [visit] record's provider).</summary>
        public int Provider { get { return Context.Number(Visit("provider")); } }

        public string ProviderName { get { return Context.Field("user", Visit("provider"), "name"); } }

        /// <summary>The visit is an inpatient stay ([visit] inpatient = 1).</summary>
        public bool Inpatient { get { return Visit("inpatient") == "1"; } }

        private static string Visit(string key)
        {
            return Context.Field("visit", Context.Current("visit"), key);
        }
    }

    /// <summary>The shell's session: host time, hosted components and services, and events.</summary>
    public class Session
    {
        private readonly List<KeyValuePair<string, object>> _objects = new List<KeyValuePair<string, object>>();
        private readonly Dictionary<string, object> _services = new Dictionary<string, object>
        {
            { "BEHESigService.ESigService", new ESigService() }
        };
        private readonly List<KeyValuePair<string, ICSS_SessionEvents>> _subscriptions = new List<KeyValuePair<string, ICSS_SessionEvents>>();

        public Session()
        {
            RpcServer.EventRaised += FireEvent;
        }

        public DateTime HostDateTime { get { return DateTime.Now; } }

        /// <summary>The shell's part: a component it hosts, under the component's ProgID.</summary>
        public void AddObject(string progId, object component)
        {
            lock (_objects) _objects.Add(new KeyValuePair<string, object>(progId, component));
        }

        /// <summary>The next hosted component of the ProgID after previous (null: the first); null after the last.</summary>
        public object FindObjectByProgID(string progId, object previous)
        {
            List<object> found;
            lock (_objects) found = _objects.Where(o => o.Key == progId).Select(o => o.Value).ToList();
            int next = previous == null ? 0 : found.IndexOf(previous) + 1;
            return next > 0 || previous == null ? found.ElementAtOrDefault(next) : null;
        }

        public object FindServiceByProgID(string progId)
        {
            object service;
            return _services.TryGetValue(progId, out service) ? service : null;
        }

        public void EventSubscribe(string eventName, ICSS_SessionEvents handler)
        {
            lock (_subscriptions) _subscriptions.Add(new KeyValuePair<string, ICSS_SessionEvents>(eventName, handler));
        }

        public void EventUnsubscribe(string eventName, ICSS_SessionEvents handler)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Key == eventName && s.Value == handler);
        }

        /// <summary>Sends an event to each handler subscribed to it or to a leading part of its name.</summary>
        public void FireEvent(string eventType, string eventStub)
        {
            List<ICSS_SessionEvents> handlers;
            lock (_subscriptions)
                handlers = _subscriptions.Where(s => eventType.StartsWith(s.Key)).Select(s => s.Value).Distinct().ToList();
            foreach (var handler in handlers) handler.EventCallback(eventType, eventStub);
        }
    }

    /// <summary>
    /// The shell's RPC client. A failed call (an unknown RPC or a server error) throws. A reply read
    /// as one string has its lines joined by CR LF.
    /// </summary>
    public static class RpcClient
    {
        private static int _lastHandle;
        private static readonly HashSet<int> Pending = new HashSet<int>();

        public static IList<string> CallList(string rpcName, params object[] args)
        {
            return RpcServer.Current.Call(rpcName, args);
        }

        public static string CallString(string rpcName, params object[] args)
        {
            return string.Join("\r\n", CallList(rpcName, args));
        }

        public static bool CallBool(string rpcName, params object[] args)
        {
            return CallString(rpcName, args) == "1";
        }

        /// <summary>
        /// Starts the call and returns its handle. The reply (or the failure) comes back on another
        /// thread through the sink's RPCCallback (or RPCCallbackError), as the shell's COM callback.
        /// </summary>
        public static int CallAsync(ICSS_SessionEvents sink, string rpcName, params object[] args)
        {
            int handle = Interlocked.Increment(ref _lastHandle);
            lock (Pending) Pending.Add(handle);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                string data = null, error = null;
                try { data = CallString(rpcName, args); }
                catch (Exception e) { error = e.Message; }
                lock (Pending) if (!Pending.Remove(handle)) return;
                if (error == null) sink.RPCCallback(handle, data);
                else sink.RPCCallbackError(handle, -1, error);
            });
            return handle;
        }

        /// <summary>Drops a call whose reply has not come back yet: its callback never comes. False when it had.</summary>
        public static bool CancelAsync(int handle)
        {
            lock (Pending) return Pending.Remove(handle);
        }
    }
}
