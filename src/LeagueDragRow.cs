/*
 * Fills a league leaderboard row's ViewClanRowScript from the JSON record that Init stores.
 * UpdateRowData sets the click target, name, position number, clan label and flag, win counts,
 * trophies and rank movement, and marks the local player's own row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class LeagueDragRow : DragRowExtend
{
	public JSONObject rowData;
	private ViewClanRowScript viewClanScript;

	public override void Init (DraggableCameraExtend draggableCameraExtend, JSONObject rowData)
	{
		base.Init (draggableCameraExtend, rowData);
		// Keeps the record so that UpdateRowData, which the owning list calls after AddChild, can
		// read it.
		this.rowData = rowData;
	}

	bool updatedRowPosition;
	IEnumerator UpdatePosition()
	{
		updatedRowPosition = true;
		yield return null;
		transform.parent.localPosition = new Vector3(transform.parent.localPosition.x,transform.parent.localPosition.y - 35f,transform.parent.localPosition.z);
	}

	public override void UpdateRowData (int rowIndex,GameObject parent)
	{
		viewClanScript = child.GetComponent<ViewClanRowScript>();

		viewClanScript.btnRow.target = UILeaderboard.Instance.myLeagueContent.gameObject;
		viewClanScript.btnRow.functionName = "EventClickRow";
		// Clicks go to the league content's EventClickRow and pass the user id, name and clan id.
		viewClanScript.btnRow.inputParams = new object[] {rowData.GetString("userId"),rowData.GetString("name"),rowData.GetString("clanId")};
		viewClanScript.lblUsername.text = rowData.GetString("name");

		
		viewClanScript.btnInfo.SetActive(true);

		// On the player's own row the info button is hidden, and the account's username replaces
		// the name from the data.
		if(rowData.GetString("userId") == AccountManager.userId)
		{
			viewClanScript.background.spriteName = "MainPanel_Subpanel_dark";
			viewClanScript.nameTable.Reposition();
			viewClanScript.btnInfo.SetActive(false);
			viewClanScript.lblUsername.text = AccountManager.username;
		}
		else
		{
			viewClanScript.background.spriteName = "MainPanel_Subpanel";
			viewClanScript.nameTable.Reposition();
		}

		viewClanScript.lblIndex.text = (rowIndex + 1) + ".";
		
		// The clan label and flag show only when the record has a non-empty clanId.
		if(!string.IsNullOrEmpty(rowData.GetString("clanId")))
		{
			viewClanScript.lblClanStatus.gameObject.SetActive(true);
			viewClanScript.iconClan.gameObject.SetActive(true);
			viewClanScript.lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			viewClanScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		}
		else
		{
			viewClanScript.lblClanStatus.gameObject.SetActive(false);
			viewClanScript.iconClan.gameObject.SetActive(false);
		}

		viewClanScript.lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon") + " : " + rowData.GetInt("attacksWon");
		viewClanScript.lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon") + " : " + rowData.GetInt("defensesWon");
		
		// N0 adds group separators and no decimals, so 12345 shows as 12,345 under an English
		// culture.
		viewClanScript.trophyNumb.text = rowData.GetInt("trophies").ToString("N0");

		// rankChanged is compared with the 1-based position. A value of 7 at index 2 gives 7 - 3 =
		// 4, shown in green with the up icon. A value of 2 at index 4 gives -3, shown in red with
		// the down icon. A rankChanged of zero or less shows the unchanged marker.
		int rankPoint = rowData.GetInt("rankChanged") - (rowIndex + 1);

		if(rowData.GetInt("rankChanged") <= 0)
			rankPoint = 0;

		if(rankPoint == 0)
		{
			viewClanScript.equalRank.gameObject.SetActive(true);
			viewClanScript.changeRank.gameObject.SetActive(false);
		}
		else
		{
			viewClanScript.equalRank.gameObject.SetActive(false);
			viewClanScript.changeRank.gameObject.SetActive(true);
			viewClanScript.lblRankChange.text = "" + rankPoint;
			viewClanScript.lblRankChange.color = rankPoint > 0 ? Color.green : Color.red;
			viewClanScript.iconRank.spriteName = rankPoint > 0 ? "Leaderboard_RankUp" : "Leaderboard_RankDown";
		}
	}
}
