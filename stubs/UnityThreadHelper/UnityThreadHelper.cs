// Stand-in for the UnityThreadHelper asset: work dispatched from any thread runs on the game's thread in the next Update.
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class UnityThreadHelper : MonoBehaviour
{
	static UnityThreadHelper helper;
	static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

	// First use must be on the game's thread, as in Unity: it makes the hidden object.
	public static UnityThreadHelper Dispatcher {
		get {
			lock (queue) {
				if (helper == null) {
					queue.Clear();
					helper = new GameObject("[UnityThreadHelper]").AddComponent<UnityThreadHelper>();
					DontDestroyOnLoad(helper.gameObject);
				}
			}
			return helper;
		}
	}

	public void Dispatch(Action action) { queue.Enqueue(action); }

	void Update()
	{
		Action a;
		for (int n = queue.Count; n > 0 && queue.TryDequeue(out a); n--) a();
	}
}
