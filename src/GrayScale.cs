/*
 * Toggles grayscale on a GameObject by forwarding each call to both the NGUI and the 2D sprite
 * grayscale helpers.
 */
using UnityEngine;

public class GrayScale : MonoBehaviour {
	private static Component[] components = null;

	public static void SetGrayScale(GameObject obj, bool includeChildren = true){
		GrayScaleNGUI.SetGrayScale (obj, includeChildren);
		GrayScale2dSprite.SetGrayScale (obj, includeChildren);
	}
	
	
	public static void SetNormal(GameObject obj, bool includeChildren = true){
		GrayScaleNGUI.SetNormal (obj, includeChildren);
		GrayScale2dSprite.SetNormal (obj, includeChildren);
	}

	public static void Destroy(){
		GrayScaleNGUI.Destroy ();
		GrayScale2dSprite.Destroy ();
	}
	
	/// <summary>
	/// Only the NGUI helper is cleared here, unlike Destroy.
	/// </summary>
	public static void DestroyAll(){
		GrayScaleNGUI.DestroyAll ();
	}
}
