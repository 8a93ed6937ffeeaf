/*
 * Holds references only and has no methods, so other code fills the result screen's labels and
 * shows or hides its panels through these fields.
 */
using UnityEngine;

// The widgets of the battle result screen, set in the prefab.
public class PopupResultScript : MonoBehaviour
{
	public UISprite battleResultLabel;
	public UISprite[] stars;
	public UILabel totalDamageValue;
	public UILabel resultGoldLabel;
	public UILabel resultWaterLabel;
	public UILabel resultDarkWaterLabel;
	public UILabel resultTrophyLabel;
	/// <summary>
	/// These panels are whole GameObjects kept beside their labels, so a reward row can be switched
	/// off as a unit.
	/// </summary>
	public GameObject resultDarkWaterPanel;
	public GameObject resultTrophyPanel;
	public UITable resultScreenTable;
	public UITable resultRewardTable;
	public GameObject leagueBonusPanel;
	public Transform leagueTopSection;
	public UISprite leagueIcon;
	public UILabel leagueLevel;
	public UILabel lblGoldBonus;
	public UILabel lblWaterBonus;
	public UILabel lblOilBonus;
	public GameObject oilBonus;
	public Transform bottomBackground;
	public Transform leftBackground;
	public Transform rightBackground;
	/// <summary>
	/// Each background has both a Transform and a UIAnchor field, so code can move it directly or
	/// through its anchor.
	/// </summary>
	public UIAnchor bottomBackgroundAnchor;
	public UIAnchor leftBackgroundAnchor;
	public UIAnchor rightBackgroundAnchor;
	public UIButtonMessage btnReturn;
}
