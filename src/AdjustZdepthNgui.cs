/*
 * Ticking startNow makes the next LateUpdate run SetZDepth once, which sets each child widget's
 * depth, inactive ones included, from where its material sits in listMaterials.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AdjustZdepthNgui : MonoBehaviour {
	public int startRange;
	public UnityEngine.Material[] listMaterials;
	public bool startNow;
	public int jumpStep = 10;
	void LateUpdate () {
		if(startNow){
			Utils.Log("Start set Zdepth");
			SetZDepth();
			startNow = false;
		}
	}

	public void SetZDepth(){
		bool isError;
		UIWidget [] widgets = GetComponentsInChildren<UIWidget> (true);
		foreach (UIWidget widget in widgets) {
			isError = true;
			for(int i = 0; i < listMaterials.Length; i ++) {
				if(widget.material == listMaterials[i]){
					// Index i gives startRange + jumpStep*(i+1): with startRange 100 and jumpStep
					// 10, index 0 gives 110 and index 2 gives 130; if a material is listed twice,
					// the later index wins.
					widget.depth = startRange + jumpStep * (i + 1);
					isError = false;

				}
			}
			if(isError){
					Utils.Log ("widget " + widget.name + " does not match any material in list", widget.gameObject);
			}


		}

	}
}
