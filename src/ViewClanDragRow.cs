/*
 * Fills one row of a clan member list from its JSON record. Init keeps the record, and
 * UpdateRowData writes the row button, stats, clan, rank, name and league onto the row's
 * ViewClanRowScript. A row whose userId matches the current account gets the dark background and a
 * hidden name backing. ShowRankStatus turns the signed rankChanged value into an up, down or
 * unchanged marker by finding children under Child/RankStatus.
 */
using UnityEngine;

public class ViewClanDragRow : DragRowExtend {
	public Boomlagoon.JSON.JSONObject rowData;
	ViewClanRowScript viewClanRowScript;

	Transform rankChange;
	Transform rankKeep;
	UILabel label;

	/// <summary>
	/// Passes the record to the base class and also keeps it in rowData for UpdateRowData.
	/// </summary>
	public override void Init(DraggableCameraExtend draggableCameraExtend, Boomlagoon.JSON.JSONObject rowData) 
	{
		base.Init(draggableCameraExtend, rowData);
		
		this.rowData = rowData;
	}
	
	public override void UpdateRowData (int rowIndex, GameObject parent)
	{
		viewClanRowScript = child.GetComponent<ViewClanRowScript>();
		viewClanRowScript.btnRow.target = parent;
		viewClanRowScript.btnRow.functionName = "EventClickRow";
		// Tapping the row calls EventClickRow on the parent with only the row index.
		viewClanRowScript.btnRow.inputParams = new object[]{rowIndex};

		// These lookups need a Child/Background sprite and a Child/NameTable/MBackground object on
		// the row.
		if(rowData.GetString("userId") == AccountManager.userId) {
			child.transform.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel_dark";
			NGUITools.SetActive(child.transform.Find("Child/NameTable/MBackground").gameObject, false);
		}
		else {
			child.transform.Find("Child/Background").GetComponent<UISprite>().spriteName = "MainPanel_Subpanel";
			NGUITools.SetActive(child.transform.Find("Child/NameTable/MBackground").gameObject, true);
		}

		// The donated and received markers are hidden only when they are assigned, since Unity's
		// object test is false for a missing reference.
		if(viewClanRowScript.troopsDonated)
			viewClanRowScript.troopsDonated.SetActive(false);

		if(viewClanRowScript.troopsReceived)
			viewClanRowScript.troopsReceived.SetActive(false);

		viewClanRowScript.lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon", false) +" : "+ rowData.GetInt("attackWonLeague");
	
		viewClanRowScript.lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon", false) +" : "+ rowData.GetInt("defensesWonLeague");
		
		// Position is shown 1-based, so rowIndex 0 shows "1.".
		viewClanRowScript.lblIndex.text = (rowIndex+1) + "." ;
		viewClanRowScript.levelLabel.text = rowData.GetInt("level").ToString();
		viewClanRowScript.trophyNumb.text = rowData.GetInt("trophies").ToString("N0");

		// Clan name and flag appear only when clanId is non-empty.
		if(rowData.GetString("clanId") != string.Empty) {
			viewClanRowScript.lblClanStatus.gameObject.SetActive(true);
			viewClanRowScript.iconClan.gameObject.SetActive(true);
			
			viewClanRowScript.lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			viewClanRowScript.iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		} else {
			viewClanRowScript.lblClanStatus.gameObject.SetActive(false);
			viewClanRowScript.iconClan.gameObject.SetActive(false);
		}
		
		int tempRankChanged = rowData.GetInt("rankChanged");
		
		ShowRankStatus(child.transform, tempRankChanged);
		
		child.transform.localScale = new Vector3(1,1,1);
		
		// The first three rows get a rank icon from rankIcons indexed by row, so that array needs
		// at least three entries.
		if(rowIndex < 3) {
			viewClanRowScript.iconRank.gameObject.SetActive(true);
			viewClanRowScript.iconRank.spriteName = UILeaderboard.rankIcons[rowIndex];
		} else {
			viewClanRowScript.iconRank.gameObject.SetActive(false);
		}

		// The name grows freely first so that its width can be measured. Above 550 it is limited
		// to 550 and shrunk to fit.
		viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ResizeFreely;
		viewClanRowScript.lblClan.text = Utils.ChatUnescape(rowData.GetString("name"));

		viewClanRowScript.lblClan.transform.localScale = new Vector3(0.52f, 0.52f, 1f); 

		if(viewClanRowScript.lblClan.width > 550) {
			viewClanRowScript.lblClan.overflowMethod = UILabel.Overflow.ShrinkContent;
			viewClanRowScript.lblClan.width = 550;
		}

		// Repositioned after the name width is settled, so neighbouring items line up.
		viewClanRowScript.nameTable.Reposition();


		// A league level of 0 or below shows the blank badge and no level text.
		if(rowData.GetInt("leagueLevel") > 0) {
			viewClanRowScript.leagueIcon.spriteName = 
				UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(rowData.GetInt("leagueLevel"))];
			viewClanRowScript.leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(rowData.GetInt("leagueLevel"));
		} else {
			viewClanRowScript.leagueIcon.spriteName = "LeagueBadge_Blank";
			viewClanRowScript.leagueLevel.text = string.Empty;
		}
	}
	
	/// <summary>
	/// A negative aValue means the rank went up, a positive one means down, and zero means
	/// unchanged. For example, -3 shows the up icon with "3", and 2 shows the down icon with "2",
	/// each in its own color.
	/// </summary>
	void ShowRankStatus(Transform row, int aValue) {
		UITopClansContent.RankStatus temp = UITopClansContent.RankStatus.KEEP;
		if(aValue < 0)
			temp = UITopClansContent.RankStatus.UP;
		else if(aValue > 0)
			temp = UITopClansContent.RankStatus.DOWN;
		
		// Both children must exist under Child/RankStatus; each case shows one and hides the
		// other.
		rankChange = row.Find("Child/RankStatus/Change");
		rankKeep = row.Find("Child/RankStatus/Equal");
		
		switch(temp) {
			
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive(rankKeep.gameObject, true);			
			NGUITools.SetActive(rankChange.gameObject, false);			
			break;
			
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive(rankKeep.gameObject, false);			
			NGUITools.SetActive(rankChange.gameObject, true);	
			
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_RankUp";
			label = rankChange.Find("Label").GetComponent<UILabel>();
			label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(141/255f,204/255f,58/255f);
			break;
			
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive(rankKeep.gameObject, false);			
			NGUITools.SetActive(rankChange.gameObject, true);	
				
			rankChange.Find("Icon").GetComponent<UISprite>().spriteName = "Leaderboard_RankDown";				
			label = rankChange.Find("Label").GetComponent<UILabel>();
			label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(250/255f,120/255f,120/255f);
			break;
		}
	}
}
