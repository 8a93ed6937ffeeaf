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
