using UnityEngine;

// Asks the clan for troops with a message (kept for the next request); before the wait between requests is over it offers to request now for gems.
public class UIPopupRequestTroop : Popup
{
	public static string lastRequestMessage = string.Empty;

	UIInput input;

	public override void Init ()
	{
		thisTransform = transform;
		Transform t = thisTransform.Find ("Input");
		input = t != null ? t.GetComponent<UIInput> () : null;
		if (input != null) input.text = lastRequestMessage;
		WireButtons ("EventSend", "BtnSend");
	}

	void EventSend ()
	{
		int wait = ClanCastle.GetRemainTimeToNextRequest ();
		if (wait > 0) {
			CloseNoAnimation (false, true, false);
			GameObject go = NGUITools.AddChild (UIPopup.Instance.popupParent, Resources.Load (Global.uiPrefabPath + "Popup/PopupRequestNow", typeof(GameObject)) as GameObject);
			UIPopupRequestNow now = go.GetComponent<UIPopupRequestNow> ();
			now.Init (new object[] { UIShop.CalcTimeToGem (wait) });
			now.Open ();
			return;
		}
		lastRequestMessage = input != null ? input.text : string.Empty;
		SFSConnector.Self.RequestClanTroops (lastRequestMessage, 0, SFSExtraCallbackHandler.Instance.gameObject, "RequestClanTroopsCallback", "RequestClanTroopsError");
		ClanCastle.requestTroopStartTime = SFSConnector.GetCurrentServerTime ();
		GameData.EnableSaveGame ();
		ClosePopup ();
	}
}
