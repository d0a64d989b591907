/*
 * Two singleton helpers: SingletonA for plain classes and Singleton for Unity components. Both
 * create the instance lazily, under a lock, on the first access to Instance. Static fields are
 * separate for each T, so every type gets its own instance and its own flags.
 */
using UnityEngine;

//C# Singleton
public class SingletonA<T> where T : class
{
    private static object _lock = new object();
    private static volatile T _instance = null;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                CreateInstance();
            }
            return _instance;
        }
    }

    private static void CreateInstance()
    {
        lock (_lock)
        {
            if (_instance == null)
            {
                // GetConstructors returns only public constructors, so T must have none; the
                // instance is then built through a non-public constructor.
                var ctors = typeof(T).GetConstructors();
                if (ctors.Length > 0)
                    throw new System.InvalidOperationException(string.Format("{0} has at least one accesible ctor making it impossible to enforce singleton behaviour", typeof(T).Name));

                _instance = System.Activator.CreateInstance(typeof(T), true) as T;
            }
        }
    }
}

// Unity singleton
public class Singleton<T> : MonoBehaviour
    where T : MonoBehaviour
{
    public static bool _bCreateSingleton = false;
    private static object _lock = new object();
    private static T _instance;
    public static T Instance
    {
        get
        {
            lock (_lock)
            {
                // _bCreateSingleton is set on the first attempt and never cleared, so if that
                // instance is later destroyed, Instance returns null instead of creating another.
                if (_instance == null && _bCreateSingleton == false)
                {
                    _bCreateSingleton = true;

                    _instance = (T)FindObjectOfType(typeof(T));

                    // With several scene objects of type T, the one FindObjectOfType returned is
                    // kept and no new object is created.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        // When no object exists, a new GameObject carrying T is created and kept
                        // across scene loads.
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }
                }

                return _instance;
            }
        }
    }
}
