using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// The chat panel ("PanelChat/LeftCenter"): the clan chat and the global chat of the player's language, a row per message, the count of clan messages not read yet, and a tip box on a sender.
public class UIClanChat : MonoBehaviour
{
	public enum ChatType { CLAN_CHAT, GLOBAL }

	const int MAX_MESSAGES = 50;

	public static UIClanChat Instance { get; private set; }
	public static List<JSONObject> globalMessages = new List<JSONObject> ();
	// Global messages that came while the global chat was not on show.
	public static Queue<JSONObject> globalMessageQueue = new Queue<JSONObject> ();
	public static DateTime? lastReadMessage;

	public ChatType currentChat = ChatType.CLAN_CHAT;
	public bool isOpen, isMovingToRequest;
	public UIButtonMessage btnOpenChat;

	List<JSONObject> clanMessages = new List<JSONObject> ();
	UITable table;
	DraggablePanelExtend panel;
	GameObject tipBox;
	UILabel notificationLabel, clanNameLabel, tipBoxName;
	UISprite clanIcon;
	UIInput input;
	string tipBoxUserId;
	int unread;

	T Find<T> (string path, Transform root = null) where T : Component
	{
		Transform t = (root != null ? root : transform).Find (path);
		return t != null ? t.GetComponent<T> () : null;
	}

	// A button of the panel (or of a row) wired to a handler here.
	void Wire (string path, string function, object param, Transform root = null)
	{
		UIButtonMessage btn = Find<UIButtonMessage> (path, root);
		if (btn == null) return;
		btn.target = gameObject;
		btn.functionName = function;
		btn.inputParams = new object[] { param };
	}

	public void Init ()
	{
		Instance = this;
		btnOpenChat = Find<UIButtonMessage> ("BtnOpenChat");
		table = Find<UITable> ("Container/Panel/Content/Table");
		panel = Find<DraggablePanelExtend> ("Container/Panel/Content");
		if (panel != null) panel.parent = gameObject;
		Transform t = transform.Find ("TipBoxPanel/Tipbox");
		tipBox = t != null ? t.gameObject : null;
		tipBoxName = Find<UILabel> ("TipBoxPanel/Tipbox/UsernameLabel");
		notificationLabel = Find<UILabel> ("BtnOpenChat/Notification/Label");
		clanNameLabel = Find<UILabel> ("Container/ClanInfo/Name");
		clanIcon = Find<UISprite> ("Container/ClanInfo/Icon");
		input = Find<UIInput> ("Container/Input");
		Wire ("Container/TabClan", "EventChangeChat", ChatType.CLAN_CHAT);
		Wire ("Container/TabGlobal", "EventChangeChat", ChatType.GLOBAL);
		Wire ("Container/BtnSend", "EventSend", null);
		Wire ("TipBoxPanel/Tipbox/BtnViewProfile", "EventViewProfile", null);
		Wire ("TipBoxPanel/Tipbox/BtnVisit", "EventVisit", null);
		HideTipbox ();
		ShowClanInfoOnChat ();
		UpdateNotification ();
	}

	static bool IsGlobal (JSONObject data)
	{
		return data.ContainsKey ("clanGroupId") && data.GetString ("clanGroupId") == SFSConnector.FREE_CLAN_GROUP_ID;
	}

	// A message for a chat: sent by the player (fromServer false) or come from the server; showFlyText tells a clan message apart from the free chat.
	public void AddNewRow (JSONObject data, bool fromServer, bool showFlyText)
	{
		if (data == null) return;
		ClanMessage.Handle (data); // the text as typed: the sent form's escapes and "eom" marker undone, once per message
		bool global = IsGlobal (data);
		List<JSONObject> list = global ? globalMessages : clanMessages;
		list.Add (data);
		if (list.Count > MAX_MESSAGES) list.RemoveAt (0);
		if (global && (!isOpen || currentChat != ChatType.GLOBAL)) {
			globalMessageQueue.Enqueue (data);
			if (globalMessageQueue.Count > MAX_MESSAGES) globalMessageQueue.Dequeue ();
			return;
		}
		if (!global && fromServer && (!isOpen || currentChat != ChatType.CLAN_CHAT)) {
			unread++;
			UpdateNotification ();
		}
		if (isOpen && global == (currentChat == ChatType.GLOBAL)) AddRowView (data, list.Count - 1);
	}

