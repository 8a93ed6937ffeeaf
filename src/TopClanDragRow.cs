/*
 * Binds a Clan object to a top-clans row and fills its TopClanScript with name, flag, trophies,
 * member stats, rank and rank movement. It marks the player's own clan with a dark background. For
 * the player's clan, Init also moves the row container down 35 units once, one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BattleData;
using Boomlagoon.JSON;

public class TopClanDragRow : DragRowExtend
{
	public Clan rowData;
	private TopClanScript topClanScript;

	public override void Init (DraggableCameraExtend draggableCameraExtend, Clan rowData)
	{
		base.Init (draggableCameraExtend, rowData);
		this.rowData = rowData;

		// The one-frame wait lets the caller's Init finish, including its grid.Reset, before the
		// container is shifted. updatedRowPosition is set before the wait, so repeated Init calls
		// start the shift only once.
		if(rowData.isYourClan && !updatedRowPosition)
			StartCoroutine(UpdatePosition());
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
		topClanScript = child.GetComponent<TopClanScript>();
		
		topClanScript.rowBtnMessage.target = parent;
		topClanScript.rowBtnMessage.functionName = "EventClickRow";
		// The button passes only the row index to the parent's EventClickRow.
		topClanScript.rowBtnMessage.inputParams = new object []{rowIndex};

		if(rowData.id == AccountManager.clanId)
		{
			topClanScript.background.spriteName = "MainPanel_Subpanel_dark";
		}
		else
		{
			topClanScript.background.spriteName = "MainPanel_Subpanel";
		}
		

		
		topClanScript.lblClan.text = Utils.ChatUnescape(rowData.name);

		topClanScript.trophyNumb.text = rowData.trophies.ToString("N0");
		
		topClanScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.symbol);
		
		topClanScript.lblMemberValue.text = rowData.GetMembersStat();
		
		topClanScript.memberText.Localize();
		
		topClanScript.lblRank.text = rowData.rank.ToString();
		

		ShowRankStatus(rowData.rankChanged);
		// Ranks 1 to 3 each use their own icon at rankIcons[rank - 1], and all lower ranks share
		// rankIcons[3]. Rank 2 uses index 1 and rank 9 uses index 3. The rank must be at least 1.
		if(rowData.rank < 4)
		{
			topClanScript.iconRank.spriteName = UILeaderboard.rankIcons[rowData.rank - 1];
		}
		else
		{
			topClanScript.iconRank.spriteName = UILeaderboard.rankIcons[3];
		}

		// Arabic lays out the member table in descending order and other languages in ascending
		// order. Reset applies the new order.
		if(Localization.GetLanguageCode() != (int)Language.Arabic)
		{
			topClanScript.memberTable.order = UITable.Order.Ascending;
			topClanScript.memberTable.Reset();
		}
		else
		{
			topClanScript.memberTable.order = UITable.Order.Descending;
			topClanScript.memberTable.Reset();
		}

	}
	
	/// <summary>
	/// A negative change means the clan rose and a positive one means it fell, and the label shows
	/// only the magnitude. A value of -3 shows a green 3 with the up icon, and 0 shows the keep
	/// marker.
	/// </summary>
	private void ShowRankStatus(int aValue)
	{
		UITopClansContent.RankStatus rankStatus = UITopClansContent.RankStatus.KEEP;

		if (aValue < 0)
			rankStatus = UITopClansContent.RankStatus.UP;
		else if (aValue > 0)
			rankStatus = UITopClansContent.RankStatus.DOWN;
		
		aValue = Mathf.Abs(aValue);
		
		switch (rankStatus)
		{
		case UITopClansContent.RankStatus.KEEP:
			topClanScript.rankKeep.gameObject.SetActive(true);
			topClanScript.rankChange.gameObject.SetActive(false);
			break;
		case UITopClansContent.RankStatus.UP:
			topClanScript.rankKeep.gameObject.SetActive(false);
			topClanScript.rankChange.gameObject.SetActive(true);
			topClanScript.rankIcon.spriteName = "Leaderboard_RankUp";
			topClanScript.rankNumber.text = aValue.ToString();
			topClanScript.rankNumber.color = Color.green;
			break;
		case UITopClansContent.RankStatus.DOWN:
			topClanScript.rankKeep.gameObject.SetActive(false);
			topClanScript.rankChange.gameObject.SetActive(true);
			topClanScript.rankIcon.spriteName = "Leaderboard_RankDown";
			topClanScript.rankNumber.text = aValue.ToString();
			topClanScript.rankNumber.color = Color.red;
			break;
		}
	}


}
