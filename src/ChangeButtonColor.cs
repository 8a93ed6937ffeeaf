/*
 * At start, even in edit mode, sets the disabled, hover and pressed colours of active child
 * UIButtons to white.
 */
using UnityEngine;


[ExecuteInEditMode]
public class ChangeButtonColor :MonoBehaviour {
	void Start () {
		UIButton[] bts = gameObject.GetComponentsInChildren<UIButton>();
		foreach(UIButton bt in bts){
			bt.disabledColor = Color.white;
			bt.hover = Color.white;
			bt.pressed = Color.white;
		}
	}
}
