using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace GolfPro.Example
{
    // Unity's part for GolfPro: the scene, MainScript, and the player loop in real time until
    // Application.Quit. Standard input, a line each:
    //   click X Y            a mouse click at screen pixel (X, Y), y from the bottom
    //   key NAME [NAME] [N]  keys held for N frames, two if not given (KeyCode names: Return, UpArrow, LeftAlt LeftControl, ...)
    //   {"C1":..}            a sensor board packet, {S} a switch board packet
    //   screen               prints what is on screen
    public static class Program
    {
        public static int Main()
        {
            Scene.Build();
            ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                for (string line; (line = Console.ReadLine()) != null;)
                    lines.Enqueue(line.Trim());
            }) { IsBackground = true }.Start();

            KeyCode[] held = null;
            int frames = 0;
            EngineHost.Run(() =>
            {
                if (held != null)
                {
                    if (--frames == 0)
                    {
                        EngineHost.Release(held);
                        held = null;
                    }
                    return;
                }
                if (!lines.TryDequeue(out string line))
                    return;
                try
                {
                    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (line.StartsWith("{\""))
                        SensorData.GetData.OnNext(line);
                    else if (line.StartsWith("{"))
                        SwitchData.GetData.OnNext(line);
                    else if (words.Length == 3 && words[0] == "click")
                    {
                        EngineHost.mousePosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]));
                        EngineHost.Release(KeyCode.Mouse0);
                    }
                    else if (words.Length > 1 && words[0] == "key")
                    {
                        held = words.Skip(1).TakeWhile(w => !char.IsDigit(w[0])).Select(Enum.Parse<KeyCode>).ToArray();
                        frames = words.Length > held.Length + 1 ? int.Parse(words[^1]) : 2;
                        EngineHost.Press(held);
                    }
                    else if (line == "screen")
                        Console.Write(EngineHost.Dump() + "--\n");
                    else if (line.Length > 0)
                        Console.Error.WriteLine("not an input line: " + line);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                }
            });
            return 0;
        }
    }
}
