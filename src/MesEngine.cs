/*
 * Bridges native engine libraries to managed listeners. Start reads two config values, initialises
 * the native engine and hands it two static callback delegates. When native code raises a general
 * event, onEvent optionally Base64-decodes its payload and starts one background thread per
 * registered IMesEventService. Speech events go the same way to each INlsEventService through
 * onSpeechEvent. The listener lists and the legal event name list are static and shared, so
 * listeners can be added before or after Start. The native audio, QR code, image and telephony
 * imports are declared here but not called by this class itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Runtime.InteropServices;
using System.Threading;
using net.Yw.cmlog.log;
using com.rallarex.working.tool;
namespace com.rallarex.working
{
    public class MesEngine: Engine
    {
        static Log LOG = LogFactory.getLog(typeof(MesEngine));

        private object _lock = new object();

        /// <summary>
        /// Cache for Get_szUserAgent; an empty or whitespace value means it has not been fetched
        /// successfully yet.
        /// </summary>
        static string szUserAgent = "";

        static List<IMesEventService> mesEventService = new List<IMesEventService>();
        static List<INlsEventService> nlsEventService = new List<INlsEventService>();

        /// <summary>
        /// Held in static fields so the delegates passed to native code stay reachable and are not
        /// collected by the garbage collector while the native side may still call them.
        /// </summary>
        public static ApiNotifyEventCallBack notify = new ApiNotifyEventCallBack(onEvent);
        public static ApiNotifySpeechEvent speechNotify = new ApiNotifySpeechEvent(onSpeechEvent);

        /// <summary>
        /// Filled by Start from the ';'-separated MesLegalEventNames value; events named here get
        /// their payload Base64-decoded in onEvent.
        /// </summary>
        public static List<string> legalEventNames = new List<string>();

        #region "EXED DLL IMPORT"

        /// <summary>
        /// Native code calls this signature for general events; it is marshalled as a StdCall
        /// function pointer, so it has to match the native declaration exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ApiNotifyEventCallBack(string eventName, string eventKey, string eventObj);

        [DllImport("lib/ApiNotify.dll")]
        public extern static void SetApiNotifyCallback([MarshalAs(UnmanagedType.FunctionPtr)] ApiNotifyEventCallBack callbackPointer);

        [DllImport("lib/r-platform-approxy.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static void fn_InitEngine();

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void ApiNotifySpeechEvent(string eventName, string commUUID, int index, string ctxObj);

        [DllImport("lib/ApiNotify.dll")]
        public extern static void InjectApiNotifySpeech([MarshalAs(UnmanagedType.FunctionPtr)] ApiNotifySpeechEvent callbackPointer);

        [DllImport("lib/r-platform-stream.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static void fn_Nls_Speex_Resampler(string srcFileName, string dstFileName, string comUUID, string paSTR);

        [DllImport("lib/r-platform-stream.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static void fn_Nls_Sound2Text_aliyun(string pcmFileName, string comUUID, string paSTR);

        [DllImport("lib/r-platform-stream.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static void fn_Nls_Sound2Text_xunfei_iat(string comUUID, string paSTR, string appid, string pcmFileName);

        [DllImport("lib/r-platform-stream.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int fn_ReadQrCode(string fileName, StringBuilder qrCode, int qrCodeSTRMaxLen, ref int qrCodeCount);

        [DllImport("lib/r-platform-stream.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static IntPtr fn_GaussianBlur(ref byte img_out, ref int imgLen_out, byte[] img, int imgLen, int width, int height, int channels, int radius);

        [DllImport("lib/r-platform-approxy.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static void fnGetUserAgent(StringBuilder szUserAgent, ref int nUserAgent);

        /// <summary>
        /// The FeiLuSuccess delegate passed here has to stay referenced by the caller for as long
        /// as the native library may call it back, for the same reason as notify and speechNotify.
        /// </summary>
        [DllImport("lib/approxy_feilu.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int fn_FeiLu_SendMessage_TelAgent(string host, int port, string sid, int telMontion, int inlineNumber, string oulineNumber,
            [MarshalAs(UnmanagedType.FunctionPtr)] FeiLuSuccess callbackPointer);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int FeiLuSuccess(string sid, int errorCode, string errorMsg, int errorMsgLen);

        [DllImport("lib/approxy_feilu.dll", CallingConvention = CallingConvention.StdCall)]
        public extern static int fn_FeiLu_SendMessage_TelAgent_PickUp(string host, int port, string oulineNumber);

        #endregion

        #region "MesEventService 事件定义管理"

        /// <summary>
        /// There is no duplicate check: adding the same service twice makes it receive each event
        /// twice. The lock is the same one onEvent holds while iterating, so adding during dispatch
        /// waits instead of breaking the enumeration.
        /// </summary>
        public static void addMesEventService(IMesEventService service)
        {
            lock (mesEventService)
            {
                mesEventService.Add(service);
                LOG.info("MesEventService:[{0}]", mesEventService.Count);
            }
        }

        /// <summary>
        /// Same locking and duplicate behaviour as addMesEventService, guarding the list
        /// onSpeechEvent iterates.
        /// </summary>
        public static void addNlsEventService(INlsEventService service)
        {
            lock (nlsEventService)
            {
                nlsEventService.Add(service);
                LOG.info("NlsEventService:[{0}]", nlsEventService.Count);
            }
        }

        /// <summary>
        /// List.Remove drops only the first match, so a service added twice stays registered once.
        /// The Contains check only decides whether the removal is logged.
        /// </summary>
        public static void delMesEventService(IMesEventService service)
        {
            lock (mesEventService)
            {
                if (mesEventService.Contains(service))
                {
                    mesEventService.Remove(service);
                    LOG.info("MesEventService:{0} IsDeleted!!!", service);
                }
            }
        }

        /// <summary>
        /// Fetches the user agent from the native engine on first use and caches it. If the fetch
        /// yields nothing, the cache stays empty and the next call tries again.
        /// </summary>
        public static string Get_szUserAgent()
        {
            if (string.IsNullOrWhiteSpace(szUserAgent))
            {
                // The buffer starts with capacity 32, and the text is used only if nUserAgent
                // comes back above 0.
                StringBuilder szUserAgentStr = new StringBuilder(32);
                int nUserAgent = 0;
                fnGetUserAgent(szUserAgentStr, ref nUserAgent);

                if (szUserAgentStr != null && nUserAgent > 0)
                {
                    szUserAgent = szUserAgentStr.ToString();
                    // The result is capped at 32 characters; for example, a 40-character value
                    // keeps its first 32.
                    if (szUserAgent.Length > 32)
                    {
                        szUserAgent = szUserAgent.Substring(0, 32);
                    }
                }
            }
            return szUserAgent;
        }
        /// <summary>
        /// Uses an exact, case-sensitive match against legalEventNames. Empty entries, such as
        /// those produced by "a;;b" or a trailing ';', are skipped and match nothing.
        /// </summary>
        public static bool filterEvent(string eventName)
        {
            foreach (string legalEventName in legalEventNames)
            {
                if (!string.IsNullOrEmpty(legalEventName) && legalEventName.Equals(eventName))
                {
                    return true;
                }
            }
            return false;
        }
        public static void onEvent(string eventName, string eventKey, string eventObj)
        {
            // Only payloads of legal events that pass IsBase64 are decoded. Any other payload,
            // including a non-Base64 one for a legal event, is dispatched unchanged.
            eventObj = filterEvent(eventName) && YwBase64.IsBase64(eventObj) ? YwBase64.Base64Decode(eventObj) : eventObj;
            if (mesEventService != null)
            {
                // The lock covers only creating and starting the threads, not the handlers
                // themselves, so a slow listener does not hold up registration or the other
                // listeners.
                lock (mesEventService)
                {
                    foreach (IMesEventService service in mesEventService)
                    {
                        // Each listener gets its own background thread per event, so delivery
                        // order across listeners and events is not fixed, and these threads do not
                        // keep the process alive at exit. Exceptions are caught and logged per
                        // listener.
                        ThreadStart start = delegate ()
                        {
                            try
                            {
                                service.onMesEvent(eventName, eventKey, eventObj);
                            }
                            catch (Exception ex)
                            {
                                LOG.error(string.Format("{0} onMesEvent", service), ex);
                            }
                        };
                        Thread thread = new Thread(start);
                        thread.Name = service.ToString();
                        thread.IsBackground = true;
                        thread.Start();
                    }
                }
            }
        }
        public static void onSpeechEvent(string eventName, string comUUID, int index, string ctxObj)
        {
            if (nlsEventService != null)
            {
                lock (nlsEventService)
                {
                    foreach (INlsEventService service in nlsEventService)
                    {
                        // Threads are started the same way as in onEvent, one per listener per
                        // event. Here the payload is passed unchanged and the last argument is an
                        // empty string.
                        ThreadStart start = delegate ()
                        {
                            service.onNlsEvent(eventName, comUUID, index, ctxObj, "");
                        };
                        Thread thread = new Thread(start);
                        thread.Name = service.ToString();
                        thread.IsBackground = true;
                        thread.Start();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns 0 without doing anything unless MesEngine_Start is exactly "1". When it is
        /// enabled, MesLegalEventNames has to be present, because Split is called on it directly.
        /// The native engine is initialised before the callbacks are registered.
        /// </summary>
        public int Start(string[] args)
        {
            string startStr = MesContext.Get_ConfigValue("MesEngine_Start");
            string legalEvent = MesContext.Get_ConfigValue("MesLegalEventNames");
            if (!"1".Equals(startStr)) {
                return 0;
            }
            LOG.debug("MesEngine Start ..");

            // AddRange appends, so a second Start duplicates the names; filterEvent only looks for
            // any match, so duplicates change nothing there.
            legalEventNames.AddRange(legalEvent.Split(';'));

            fn_InitEngine();

            SetApiNotifyCallback(notify);

            InjectApiNotifySpeech(speechNotify);

            return 0;
        }

        /// <summary>
        /// Returns 0 and leaves the native callbacks registered and the listener lists as they are.
        /// </summary>
        public int Stop(string[] args)
        {
            return 0;
        }
    }
}
