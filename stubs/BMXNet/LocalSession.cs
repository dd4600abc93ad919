// Stand-in for the RPC broker client library's local side (GalvoZa.BMXNet.LocalSession, BMX,
// GalvoZa.BMXNet.WinForm): the session a component gets for the shell's current context and events,
// its event services, and the interfaces by which a control takes the sessions it is handed.
using System;
using System.Collections.Generic;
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
    /// The shell's events as a local session passes them on: an event whose name was subscribed to
    /// (for example "PCC.101.PIP") raises ApplicationEvent, and the shell's "REFRESH" raises RefreshRequested.
    /// </summary>
    public class EventServices
    {
        private readonly HashSet<string> _topics = new HashSet<string>();

        public event EventHandler RefreshRequested;
        public event EventHandler<LocalEventArgs> ApplicationEvent;

        public void Subscribe(string topic)
        {
            _topics.Add(topic);
        }

        public void Unsubscribe(string topic)
        {
            _topics.Remove(topic);
        }

        /// <summary>Passes on one event of the shell.</summary>
        public void Raise(string anEvent)
        {
            if (anEvent == "REFRESH" && RefreshRequested != null)
                RefreshRequested(this, EventArgs.Empty);
            else if (_topics.Contains(anEvent) && ApplicationEvent != null)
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
