/*
 * At start, gives every active child UILabel the UIFont on the Fonts/FontReference resource
 * prefab.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ChangeFont : MonoBehaviour {
	void Start () {
		UILabel[] lbs = gameObject.GetComponentsInChildren<UILabel>();
		foreach(UILabel lb in lbs){
			lb.font = ((GameObject) Resources.Load("Fonts/FontReference")).GetComponent<UIFont>();
		}

	}
}
