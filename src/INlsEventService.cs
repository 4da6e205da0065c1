/*
 * Callback contract for events with a comm UUID, an index and two texts.
 */
namespace com.rallarex.working
{
    public interface INlsEventService
    {
        void onNlsEvent(string eventName, string commUUID, int index, string ctxObj, string extObj);
    }
}
