// Stand-in for Unity's value types, static services and asset types that the scripts use,
// in their plainest documented form.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && v == this;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public enum RuntimePlatform { WindowsEditor, WindowsPlayer, Android, LinuxPlayer }

    public enum KeyCode { Mouse0, UpArrow, DownArrow, LeftArrow, RightArrow, Return, LeftControl, LeftAlt, LeftShift }

    public static class Application
    {
        /// <summary>
        /// Fixed here, while Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        // PlayerSettings.bundleVersion of this build.
        public static string version => "1.0";
        /// <summary>
        /// This is the working directory here, while Unity gives a per-application folder. Settings
        /// and logs therefore land wherever the program was started.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();
        public static void Quit() { EngineHost.QuitRequested = true; }
    }

    public static class Screen
    {
        public static int sleepTimeout;
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        /// <summary>
        /// The fullscreen argument is ignored here.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Input
    {
        public static Vector3 mousePosition => EngineHost.mousePosition;
        public static bool GetKey(KeyCode key) => EngineHost.Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost.Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => EngineHost.Up.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
        public static void LogError(object message) { Console.Error.WriteLine("error: " + message); }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Resources
    {
        public static Object Load(string path) => EngineHost.Assets.TryGetValue(path, out Object asset) ? asset : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
        public static Object[] LoadAll(string path) => EngineHost.Assets.Where(a => a.Key.StartsWith(path + "/")).Select(a => a.Value).ToArray();
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path).OfType<T>().ToArray();
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // An orthographic camera, one world unit a pixel, centred on the screen.
    public class Camera : Behaviour
    {
        public static Camera main => (Camera)Object.FindObjectOfType(typeof(Camera));
        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + position - new Vector3(Screen.width / 2f, Screen.height / 2f);
    }

    public class Collider2D : Behaviour { }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public static class Physics2D
    {
        /// <summary>
        /// Boxes here ignore the transform's rotation and scale, which Unity's colliders follow.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point) =>
            Object.FindObjectsOfType(typeof(BoxCollider2D)).Cast<BoxCollider2D>().FirstOrDefault(c =>
                Math.Abs(point.x - c.transform.position.x) <= c.size.x / 2 && Math.Abs(point.y - c.transform.position.y) <= c.size.y / 2);
    }

    public class Texture2D : Object
    {
        readonly Color[] pixels;
        public int width { get; }
        public int height { get; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        // Coordinates outside the texture are clamped to its edge.
        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public class AudioClip : Object { }

    public static class AudioListener
    {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool playOnAwake = true;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // Clips have no length here, so isPlaying stays true until Stop. In Unity it turns
            // false when the clip ends.
            isPlaying = true;
            EngineHost.Played.Add(clip.name);
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip oneShot) { EngineHost.Played.Add(oneShot.name); }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        string state;

        /// <summary>
        /// Only the state name is kept; no animation plays, so animation events never fire and
        /// animated values never change, unlike Unity.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { state = stateName; }
    }

    // Colours spread evenly over 0..1.
    public class Gradient
    {
        public Color[] colors = { Color.white };

        public Color Evaluate(float time)
        {
            float at = Math.Clamp(time, 0f, 1f) * (colors.Length - 1);
            Color a = colors[(int)Math.Floor(at)], b = colors[(int)Math.Ceiling(at)];
            float t = at - (float)Math.Floor(at);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    // Android's Java bridge: there is no Java VM on this player.
    public class AndroidJavaObject
    {
        public void CallStatic(string methodName, params object[] args) =>
            throw new PlatformNotSupportedException("AndroidJavaObject needs the Android player");
    }

    public class AndroidJavaClass : AndroidJavaObject { }
}
