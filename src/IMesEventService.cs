/*
 * Callback contract for a named, keyed event whose object arrives as text.
 */
namespace com.rallarex.working
{
    public interface IMesEventService
    {
        void onMesEvent(string eventName, string eventKey, string eventObj);
    }
}
