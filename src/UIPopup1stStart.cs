using UnityEngine;

// The first start popup where the player names the village; Continue saves the name and calls onContinueClickedFunction on onContinueClickedHandler.
public class UIPopup1stStart : Popup
{
	public GameObject onContinueClickedHandler;
	public string onContinueClickedFunction;

	UIInput input;

	public override void Init ()
	{
		thisTransform = transform;
		Transform t = thisTransform.Find ("Input");
		input = t != null ? t.GetComponent<UIInput> () : null;
		t = thisTransform.Find ("BtnContinue");
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn != null) {
			btn.target = gameObject;
			btn.functionName = "EventContinue";
		}
	}

	// Fills the name field with the player's name, or empties it for a new one.
	public void SetInput (bool keepName)
	{
		if (input != null) input.text = keepName ? AccountManager.username : string.Empty;
	}

	// The name must not be taken by another player.
	void EventContinue ()
	{
		string name = input != null ? input.text.Trim () : string.Empty;
		if (name.Length > 0) SFSConnector.Self.CheckUniqueUsername (name, gameObject, "CheckUsernameCallback", "CheckUsernameError");
	}

	void CheckUsernameCallback (bool exist)
	{
		if (exist) {
			HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("FlyText_UsernameExist"), Color.red, 0f, 2f);
			return;
		}
		AccountManager.SetUsername (input.text.Trim ());
		Manager.gameData.Save (true);
		ClosePopup ();
		if (onContinueClickedHandler != null && !string.IsNullOrEmpty (onContinueClickedFunction))
			onContinueClickedHandler.SendMessage (onContinueClickedFunction, gameObject, SendMessageOptions.DontRequireReceiver);
	}

	void CheckUsernameError (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }
}
