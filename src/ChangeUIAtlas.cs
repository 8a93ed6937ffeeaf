/*
 * Ticking startNow makes the next LateUpdate point every active child UISprite at uhdAtlas, once.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeUIAtlas : MonoBehaviour {
	public UIAtlas uhdAtlas;
	public bool startNow;
	void LateUpdate () {
		if(startNow){
			ChageAtlas();
			startNow = false;
		}
	}

	void ChageAtlas(){
		UISprite[] sps = gameObject.GetComponentsInChildren<UISprite>();
		foreach(UISprite sp in sps){
			sp.atlas = uhdAtlas;
		}

	}

}
