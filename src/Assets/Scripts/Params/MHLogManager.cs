/*
 * Keeps the sensor detection and error counts and a text log under persistentDataPath. The counts
 * live in static fields, and each AddDetection or AddError rewrites both to mhlog.json. LoadLog
 * must therefore run first, or the counts restart from zero and overwrite the saved ones. AddLog
 * appends one line per call to mhlog.txt.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

// 센서 감지/에러 횟수와 센서 패킷 로그
public static class MHLogManager {
    private static int _nDetectionCount;
    private static int _nErrorCount;

    private static string CountPath {
        get { return Path.Combine(Application.persistentDataPath, "mhlog.json"); }
    }

    private static string LogPath {
        get { return Path.Combine(Application.persistentDataPath, "mhlog.txt"); }
    }

    public static void LoadLog() {
        if (File.Exists(CountPath)) {
            JObject _jObject = JObject.Parse(File.ReadAllText(CountPath));
            _nDetectionCount = (int)_jObject["detection"];
            _nErrorCount = (int)_jObject["error"];
        }
    }

    public static void AddDetection() {
        _nDetectionCount++;
        SaveCount();
    }

    public static void AddError() {
        _nErrorCount++;
        SaveCount();
    }

    public static void AddLog(string _sLog) {
        // Each line is the local time to the millisecond, a space, the text and a bare "\n".
        File.AppendAllText(LogPath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}\n", DateTime.Now, _sLog));
    }

    private static void SaveCount() {
        JObject _jObject = new JObject { { "detection", _nDetectionCount }, { "error", _nErrorCount } };
        File.WriteAllText(CountPath, _jObject.ToString());
    }
}
