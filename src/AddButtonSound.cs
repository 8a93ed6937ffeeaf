/*
 * At start, including in edit mode, removes a UIPlaySound from each object under this one,
 * inactive ones included, that carries a UIButtonMessage.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AddButtonSound : MonoBehaviour {
	void Start () {
		UIButtonMessage[] _bts = gameObject.GetComponentsInChildren<UIButtonMessage>(true);
		foreach(UIButtonMessage _bt in _bts){
			if(_bt.gameObject.GetComponent<UIPlaySound> () != null){
				DestroyImmediate( _bt.gameObject.GetComponent<UIPlaySound>());
			}
		}
	}
}
