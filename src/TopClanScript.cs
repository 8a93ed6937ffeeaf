/*
 * Holds the inspector-assigned widgets of one top-clans row, which TopClanDragRow reads and fills
 * when it binds a clan to that row.
 */
using UnityEngine;
using BattleData;

public class TopClanScript : MonoBehaviour 
{
	public UIButtonMessage rowBtnMessage;
	public UISprite background;
	public UIDragCamera uiDragCamera;

	public UILabel lblClan;
	public UILabel trophyNumb;
	public UISprite iconClan;
	public UILabel lblMemberValue;
	public UITable memberTable;
	public UILabel lblRank;
	public UISprite iconRank;

	public Transform rankChange;
	public Transform rankKeep;
	public UISprite rankIcon;
	public UILabel rankNumber;
	public UILocalize memberText;
}
