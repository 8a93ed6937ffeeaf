/*
 * Shows the mail messages of an inbox reply as rows in an NGUI table, newest first, and turns clan
 * invitations into accept and reject actions. Init finds the table, ReceiveData replaces the
 * stored messages with the reply's "list" array, and PopulateData builds one row per stored
 * message. PopulateData only adds rows, so earlier rows stay until ClearTable destroys them. Each
 * invitation row's buttons carry their own message as inputParams, so the accept and reject
 * handlers read the sender and clan ids from the tapped button rather than from any field.
 */
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// The mail tab of the inbox: a row per message (clan mails, invitations to a clan, rewards), the latest first; an invitation can be accepted or turned down.
public class UIMailInbox : MonoBehaviour
{
	/// <summary>
	/// Null when Init found no "DragContent" child with a UITable; PopulateData and ClearTable then
	/// do nothing.
	/// </summary>
	UITable table;
	/// <summary>
	/// Kept in the order the server sent them; PopulateData walks it backwards.
	/// </summary>
	List<JSONObject> messages = new List<JSONObject> ();

	public void Init ()
	{
		Transform t = transform.Find ("DragContent");
		table = t != null ? t.GetComponent<UITable> () : null;
	}

	public void Open () { NGUITools.SetActive (gameObject, true); }

	public void ClearTable ()
	{
		if (table != null) foreach (Transform row in table.children) Destroy (row.gameObject);
	}

	// The messages the inbox request answered ("list").
	public void ReceiveData (JSONObject inboxMessages)
	{
		// A null reply, or one without "list", leaves the list empty, so a later PopulateData
		// builds no rows.
		messages.Clear ();
		JSONArray list = inboxMessages != null ? inboxMessages.GetArray ("list") : null;
		for (int i = 0; list != null && i < list.Length; i++) messages.Add (list [i].Obj);
	}

	public void PopulateData ()
	{
		if (table == null) return;
		for (int i = 0; i < messages.Count; i++) {
			// Reads from the end: with 3 messages, i = 0 takes index 2, so the last message
			// received becomes the first row.
			JSONObject message = messages [messages.Count - 1 - i];
			GameObject row = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Inbox/MailRow", typeof(GameObject)) as GameObject);
			// Rows are named from i, so their names follow the newest-first order for a table that
			// orders children by name.
			row.name = Utils.GetSortCharacters3 (i);
			ClanMessage.Type type = (ClanMessage.Type)message.GetInt ("type");
			SetLabel (row, "Title", Localization.instance.Get ("Inbox_MessageType_" + type));
			SetLabel (row, "Sender", Utils.ChatUnescape (message.GetString ("senderName")));
			SetLabel (row, "Message", ClanMessage.ParseMessage (message.GetString ("text")));
			DateTime? time = Utils.ConvertStringToTime (message.GetString ("serverTime"));
			// Age in whole seconds between the server's current time and the message time; a time
			// that does not parse leaves the label empty.
			SetLabel (row, "Time", time.HasValue ? Utils.GetChatTime ((int)(SFSConnector.GetCurrentServerTime () - time.Value).TotalSeconds) : string.Empty);
			// Only invitations show the two buttons; Wire hides them on every other row.
			bool invite = type == ClanMessage.Type.CLAN_JOIN_INVITE;
			Wire (row, "BtnAccept", invite, "EventAcceptInvite", message);
			Wire (row, "BtnReject", invite, "EventRejectInvite", message);
		}
		table.Reposition ();
	}

	static void SetLabel (GameObject row, string path, string text)
	{
		Transform t = row.transform.Find (path);
		if (t != null) t.GetComponent<UILabel> ().text = text;
	}

	/// <summary>
	/// Shows or hides one button of a row and points its UIButtonMessage at this inbox's named
	/// handler, with the message as its only parameter. A row without that child is left alone, and
	/// a button without the component is only shown or hidden.
	/// </summary>
	void Wire (GameObject row, string path, bool show, string function, JSONObject message)
	{
		Transform t = row.transform.Find (path);
		if (t == null) return;
		NGUITools.SetActive (t.gameObject, show);
		UIButtonMessage btn = t.GetComponent<UIButtonMessage> ();
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
		btn.inputParams = new object[] { message };
	}

	void EventAcceptInvite (UIButtonMessage button)
	{
		JSONObject message = (JSONObject)button.inputParams [0];
		// An accept while already in a clan only shows a red fly text and sends nothing.
		if (AccountManager.HasJoinedClan ()) {
			HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("Flytext_AlreadyInClan"), Color.red, 0f, 2f);
			return;
		}
		// The result goes to the UI manager's JoinClanSucceeded or JoinClanFailed, not to this
		// inbox.
		SFSConnector.Self.AcceptJoinClanInvite (message.GetString ("senderId"), message.GetString ("clanId"), UIManager.Instance.gameObject, "JoinClanSucceeded", "JoinClanFailed");
	}

	void EventRejectInvite (UIButtonMessage button)
	{
		JSONObject message = (JSONObject)button.inputParams [0];
		SFSConnector.Self.RejectJoinClanInvite (message.GetString ("clanId"), gameObject, "RejectInviteCallback", "RejectInviteCallback");
		// Hides the row, the button's parent, at once without waiting for the server's reply.
		NGUITools.SetActive (button.transform.parent.gameObject, false);
	}

	void RejectInviteCallback () { }
}
