/*
 * Drives a native UART on Android through static calls on the Java class held in nu, and receives
 * its replies through the Msg* string callback methods. After a connect report it polls with both
 * query strings every 3 s; on a failed connect or an error it retries Connect after 2 s. Incoming
 * text is sorted into sensor or switch traffic and handed to SensorData or SwitchData, with
 * _nSerialTpye remembering which kind was seen last.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using UnityEngine;

public class NativeInternaluart : Singleton<NativeInternaluart> {
    /// <summary>
    /// Every bridge call except LoadLibrary checks nu for null first and does nothing while it is
    /// null.
    /// </summary>
    AndroidJavaClass nu = null;
    AndroidJavaObject context = null;
    AndroidJavaClass unityPlayer = null;
    StringBuilder stringBuilder = new StringBuilder();
    bool _buffer_check = false;
    int _nAndroidSDK = 0;

    /// <summary>
    /// 0 while unknown, 1 for sensor data, 2 for switch data; it keeps its last value when a
    /// message matches neither.
    /// </summary>
    public int _nSerialTpye { get; private set; }

    public void StartA() {
        if (Application.platform == RuntimePlatform.Android) {
            ComPortInit();
        }
    }

    public void LoadLibrary() {
        nu.CallStatic("LoadLibrary");
    }

    public void ComPortInit() {
        if (nu != null){
            nu.CallStatic("Connect");
        }
    }

    /// <summary>
    /// The Msg* methods take a single string, the signature UnitySendMessage can target; these four
    /// only log.
    /// </summary>
    public void MsgInitialize(string _sMsg) {
        Debug.Log(string.Format("internal uart init : {0}", _sMsg));
    }

    public void MsgDeviceInfo(string _sMsg) {
        Debug.Log(string.Format("internal device info : {0}", _sMsg));
    }

    public void MsgDeviceCount(string _sMsg) {
        Debug.Log(string.Format("internal device count : {0}", _sMsg));
    }

    public void MsgReadDataCount(string _sMsg) {
        Debug.Log(string.Format("internal data count : {0}", _sMsg));
    }

    /// <summary>
    /// DEVICE &amp; ARCADE
    /// </summary>
    public void SendData() {
        // Sends both query forms so that either kind of board answers; the reply then sets
        // _nSerialTpye.
        if (nu != null){
            nu.CallStatic("NativeuartSend", "Q\n");
            nu.CallStatic("NativeuartSend", "{Q}\n");
        }
    }

    public void SendData(string _sData) {
        if (nu != null) {
            nu.CallStatic("NativeuartSend", _sData);
        }
    }

    /// <summary>
    /// _sMsg must read "true" or "false", in any case, or bool.Parse throws. On true, any running
    /// poll is replaced by one that starts after 0.2 s and repeats every 3 s.
    /// </summary>
    public void MsgDeviceConnect(string _sMsg) {

        if (bool.Parse(_sMsg)){

            if (IsInvoking(nameof(SendData))) {
                CancelInvoke(nameof(SendData));
            }

            InvokeRepeating(nameof(SendData), 0.2f, 3f);

        }else {
            // On false, pending work is cancelled and one reconnect is scheduled in 2 s.
            if (IsInvoking(nameof(Connect))){
                CancelInvoke(nameof(Connect));
            }

            if (IsInvoking(nameof(SendData))) {
                CancelInvoke(nameof(SendData));
            }

            Invoke(nameof(Connect), 2f);

            _nSerialTpye = 0; // 没找到设备就从0开始找
        }
    }

    /// <summary>
    /// Stops polling and pending reconnects, disconnects, resets the type and then schedules one
    /// reconnect in 2 s; the cancel just before Invoke keeps only one Connect pending.
    /// </summary>
    public void MsgSerlalError(string _sMsg) {

        if (IsInvoking(nameof(Connect))) {
            CancelInvoke(nameof(Connect));
        }

        if (IsInvoking(nameof(SendData))) {
            CancelInvoke(nameof(SendData));
        }

        Disconnect();
        _nSerialTpye = 0;

        Debug.Log(string.Format("internal uart error : {0}", _sMsg));

        if (IsInvoking(nameof(Connect))) {
            CancelInvoke(nameof(Connect));
        }

        Invoke(nameof(Connect), 2f);
    }

    /// <summary>
    /// Messages longer than one char are whole packets; single chars go to ReadData to be framed.
    /// Sensor keywords are tested first because a packet holding "DEV" also contains "D", which is
    /// on the switch list. A packet like {R} contains "R" and goes to SwitchData.
    /// </summary>
    public void MsgReadData(string _msg) {
        if (Application.platform == RuntimePlatform.Android) {

            if (_msg.Length > 1) {
                if (_msg.Contains("DEV") || _msg.Contains("KEY") || _msg.Contains("E1") || _msg.Contains("ERR") || _msg.Contains("HC") || _msg.Contains("EC") || _msg.Contains("C1") || _msg.Contains("RESET") || _msg.Contains("TEMPER")) {
                    _nSerialTpye = 1;
                }else if (_msg.Contains("ARCADE") || _msg.Contains("U") || _msg.Contains("D") || _msg.Contains("L") || _msg.Contains("R") || _msg.Contains("M") || _msg.Contains("S")) {
                    _nSerialTpye = 2;
                }

                if (_nSerialTpye == 1) {
                    Singleton<SensorData>.Instance.SerialPacket(_msg);
                }else if (_nSerialTpye == 2) {
                    Singleton<SwitchData>.Instance.SerialPacket(_msg);
                }
            } else {
                ReadData(_msg);
            }
        }
    }

    /// <summary>
    /// Builds a frame from '{' to '}' one char at a time and drops chars outside a frame. Only
    /// "DEV" or "ARCADE" in a finished frame changes _nSerialTpye, so other frames follow the last
    /// type seen, and they are discarded while the type is 0.
    /// </summary>
    private void ReadData(string _char) {
        if (_char.Equals("{")) {
            _buffer_check = true;
            stringBuilder.Append(_char);
        }else if (_char.Equals("}")){
            _buffer_check = false;
            stringBuilder.Append(_char);

            string _sMSG = stringBuilder.ToString();
            stringBuilder.Clear();

            if (Application.platform == RuntimePlatform.Android) {
                if (_sMSG.Contains("DEV")) {
                    _nSerialTpye = 1;
                } else if (_sMSG.Contains("ARCADE")) {
                    _nSerialTpye = 2;
                }

                if (_nSerialTpye == 1) {
                    Singleton<SensorData>.Instance.SerialPacket(_sMSG);
                } else if (_nSerialTpye == 2) {
                    Singleton<SwitchData>.Instance.SerialPacket(_sMSG);
                }
            }
        }else {
            if (_buffer_check) {
                stringBuilder.Append(_char);
            }
        }
    }

    public void Connect() {
        if (nu != null){
            nu.CallStatic("NativeuartConnect");
        }
    }

    /// <summary>
    /// Cancels polling and reconnects before asking the native side to disconnect, so neither
    /// scheduled call runs afterwards.
    /// </summary>
    public void Disconnect() {
        if (IsInvoking(nameof(Connect))) {
            CancelInvoke(nameof(Connect));
        }

        if (IsInvoking(nameof(SendData))) {
            CancelInvoke(nameof(SendData));
        }

        if (nu != null){
            nu.CallStatic("NativeuartDisconnect");
        }
    }

    public void FullScreenCheck() {
        if (nu != null) {
            nu.CallStatic("FullScreenModeCheckCilck");
        }
    }

    internal void AppQuit() {
        if (nu != null) {
            nu.CallStatic("AppQuit");
        }
    }
}
