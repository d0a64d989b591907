/*
 * Receives switch packets, strips their frame characters, and either hides the connection panel
 * for the ARCADE identification or passes the key text to the single registered handler. As in
 * SensorData, StartA creates the subject that ComPort publishes to and moves handling to the main
 * thread.
 */
using UniRx;
using UnityEngine;

public class SwitchData : Singleton<SwitchData> {

    public IObservable<string> OnComPortData {
        get {
            return GetData;
        }
    }

    public static Subject<string> GetData = null;
    public delegate void OnCallbackKey(string _sKey);

    private event OnCallbackKey CallbackKeyEnded = null;

    public void StartA() {
        GetData = new Subject<string>();
        OnComPortData.ObserveOnMainThread().Subscribe(a => {
            SerialPacket(a);
        });
    }

    /// <summary>
    /// Drops the first and last char, so {U} becomes U; an empty string throws, and SerialPacket
    /// logs it.
    /// </summary>
    private string ReplaceData(string _sData) {
        string s = _sData.Remove(0, 1);
        return s.Remove(s.Length - 1);
    }

    public void SerialPacket(string _sData) {
        try{
            _sData = ReplaceData(_sData);
            if (_sData.Equals("ARCADE")) {
                Singleton<ConnectPanel>.Instance.IsHide = true;
            } else {
                CallbackKeyEnded?.Invoke(_sData);
            }
        }catch(System.Exception e) {
            Debug.Log(e);
        }
    }

    void OnKeyEnded(string _sKey) {
        CallbackKeyEnded(_sKey);
    }

    /// <summary>
    /// Assignment replaces any earlier handler.
    /// </summary>
    public void OnCallbackKeyEnded(OnCallbackKey onCallbackKey) {
        CallbackKeyEnded = onCallbackKey;
    }
}
