/*
 * Receives UDP text commands on a background thread and passes them to callbacks on the main
 * thread, and sends replies. StartA binds the port and starts the receive loop. Each datagram is
 * decoded as UTF-8, stripped of NUL characters and pushed into netData, which each
 * OnCallbackCommadEnded call subscribes to once more through ObserveOnMainThread. UdpSend sends
 * nothing until a first datagram has set remoteEP.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UniRx;
using UnityEngine;

// 마스터 PC 와의 UDP 통신: 받은 명령은 메인 스레드로 넘긴다
public class UdpSocketUnirx : Singleton<UdpSocketUnirx> {
    public int _nDeviceIndex;
    public string _sServerIP;

    UdpClient udpClient;
    IPEndPoint remoteEP = null;
    Subject<string> netData = new Subject<string>();

    public void StartA(int _nPort) {
        udpClient = new UdpClient(_nPort);
        Thread thread = new Thread(ThreadMethod) { IsBackground = true };
        thread.Start();
    }

    public void OnCallbackCommadEnded(Action<string> callback) {
        netData.ObserveOnMainThread().Subscribe(a => {
            callback(a);
        });
    }

    void ThreadMethod() {
        while (udpClient != null) {
            try {
                IPEndPoint _ep = null;
                byte[] result = udpClient.Receive(ref _ep);
                remoteEP = _ep;
                netData.OnNext(Encoding.UTF8.GetString(result).Replace("\0", string.Empty));
            } catch {

            }
        }
    }

    // cmd 100 전에는 마지막 명령을 보낸 곳으로, 그 후에는 서버 IP 로 (명령이 온 포트)
    public void UdpSend(string _sData) {
        if (remoteEP == null)
            return;

        IPEndPoint _ep = string.IsNullOrEmpty(_sServerIP) ? remoteEP : new IPEndPoint(IPAddress.Parse(_sServerIP), remoteEP.Port);
        byte[] data = Encoding.UTF8.GetBytes(_sData);
        udpClient.Send(data, data.Length, _ep);
    }

    public void Quit() {
        UdpClient _client = udpClient;
        // Clearing the field before Close ends the loop: the blocked Receive throws, the empty
        // catch swallows it, and the while test then sees null.
        udpClient = null;
        if (_client != null) {
            _client.Close();
        }
    }
}
