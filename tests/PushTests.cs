using System.Collections.Generic;
using System.IO;
using Boomlagoon.JSON;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static GameTest;
using Cmd = ClientUserRequestCommandId;

public class PushTests
{
	// The game screen's UI (with AccountManager's scene object) for the player "2" in clan "77", loaded.
	static void GameUi()
	{
		Global.isOnGameScreen = true;
		Global.isScreenLoaded = false;
		GameTest.GameUi("push", "2", "77", JSONClanRole.Member, screen => new GameObject("AccountManager").AddComponent<AccountManager>());
		Global.isScreenLoaded = true;
	}

	// A zone event as the SmartFox client raises it, handed to the listener that SFSConnector registered for it.
	static void Push(string handler, string type, string key, object value)
	{
		SFSConnector.Self.SendMessage(handler, new SFSEvent(type, new Dictionary<string, object> { { key, value } }));
	}

	static ISFSObject Message(int eventId, string field, string value, int errorCode = 0)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("errorCode", errorCode);
		data.PutInt("eventId", eventId);
		if (field != null) data.PutUtfString(field, value);
		return data;
	}

	[Fact]
	public void NoticePushCountsTheUnreadMailAndTheInboxOpensOnTheMailTab()
	{
		if (Player.Elsewhere()) return;
		GameUi();
		UIManager ui = UIManager.Instance;
		string notices = "{\"list\":[{\"type\":" + (int)NoticeReference.Type.INBOX + ",\"quantity\":2},{\"type\":" + (int)NoticeReference.Type.DEFENSE + ",\"quantity\":0}]}";
		Push("OnModeratorMessage", SFSEvent.MODERATOR_MESSAGE, "data", Message((int)ServerModeratorMessageType.ADMIN_MESSAGE_NOTICE, "notices", notices));
		Assert.Equal((2, 0, "2"), (ui.numInboxNotices, ui.numDefenseNotices, ui.inboxNoticeNum.text));
		Assert.Equal(notices, JSONObject.Parse(Sent(Cmd.MARK_NOTICE).requestData.GetUtfString("markedNotices")).ToString().Replace(" ", ""));

		// Only unread mail: the inbox opens on the mail tab and asks for the messages; showing them marks them read.
		UIPopup.Instance.SetContent(UIPopup.PopupType.INBOX, null, false);
		ServerRequest load = Sent(Cmd.UNREAD_MESSAGE);
		load.handler.SendMessage(load.dataCallback, JSONObject.Parse("{\"inboxMessages\":{\"list\":["
			+ "{\"type\":" + (int)ClanMessage.Type.CLAN_JOIN_INVITE + ",\"senderName\":\"Ann\",\"senderId\":\"1\",\"clanId\":\"88\",\"text\":\"\",\"serverTime\":\"2024/01/01 11:00:00\"},"
			+ "{\"type\":" + (int)ClanMessage.Type.CHAT + ",\"senderName\":\"Bob\",\"text\":\"hi\",\"serverTime\":\"2024/01/01 11:59:00\"}]}}"));
		Transform mail = UIInbox.Instance.transform.Find("InboxContent/DragContent");
		Assert.Equal(2, mail.childCount);
		Assert.Equal("Bob", mail.Find("000/Sender").GetComponent<UILabel>().text); // the latest first
		Assert.False(mail.Find("000/BtnAccept").gameObject.activeSelf);
		Assert.True(mail.Find("001/BtnAccept").gameObject.activeSelf);
		ServerRequest mark = Sent(Cmd.MARK_NOTICE);
		Assert.Equal((1, 2), (mark.requestData.GetInt("noticeType"), mark.requestData.GetInt("noticeQuantity")));
		Assert.Equal(0, ui.numInboxNotices);

		// The same counts with the clan changed elsewhere: the game asks the server for its clan and marks the change seen.
		ServerRequestQueue.Init();
		Push("OnPrivateMessage", SFSEvent.PRIVATE_MESSAGE, "data", Message((int)ServerPrivateMessageType.ADMIN_MESSAGE_NOTICE, "notices",
			"{\"list\":[{\"type\":" + (int)NoticeReference.Type.CLAN_STATUS + ",\"quantity\":" + (int)NoticeReference.State.CLAN_CHANGED + "}]}"));
		Assert.NotNull(Sent(Cmd.GET_CLAN));
	}

	[Fact]
	public void OnlineTooLongAndMaintenanceStopTheConnectionForARestart()
	{
		if (Player.Elsewhere()) return;
		GameUi();
		// A server error on a private message is handled as one: too long online waits for the player to restart.
		Push("OnPrivateMessage", SFSEvent.PRIVATE_MESSAGE, "data", Message(0, null, null, (int)ServerError.Code.ONLINE_TOO_LONG));
		Assert.True(SFSConnector.Self.IsWaitingForRestart());

		// The maintenance notice saves the village first; the save's answer (or error) drops the connection for a restart.
		GameUi();
		GameData.EnableSaveGame(); // the village has changes not yet saved
		Push("OnAdminMessage", SFSEvent.ADMIN_MESSAGE, "message", "{\"adminEventId\":" + (int)ServerAdminMessageType.MAINTAIN_SERVER + "}");
		Assert.False(SFSConnector.Self.IsWaitingForRestart());
		ServerRequest save = Sent(Cmd.SAVE);
		save.handler.SendMessage(save.errorCallback, 1);
		Assert.True(SFSConnector.Self.IsWaitingForRestart());
	}

	[Fact]
	public void TheErrorPopupShowsItsText()
	{
		if (Player.Elsewhere()) return;
		GameUi();
		UIPopup.Instance.SetContent(UIPopup.PopupType.ERROR, null, ServerError.ToString((int)ServerError.Code.INVALID_VERSION));
		Assert.Equal(ServerError.ToString((int)ServerError.Code.INVALID_VERSION), ((UIPopupError)UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.ERROR)).errorContent.text);
	}
}
