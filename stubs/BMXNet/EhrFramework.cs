// Stand-in for the RPC broker client library's EHR framework (GalvoZa.BMXNet.EHR): it joins a
// component that the shell hosts to the shell's session (the current context and its events) and to
// the server (a remote session on the server stand-in), and hands both sessions to the component's
// controls.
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

        private EhrFramework(MSC.VC.Common.VueCentric.Session session, IEhrEvents events, CIA_CSS.ICSS_SessionEvents sessionEvents)
        {
            _events = events;
            RemoteSession = new RemoteSession();
            LocalSession = new LocalSession(new Context(), new BMX.EventServices(session, sessionEvents));
            _events.ContextChanged += Component_ContextChanged;
        }

        /// <summary>
        /// A framework for the shell's session and a component of it: the context changes the
        /// component passes on become the local session's Context.Changed, and the topics subscribed
        /// through the local session reach the component's sessionEvents, which passes them to
        /// IncomingEventCallback.
        /// </summary>
        public static EhrFramework On(MSC.VC.Common.VueCentric.Session session, IEhrEvents events, CIA_CSS.ICSS_SessionEvents sessionEvents)
        {
            return new EhrFramework(session, events, sessionEvents);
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

        /// <summary>Leaves the component: no context change or shell event reaches it any more, and the remote session ends.</summary>
        public void Close()
        {
            if (_events != null)
                _events.ContextChanged -= Component_ContextChanged;
            _events = null;
            LocalSession.EventServices.UnsubscribeAll();
            RemoteSession.Close();
        }

        private void Component_ContextChanged(object sender, ContextChangedArgs e)
        {
            LocalSession.Context.OnChanged(e);
        }
    }
}
