// Stand-in for Unity's scene objects: Object, GameObject, Component, Transform, Behaviour, MonoBehaviour.
// Plain forms of Unity's documented behaviour; the player loop itself is in EngineHost.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be cloned here; a component original makes this cast null and
            // throws. Unity clones that component's GameObject and returns the matching component.
            GameObject clone = (original as GameObject).Clone(parent, original.name + "(Clone)");
            clone.AwakeAll();
            return clone as T;
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return GameObject.Scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray();
        }

        // One scene only, so nothing is ever unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; }
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Scene.Add(this);
        }

        /// <summary>
        /// This stub only flips the flag and never sends Awake, OnEnable or OnDisable on
        /// activation. Unity sends these messages.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy && Scene.Contains(this))
                (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Here a name containing '/' is matched as a whole, while Unity reads it as a hierarchy
        /// path.
        /// </summary>
        public static GameObject Find(string name) => Scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public static GameObject[] FindGameObjectsWithTag(string tag) => Scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal GameObject Clone(Transform parent, string cloneName)
        {
            GameObject clone = new GameObject(cloneName) { tag = tag, activeSelf = activeSelf };
            clone.transform.SetParent(parent);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            clone.transform.eulerAngles = transform.eulerAngles;
            foreach (Component component in components.Skip(1))
                clone.components.Add(component.CloneTo(clone));
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Clone(clone.transform, child.name);
            return clone;
        }

        internal void AwakeAll()
        {
            if (!activeInHierarchy)
                return;
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>())
                behaviour.Call("Awake");
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.AwakeAll();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal Component CloneTo(GameObject target)
        {
            // In this shallow copy, a field that points into the original's hierarchy still points
            // there. Unity redirects such a field to the clone.
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = target;
            return clone;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Vector3 eulerAngles;
        public int childCount => children.Count;

        public Vector3 position
        {
            // Parent rotation and scale are ignored here, while Unity applies them.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Transform GetChild(int index) => children[index];

        // Path of names below this transform, "a/b/c"; inactive children are found too.
        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found == null)
                    return null;
            }
            return found;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            eulerAngles = eulerAngles + new Vector3(xAngle, yAngle, zAngle);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Calls a message method (Awake, Start, Update, ...) declared on the script, public or not.
        internal void Call(string method)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                // An IEnumerator Start is invoked here and its routine dropped, so its body never
                // runs. Unity runs it as a coroutine.
                var info = type.GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (info != null)
                {
                    info.Invoke(this, null);
                    return;
                }
            }
        }

        public void StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => EngineHost.Coroutines.RemoveAll(c => c.Routine == routine);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            EngineHost.Invokes.Add(new EngineHost.Invocation { Owner = this, Method = methodName, At = Time.time + time, Repeat = repeatRate });
        public void CancelInvoke() => EngineHost.Invokes.RemoveAll(i => i.Owner == this);
        public void CancelInvoke(string methodName) => EngineHost.Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);
        public bool IsInvoking(string methodName) => EngineHost.Invokes.Exists(i => i.Owner == this && i.Method == methodName);
    }
}
