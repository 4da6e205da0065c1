/*
 * Entry point that registers one LogEventService for both event kinds on MesEngine and starts the
 * engine. It then blocks until a line or the end of standard input arrives, and stops the engine.
 */
using com.rallarex.working.service;
using net.Yw.cmlog.log;
using System;

namespace com.rallarex.working
{
    public class MesService
    {
        static Log LOG = LogFactory.getLog(typeof(MesService));

        public static void Main(string[] args)
        {
            LogEventService eventService = new LogEventService();
            MesEngine.addMesEventService(eventService);
            MesEngine.addNlsEventService(eventService);
            Engine engine = new MesEngine();
            engine.Start(args);
            LOG.info("MesService running, a line on standard input stops it");
            Console.ReadLine();
            engine.Stop(args);
        }
    }
}
