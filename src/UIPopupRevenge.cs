using UnityEngine;

// Warns that taking revenge ends the player's shield; OK loads the opponent for the revenge (data: the opponent's id).
public class UIPopupRevenge : Popup
{
	string opponentId;

	public override void Init (object[] data)
	{
		opponentId = data [0].ToString ();
		WireButtons ("EventRevenge");
	}

	void EventRevenge ()
	{
		ClosePopup ();
		if (UIInbox.Instance != null) UIInbox.Instance.LoadUserForRevenge (opponentId);
	}
}
