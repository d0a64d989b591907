/*
 * Announces this machine's IPv4 address by UDP broadcast on port 1490, once at start and then
 * every 10 s, as a JSON object with an "ip" key. It also has a receive path: a background loop
 * queues incoming datagrams under a lock, and a coroutine drains the queue on the main thread and
 * logs each packet.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;

public class UdpSocket : Singleton<UdpSocket> {
    int _nPort = 1490;
    private string _sIP;
    private string _sBroadIP;

    UdpClient udpClient;
    IPEndPoint remoteEP = null;

    Thread thread = null;
    byte[] recvBuf = new byte[128];
    object buffer_lock = new object();
    Queue<string> netBuffer = new Queue<string>();
    IPEndPoint _broadRemoteEP = null;
    IEnumerator LoopSendIP = null;
    WaitForSeconds wait = new WaitForSeconds(10.0f);
    private void ThisGetIP() {

        string hostName = Dns.GetHostName();
        _sIP = "127.0.0.1";

        foreach (var ip_address in Dns.GetHostEntry(hostName).AddressList) {

            if (ip_address.AddressFamily == AddressFamily.InterNetwork) {
                _sIP = ip_address.ToString();
                break;
            }
        }

        var _nPos = _sIP.LastIndexOf('.');
        _sBroadIP = string.Format("{0}.255", _sIP.Substring(0, _nPos));
    }

    void Start() {
        try{
            ThisGetIP();
            _broadRemoteEP = new IPEndPoint(IPAddress.Parse(_sBroadIP), _nPort);

            // Binding to 1490 makes the same port both the local listening port and the broadcast
            // target; any failure in Start is only logged.
            udpClient = new UdpClient(_nPort);
            udpClient.EnableBroadcast = true;
            LoopSendIP = SendLoopThisIP();
            StartCoroutine(LoopSendIP);
        }catch(Exception e) {
            Debug.Log(e);
        }
    }

    /// <summary>
    /// Stops the broadcast, ends the receive thread and closes the socket.
    /// </summary>
    void OnApplicationQuit() {
        try {
            StopCoroutine(LoopSendIP);
        }catch {

        }

        if (thread != null) {
            thread.Abort();
        }

        if (udpClient != null) {
            udpClient.Close();
        }
    }

    /// <summary>
    /// Blocks in Receive; each datagram is decoded as ASCII, stripped of NUL chars and queued under
    /// buffer_lock. Exceptions are swallowed and the loop keeps receiving.
    /// </summary>
    void ThreadMethod() {
        while (true) {
            try {
                IPEndPoint _ep = null;
                byte[] result = udpClient.Receive(ref _ep);
                string data = Encoding.ASCII.GetString(result);
                data = data.Replace("\0", string.Empty);
                lock (buffer_lock) {
                    netBuffer.Enqueue(data);
                }
                Array.Clear(recvBuf, 0, recvBuf.Length);
            } catch {

            }
        }
    }

    IEnumerator buffer_update() {
        while (true) {
            yield return null;
            BufferSystem();
        }
    }

    /// <summary>
    /// Dequeues every waiting packet in one call, taking the lock for each item.
    /// </summary>
    void BufferSystem() {
        while (netBuffer.Count != 0) {
            string packet = null;
            lock (buffer_lock) {
                packet = netBuffer.Dequeue();
            }
            Debug.Log("server ->" + packet);
        }
    }

    void Send(string a) {
        byte[] data = Encoding.UTF8.GetBytes(a);

        udpClient.Send(data, data.Length, _broadRemoteEP);
    }

    /// <summary>
    /// The payload is built once from _sIP and resent unchanged; the cached WaitForSeconds is
    /// reused for every cycle.
    /// </summary>
    IEnumerator SendLoopThisIP() {
        JObject jObject = new JObject();
        jObject.Add("ip", _sIP);

        Send(jObject.ToString());

        while (true) {
            yield return wait;
            Send(jObject.ToString());
        }
    }
}
