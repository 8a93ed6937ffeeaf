using UnityEngine;

// A material an effect prefab uses, as set in the inspector.
[System.Serializable]
public class MatInfo {
	public Material material;
}
