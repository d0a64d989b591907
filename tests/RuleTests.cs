using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GolfPro.Tests
{
    // The rules that the jobs rest on: hit rules of the target sets, sensor channels, config files,
    // where replies go, the network time-out and the firmware's error packets.
    public class RuleTests
    {
        [Theory]
        [InlineData(1, "540 1600;540 1600;540 960;540 320", 3, 1)] // B: a row's target; the same row again
        [InlineData(2, "150 1500;150 1500;290 1500;400 1500;700 1500;400 1000;650 1000;900 1000", 6, 2)] // C: down again, between targets
        [InlineData(3, "250 1120;250 1120;300 200;800 1120;250 620;800 720;540 1620", 5, 2)] // D: down again, outside every region
        public void TargetSet_HitsByRegion_MissesBetweenAndOnDownTargets(int set, string clicks, int hit, int miss)
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send("{\"cmd\":3,\"gindex\":" + set + "}");
            screen.WaitFor("Type ");
            screen.Send(clicks.Split(';').Select(c => "click " + c).ToArray());
            master.WaitForCounts(hit, miss);
            master.WaitFor(301);
        }

        [Fact]
        public void TargetSetA_HitOnlyOnTheTargetsSideOfItsRow()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send("{\"cmd\":3,\"gindex\":0}");
            string[] targets = screen.WaitFor("Type A 5").Split('\n').Where(l => l.Contains("Type A ")).ToArray();
            int[] rowTop = { 204, 425, 645, 867, 1086, 1309 };
            string Click(int row, bool ownSide) => string.Format("click {0} {1}", targets[row].Contains("(395,") == ownSide ? 300 : 800, 1920 - rowTop[row] - 72);
            screen.Send(Click(0, false), Click(0, true), Click(0, true), "click 300 1540"); // other side, hit, down already, between rows
            screen.Send(Enumerable.Range(1, 5).Select(row => Click(row, true)).ToArray());
            master.WaitForCounts(6, 3);
            master.WaitFor(301);
        }

        [Fact]
        public void Config_WrittenOnceAndReadBack_SBSwapsSensorChannels()
        {
            string folder;
            using (Screen first = new Screen())
                folder = first.Folder;
            JObject config = JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")));
            config["SB"] = true; // the sensor board mounted upside down
            File.WriteAllText(Path.Combine(folder, "config.json"), config.ToString());

            using Screen screen = new Screen(folder);
            using Master master = new Master();
            Assert.True((bool)screen.File("config.json")["SB"]);
            master.Send("{\"cmd\":3,\"gindex\":3}");
            screen.WaitFor("Type D 0");
            screen.Send(screen.Packet(300, 200, upsideDown: true));
            screen.AssertMarkerAt(300, 200);
        }

        [Fact]
        public void Replies_GoToSender_UntilCmd100_ThenToItsIpAtSendersPort()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            using Master server = new Master("127.0.0.2", master.Port);
            master.Send("{\"cmd\":104}");
            master.WaitFor(104);
            master.Send("{\"cmd\":100,\"gindex\":1,\"IP\":\"127.0.0.2\"}");
            master.Send("{\"cmd\":104}");
            server.WaitFor(104);
            Assert.Single(master.Received(104));
        }

        [Fact]
        public void SilentMaster_LeavesAfterTwelveSecondsOrMore()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send(JobTests.Join);
            screen.WaitFor("WAIT FOR START");
            Stopwatch silence = Stopwatch.StartNew();
            Thread.Sleep(10000);
            Assert.Contains("SLAVE 03", screen.Show());
            screen.WaitFor("SLAVE 00", 20);
            Assert.True(silence.Elapsed.TotalSeconds > 11);
        }

        [Fact]
        public void ErrorCounts_KeptAcrossRestarts_NotCountedFromFirmware424()
        {
            string folder;
            using (Screen first = new Screen())
            {
                folder = first.Folder;
                first.Send("{\"E1\":1}");
                Screen.Until(() => first.Count("error") == 1 ? "" : null, "an error counted");
            }
            using Screen screen = new Screen(folder);
            screen.Send("{\"E1\":1}");
            Screen.Until(() => screen.Count("error") == 2 ? "" : null, "the count restored and counted on");
            screen.Send("{\"DEV\":451}", "{\"E1\":1}", screen.Packet(300, 200));
            screen.Show();
            Assert.Equal(2, screen.Count("error"));
            Assert.Equal(0, screen.Count("detection"));
            Assert.Single(File.ReadAllLines(Path.Combine(folder, "mhlog.txt")));
        }
    }
}
