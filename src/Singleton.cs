/*
 * Generic MonoBehaviour singleton: Instance looks for an existing T component in the scene, or
 * else creates one on a new GameObject that survives scene loads, and runs Init on it each time
 * the cache is filled. Destroying the cached object clears the cache, and once the application
 * quits Instance returns null.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static readonly object _lock = new object();
    private static T _instance = null;
    private static bool applicationIsQuitting = false;

    public virtual void Init(){}

    public static T Instance
    {
        get
        {
            // default(T) is null here because T is constrained to a class.
            if (applicationIsQuitting) return default(T);

            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // When several T components exist, the one found first is initialized and
                    // returned, and the creation step is skipped.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
						_instance.Init ();
                        return _instance;
                    }
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        singleton.name = typeof(T).ToString();

                        DontDestroyOnLoad(singleton);
                    }

					_instance.Init();
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// The cached instance is cleared when it is destroyed. The flag is set when the application
    /// quits. From then on Instance returns null.
    /// </summary>
    public void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    private void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
}
