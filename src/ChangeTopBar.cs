/*
 * At start, even in edit mode, lays a top bar along the upper edge of the Background sprite. The
 * bar goes to the background's top edge and then drops 25.5 local units. Its corner pieces sit 16
 * world units in from each side, and the middle texture stretches between them with a tiling UV.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeTopBar : MonoBehaviour {
	void Start () {
		Transform topBar = transform.Find("BackgroundTop");
		Transform background = transform.Find("Background");
		Transform topLeft = topBar.Find("TopLeft");
		Transform topRight = topBar.Find("TopRight");
		UITexture topMiddle = topBar.Find("TopMiddle").GetComponent<UITexture>();
		// The children BackgroundTop and Background, and TopLeft, TopRight and TopMiddle under the
		// bar, must exist, because each Find result is used without a null check.
		topBar.position = new Vector3(0, NGUIMath.CalculateAbsoluteWidgetBounds(background).max.y, 0);
		topBar.localPosition =  new Vector3(0, topBar.localPosition.y - 25.5f, 0);
		topLeft.position = new Vector3(NGUIMath.CalculateAbsoluteWidgetBounds(background).min.x +16,  NGUIMath.CalculateAbsoluteWidgetBounds(background).max.y - 25.5f, 0);
		topRight.position = new Vector3(NGUIMath.CalculateAbsoluteWidgetBounds(background).max.x -16, NGUIMath.CalculateAbsoluteWidgetBounds(background).max.y - 25.5f, 0);
		topLeft.localPosition = new Vector3(topLeft.localPosition.x, 0.51f, topLeft.localPosition.z);
		topRight.localPosition = new Vector3(topRight.localPosition.x, 0.51f, topRight.localPosition.z);
		topMiddle.width = (int)background.GetComponent<UISprite>().width - 62;
		// The UV width is the texture width over 40, so the pattern repeats every 40 units: a
		// 262-wide background gives a width of 200 and 5 repeats.
		topMiddle.uvRect = new Rect(0, 0, topMiddle.width/40f, 1);
	}
}
