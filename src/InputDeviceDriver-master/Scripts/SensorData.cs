/*
 * Turns sensor packets into touch positions. ComPort publishes framed JSON text to the static
 * GetData subject, and StartA subscribes so that each packet is parsed on Unity's main thread.
 * SerialPacket reports error codes and records the device version from a DEV packet. For readings,
 * it runs the four channel values and the temperature through NewMath and passes the result, with
 * y flipped, to the registered touch handler.
 */
using Newtonsoft.Json.Linq;
using System;
using UniRx;
using UnityEngine;

public class SensorData : Singleton<SensorData> {

    public static DateTime _sDateTime;
    public static DateTime _eDateTime;
    public static DateTime _nDateTime;

    public bool _bIsConnection;
    /// <summary>
    /// Device version from the last DEV packet; it is 0 until one arrives, so the below-424
    /// branches apply until then.
    /// </summary>
    private int nDevVer;

    public UniRx.IObservable<string> OnComPortData {
        get {
            return GetData;
        }
    }

    /// <summary>
    /// Null until StartA runs, so StartA must come before ComPort delivers its first frame.
    /// </summary>
    public static Subject<string> GetData = null;
    public delegate void OnCallbackTouch(float x, float y, bool show);
    public delegate void OnCallbackErr(int ec);

    private event OnCallbackTouch CallbackTouchEnded = null;
    private event OnCallbackErr CallbackErrChecked = null;

    public void StartA() {
        GetData = new Subject<string>();
        OnComPortData.ObserveOnMainThread().Subscribe(a => {
            SerialPacket(a);
        });
    }

    // Ex) {"C1":+350,"C2":+649,"C3":+631,"C4":+689,"T":+29.800,"DEV":451}
    public void SerialPacket(string a) {
        // Keys are tested in the order E1, ERR, HC, KEY, RESET, DEV; only a packet with none of
        // them is read as a measurement, and one without C1 to C4 then throws and is logged.
        // int.Parse accepts the leading '+' in values like +350.
        try {
            JObject _jobject = JObject.Parse(a);

            if (_jobject.ContainsKey("E1")) {
                int _value = int.Parse(_jobject["E1"].ToString());
                CallbackErrChecked?.Invoke(_value);

                // For device versions below 424, each error also adds to the log manager's error
                // count.
                if (nDevVer < 424) {
                    MHLogManager.AddError();
                }

            }else if (_jobject.ContainsKey("ERR")) {
            }else if (_jobject.ContainsKey("HC")) {
            }else if (_jobject.ContainsKey("KEY")) {
            }else if (_jobject.ContainsKey("RESET")) {
            } else {
                if (_jobject.ContainsKey("DEV")) {
                    nDevVer = int.Parse(_jobject["DEV"].ToString());
                    Singleton<ConnectPanel>.Instance.IsHide = true;
                } else {
                    int _value1 = int.Parse(_jobject["C1"].ToString());
                    int _value2 = int.Parse(_jobject["C2"].ToString());
                    int _value3 = int.Parse(_jobject["C3"].ToString());
                    int _value4 = int.Parse(_jobject["C4"].ToString());
                    double _temp = 0;
                    try {
                         // A missing or unreadable T falls back to 30.
                         _temp = double.Parse(_jobject["T"].ToString());
                    } catch {
                        _temp = 30;
                    }
                    double[] p = null;
                    int _type = Singleton<SettingPage>.Instance.Type;
                    // subtype_n is read as a string from the settings JSON and must parse as an
                    // integer.
                    int _subType = int.Parse((string)Singleton<SettingPage>.Instance.jsonConfig["subtype_n"]);

                    // With Back set, the channel pairs are swapped, so C3 and C4 go first; the
                    // sample line above gives 631, 689, 350, 649.
                    if (Singleton<SettingPage>.Instance.Back) {
                        p = Singleton<NewMath>.Instance.PositionXY(_value3, _value4, _value1, _value2, _temp, _type,_subType);
                    } else {
                        p = Singleton<NewMath>.Instance.PositionXY(_value1, _value2, _value3, _value4, _temp,_type,_subType);
                    }
                    OnTouchEnded((float)p[0], (float)p[1]);

                    if (nDevVer < 424) {
                        MHLogManager.AddDetection();
                    }
                    MHLogManager.AddLog(a);
                }
            }


            
        }
        catch (Exception e) {
            Debug.Log(e);
        }
    }

    void OnTouchEnded(float v1, float v2) {
        // Flips y against 1920, so 400 becomes 1520; the event is invoked directly, so a handler
        // must be registered first.
        CallbackTouchEnded(v1, (-v2 + 1920.0f), true);
    }

    /// <summary>
    /// Replaces any earlier handler rather than adding to it.
    /// </summary>
    public void OnCallbackTouchEnded(OnCallbackTouch onCallbackTouch) {
        CallbackTouchEnded = onCallbackTouch;
    }

    public void OnCallbackErrChecked(OnCallbackErr onCallbackErr) {
        CallbackErrChecked = onCallbackErr;
    }
}