	void AddRowView (JSONObject data, int index)
	{
		if (table == null) return;
		GameObject row = NGUITools.AddChild (table.gameObject, Resources.Load (Global.uiPrefabPath + "Chat/ChatRow", typeof(GameObject)) as GameObject);
		row.name = Utils.GetSortCharacters3 (index);
		DragRowGlobalChatExtend script = row.GetComponent<DragRowGlobalChatExtend> ();
		script.child = NGUITools.AddChild (row, Resources.Load (Global.uiPrefabPath + "Chat/ChatMessage", typeof(GameObject)) as GameObject);
		script.Init (panel, data);
		script.UpdateRowData (index, gameObject);
		ClanMessage.Type type = (ClanMessage.Type)data.GetInt ("type");
		// A clan mate's request for troops: its donate button opens the donate popup.
		if (type == ClanMessage.Type.ASK_FOR_DONATE) Wire ("BtnDonate", "EventDonate", data, row.transform);
		// A player's request to join: a leader or elder accepts or rejects it.
		if (type == ClanMessage.Type.ASK_TO_JOIN_CLAN && AccountManager.IsClanElder ())
			foreach (string button in new[] { "BtnAccept", "BtnReject" }) Wire (button, "EventAnswerJoin", data, row.transform);
		List<Transform> rows = table.children;
		if (rows.Count > MAX_MESSAGES) Destroy (rows [0].gameObject);
		table.repositionNow = true;
	}

	// The clan chat as the server keeps it, shown at once where it is open.
	public void LoadClanMessages (JSONArray list)
	{
		clanMessages.Clear ();
		for (int i = 0; list != null && i < list.Length; i++) clanMessages.Add (ClanMessage.Handle (list [i].Obj));
		if (isOpen && currentChat == ChatType.CLAN_CHAT) Rebuild ();
	}

	void EventDonate (UIButtonMessage button)
	{
		UIManager.Instance.OpenPopupDonateTroops (button.transform.position, (JSONObject)button.inputParams [0]);
	}

	void EventAnswerJoin (UIButtonMessage button)
	{
		JSONObject data = (JSONObject)button.inputParams [0];
		if (button.name == "BtnAccept") SFSConnector.Self.AcceptJoinClanRequest (AccountManager.clanId, data.GetString ("senderId"), data.GetInt ("cL"), gameObject, "JoinRequestAnswered", "JoinRequestFailed");
		else SFSConnector.Self.RejectJoinClanRequest (AccountManager.clanId, data.GetString ("senderId"), data.GetInt ("cL"), gameObject, "JoinRequestAnswered", "JoinRequestFailed");
	}

	// The answered request leaves the chat (the server's event row tells who joined).
	void JoinRequestAnswered (ISFSObject answer)
	{
		clanMessages.RemoveAll (m => (ClanMessage.Type)m.GetInt ("type") == ClanMessage.Type.ASK_TO_JOIN_CLAN && m.GetString ("senderId") == answer.GetUtfString ("memberId"));
		if (isOpen && currentChat == ChatType.CLAN_CHAT) Rebuild ();
	}

	void JoinRequestFailed (int error) { HUDRoot.Instance.AddFlyText (Vector3.zero, ServerError.ToString (error), Color.red, 0f, 2f); }

	// Shows the rows of the current chat again.
	void Rebuild ()
	{
		if (table == null) return;
		foreach (Transform row in table.children) Destroy (row.gameObject);
		List<JSONObject> list = currentChat == ChatType.GLOBAL ? globalMessages : clanMessages;
		for (int i = 0; i < list.Count; i++) AddRowView (list [i], i);
		if (currentChat == ChatType.GLOBAL) globalMessageQueue.Clear ();
	}

