using System;
using System.IO;
using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;
using Xunit;
using static GameTest;
using Cmd = ClientUserRequestCommandId;

public class ClanTests
{
	// The child showing the data of the list's row at this index.
	static T Row<T>(DraggableCameraExtend list, int index) { return list.grid.transform.Find(Utils.GetSortCharacters3(index) + "/child").GetComponent<T>(); }

	static string Defence(string attackerId, string name, int gainedTrophy, string replayId, bool canRevenge)
	{
		string data = "{\"userId\":\"" + attackerId + "\",\"username\":\"" + name + "\",\"userClanId\":\"\",\"userTrophy\":900,\"gainedTrophy\":" + gainedTrophy
			+ ",\"gold\":1000,\"water\":2000,\"darkWater\":300,\"percentDamage\":55,\"numStars\":0,\"serverTime\":\"2024/01/01 11:00:00\"}";
		return "{\"replayId\":\"" + replayId + "\",\"canRevenge\":" + (canRevenge ? "true" : "false") + ",\"data\":\"" + data.Replace("\"", "\\\"") + "\"}";
	}

	[Fact]
	public void DefenceLogRowsOfferRevengeAndReplayAndRevengeWaitsBetweenTries()
	{
		if (global::Player.Elsewhere()) return;
		GameUi("clan", "5", "", JSONClanRole.Member);
		UnitTrainingManager.SetUnit(0, 10);
		try
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.INBOX);
			Engine.Run(20);
			UIInbox inbox = UIInbox.Instance;
			DraggableCameraExtend list = inbox.transform.Find("BattleLogContent").GetComponent<DraggableCameraExtend>();
			list.parentRowPrefab.transform.Find("VisibleCheck").gameObject.AddComponent<BattleItemDragRow>();
			ServerRequest log = Sent(Cmd.BATTLE_LOG);
			Assert.False(log.requestData.GetBool("isAttackLog"));
			Answer(log, JSONObject.Parse("{\"defense\":[" + Defence("11", "Ann", -5, "", false) + "," + Defence("12", "Bob", 12, "r2", true) + "]}"));

			// The newest defence comes first.
			BattleItemScript bob = Row<BattleItemScript>(list, 0), ann = Row<BattleItemScript>(list, 1);
			Assert.Equal(("Bob", "-12"), (bob.username.text, bob.gainedTrophyLabel.text));
			Assert.True(bob.btnRevenge.gameObject.activeSelf && bob.btnReplay.gameObject.activeSelf);
			Assert.Equal("Ann", ann.username.text);
			Assert.True(ann.notRevenge.gameObject.activeSelf && ann.notReplay.gameObject.activeSelf);

			// Revenge loads the attacker's village; the match is Bob's in the server's list.
			bob.btnRevenge.SendMessage("OnClick");
			ServerRequest revenge = Sent(Cmd.LOAD_REVENGE_USER_DATA);
			Assert.Equal(("12", 1), (revenge.requestData.GetUtfString("opponentId"), inbox.currentMatchIndex));
			// Refused: the server's error frees the button, and a new try waits two seconds.
			revenge.handler.SendMessage(revenge.errorCallback, ServerError.UNKNOWN);
			bob.btnRevenge.SendMessage("OnClick");
			Assert.Null(Sent(Cmd.LOAD_REVENGE_USER_DATA));
			Engine.Run(61);
			bob.btnRevenge.SendMessage("OnClick");
			Assert.NotNull(Sent(Cmd.LOAD_REVENGE_USER_DATA));
			revenge.handler.SendMessage(revenge.errorCallback, ServerError.UNKNOWN); // refused again

			// Replay asks for the battle's replay; the inbox stays open while it loads.
			bob.btnReplay.SendMessage("OnClick");
			Assert.Equal("r2", Sent(Cmd.LOAD_REPLAY_BYTE).requestData.GetUtfString("replayId"));
			inbox.CloseAll();
			Assert.NotNull(UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.INBOX));
		}
		finally { UnitTrainingManager.SetUnit(0, 0); }
	}
}
