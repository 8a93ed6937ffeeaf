using System.Collections;
using UnityEngine;

// The clan is waiting for a war opponent (data: whether a match was found, the seconds to the next scan); it can cancel the search, and shows the clan found.
public class UITribeWarSearch : Popup
{
	public static UITribeWarSearch Instance { get; private set; }

	UILabel timeLabel, errorLabel, enemyName;
	int nextScanSeconds;

	UILabel Label (string path)
	{
		Transform t = thisTransform.Find (path);
		return t != null ? t.GetComponent<UILabel> () : null;
	}

	public override void Init (object[] data)
	{
		Instance = this;
		thisTransform = transform;
		timeLabel = Label ("Time");
		errorLabel = Label ("Error");
		enemyName = Label ("Matched/Name");
		if (errorLabel != null) errorLabel.text = string.Empty;
		foreach (string name in new[] { "BtnCancel", "BtnClose" }) {
			Transform t = thisTransform.Find (name);
			UIButtonMessage btn = t != null ? t.GetComponent<UIButtonMessage> () : null;
			if (btn == null) continue;
			btn.target = gameObject;
			btn.functionName = name == "BtnCancel" ? "EventCancelSearch" : "EventClose";
		}
		nextScanSeconds = data != null && data.Length > 1 ? (int)data [1] : 0;
		Transform matched = thisTransform.Find ("Matched");
		if (matched != null) NGUITools.SetActive (matched.gameObject, data != null && data.Length > 0 && (bool)data [0]);
		CancelInvoke ("CountDown");
		InvokeRepeating ("CountDown", 0f, 1f);
	}

	void CountDown ()
	{
		if (timeLabel != null) timeLabel.text = nextScanSeconds > 0 ? Utils.GetTime (nextScanSeconds, 2) : string.Empty;
		if (nextScanSeconds > 0) nextScanSeconds--;
	}

	// An opponent was found: its clan is shown, then the war map opens on the new war.
	public void UpdateMatchedWarResult ()
	{
		Transform matched = thisTransform.Find ("Matched");
		if (matched != null) NGUITools.SetActive (matched.gameObject, true);
		if (enemyName != null) enemyName.text = Utils.ChatUnescape (TribeWarManager.Instance.matched_clan_name);
		StartCoroutine (OpenWarMap ());
	}

	IEnumerator OpenWarMap ()
	{
		yield return new WaitForSeconds (2f);
		EventClose ();
		UIManager.Instance.GetWarMap ();
	}

	public void SetErrorMessageContent (string key)
	{
		if (errorLabel != null) errorLabel.text = Localization.instance.Get (key);
	}

	void EventCancelSearch ()
	{
		SFSConnector.Self.CancelWarSearch (AccountManager.clanId, gameObject, "CancelWarSearchCallback", "CancelWarSearchError");
	}

	// The search is off: the war map shows again, ready to start a war.
	void CancelWarSearchCallback ()
	{
		EventClose ();
		UIManager.Instance.GetWarMap ();
	}

	void CancelWarSearchError (object error) { SetErrorMessageContent ("Error_Cancel_War_Search"); }

	public void EventClose ()
	{
		CancelInvoke ("CountDown");
		ClosePopup ();
	}
}
