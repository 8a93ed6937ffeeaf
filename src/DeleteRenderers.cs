/*
 * At start, immediately destroys the whole GameObject of each active Renderer found here or below,
 * not only the component.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DeleteRenderers : MonoBehaviour
{
	void Start ()
	{
		Component[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Component _item in renderers){
			if(_item != null){
				DestroyImmediate(_item.gameObject);
			}
		}
	}
}
