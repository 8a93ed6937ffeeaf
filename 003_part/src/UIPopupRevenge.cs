using UnityEngine;

// Warns that taking revenge ends the player's shield; OK loads the opponent for the revenge (data: the opponent's id).
public class UIPopupRevenge : Popup
{
	string opponentId;

	public override void Init (object[] data)
	{
		opponentId = data [0].ToString ();
		thisTransform = transform;
		foreach (string name in new[] { "BtnOK", "BtnClose" }) {
			Transform t = thisTransform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = name == "BtnOK" ? "EventRevenge" : "ClosePopup";
		}
	}

	void EventRevenge ()
	{
		ClosePopup ();
		if (UIInbox.Instance != null) UIInbox.Instance.LoadUserForRevenge (opponentId);
	}
}
