/*
 * Wraps a position calculator that is loaded at run time from a DLL through reflection. The
 * constructor loads the assembly and creates one instance of its type; SetMathConfig passes
 * settings to that instance, and PositionXY runs a calculation and reads the result back from the
 * instance's fields.
 */
using System;
using System.IO;
using System.Net.Json;
using System.Reflection;
using UnityEngine;

public class NewMath : Singleton<NewMath> {
    Type newMath_type;
    object newMath_ins;

    /// <summary>
    /// Takes the last file in the folder whose path contains "NewMath"; if none matches, _path
    /// stays null, loading fails and construction throws.
    /// </summary>
    private NewMath() {
        string[] _ver = null;
        string _path = null;
        _ver = System.IO.Directory.GetFiles("C:\\\\FentaDor\\\\Fentador\\\\Launcher\\\\Output\\\\Sensor_dll");
        for(int k = 0; k < _ver.Length; k++) {
            if (_ver[k].Contains("NewMath")) {
                _path = _ver[k];
            }
        }
        Assembly _dll = Assembly.LoadFrom(_path);
        newMath_type = _dll.GetType("FentadorMath.NewMath");
        newMath_ins = Activator.CreateInstance(newMath_type);
    }

    public void SetMathConfig(JsonObject jObject) {
        if (jObject == null)
            return;

        // Picks the SetSetting overload that takes one JsonObject; a null config is ignored.
        var func = newMath_type.GetMethod("SetSetting", new Type[]{typeof(JsonObject) });
        var args = new object[] { jObject };
        func.Invoke(newMath_ins, args);
    }

    /// <summary>
    /// Calls NewFiguresStart with the seven inputs, then reads the convert_point and convert_offset
    /// fields, each holding double x and y, and returns point minus offset; point (500, 800) with
    /// offset (20, 30) gives [480, 770].
    /// </summary>
    public double[] PositionXY(int a, int b, int c, int d, double temp, int inch, int subType) {
        var func = newMath_type.GetMethod("NewFiguresStart");
        var args = new object[] { a, b, c, d, temp, inch, subType };
        func.Invoke(newMath_ins, args);
        var _p = newMath_type.GetField("convert_point");
        var _o = newMath_type.GetField("convert_offset");

        var p = _p.GetValue(newMath_ins);
        var p_x = (double)p.GetType().GetField("x").GetValue(p);
        var p_y = (double)p.GetType().GetField("y").GetValue(p);

        var o = _o.GetValue(newMath_ins);
        var o_x = (double)o.GetType().GetField("x").GetValue(o);
        var o_y = (double)o.GetType().GetField("y").GetValue(o);

        return new double[] { p_x - o_x,p_y - o_y };
    }
}
