/*
 * Implements both event callbacks by writing each event's fields as one INFO line through the
 * shared logger.
 */
using net.Yw.cmlog.log;

namespace com.rallarex.working.service
{
    public class LogEventService : IMesEventService, INlsEventService
    {
        static Log LOG = LogFactory.getLog(typeof(LogEventService));

        public void onMesEvent(string eventName, string eventKey, string eventObj)
        {
            LOG.info("MesEvent name={0} key={1} obj={2}", eventName, eventKey, eventObj);
        }

        public void onNlsEvent(string eventName, string commUUID, int index, string ctxObj, string extObj)
        {
            // Only ctxObj is printed as obj, and extObj does not appear. MesEngineTests searches
            // the captured console for this exact layout.
            LOG.info("NlsEvent name={0} commUUID={1} index={2} obj={3}", eventName, commUUID, index, ctxObj);
        }
    }
}
