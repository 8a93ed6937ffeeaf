/*
 * Tells the player that a game-service account is already linked. Init chooses the message from
 * the response code in data[0] and opens the popup itself. On close, the popup's GameObject is
 * destroyed and UIPopup's reference to it is cleared, unlike the pooled error popup.
 */
using UnityEngine;

public class UIPopupGameServiceAlreadyLinked : Popup {
	public UIButtonMessage btnOK;
	public UILabel contentLabel;

	public override void Init (object[] data)
	{
		thisTransform = this.transform;

		btnOK.target = this.gameObject;
		btnOK.functionName = "ClosePopup";

		if (Localization.instance.currentLanguage != "Arab") {
			contentLabel.alreadyPatch = true;
		}

		//đã liên kết với facebook id khác
		//data chứa thông tin tk facebookid clear
		if ((int)data[0] == (int)MFBResponseTypes.MFB_RESPONSE_ERR_ALREADY_LINK_WITH_ANOTHER){
			contentLabel.text = StringProcessor.GetProcessString("PopupGameServiceAlreadyLinked_Content_Android", new string[]{"name", "level"}, new string[]{data[1].ToString(), data[2].ToString()});
		}else{
			contentLabel.text = Localization.instance.Get("PopupGameServiceAlreadyLinked_Content_Android_2", false);
		}

		if (Localization.instance.currentLanguage == "English"){
			contentLabel.pivot = UIWidget.Pivot.Left;
		}else{
			contentLabel.pivot = UIWidget.Pivot.Right;
		}

		// This assignment overrides the Left/Right pivot set just above, so English ends at
		// TopLeft and other languages end at TopRight.
		if (Localization.instance.currentLanguage == "English"){
			contentLabel.pivot = UIWidget.Pivot.TopLeft;
		}else{
			contentLabel.pivot = UIWidget.Pivot.TopRight;
		}
		Open();
	}

	public override void Open ()
	{
		base.Open ();
	}

	public override void HandleClosePopupCallback ()
	{
		base.HandleClosePopupCallback ();
		// The GameObject is destroyed after the base close handling, then the UIPopup field
		// pointing to it is set to null.
		Destroy(gameObject);
		UIPopup.Instance.popupGameServiceAlreadyLinked = null;
	}
}
