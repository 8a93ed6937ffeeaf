/*
 * Stops touch updates while this widget is dragged or pressed, and turns them back on when it is
 * released.
 */
using UnityEngine;

public class DisableUpdateTouchNGUI : MonoBehaviour {

	void OnDrag (Vector2 delta)
	{
		if (enabled == false)
			return;
		Global.shouldUpdateTouch = false;
	}

	void OnPress (bool isPressed)
	{
		if (enabled == false)
			return;

        UIClanChat.Instance.HideTipbox();


		Global.shouldUpdateTouch = isPressed ? false : true;
	}
}
