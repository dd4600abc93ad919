// Stand-in for the RPC broker client library's EHR framework (GalvoZa.BMXNet.EHR): it joins a
// component that the shell hosts to the shell's session (the current context and events) and to the
// server (a remote session on the server stand-in), and hands both sessions to the component's controls.
using GalvoZa.BMXNet.Model;
using GalvoZa.BMXNet.WinForm;

namespace GalvoZa.BMXNet.EHR
{
    /// <summary>What a component tells the framework: the shell's context changes it has passed on.</summary>
    public interface IEhrEvents
    {
        event System.EventHandler<ContextChangedArgs> ContextChanged;
    }

    /// <summary>Marks a component that the shell hosts.</summary>
    public interface IEhrComponent
    {
    }

    public class EhrFramework
    {
        private IEhrEvents _events;

        private EhrFramework(CIA_CSS.CSS_Session session, IEhrEvents events)
        {
            _events = events;
            RemoteSession = new RemoteSession();
            LocalSession = new LocalSession(new Context(session), new BMX.EventServices());
            _events.ContextChanged += Component_ContextChanged;
        }

        /// <summary>
        /// A framework for the shell's session and a component of it: the component's context
        /// changes become the local session's Context.Changed. The shell delivers its session events
        /// to the component itself (sessionEvents), which passes them to IncomingEventCallback.
        /// </summary>
        public static EhrFramework On(CIA_CSS.CSS_Session session, IEhrEvents events, CIA_CSS.ICSS_SessionEvents sessionEvents)
        {
            return new EhrFramework(session, events);
        }

        public LocalSession LocalSession { get; private set; }

        public RemoteSession RemoteSession { get; private set; }

        /// <summary>Hands the sessions to a control that takes them.</summary>
        public void AttachTo(object aConsumer)
        {
            if (aConsumer is RemoteSessionConsumer)
                ((RemoteSessionConsumer)aConsumer).RemoteSession = RemoteSession;
            if (aConsumer is LocalConsumer)
                ((LocalConsumer)aConsumer).LocalSession = LocalSession;
        }

        /// <summary>An event the shell sent to the component, passed on to the local session's subscribers.</summary>
        public void IncomingEventCallback(string anEvent, string aStub)
        {
            LocalSession.EventServices.Raise(anEvent);
        }

        /// <summary>Leaves the component: its context changes no longer reach the session, and the remote session ends.</summary>
        public void Close()
        {
            if (_events != null)
                _events.ContextChanged -= Component_ContextChanged;
            _events = null;
            RemoteSession.Close();
        }

        private void Component_ContextChanged(object sender, ContextChangedArgs e)
        {
            LocalSession.Context.OnChanged(e);
        }
    }
}
