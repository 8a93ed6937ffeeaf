using System;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;
using static GameTest;
using Cmd = ClientUserRequestCommandId;

// Rules that the defence log and the defence notice rest on: a row without revenge or replay, a refused revenge that
// waits before the next try, the notice's last five attacks and its total.
public class DefenceTests
{
	static string Defence(string attackerId, string name, int gainedTrophy, string replayId, bool canRevenge)
	{
		string data = "{\"userId\":\"" + attackerId + "\",\"username\":\"" + name + "\",\"userClanId\":\"\",\"userTrophy\":900,\"gainedTrophy\":" + gainedTrophy
			+ ",\"gold\":1000,\"water\":2000,\"darkWater\":300,\"percentDamage\":55,\"numStars\":0,\"serverTime\":\"2024/01/01 11:00:00\"}";
		return "{\"replayId\":\"" + replayId + "\",\"canRevenge\":" + (canRevenge ? "true" : "false") + ",\"data\":\"" + data.Replace("\"", "\\\"") + "\"}";
	}

	[Fact]
	public void ARowWithoutRevengeOrReplayShowsNeitherAndARefusedRevengeWaitsBeforeTheNextTry()
	{
		if (Player.Elsewhere()) return;
		GameUi("defence", "5", "", JSONClanRole.Member);
		UnitTrainingManager.SetUnit(0, 10);
		UIPopup.Instance.SetContent(UIPopup.PopupType.INBOX);
		Engine.Run(20);
		UIInbox inbox = UIInbox.Instance;
		DraggableCameraExtend list = inbox.transform.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();
		Answer(Sent(Cmd.BATTLE_LOG), JSONObject.Parse("{\"defense\":[" + Defence("11", "Ann", -5, "", false) + "," + Defence("12", "Bob", 12, "r2", true) + "]}"));
		BattleItemScript bob = list.listRowScripts[0].child.GetComponent<BattleItemScript>(), ann = list.listRowScripts[1].child.GetComponent<BattleItemScript>();
		Assert.True(ann.notRevenge.gameObject.activeSelf && ann.notReplay.gameObject.activeSelf);

		// Refused: the server's error frees the button, and a new try waits two seconds.
		bob.btnRevenge.SendMessage("OnClick");
		ServerRequest revenge = Sent(Cmd.LOAD_REVENGE_USER_DATA);
		revenge.handler.SendMessage(revenge.errorCallback, ServerError.UNKNOWN);
		bob.btnRevenge.SendMessage("OnClick");
		Assert.Null(Sent(Cmd.LOAD_REVENGE_USER_DATA));
		Engine.Run(61);
		bob.btnRevenge.SendMessage("OnClick");
		Assert.NotNull(Sent(Cmd.LOAD_REVENGE_USER_DATA));
	}

	static string Attack(string name, int gainedTrophies, string time)
	{
		return "{\"level\":12,\"username\":\"" + name + "\",\"gainedTrophies\":" + gainedTrophies + ",\"serverTime\":\"" + time + "\"}";
	}

	[Fact]
	public void DefenceNoticeShowsTheLastFiveAttacksAndTheTrophiesWonAndLostOverAll()
	{
		if (Player.Elsewhere()) return;
		GameUi("defence", "5", "", JSONClanRole.Member);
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
