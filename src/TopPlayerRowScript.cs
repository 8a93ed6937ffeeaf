/*
 * Fills one leaderboard row for a player from a JSON record and reports clicks on it.
 * UpdateRowData wires the row button and copies the stats, clan and league fields into labels and
 * sprites. It then calls ShowRankStatus to choose between the unchanged marker and a numeric rank
 * change, and finally repositions the name table.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class TopPlayerRowScript : MonoBehaviour {
	public UISprite background;
	public UIButtonMessage btnRow;
	public GameObject troopsDonated;
	public GameObject troopsReceived;
	public UILabel lblIndex;
	public UILabel levelLabel;
	public UILabel lblClan;
	public UILabel trophyNumb;
	public UILabel lblClanStatus;
	public UISprite iconClan;
	public Transform equalRank;
	public Transform changeRank;
	public UISprite iconRank;
	public UILabel lblRankChange;
	public UITable nameTable;
	public UIDragCamera dragCamera;
	public GameObject questMarkIcon;

	public UILabel lblUsername;
	public UILabel lblClanName;
	public UILabel lblAttackWon;
	public UILabel lblDefenseWon;
	public GameObject btnInfo;
	public UISprite leagueIcon;
	public UILabel leagueLevel;
	
	/// <summary>
	/// rowIndex is zero-based. It is sent back with each click, and it also sets the displayed
	/// position and chooses the podium icon.
	/// </summary>
	public void UpdateRowData(int rowIndex, GameObject parent, JSONObject rowData, GameObject eventHandler)		
	{		
		// Clicking the row sends EventClickRow to eventHandler, with the row index as its only
		// parameter.
		btnRow.target = eventHandler;		
		btnRow.functionName = "EventClickRow";		
		btnRow.inputParams = new object[]{rowIndex};
		
		// The signed-in player's own row gets the darker background.
		if (rowData.GetString("userId") == AccountManager.userId) {
			background.spriteName = "MainPanel_Subpanel_dark";
		} else {
			background.spriteName = "MainPanel_Subpanel";
		}
		
		if (troopsDonated) {
			troopsDonated.SetActive(false);
		}
		
		if (troopsReceived) {
			troopsReceived.SetActive(false);
		}
		
		lblAttackWon.text = Localization.instance.Get("PopupViewProfile_Top_AttackWon") + " : " + rowData.GetInt("attackWonLeague");
		lblDefenseWon.text = Localization.instance.Get("PopupViewProfile_Top_DefenseWon") + " : " + rowData.GetInt("defensesWonLeague");
		
		// The position is shown one-based, so row 0 reads "1.".
		lblIndex.text = (rowIndex+1).ToString() + ".";
		
		levelLabel.text = rowData.GetInt("level").ToString();
		
		lblClan.text = Utils.ChatUnescape(rowData.GetString("name"));
		lblClan.transform.localScale = new Vector3(0.52f, 0.52f, 1f);

		
		// N0 adds group separators and drops decimals, so 12345 becomes "12,345" under an English
		// culture.
		trophyNumb.text = rowData.GetInt("trophies").ToString("N0");
		
		// The clan label and flag appear only when the record carries a non-empty clanId;
		// otherwise both are hidden.
		if (rowData.GetString("clanId") != string.Empty) {
			lblClanStatus.gameObject.SetActive(true);
			iconClan.gameObject.SetActive(true);
			lblClanStatus.text = Utils.ChatUnescape(rowData.GetString("clanName"));
			iconClan.spriteName = UIClanContent.GetFlagSpriteName(rowData.GetInt("clanSymbol"));
		} else {
			lblClanStatus.gameObject.SetActive(false);
			iconClan.gameObject.SetActive(false);
		}
		
		ShowRankStatus(transform, rowData.GetInt("rankChanged"));		
		transform.localScale = new Vector3(1, 1, 1);		

		// Only the first three rows get a podium icon, taken from rankIcons entries 0 to 2.
		if (rowIndex < 3) {
			iconRank.gameObject.SetActive(true);
			iconRank.spriteName = UILeaderboard.rankIcons[rowIndex];
		} else {
			iconRank.gameObject.SetActive(false);
		}
		
		// Repositioning after the labels change lets the table lay out its children for the new
		// text.
		nameTable.Reposition();

		// A leagueLevel of zero or less shows the blank badge and an empty level label.
		if (rowData.GetInt("leagueLevel") > 0) {
			leagueIcon.spriteName = UIMyLeagueContent.leagueSpriteNames[HUDUser.Instance.GetLeagueType(rowData.GetInt("leagueLevel"))];
			leagueLevel.text = HUDUser.Instance.GetLeagueLevelString(rowData.GetInt("leagueLevel"));
		} else {
			leagueIcon.spriteName = "LeagueBadge_Blank";
			leagueLevel.text = string.Empty;
		}
	}
	
	/// <summary>
	/// These markers and this label are switched and filled by ShowRankStatus.
	/// </summary>
	public GameObject rankChange;
	public GameObject rankKeep;
	public UISprite rankChangeUISprite;
	public UISprite rankKeepUISprite;
	public UILabel label;
	public UIWrapContent wrapContent;
	
	/// <summary>
	/// A negative aValue means the player moved up, a positive one means down, and zero means no
	/// change. For example, -3 shows the change marker with "3" in the rise colour, while 0 shows
	/// only the keep marker.
	/// </summary>
	private void ShowRankStatus(Transform row, int aValue) {
		UITopClansContent.RankStatus rankStatus = UITopClansContent.RankStatus.KEEP;
		if (aValue < 0) {
			rankStatus = UITopClansContent.RankStatus.UP;
		} else if (aValue > 0) {
			rankStatus = UITopClansContent.RankStatus.DOWN;
		}
		
		switch(rankStatus) {
		case UITopClansContent.RankStatus.KEEP:
			NGUITools.SetActive(rankKeep, true);
			NGUITools.SetActive(rankChange, false);
			break;
		case UITopClansContent.RankStatus.UP:
			NGUITools.SetActive(rankKeep, false);
			NGUITools.SetActive(rankChange, true);
			label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(0.55294117647058823529411764705882f,0.8f,0.22745098039215686274509803921569f);
			break;
		case UITopClansContent.RankStatus.DOWN:
			NGUITools.SetActive(rankKeep.gameObject, false);
			NGUITools.SetActive(rankChange.gameObject, true);
			label.text = Mathf.Abs(aValue).ToString();
			label.color = new Color(0.98039215686274509803921568627451f,0.47058823529411764705882352941176f,0.47058823529411764705882352941176f);
			break;
		default: 
			break;
		}
	}
}
