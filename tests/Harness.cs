using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // one screen at a time: UDP 24957 is fixed

namespace GolfPro.Tests
{
    // The screen as the example runs it, in its own process and a fresh folder, fed on standard input.
    public sealed class Screen : IDisposable
    {
        readonly Process process;
        readonly List<string> output = new List<string>();
        readonly List<string> logged = new List<string>();
        public readonly string Folder;

        public Screen(string folder = null)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("golfpro").FullName;
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GolfPro.Example.dll") + "\"")
            {
                WorkingDirectory = Folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            process = Process.Start(start);
            process.OutputDataReceived += (_, e) => { lock (output) output.Add(e.Data); };
            process.ErrorDataReceived += (_, e) => { lock (logged) logged.Add(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            WaitFor("WAITING FOR SERVER");
        }

        public void Send(params string[] lines)
        {
            foreach (string line in lines)
                process.StandardInput.WriteLine(line);
        }

        // The stand-in's dump of what is on screen.
        public string Show()
        {
            int from;
            lock (output)
                from = output.Count;
            Send("screen");
            return Until(() =>
            {
                lock (output)
                {
                    int end = output.IndexOf("--", from);
                    return end < 0 ? null : string.Join("\n", output.Skip(from).Take(end - from));
                }
            }, "a screen dump");
        }

        // What the screen has logged (Debug.Log) so far.
        public string Logged()
        {
            lock (logged)
                return string.Join("\n", logged);
        }

        public string WaitFor(string text, int seconds = 20) => Until(() => Show() is string shown && shown.Contains(text) ? shown : null, text, seconds);

        public bool Exited(int seconds = 20) => process.WaitForExit(seconds * 1000) && process.ExitCode == 0;

        public JObject File(string name) => JObject.Parse(System.IO.File.ReadAllText(Path.Combine(Folder, name)));

        // A sensor board packet for a shot at screen pixel (x, y), y from the bottom, from the
        // sensor layout in the screen's sensor.json: counts of arrival at the speed of sound at 25 C.
        public string Packet(double x, double y, bool upsideDown = false)
        {
            JObject sensor = File("sensor.json");
            double speed = (331.3 + 0.606 * 25) / 1000, pixel = (double)sensor["pixel"];
            double[] counts = Enumerable.Range(1, 4).Select(i => Math.Sqrt(Math.Pow(x * pixel - (double)sensor["x" + i], 2)
                + Math.Pow((1920 - y) * pixel - (double)sensor["y" + i], 2)) / speed / (double)sensor["tick"]).ToArray();
            int[] c = counts.Select(t => (int)Math.Round(300 + t - counts.Min())).ToArray();
            if (upsideDown)
                c = new[] { c[2], c[3], c[0], c[1] };
            return string.Format("{{\"C1\":{0},\"C2\":{1},\"C3\":{2},\"C4\":{3},\"T\":25.0}}", c[0], c[1], c[2], c[3]);
        }

        // A count in mhlog.json, or -1 while there is none.
        public int Count(string name)
        {
            try { return (int)File("mhlog.json")[name]; }
            catch (Exception) { return -1; }
        }

        // The shot marker stands where the shot at screen pixel (x, y) was, within 3 pixels.
        public void AssertMarkerAt(double x, double y)
        {
            string[] at = WaitFor("Bullet(Clone) at").Split('\n').First(l => l.Contains("Bullet(Clone) at")).Split('(', ',', ')');
            Assert.InRange(double.Parse(at[3]), x - 540 - 3, x - 540 + 3);
            Assert.InRange(double.Parse(at[4]), y - 960 - 3, y - 960 + 3);
        }

        public static T Until<T>(Func<T> probe, string what, int seconds = 20) where T : class
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (T found; clock.Elapsed.TotalSeconds < seconds; Thread.Sleep(50))
                if ((found = probe()) != null)
                    return found;
            throw new TimeoutException("no " + what + " within " + seconds + " s");
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.WaitForExit();
        }
    }

    // The master PC: one UDP socket on 127.0.0.1 that commands the screen and keeps what comes back.
    public sealed class Master : IDisposable
    {
        readonly UdpClient udp;
        readonly List<JObject> received = new List<JObject>();

        public Master(string address = "127.0.0.1", int port = 0)
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
            new Thread(() =>
            {
                try
                {
                    for (IPEndPoint from = null; ; )
                    {
                        JObject message = JObject.Parse(Encoding.UTF8.GetString(udp.Receive(ref from)));
                        lock (received)
                            received.Add(message);
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        public void Send(string json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json);
            udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 24957));
        }

        public JObject[] Received(int cmd)
        {
            lock (received)
                return received.Where(m => (int)m["cmd"] == cmd).ToArray();
        }

        public JObject WaitFor(int cmd, Func<JObject, bool> match = null, int seconds = 20) =>
            Screen.Until(() => Received(cmd).FirstOrDefault(match ?? (_ => true)), "cmd " + cmd, seconds);

        // The last {"cmd":302} of the stream once it shows these counts.
        public void WaitForCounts(int hit, int miss) => WaitFor(302, m => (int)m["hit"] == hit && (int)m["miss"] == miss);

        public void Dispose() => udp.Dispose();
    }
}
