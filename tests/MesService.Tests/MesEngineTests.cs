/*
 * Tests MesEngine's event dispatch with the test class itself registered as both service kinds.
 * Each callback appends a line to the received queue, and Next reads that queue with a five-second
 * limit. Events are fed as tab-separated lines in a file whose path is set in the APINOTIFY_EVENTS
 * environment variable. The tests cover a full run through MesService.Main, a start switched off
 * by config, removing a service, and the results of the other platform calls.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using System.Threading;
using com.rallarex.working;
using Xunit;

namespace MesService.Tests
{
    public class MesEngineTests : IMesEventService, INlsEventService
    {
        /// <summary>
        /// Callbacks may run on another thread, so a blocking collection is used and read with a
        /// timeout.
        /// </summary>
        private BlockingCollection<string> received = new BlockingCollection<string>();

        void IMesEventService.onMesEvent(string eventName, string eventKey, string eventObj)
        {
            received.Add("mes " + eventName + " " + eventKey + " " + eventObj);
        }

        void INlsEventService.onNlsEvent(string eventName, string commUUID, int index, string ctxObj, string extObj)
        {
            received.Add("nls " + eventName + " " + commUUID + " " + index + " " + ctxObj);
        }

        private string Next()
        {
            string item;
            Assert.True(received.TryTake(out item, 5000), "no event arrived");
            return item;
        }

        private static void FeedEvents(string root, params string[] lines)
        {
            string events = Path.Combine(root, "events.txt");
            // Lines are joined with a newline and one more is added, so the last event also ends
            // with a newline.
            File.WriteAllText(events, string.Join("\n", lines) + "\n");
            Environment.SetEnvironmentVariable("APINOTIFY_EVENTS", events);
        }

        [Fact]
        public void TheStartHandsPlatformEventsToTheRegisteredServices()
        {
            string root = TestConf.Use();
            // scanned is the base64 of the UTF-8 text 扫码 ok. The expected results show that
            // MesScan receives it decoded, that MesReport's invalid base64 passes unchanged, and
            // that Other receives the base64 text untouched.
            string scanned = Convert.ToBase64String(Encoding.UTF8.GetBytes("扫码 ok"));
            FeedEvents(root,
                "mes\tMesScan\tk1\t" + scanned,
                "mes\tMesReport\tk2\tnot base64!",
                "mes\tOther\tk3\t" + scanned,
                "nls\tAsr\tuuid-1\t3\tctx text");
            // Main also registers its own LogEventService, so each event reaches both this class
            // and the logger.
            MesEngine.addMesEventService(this);
            MesEngine.addNlsEventService(this);
            TextWriter stdout = Console.Out;
            TextReader stdin = Console.In;
            StringWriter log = new StringWriter();
            try
            {
                // Output is captured so the logger's lines can be searched. The empty input makes
                // Main's ReadLine return at once, so Stop runs before Main returns.
                Console.SetOut(log);
                Console.SetIn(new StringReader(""));
                com.rallarex.working.MesService.Main(new string[0]);

                string[] got = { Next(), Next(), Next(), Next() };
                // Delivery order is not asserted, so the four events are sorted ordinally before
                // the comparison.
                Array.Sort(got, StringComparer.Ordinal);
                Assert.Equal(new[] {
                    "mes MesReport k2 not base64!",
                    "mes MesScan k1 扫码 ok",
                    "mes Other k3 " + scanned,
                    "nls Asr uuid-1 3 ctx text" }, got);
                // Polls for up to about five seconds (50 × 100 ms), because the logger's line for
                // the last event may arrive after this class received it.
                for (int i = 0; i < 50 && !log.ToString().Contains("NlsEvent name=Asr commUUID=uuid-1 index=3"); i++)
                {
                    Thread.Sleep(100);
                }
                Assert.Contains("MesEvent name=MesScan key=k1 obj=扫码 ok", log.ToString());
                Assert.Contains("NlsEvent name=Asr commUUID=uuid-1 index=3 obj=ctx text", log.ToString());
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetIn(stdin);
                Environment.SetEnvironmentVariable("APINOTIFY_EVENTS", null);
                MesEngine.delMesEventService(this);
            }
        }

        [Fact]
        public void StartWithoutTheSwitchLeavesThePlatformAlone()
        {
            string root = TestConf.Use();
            // Storing MesEngine_Start as 0 and reloading switches the start off.
            MesContext.Set_ConfigValue("默认设置", "MesEngine_Start", "0");
            MesContext.Reload_ConfigKeyValMap();
            FeedEvents(root, "mes\tMesScan\tk1\tx");
            int legal = MesEngine.legalEventNames.Count;
            MesEngine.addMesEventService(this);
            try
            {
                // Start is expected to return 0, to deliver nothing within half a second, and to
                // leave legalEventNames at its earlier size.
                Assert.Equal(0, new MesEngine().Start(new string[0]));
                Assert.False(received.TryTake(out _, 500));
                Assert.Equal(legal, MesEngine.legalEventNames.Count);
            }
            finally
            {
                Environment.SetEnvironmentVariable("APINOTIFY_EVENTS", null);
                MesEngine.delMesEventService(this);
            }
        }

        [Fact]
        public void ARemovedServiceGetsNoMoreEvents()
        {
            // The second instance has its own queue, so events for each registration can be told
            // apart.
            MesEngineTests other = new MesEngineTests();
            MesEngine.addMesEventService(this);
            MesEngine.addMesEventService(other);
            MesEngine.delMesEventService(this);
            MesEngine.onEvent("Other", "k", "v");
            Assert.Equal("mes Other k v", other.Next());
            MesEngine.delMesEventService(other);
            // The event was raised while only other was registered, so this queue must stay empty.
            Assert.False(received.TryTake(out _, 300));
        }

        [Fact]
        public void TheOtherPlatformCallsReturn()
        {
            string dir = TestConf.NewFolder();
            string pcm = Path.Combine(dir, "in.pcm");
            string resampled = Path.Combine(dir, "out.pcm");
            File.WriteAllBytes(pcm, new byte[] { 1, 2, 3 });
            // The resampler is expected to copy the input bytes unchanged to the output path.
            MesEngine.fn_Nls_Speex_Resampler(pcm, resampled, "uuid-1", "");
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(resampled));
            MesEngine.fn_Nls_Sound2Text_aliyun(resampled, "uuid-1", "");
            MesEngine.fn_Nls_Sound2Text_xunfei_iat("uuid-1", "", "appid", resampled);

            StringBuilder qrCode = new StringBuilder(64);
            int qrCodeCount = -1;
            // Reading a QR code from these three bytes is expected to overwrite the -1 count with
            // 0.
            MesEngine.fn_ReadQrCode(pcm, qrCode, 64, ref qrCodeCount);
            Assert.Equal(0, qrCodeCount);

            byte[] img = { 9, 8, 7, 6 };
            byte[] blurred = new byte[4];
            int blurredLen = 0;
            // The first element of blurred is passed by ref as the output buffer. The call is
            // expected to copy the four input bytes into it and set the length to 4.
            MesEngine.fn_GaussianBlur(ref blurred[0], ref blurredLen, img, img.Length, 2, 2, 1, 1);
            Assert.Equal(img, blurred);
            Assert.Equal(4, blurredLen);

            // Both calls are expected to return 0, and the callback given also just returns 0.
            Assert.Equal(0, MesEngine.fn_FeiLu_SendMessage_TelAgent("localhost", 0, "sid", 0, 0, "", (sid, code, msg, len) => 0));
            Assert.Equal(0, MesEngine.fn_FeiLu_SendMessage_TelAgent_PickUp("localhost", 0, ""));
        }
    }
}
