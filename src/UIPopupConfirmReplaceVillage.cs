/*
 * Shows a popup asking whether to load another account in place of the current one, filled from an
 * ordered data array, with its OK and Cancel buttons wired by method name. Confirming loads the
 * account by id and clears a flag, and closing or any focus change with that flag still set
 * disconnects Google Play first.
 */
using UnityEngine;

public class UIPopupConfirmReplaceVillage : Popup
{
	public UILabel title;
	public UISprite levelIcon;
	public UIButtonMessage btnOK;
	public UIButtonMessage btnCancel;
	public UILabel usernameLabel;
	public UILabel levelLabel;
	public UILabel townHallLevelLabel;
	private string userId;
	
	private bool shouldDisconnectedGooglePlay = true;
	
	public override void Init (object[] data)
	{
		thisTransform = this.transform;
		this.thisTransform.localPosition = new Vector3(15000, -14.37197f, -6.66f);
		
		btnCancel.target       = this.gameObject;
		btnCancel.functionName = "ClosePopup";
		
		btnOK.target = this.gameObject;
		btnOK.functionName = "ConfirmReplace";
		
		// Data must hold user id, town hall level, username and level in that order; fewer than
		// four entries throws.
		this.userId = data[0].ToString();
		this.townHallLevelLabel.text = StringProcessor.GetProcessString("TownHallLevelText", new string[]{"level"}, new string[]{data[1].ToString()});
		this.usernameLabel.text = data[2].ToString();
		this.levelLabel.text = data[3].ToString();
		// Reset on every Init so closing disconnects unless ConfirmReplace runs.
		shouldDisconnectedGooglePlay = true;
		
		UIPopup.Instance.DisableDimFunction();
		
		// Only English left-aligns the labels with the icon at x=0; any other language
		// right-aligns them and moves the icon to x=300.
		if(Localization.instance.currentLanguage == "English")
		{
			this.title.pivot = UIWidget.Pivot.Left;
			this.usernameLabel.pivot = UIWidget.Pivot.Left;
			this.townHallLevelLabel.pivot = UIWidget.Pivot.Left;
			this.levelIcon.transform.localPosition = new Vector3(0,0,0);
			
		}
		else
		{
			this.title.pivot = UIWidget.Pivot.Right;
			this.usernameLabel.pivot = UIWidget.Pivot.Right;
			this.townHallLevelLabel.pivot = UIWidget.Pivot.Right;
			this.levelIcon.transform.localPosition =  new Vector3(300,0,0);
		}
		Open();
	}
	
	public override void Open()
	{
		base.Open();	
	}
	
	void ConfirmReplace()
	{
		AccountManager.Self.LoadAccountFromEmail(this.userId);
		// Khong ngat ket noi google play
		shouldDisconnectedGooglePlay = false;
	}
	
	public override void HandleClosePopupCallback()
	{
		// thuc hien ngat ket noi
		if(shouldDisconnectedGooglePlay)
			MyGooglePlay.DisconnectedFromGoogle();
		// Clears UIPopup's reference after destroying this popup so it is not reused.
		base.HandleClosePopupCallback();
		Destroy(gameObject);
		UIPopup.Instance.EnableDimFunction();
		UIPopup.Instance.popupConfirmReplaceVillage = null;
	}
	
	void OnApplicationFocus (bool isLeaving)
	{
		// Both branches below close the same way, so any focus change closes the popup.
		if(shouldDisconnectedGooglePlay)
			MyGooglePlay.DisconnectedFromGoogle();
		
		if(isLeaving)
		{
			CloseNoAnimation(false, true, false);
		}
		else
		{
			CloseNoAnimation(false, true, false);
		}
	}
}
