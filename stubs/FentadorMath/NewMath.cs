// Replacement for the sensor maker's math DLL (FentadorMath.NewMath), which NewMath.cs loads by reflection.
// From the counts at which a ball's sound reached the four sensors it finds the point of impact:
// the distances to the sensors differ by the speed of sound times the differences of arrival.
using System;
using System.Globalization;
using System.Net.Json;

namespace FentadorMath
{
    public class Point
    {
        public double x, y;
    }

    public class NewMath
    {
        // Pixels, y from the top of the screen; the offset is the calibration that the caller takes off.
        public Point convert_point = new Point();
        public Point convert_offset = new Point();

        double tick = 10, pixel = 1;                            // microseconds a count, mm a pixel
        double[] sensorX = new double[4], sensorY = new double[4]; // mm from the screen's top left corner

        public void SetSetting(JsonObject setting)
        {
            tick = Number(setting, "tick");
            pixel = Number(setting, "pixel");
            for (int i = 0; i < 4; i++)
            {
                sensorX[i] = Number(setting, "x" + (i + 1));
                sensorY[i] = Number(setting, "y" + (i + 1));
            }
            convert_offset = new Point { x = Number(setting, "offsetx"), y = Number(setting, "offsety") };
        }

        static double Number(JsonObject setting, string name) => Convert.ToDouble(setting[name].Value, CultureInfo.InvariantCulture);

        // a..d: counts at sensors 1..4 (top left, top right, bottom left, bottom right); temp in degrees C.
        // inch and subType name the screen model; the layout itself comes from the settings.
        public void NewFiguresStart(int a, int b, int c, int d, double temp, int inch, int subType)
        {
            double speed = (331.3 + 0.606 * temp) / 1000.0; // mm a microsecond
            double[] arrival = { a * tick, b * tick, c * tick, d * tick };
            double bestX = 0, bestY = 0, best = double.MaxValue;
            for (double x = Min(sensorX); x <= Max(sensorX); x += 20)
                for (double y = Min(sensorY); y <= Max(sensorY); y += 20)
                    Try(x, y, arrival, speed, ref bestX, ref bestY, ref best);
            for (double step = 10; step > 0.01; step /= 2)
            {
                bool moved = true;
                while (moved)
                {
                    double x = bestX, y = bestY;
                    moved = Try(x + step, y, arrival, speed, ref bestX, ref bestY, ref best)
                        | Try(x - step, y, arrival, speed, ref bestX, ref bestY, ref best)
                        | Try(x, y + step, arrival, speed, ref bestX, ref bestY, ref best)
                        | Try(x, y - step, arrival, speed, ref bestX, ref bestY, ref best);
                }
            }
            convert_point = new Point { x = bestX / pixel, y = bestY / pixel };
        }

        static double Min(double[] values) => Math.Min(Math.Min(values[0], values[1]), Math.Min(values[2], values[3]));
        static double Max(double[] values) => Math.Max(Math.Max(values[0], values[1]), Math.Max(values[2], values[3]));

        // Keeps (x, y) when it fits the arrivals better: distance less speed times arrival is the same
        // for every sensor at the true point (it is minus the speed times the moment of impact).
        bool Try(double x, double y, double[] arrival, double speed, ref double bestX, ref double bestY, ref double best)
        {
            double[] rest = new double[4];
            double mean = 0, misfit = 0;
            for (int i = 0; i < 4; i++)
            {
                rest[i] = Math.Sqrt((x - sensorX[i]) * (x - sensorX[i]) + (y - sensorY[i]) * (y - sensorY[i])) - speed * arrival[i];
                mean += rest[i] / 4;
            }
            for (int i = 0; i < 4; i++)
                misfit += (rest[i] - mean) * (rest[i] - mean);
            if (misfit >= best)
                return false;
            best = misfit;
            bestX = x;
            bestY = y;
            return true;
        }
    }
}
