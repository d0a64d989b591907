// Stand-in for the Unity player: what only the host (the example, the tests) calls.
// The player loop (Start, Update, Invoke, coroutines), the asset table behind Resources,
// the input that the host feeds, and a text dump of the screen in place of a renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal class Invocation { public MonoBehaviour Owner; public string Method; public float At, Repeat; }
        internal class Coroutine { public MonoBehaviour Owner; public IEnumerator Routine; public float At; public int Frame; }

        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Down = new HashSet<KeyCode>(), Up = new HashSet<KeyCode>();
        internal static int FrameCount;
        internal static bool QuitRequested;

        // Resources.Load paths ("Prefab/Bullet", "Audio/Etc/Button") to assets.
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        // Names of the clips that AudioSource.Play and PlayOneShot played, in order.
        public static readonly List<string> Played = new List<string>();
        public static Vector3 mousePosition;

        // An asset lives outside the scene: Find and the player loop don't see it.
        public static void AddAsset(string path, Object asset)
        {
            if (asset is GameObject root)
                GameObject.Scene.RemoveAll(g => g.transform == root.transform || IsBelow(g.transform, root.transform));
            Assets[path] = asset;
        }

        static bool IsBelow(Transform t, Transform root) => t.parent != null && (t.parent == root || IsBelow(t.parent, root));

        public static void Press(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
                if (Held.Add(key))
                    Down.Add(key);
        }

        public static void Release(params KeyCode[] keys)
        {
            foreach (KeyCode key in keys)
            {
                Held.Remove(key);
                Up.Add(key);
            }
        }

        static IEnumerable<MonoBehaviour> ActiveBehaviours() =>
            GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();

        static void Safely(Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogError(e.InnerException ?? e); }
        }

        // One frame: Start for new scripts, Update, due Invokes, then the coroutines that are due.
        public static void Step(float deltaTime)
        {
            FrameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (MonoBehaviour behaviour in ActiveBehaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Safely(() => behaviour.Call("Start"));
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Safely(() => behaviour.Call("Update"));
            foreach (Invocation invocation in Invokes.Where(i => i.At <= Time.time).ToList())
            {
                if (invocation.Repeat > 0)
                    invocation.At += invocation.Repeat;
                else
                    Invokes.Remove(invocation);
                Safely(() => invocation.Owner.Call(invocation.Method));
            }
            foreach (Coroutine coroutine in Coroutines.ToList())
            {
                if (!coroutine.Owner.gameObject.activeInHierarchy)
                    Coroutines.Remove(coroutine);
                else if (Coroutines.Contains(coroutine) && coroutine.Frame <= FrameCount && coroutine.At <= Time.time)
                    Advance(coroutine);
            }
            Down.Clear();
            Up.Clear();
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { Owner = owner, Routine = routine };
            Coroutines.Add(coroutine);
            Advance(coroutine);
        }

        static void Advance(Coroutine coroutine)
        {
            bool more = false;
            Safely(() => more = coroutine.Routine.MoveNext());
            if (!more)
            {
                Coroutines.Remove(coroutine);
                return;
            }
            coroutine.Frame = FrameCount + 1;
            coroutine.At = Time.time + ((coroutine.Routine.Current as WaitForSeconds)?.seconds ?? 0);
        }

        // Runs the loop in real time until Application.Quit, calling onFrame before each frame,
        // then sends OnApplicationQuit to every script.
        public static void Run(Action onFrame)
        {
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!QuitRequested)
            {
                onFrame();
                double now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                System.Threading.Thread.Sleep(10);
            }
            foreach (MonoBehaviour behaviour in ActiveBehaviours())
                Safely(() => behaviour.Call("OnApplicationQuit"));
        }

        // What a person would see: each active object with a Text or an Image, and the clips played.
        public static string Dump()
        {
            StringBuilder text = new StringBuilder();
            foreach (GameObject g in GameObject.Scene.Where(g => g.activeInHierarchy))
            {
                UI.Text label = g.GetComponent<UI.Text>();
                UI.Image image = g.GetComponent<UI.Image>();
                if (label == null && image == null)
                    continue;
                string path = g.name;
                for (Transform t = g.transform.parent; t != null; t = t.parent)
                    path = t.name + "/" + path;
                text.Append(path);
                if (label != null)
                    text.Append(" text=\"" + label.text?.Replace("\r", "\\r").Replace("\n", "\\n") + "\"");
                if (image?.sprite != null)
                    text.Append(" sprite=" + image.sprite.name);
                text.AppendLine(string.Format(" at ({0}, {1})", g.transform.position.x, g.transform.position.y));
            }
            text.AppendLine("played: " + string.Join(" ", Played));
            return text.ToString();
        }
    }
}
