// Stand-in for the EHR desktop shell's COM interfaces (CIA_CSS): the events the shell's session
// sends to a component that it hosts or that subscribed to them.
namespace CIA_CSS
{
    public interface ICSS_SessionEvents
    {
        void EventCallback(string eventType, string eventStub);
        void RPCCallback(int handle, string data);
        void RPCCallbackError(int handle, int errorCode, string errorText);
    }
}
