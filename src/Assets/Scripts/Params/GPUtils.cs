/*
 * Shared helpers: JSON settings files under persistentDataPath, a palette of hex colour strings
 * and their conversion to Color, and 2D click picking. The settings are config.json plus a sensor
 * file named by config's warningtype. DummyData must run before ReadConfig or ReadSensorConfig,
 * because Read throws on a missing file. It writes defaults only for the files that are missing
 * and sets CreateFile when it wrote any.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class GPUtils
{
    // DummyData 가 기본 설정 파일을 만들었으면 true
    public static bool CreateFile;

    /// <summary>
    /// Index 2, "#FF3B30", is the miss tint, which HexToColor turns into Color(1, 0.231, 0.188, 1).
    /// </summary>
    public static string[] TextColor = { "#FFFFFF", "#000000", "#FF3B30", "#4CD964", "#007AFF", "#FFCC00", "#5AC8FA", "#FF2D55", "#FF9500" };

    // 기본 설정
    private static JObject DefaultConfig()
    {
        return new JObject { { "type", 0 }, { "subtype_n", "0" }, { "SB", false }, { "warningtype", "sensor" },
            { "nMoSize", 32 }, { "shotpointsize", 50 }, { "effectvolume", 100 },
            { "playTimeSec", 100 }, { "bullet", 20 }, { "vol", 100 } };
    }

    // 센서 기본 설정: 센서 1~4 위치 (mm, 화면 왼쪽 위 기준), 틱 길이 (us), 픽셀 크기 (mm), 보정값 (pixel)
    private static JObject DefaultSensorConfig()
    {
        return new JObject { { "tick", 10.0 }, { "pixel", 1.0 }, { "x1", -20 }, { "y1", -20 }, { "x2", 1100 }, { "y2", -20 },
            { "x3", -20 }, { "y3", 1940 }, { "x4", 1100 }, { "y4", 1940 }, { "offsetx", 0 }, { "offsety", 0 } };
    }

    public static GameObject GetCilckGameObject2D(Vector3 _vScreen, Camera _camera)
    {
        // Returns null when no collider covers the world point under the screen position.
        Collider2D _collider = Physics2D.OverlapPoint(_camera.ScreenToWorldPoint(_vScreen));
        return _collider == null ? null : _collider.gameObject;
    }

    public static void AddChild(GameObject _objParent, GameObject _objChild)
    {
        _objChild.transform.SetParent(_objParent.transform);
    }

    // 설정 파일이 없으면 기본값으로 만든다
    public static void DummyData()
    {
        CreateFile = false;
        if (!File.Exists(FilePath("config")))
        {
            Write("config", DefaultConfig());
            CreateFile = true;
        }

        // Reads config back even when it was just written. The default warningtype "sensor"
        // selects sensor.json. A config without "warningtype" gives a null token here, and
        // ToString then throws.
        string _sWarningType = ReadConfig()["warningtype"].ToString();
        if (!File.Exists(FilePath(_sWarningType)))
        {
            Write(_sWarningType, DefaultSensorConfig());
            CreateFile = true;
        }
    }

    public static JObject ReadConfig()
    {
        return Read("config");
    }

    public static JObject ReadSensorConfig(string warningType)
    {
        return Read(warningType);
    }

    public static void Write(string _sName, JObject _jObject)
    {
        File.WriteAllText(FilePath(_sName), _jObject.ToString());
    }

    private static JObject Read(string _sName)
    {
        return JObject.Parse(File.ReadAllText(FilePath(_sName)));
    }

    private static string FilePath(string _sName)
    {
        return Path.Combine(Application.persistentDataPath, _sName + ".json");
    }

    // "#RRGGBB" 또는 "#RRGGBBAA"
    public static Color HexToColor(string _sHex)
    {
        _sHex = _sHex.TrimStart('#');
        float[] _fValues = { 1f, 1f, 1f, 1f };
        // Each pair of hex digits fills one channel. Six digits leave alpha at 1, and eight set
        // it. A trailing odd digit is dropped, more than eight digits overrun the array, and
        // non-hex digits make Convert throw.
        for (int i = 0; i < _sHex.Length / 2; i++)
        {
            _fValues[i] = System.Convert.ToInt32(_sHex.Substring(i * 2, 2), 16) / 255f;
        }
        return new Color(_fValues[0], _fValues[1], _fValues[2], _fValues[3]);
    }
}
