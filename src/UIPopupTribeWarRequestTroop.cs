using UnityEngine;

// Asks the clan to donate troops to the player's war base, with a message; sentRequest holds until the server answers.
public class UIPopupTribeWarRequestTroop : Popup
{
	public static UIPopupTribeWarRequestTroop Instance { get; private set; }

	public bool sentRequest;
	UIInput input;

	public override void Init ()
	{
		Instance = this;
		thisTransform = transform;
		Transform t = thisTransform.Find ("Input");
		input = t != null ? t.GetComponent<UIInput> () : null;
		WireButtons ("EventSend", "BtnSend");
	}

	void EventSend ()
	{
		if (sentRequest) return;
		sentRequest = true;
		string message = input != null ? input.text : string.Empty;
		SFSConnector.Self.TriBeWarRequestTroops (AccountManager.clanId, message, SFSExtraCallbackHandler.Instance.gameObject, "TribeWarRequestTroopsCallback", "TribeWarRequestTroopsErrorCallback");
		TribeWarManager.Instance.UpdateDonateMessage (AccountManager.userId, message);
		ClosePopup ();
	}
}
