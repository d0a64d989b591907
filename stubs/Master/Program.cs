// Stand-in for the master PC: sends each JSON line typed on standard input to the screen at
// 127.0.0.1:24957 from one UDP socket, sends {"cmd":104} every 3 s as keep-alive, and prints
// every datagram that comes back. Loopback only.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
IPEndPoint screen = new IPEndPoint(IPAddress.Loopback, 24957);

void Send(string line)
{
    byte[] data = Encoding.UTF8.GetBytes(line);
    udp.Send(data, data.Length, screen);
}

new Thread(() =>
{
    while (true)
    {
        IPEndPoint from = null;
        try { Console.WriteLine(Encoding.UTF8.GetString(udp.Receive(ref from)).Replace("\r", "").Replace("\n", "")); }
        catch (SocketException) { }
    }
}) { IsBackground = true }.Start();

using Timer keepAlive = new Timer(_ => Send("{\"cmd\":104}"), null, 3000, 3000);
for (string line; (line = Console.ReadLine()) != null;)
    if (line.Trim().Length > 0)
        Send(line.Trim());
