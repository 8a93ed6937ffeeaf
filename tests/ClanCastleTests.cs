using System;
using System.IO;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static GameTest;
using Cmd = ClientUserRequestCommandId;

public class ClanCastleTests
{
	// The game screen's UI with the army and the server's answer handler (a scene object, as the start makes it); the
	// player "5" in clan "77".
	static GameScreen GameUi()
	{
		ClanCastle.ClearData();
		UnitTrainingManager.ResetAllStaticVars();
		UIPopupRequestTroop.lastRequestMessage = string.Empty;
		return GameTest.GameUi("castle", "5", "77", JSONClanRole.Member, screen => {
			screen.unitTrainingManager = screen.gameObject.AddComponent<UnitTrainingManager>();
			new GameObject("SFSExtraCallbackHandler").AddComponent<SFSExtraCallbackHandler>();
		});
	}

	[Fact]
	public void DonationsOfferOnlyTroopsThatFitTheCastleOneAtATimeAndCountWhatWasGiven()
	{
		if (Player.Elsewhere()) return;
		GameScreen screen = GameUi();
		UnitTrainingManager.SetUnit(0, 5);   // barbarians: 1 housing space each
		UnitTrainingManager.SetUnit(3, 3);   // giants: 5 each
		// A clan mate's request in the clan chat, donated to from its row: the castle holds 17 of 20, and this player gave a barbarian before.
		UIClanChat chat = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load(Global.uiPrefabPath + "Chat/PanelChat"))).GetComponent<UIClanChat>();
		chat.Init();
		chat.isOpen = true;
		chat.AddNewRow(JSONObject.Parse("{\"type\":3,\"serverTime\":\"2026/01/01 10:00:00\",\"userId\":\"9\",\"clanSpace\":17,\"clanCapacity\":20,"
			+ "\"donators\":[{\"donatorId\":\"8\",\"unitTypes\":[3]},{\"donatorId\":\"5\",\"unitTypes\":[0]}]}"), true, false);
		chat.transform.Find("Container/Panel/Content/Table/000/BtnDonate").SendMessage("OnClick");
		UIPopupDonateTroops popup = UIPopupDonateTroops.Instance;
		Transform barbarians = popup.transform.Find("Table/0"), giants = popup.transform.Find("Table/3");
		Func<Transform, string> given = row => row.Find("DonateUnit/Number").GetComponent<UILabel>().text;
		Assert.Equal(("1", "0"), (given(barbarians), given(giants)));

		// A giant does not fit in the 3 spaces left: nothing is sent. A barbarian is sent, and a second tap waits for the answer.
		giants.SendMessage("OnClick");
		Assert.Null(Sent(Cmd.DONATE_CLAN_TROOP));
		barbarians.SendMessage("OnClick");
		barbarians.SendMessage("OnClick");
		ServerRequest donate = Sent(Cmd.DONATE_CLAN_TROOP);
		Assert.Equal(("9", 0, 1), (donate.requestData.GetUtfString("memberId"), donate.requestData.GetInt("unitType"), donate.requestData.GetInt("unitSpace")));
		Assert.Null(Sent(Cmd.DONATE_CLAN_TROOP));

		// Refused: the error shows and frees the popup.
		donate.handler.SendMessage(donate.errorCallback, ServerError.UNKNOWN);
		Assert.False(popup.isDonating);
		Assert.Equal(5, UnitTrainingManager.GetUnit(0));
		// Sent again and accepted (SFSConnector hands the answer on): the barbarian leaves the army and the popup counts it.
		barbarians.SendMessage("OnClick");
		donate = Sent(Cmd.DONATE_CLAN_TROOP);
		donate.handler.SendMessage(donate.dataCallback, new SFSObject());
		Assert.Equal((4, "2", false), (UnitTrainingManager.GetUnit(0), given(barbarians), popup.isDonating));
		Assert.Equal(Utils.GetCorrectString(2, 5), popup.transform.Find("DonateNum").GetComponent<UILabel>().text);
	}

	[Fact]
	public void TroopRequestsSendTheMessageAndWithinTheWaitOfferToRequestNowForGems()
	{
		if (Player.Elsewhere()) return;
		GameUi();
		ClanCastle.LoadData(JSONObject.Parse("{\"cap\":20,\"units\":[{\"type\":0,\"level\":1,\"num\":4},{\"type\":3,\"level\":1,\"num\":1}]}"));
		UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, null);
		Popup request = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REQUEST_TROOPS);
		request.transform.Find("Input").GetComponent<UIInput>().text = "Giants please";
		request.transform.Find("BtnSend").SendMessage("OnClick");
		ServerRequest sent = Sent(Cmd.REQUEST_CLAN_TROOP);
		Assert.Equal((20, 9), (sent.requestData.GetInt("clanCapacity"), sent.requestData.GetInt("clanSpace")));   // 4 barbarians and a giant
		Assert.Contains("Giants please", sent.requestData.GetUtfString("message"));
		sent.handler.SendMessage(sent.dataCallback, SendMessageOptions.DontRequireReceiver);   // as SFSConnector answers it
		Assert.Equal("FlyText_TroopRequestSent", FlyText());

		// Ten minutes on the castle still waits: sending again offers to request now for the gems of the time left.
		SFSConnector.serverTime = Now.AddMinutes(10);
		Assert.Equal(600, ClanCastle.GetRemainTimeToNextRequest());
		UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, null);
		request = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REQUEST_TROOPS);
		Assert.Equal("Giants please", request.transform.Find("Input").GetComponent<UIInput>().text);   // the last message kept
		request.transform.Find("BtnSend").SendMessage("OnClick");
		Assert.Null(Sent(Cmd.REQUEST_CLAN_TROOP));
		UIPopupRequestNow now = UIPopup.Instance.popupParent.GetComponentInChildren<UIPopupRequestNow>();
		Assert.Equal(UIShop.CalcTimeToGem(600).ToString(), now.finishNowBtnLabel.text);
		// Twenty minutes on, the request goes out at once.
		SFSConnector.serverTime = Now.AddMinutes(20);
		UIPopup.Instance.SetContent(UIPopup.PopupType.REQUEST_TROOPS, null, null);
		UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.REQUEST_TROOPS).transform.Find("BtnSend").SendMessage("OnClick");
		Assert.NotNull(Sent(Cmd.REQUEST_CLAN_TROOP));
	}

	static string Attack(string name, int gainedTrophies, string time)
	{
		return "{\"level\":12,\"username\":\"" + name + "\",\"gainedTrophies\":" + gainedTrophies + ",\"serverTime\":\"" + time + "\"}";
	}

	[Fact]
	public void DefenceNoticeShowsTheLastFiveAttacksAndTheTrophiesWonAndLostOverAll()
	{
		if (Player.Elsewhere()) return;
		GameUi();
		long lost = UIAchievements.GetAchievement(13).quantity;
		// The attacks since the last visit, oldest first, as the village's load hands them on: attackers' gains, negative when the defence held.
		UIManager.Instance.OpenPopupDefenseNotice(JSONArray.Parse("[" + string.Join(",", Attack("A", 10, "2024/01/01 06:00:00"), Attack("B", 10, "2024/01/01 07:00:00"),
			Attack("C", -4, "2024/01/01 08:00:00"), Attack("D", 6, "2024/01/01 09:00:00"), Attack("E", -8, "2024/01/01 10:00:00"), Attack("F", 3, "2024/01/01 11:00:00")) + "]"));
		Transform notice = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.DEFENSE_NOTICE).transform, table = notice.Find("InfoPanel/Table");
		Assert.Equal(5, table.childCount);   // the oldest attack has no row
		Func<int, string, string> label = (i, name) => table.Find(Utils.GetSortCharacters(i) + "DefenseInfoRow/" + name).GetComponent<UILabel>().text;
		Assert.Equal(("E", "+8", "-3"), (label(4, "LblName"), label(4, "LblGainedTrophy"), label(5, "LblGainedTrophy")));
		Assert.Equal(Utils.GetChatTime(3600), label(5, "LblTime"));
		Assert.Equal("-17", notice.Find("InfoPanel/ScoreTable/02_ScoreValue/Label").GetComponent<UILabel>().text);   // all six: -10-10+4-6+8-3
		Assert.Equal(lost + 2, UIAchievements.GetAchievement(13).quantity);   // two defences won
	}
}
