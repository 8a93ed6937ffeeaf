/*
 * Shows an error message in a popup. Init sends taps on both the dimmed background and the close
 * button to ClosePopup on this object, and places the popup at local x 3312. On the fight screen,
 * Init turns the unit list camera off and the close callback turns it back on. Destroy returns the
 * transform to the pool instead of destroying the object.
 */
using UnityEngine;

public class UIPopupError : Popup {

	public UILabel errorContent;
	private UIButtonMessage btn;
	private UIButtonMessage dimBg;

	public override void Init()
	{
		thisTransform = this.transform;
		topMiddle = thisTransform.Find ("BackgroundTop/TopMiddle").GetComponent<UITexture> ();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		thisTransform.localPosition = new Vector3 (3312f, 0f, 0f);

		dimBg = thisTransform.Find ("DimBackground").GetComponent<UIButtonMessage> ();
		dimBg.target = this.gameObject;
		dimBg.functionName = "ClosePopup"; //set button chặn touch effect khi popup

		btn = thisTransform.Find ("BtnClose").GetComponent<UIButtonMessage> ();
		btn.target = this.gameObject;
		btn.functionName = "ClosePopup";
		// Paired with the SetUnitListCamera(true) in HandleClosePopupCallback, which uses the same
		// fight-screen check, so the camera comes back when the popup closes.
		if (Global.isOnFightScreen && FightUIManager.Instance != null) {
			FightUIManager.Instance.SetUnitListCamera(false);
		}
	}

	public override void HandleClosePopupCallback ()
	{
		if (Global.isOnFightScreen && FightUIManager.Instance != null) {
			FightUIManager.Instance.isLoading = false;
			FightUIManager.Instance.SetUnitListCamera(true);
		}
		// Fight-screen state is restored before the base close logic runs.
		base.HandleClosePopupCallback ();
	}

	public void SetErrorContent(string text){
		errorContent.text = text;
	}


	public override void Destroy ()
	{
		if (thisTransform != null) {
			// Zero delay: the transform goes back to the pool at once.
			MyPoolManager.Despawn(thisTransform, 0f);
		}
	}
}
