// Stand-in for the RPC broker client library's local side (GalvoZa.BMXNet.LocalSession, BMX,
// GalvoZa.BMXNet.WinForm): the session a component gets for the shell's current context and events,
// its event services, and the interfaces by which a control takes the sessions it is handed.
using System;
using System.Collections.Generic;
using System.Linq;
using GalvoZa.BMXNet.Model;

namespace GalvoZa.BMXNet
{
    public class LocalSession
    {
        public LocalSession(Context context, BMX.EventServices eventServices)
        {
            Context = context;
            EventServices = eventServices;
        }

        public Context Context { get; private set; }

        public BMX.EventServices EventServices { get; private set; }
    }
}

namespace BMX
{
    /// <summary>
    /// The shell's events as a local session passes them on: a subscribed topic (for example
    /// "PCC.101.PIP") is subscribed to at the shell's session for the component, and when the shell
    /// sends it, raises ApplicationEvent; the shell's "REFRESH" raises RefreshRequested.
    /// </summary>
    public class EventServices
    {
        private readonly MSC.VC.Common.VueCentric.Session _session;
        private readonly CIA_CSS.ICSS_SessionEvents _component;
        private readonly List<string> _topics = new List<string>();

        public EventServices(MSC.VC.Common.VueCentric.Session session, CIA_CSS.ICSS_SessionEvents component)
        {
            _session = session;
            _component = component;
        }

        public event EventHandler RefreshRequested;
        public event EventHandler<LocalEventArgs> ApplicationEvent;

        public void Subscribe(string topic)
        {
            _topics.Add(topic);
            _session.EventSubscribe(topic, _component);
        }

        public void Unsubscribe(string topic)
        {
            _topics.Remove(topic);
            _session.EventUnsubscribe(topic, _component);
        }

        /// <summary>Drops every subscription (the component is leaving the shell).</summary>
        internal void UnsubscribeAll()
        {
            foreach (string topic in _topics.ToArray())
                Unsubscribe(topic);
        }

        /// <summary>Passes on one event that the shell sent to the component.</summary>
        internal void Raise(string anEvent)
        {
            if (anEvent == "REFRESH" && RefreshRequested != null)
                RefreshRequested(this, EventArgs.Empty);
            else if (_topics.Any(t => anEvent.StartsWith(t)) && ApplicationEvent != null)
                ApplicationEvent(this, new LocalEventArgs());
        }
    }
}

namespace GalvoZa.BMXNet.WinForm
{
    /// <summary>A control that works with the remote session the framework hands it.</summary>
    public interface RemoteSessionConsumer
    {
        RemoteSession RemoteSession { get; set; }
    }

    /// <summary>A control that works with the local session (context and events) the framework hands it.</summary>
    public interface LocalConsumer
    {
        LocalSession LocalSession { get; set; }
    }
}
