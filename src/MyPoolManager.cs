using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Reuses the game's prefab instances: a despawned one waits, hidden, for the next spawn of the same name.
public class MyPoolManager : MonoBehaviour
{
	public static bool alreadyInit;

	static MyPoolManager instance;
	static Dictionary<string, Stack<Transform>> pools = new Dictionary<string, Stack<Transform>> ();
	static Dictionary<Transform, string> spawned = new Dictionary<Transform, string> ();

	static MyPoolManager Pool {
		get {
			if (instance == null) Init ();
			return instance;
		}
	}

	// Starts an empty pool; a new session throws away the old one.
	public static void Init ()
	{
		if (alreadyInit && instance != null) return;
		if (instance != null) Destroy (instance.gameObject);
		pools.Clear ();
		spawned.Clear ();
		instance = new GameObject ("MyPoolManager").AddComponent<MyPoolManager> ();
		DontDestroyOnLoad (instance.gameObject);
		alreadyInit = true;
	}

	// A named prefab (see PrefabReference); parentToPool keeps it under the pool until the caller places it.
	public static Transform Spawn (string name, bool parentToPool = true, bool resetTransform = false, Vector3 position = default(Vector3))
	{
		Transform t = Take (name, PrefabReference.GetPath (name));
		if (!parentToPool) t.parent = null;
		if (resetTransform) {
			t.localPosition = position;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
		}
		return t;
	}

	// The tablet or the phone form of a named prefab.
	public static Transform SpawnBaseOnDevice (string name)
	{
		return Spawn (Global.isTablet ? name : name + "Phone");
	}

	// A prefab loaded from its Resources path; preload and cullAbove size the pool on the device.
	public static Transform SpawnPrefab (string poolName, string prefabName, string path, int preload, int cullAbove, Vector3 position = default(Vector3))
	{
		Transform t = Take (poolName + "/" + prefabName, path);
		t.position = position;
		return t;
	}

	static Transform Take (string key, string path)
	{
		Stack<Transform> pool;
		Transform t = null;
		if (pools.TryGetValue (key, out pool)) {
			while (pool.Count > 0 && t == null) t = pool.Pop ();
		}
		if (t == null) {
			GameObject go = Instantiate (Resources.Load (path)) as GameObject;
			go.name = key.Substring (key.LastIndexOf ('/') + 1);
			t = go.transform;
			spawned [t] = key;
		}
		t.parent = Pool.transform;
		t.gameObject.SetActive (true);
		return t;
	}

	public static void Despawn (Transform t, float delay = 0f)
	{
		if (t == null) return;
		if (delay > 0f) Pool.StartCoroutine (DespawnLater (t, delay));
		else Return (t);
	}

	public static void DespawnPrefab (Transform t, float delay = 0f)
	{
		Despawn (t, delay);
	}

	static IEnumerator DespawnLater (Transform t, float delay)
	{
		yield return new WaitForSeconds (delay);
		Return (t);
	}

	// Back into its pool, hidden; one the pool did not make is destroyed.
	static void Return (Transform t)
	{
		if (t == null) return;
		string key;
		if (!spawned.TryGetValue (t, out key)) {
			Destroy (t.gameObject);
			return;
		}
		t.gameObject.SetActive (false);
		t.parent = Pool.transform;
		Stack<Transform> pool;
		if (!pools.TryGetValue (key, out pool)) pools [key] = pool = new Stack<Transform> ();
		if (!pool.Contains (t)) pool.Push (t);
	}
}
