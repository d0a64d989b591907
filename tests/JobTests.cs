using System.IO;
using System.Threading;
using Xunit;

namespace GolfPro.Tests
{
    // One test for each job of the screen, each on a fresh screen process.
    public class JobTests
    {
        public const string Join = "{\"cmd\":100,\"gindex\":3,\"IP\":\"127.0.0.1\"}";

        [Fact]
        public void StartUp_ShowsBootScreen_WritesDefaultConfig_OpensUdp()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            string shown = screen.Show();
            Assert.Contains("System Text text=\"WAITING FOR SERVER\\n\"", shown);
            Assert.Contains("Ver Text text=\"VER : 1.0(SLAVE)\"", shown);
            Assert.Contains("Exit Button", shown);
            Assert.Contains("UI Disconnect Image/Loding Progress Image", shown);
            Assert.Equal("sensor", (string)screen.File("config.json")["warningtype"]);
            Assert.Equal(10.0, (double)screen.File("sensor.json")["tick"]);
            master.Send("{\"cmd\":104}");
            master.WaitFor(104);
        }

        [Fact]
        public void JoinMaster_SetsNumber_AnswersKeepAlive_LeavesOnCmd101()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send(Join);
            Assert.Contains("Device Number Text text=\"SLAVE 03\"", screen.WaitFor("text=\"CONNECT\\n\""));
            screen.WaitFor("text=\"WAIT FOR START\\n\"");
            master.Send("{\"cmd\":105,\"gindex\":7}");
            screen.WaitFor("SLAVE 07");
            master.Send("{\"cmd\":103,\"gindex\":5}");
            screen.WaitFor("SLAVE 05");
            master.Send("{\"cmd\":104}");
            master.WaitFor(104);
            master.Send("{\"cmd\":101}");
            string shown = screen.WaitFor("SLAVE 00");
            Assert.Contains("WAITING FOR SERVER", shown);
            Assert.Contains("Exit Button", shown);
        }

        [Fact]
        public void Round_StandByThenUp_ClearedByClicks_ReportedToMaster()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send("{\"cmd\":0,\"gindex\":1}");
            screen.WaitFor("Info Text text=\"STAND BY\"");
            screen.WaitFor("TimerUI text=\"\\r\\n       ■\"", 4); // the timer's last pattern too, before UP
            screen.WaitFor("TimerUI text=\"UP\"");
            screen.Send("click 540 1600", "click 540 960", "click 540 320");
            screen.WaitFor("Info Text text=\"CLEAR\"");
            master.WaitFor(301);
            master.WaitForCounts(3, 0);
        }

        [Fact]
        public void EndOfRound_StopsStream_ShowsExitButton_ThenShooterReady()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send("{\"cmd\":3,\"gindex\":1}");
            master.WaitFor(302);
            master.Send("{\"cmd\":1}");
            Assert.DoesNotContain("Exit Button", screen.WaitFor("Info Text text=\"END\""));
            screen.WaitFor("Exit Button");
            int streamed = master.Received(302).Length;
            Thread.Sleep(500);
            Assert.Equal(streamed, master.Received(302).Length);
            master.Send("{\"cmd\":2}");
            screen.WaitFor("SHOOTER READY");
        }

        [Theory]
        [InlineData("click 1000 1860")]
        [InlineData("{S}")]
        [InlineData("{\"cmd\":4}")]
        public void Quit_ByExitButton_ByMenuInRound_ByCmd4(string how)
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            if (how.Contains("cmd"))
                master.Send(how);
            else if (how == "{S}")
            {
                master.Send("{\"cmd\":3,\"gindex\":1}");
                screen.WaitFor("Type B 0");
                screen.Send("{S}", "{S}"); // the menu, then its CP button
            }
            else
                screen.Send(how);
            Assert.True(screen.Exited());
        }

        [Fact]
        public void SensorBoard_CountsErrors_HidesSpinner_ShootsWherePacketSays()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            screen.Send("{\"E1\":1}");
            Screen.Until(() => screen.Count("error") == 1 ? "" : null, "an error counted");
            screen.Send("{\"DEV\":451}");
            Screen.Until(() => screen.Show().Contains("UI Disconnect Image") ? null : "", "the spinner hidden");
            master.Send("{\"cmd\":3,\"gindex\":3}");
            screen.WaitFor("Type D 0");
            screen.Send(screen.Packet(300, 200)); // outside set D's targets
            screen.AssertMarkerAt(300, 200);
            screen.Send(screen.Packet(800, 720)); // its target 3
            master.WaitForCounts(1, 1);
            screen.Send("{\"C1\":300,\"C2\":300}"); // a packet cut short is reported, not counted
            Screen.Until(() => screen.Logged().Contains("SensorData.SerialPacket") ? "" : null, "the cut packet reported");
            Assert.Equal(2, File.ReadAllLines(Path.Combine(screen.Folder, "mhlog.txt")).Length);
        }

        [Fact]
        public void SwitchBoardAndKeyboard_DriveRoundAndBootMenus()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            screen.Send("{ARCADE}");
            Screen.Until(() => screen.Show().Contains("UI Disconnect Image") ? null : "", "the spinner hidden");
            master.Send("{\"cmd\":3,\"gindex\":1}");
            screen.WaitFor("Type B 0");
            screen.Send("key RightArrow", "key Return");
            screen.WaitFor("played: Move Button");
            screen.Send("key LeftAlt LeftControl 4"); // held four frames: M, then SM once
            Assert.EndsWith("played: Move Button Button Button", screen.Show());
            master.Send("{\"cmd\":2}");
            screen.WaitFor("SHOOTER READY");
            screen.Send("key LeftAlt LeftControl"); // M, then SM: quit from the boot menu
            Assert.True(screen.Exited());
        }

        [Fact]
        public void Sounds_PlayedByGroupAndName()
        {
            using Screen screen = new Screen();
            using Master master = new Master();
            master.Send("{\"cmd\":0,\"gindex\":1}");
            screen.WaitFor("TimerUI text=\"UP\"");
            screen.Send(screen.Packet(540, 1600), screen.Packet(540, 1600)); // a hit, then the same target down
            screen.WaitFor("played: standby Beep HitG2 MissB1");
        }
    }
}
