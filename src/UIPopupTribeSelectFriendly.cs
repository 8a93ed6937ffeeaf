/*
 * Init sets Instance, records homeX, which limits the slide that follows the chat panel, and wires
 * the buttons. Show fills the panel for one village and picks which troop button appears.
 * UpdatePopupInfo and UpdateDonateMessage refresh it while it is open. CloseUI hides it and
 * unselects the town hall on the war map. The donate and troop request actions reuse the open
 * window of that kind, or make one from a prefab.
 */
using Boomlagoon.JSON;
using UnityEngine;

// The panel of the village selected on the clan war map: its member, the troops donated to its war base and their message, and what can be done (scout; donate or ask for troops on the home side).
public class UIPopupTribeSelectFriendly : MonoBehaviour
{
	public static UIPopupTribeSelectFriendly Instance { get; private set; }

	/// <summary>
	/// isActive and playerId together let IsCurrentUser tell whether the shown village is a given
	/// member's.
	/// </summary>
	public bool isActive;
	public string playerId;

	JSONObject data;
	string clanId;
	bool isEnemy;
	/// <summary>
	/// The right end of the range the panel slides in, taken at Init.
	/// </summary>
	float homeX;

	UILabel Label (string path)
	{
		Transform t = transform.Find (path);
		return t != null ? t.GetComponent<UILabel> () : null;
	}

	void Wire (string path, string function)
	{
		Transform t = transform.Find (path);
		UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
	}

	public void Init ()
	{
		Instance = this;
		homeX = transform.localPosition.x;
		Wire ("BtnScout", "EventScout");
		Wire ("BtnDonate", "EventDonate");
		Wire ("BtnRequestTroop", "EventRequestTroop");
		Wire ("BtnClose", "CloseUI");
	}

	// Shows the panel for a village of the map.
	public void Show (JSONObject data, string clanId, bool isEnemy)
	{
		this.clanId = clanId;
		this.isEnemy = isEnemy;
		// playerId and isActive are set before the button loop, because IsCurrentUser reads both.
		playerId = data.GetString ("userId");
		NGUITools.SetActive (gameObject, true);
		isActive = true;
		foreach (string button in new[] { "BtnDonate", "BtnRequestTroop" }) {
			Transform t = transform.Find (button);
			// A button shows only on the home side: Donate for another member's village, and
			// Request troop for the player's own. The test holds when exactly one of "is Donate"
			// and "is own village" is true. For example, on the own village Donate gets true !=
			// true, which is false, and Request troop gets false != true, which is true.
			if (t != null) NGUITools.SetActive (t.gameObject, !isEnemy && (button == "BtnDonate") != IsCurrentUser (AccountManager.userId));
		}
		UpdatePopupInfo (data);
	}

	/// <summary>
	/// This is false whenever the panel is hidden, even for the member shown last.
	/// </summary>
	public bool IsCurrentUser (string memberId) { return isActive && playerId == memberId; }

	public void UpdatePopupInfo (JSONObject data)
	{
		// Null data keeps what is shown, along with the data kept for scouting and donating.
		if (data == null) return;
		this.data = data;
		UILabel label = Label ("Name");
		if (label != null) label.text = Utils.ChatUnescape (data.GetString ("name"));
		UpdateDonateMessage (data.GetString ("donateMsg"));
		JSONObject troops = data.GetObject ("troops");
		label = Label ("Troops");
		// With no troops object the label is empty; otherwise it reads space/capacity, for example
		// 15/35.
		if (label != null) label.text = troops != null ? troops.GetInt ("space") + "/" + troops.GetInt ("capacity") : string.Empty;
	}

	public void UpdateDonateMessage (string message)
	{
		UILabel label = Label ("DonateMessage");
		// A null message shows an empty label.
		if (label != null) label.text = Utils.ChatUnescape (message ?? string.Empty);
	}

	void EventScout ()
	{
		string clanName = isEnemy ? TribeWarManager.Instance.matched_clan_name : AccountManager.clanName;
		int symbol = isEnemy ? TribeWarManager.Instance.matched_clan_symbol : AccountManager.clanSymbol;
		// CloseUI leaves clanId, playerId and data as they are, so they still hold for the scout
		// call after it.
		CloseUI ();
		UIManager.Instance.EventScout (clanId, playerId, TribeWarManager.Instance.warSize, isEnemy, data.GetString ("name"), clanName, symbol);
	}

	void EventDonate ()
	{
		UITribeWarDonate donate = UITribeWarDonate.Instance;
		if (donate == null) {
			// The donate window is made as a sibling of this panel, under the same parent.
			GameObject go = NGUITools.AddChild (transform.parent.gameObject, Resources.Load (Global.uiPrefabPath + "TribeWar/TribeWarDonate", typeof(GameObject)) as GameObject);
			donate = go.GetComponent<UITribeWarDonate> ();
		}
		donate.Open (playerId, data);
	}

	void EventRequestTroop ()
	{
		UIPopupTribeWarRequestTroop request = UIPopupTribeWarRequestTroop.Instance;
		if (request == null) {
			GameObject go = NGUITools.AddChild (UIPopup.Instance.popupParent, Resources.Load (Global.uiPrefabPath + "Popup/PopupTribeWarRequestTroop", typeof(GameObject)) as GameObject);
			request = go.GetComponent<UIPopupTribeWarRequestTroop> ();
		}
		// Init runs on every click, even on a reused window, so it rewires the send button and
		// sets Instance again.
		request.Init ();
		request.Open ();
	}

	// A tap outside the panel closes it.
	public void ClickOutEvent () { if (isActive) CloseUI (); }

	public void CloseUI ()
	{
		isActive = false;
		NGUITools.SetActive (gameObject, false);
		// Both the close button and a tap outside come here, so either way no town hall node stays
		// selected.
		if (UITribeWarMap.Instance != null && UITribeWarMap.Instance.townHallNodeSelected != null) UITribeWarMap.Instance.townHallNodeSelected.TownHallUnselect ();
	}

	// The panel follows the chat panel as it slides (205 units at most), as the war info does.
	public void MovingChatPanel (Vector3 delta, float pixelSizeAdjustment)
	{
		// The move is clamped to homeX - 205 through homeX. For example, with homeX at 0 and x at
		// -190, a scaled delta of -30 gives -220, which is clamped to -205.
		float x = Mathf.Clamp (transform.localPosition.x + delta.x * pixelSizeAdjustment, homeX - 205, homeX);
		transform.localPosition = new Vector3 (x, transform.localPosition.y, transform.localPosition.z);
	}

	public void MoveInstanlyChatpanel (bool isMax, float timeToOpen)
	{
		// Tweens to one end of that range over timeToOpen: to homeX when isMax is true, and to
		// homeX - 205 otherwise.
		LeanTween.moveLocal (gameObject, new Vector3 (isMax ? homeX : homeX - 205, transform.localPosition.y, transform.localPosition.z), timeToOpen);
	}
}
