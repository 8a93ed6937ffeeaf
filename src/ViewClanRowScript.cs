/*
 * Holds the scene references for one clan member row. ViewClanDragRow gets this component from the
 * row object and writes labels, sprites, the rank icon, the league badge and the row button
 * through these fields. The two troop objects are checked before use.
 */
using UnityEngine;

public class ViewClanRowScript : MonoBehaviour {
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
}
