using UnityEngine;

// Base behaviour that keeps its game object and transform at hand.
public class MyMonoBehaviour : MonoBehaviour {
	public GameObject go { get { return gameObject; } }
	public Transform trans { get { return transform; } }
}
