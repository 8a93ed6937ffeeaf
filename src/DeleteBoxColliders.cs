/*
 * At start, even in edit mode, immediately destroys each BoxCollider on this object and its active
 * children.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeleteBoxColliders : MonoBehaviour {
	void Start () {
		Component[] renderers = gameObject.GetComponentsInChildren<BoxCollider>();
		foreach(Component _item in renderers){
			DestroyImmediate(_item as BoxCollider);
		}
		
	}
}