	void EventChangeChat (UIButtonMessage button)
	{
		currentChat = (ChatType)button.inputParams [0];
		HideTipbox ();
		Rebuild ();
		if (currentChat == ChatType.CLAN_CHAT) ClearNotification ();
	}

	void EventSend ()
	{
		if (input == null || input.text.Trim ().Length == 0) return;
		if (currentChat == ChatType.CLAN_CHAT && !AccountManager.HasJoinedClan ()) return;
		SFSConnector.Self.SendPublicMessage (input.text.Trim (), currentChat == ChatType.CLAN_CHAT);
		input.text = string.Empty;
	}

	void UpdateNotification ()
	{
		if (notificationLabel == null) return;
		notificationLabel.text = unread.ToString ();
		NGUITools.SetActive (notificationLabel.transform.parent.gameObject, unread > 0);
	}

	// Everything in the clan chat counts as read from now.
	public void ClearNotification ()
	{
		unread = 0;
		lastReadMessage = SFSConnector.GetCurrentServerTime ();
		UpdateNotification ();
	}

	// The rows are built while the panel is open.
	public void EventOpenClanChat ()
	{
		isOpen = true;
		Rebuild ();
		if (currentChat == ChatType.CLAN_CHAT) ClearNotification ();
	}

	public void EventCloseClanChat ()
	{
		isOpen = false;
		HideTipbox ();
		if (table != null) foreach (Transform row in table.children) Destroy (row.gameObject);
	}

	// While the panel slides open the rows are laid out again.
	public void EventOnUpdateOpenClanChat ()
	{
		if (table != null) table.repositionNow = true;
	}

	// The clan's name and symbol over the clan chat.
	public void ShowClanInfoOnChat ()
	{
		bool inClan = AccountManager.HasJoinedClan ();
		if (clanNameLabel != null) clanNameLabel.text = inClan ? Utils.ChatUnescape (AccountManager.clanName) : Localization.instance.Get ("ChatPanel_NoClan");
		if (clanIcon != null) {
			NGUITools.SetActive (clanIcon.gameObject, inClan);
			clanIcon.spriteName = UIClanContent.GetFlagSpriteName (AccountManager.clanSymbol);
		}
	}

	// A donation went through: the troop leaves the village's army and the donate popup counts it.
	public void DonateUnitCallback (ISFSObject sfsData)
	{
		GameObject unit = UIPopupDonateTroops.currentUnitObject;
		if (unit == null) return;
		int unitType = int.Parse (unit.name);
		Director.Instance.CurrentScreen.DonateUnit (unitType);
		if (UIPopupDonateTroops.Instance != null) UIPopupDonateTroops.Instance.UpdateUnitInfo (unit.transform, false, unitType);
	}

	// A tap on a message: inputParams are the sender's id, name, the message time and the sender's clan.
	void ShowTipbox (UIButtonMessage button)
	{
		if (tipBox == null) return;
		tipBoxUserId = button.inputParams [0].ToString ();
		if (tipBoxName != null) tipBoxName.text = Utils.ChatUnescape (button.inputParams [1].ToString ());
		NGUITools.SetActive (tipBox, true);
		Utils.SetPositionY (tipBox.transform, button.transform.position.y);
	}

	public bool IsShowingTipBox () { return tipBox != null && tipBox.activeSelf; }

	public void HideTipbox ()
	{
		if (tipBox != null) NGUITools.SetActive (tipBox, false);
	}

	void EventViewProfile ()
	{
		HideTipbox ();
		UIManager.Instance.EvenViewProfile (tipBoxUserId, UIManager.Instance.gameObject);
	}

	void EventVisit ()
	{
		HideTipbox ();
		UIManager.Instance.EvenVisit (tipBoxUserId);
	}

	public void StopMoveToRequestTroop () { isMovingToRequest = false; }
}
