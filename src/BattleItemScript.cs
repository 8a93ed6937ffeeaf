/*
 * Holds the scene references for one battle log row. BattleItemDragRow gets this component from
 * the row object and writes every label, sprite, button and unit strip through these fields. The
 * stars array is indexed 0 to 2, and unitsTable together with unitScrollView forms the scrollable
 * units strip.
 */
using UnityEngine;

public class BattleItemScript : MonoBehaviour {
	public UIButtonMessage rowBtnMessage;
	
	public UITable nameTable;
	public UILabel username;
	
	public Transform viewButton;

	public Transform clanInfo;
	public UILabel clanName;
	public UISprite clanIconSprite;
	
	public UILabel goldLabel;
	public UILabel waterLabel;
	public UILabel oilLabel;
	
	public UITable unitsTable;
	
	public UILocalize resultLabel;
	public UILabel createTimeLabel;
	public UILabel gainedTrophyLabel;
	
	public UIButtonMessage btnReplay;
	public UIButtonMessage btnRevenge;
	
	public Transform notReplay;
	public Transform notRevenge;
	
	public GameObject starPanel;
	public UILabel trophyLabel;
	public UISprite background1;
	public UISprite background2;
	public UISprite rightPanelBackground;
	public UILabel rightPanelLabel;
	public UILabel percentLabel;
	
	public UISprite[] stars;
	
	public UIScrollView unitScrollView;
}
