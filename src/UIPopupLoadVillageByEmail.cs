using UnityEngine;

// Loads the village of an email account on this device, linked with the game service signed in; the answers go to SFSExtraCallbackHandler.
public class UIPopupLoadVillageByEmail : Popup
{
	UIInput email, password;
	bool isSending;

	UIInput Input (string path)
	{
		Transform t = thisTransform.Find (path);
		return t != null ? t.GetComponent<UIInput> () : null;
	}

	public override void Init ()
	{
		thisTransform = transform;
		isSending = false;
		email = Input ("Email");
		password = Input ("Password");
		WireButtons ("EventLoad", "BtnLoad");
	}

	void EventLoad ()
	{
		if (isSending || email == null || email.text.Trim ().Length == 0) return;
		isSending = true;
		SFSConnector.Self.LoadAccountByEmailWithGameServiceId (SFSExtraCallbackHandler.Instance.gameObject, email.text.Trim (), password != null ? password.text : string.Empty,
			MyGooglePlay.GetGooglePlayID (), MyGooglePlay.GetGooglePlayEmail (), "LoadAccountByEmailWithGameServiceIdSuccess", "LoadAccountByEmailWithGameServiceIdError");
	}

	// The server answered: the popup may send again.
	public void LoadAccountByEmailWithGameServiceIdCallback () { isSending = false; }
}
