/*
 * Holds references only and has no behaviour, so the code that fills the replay summary's names,
 * loot, percent, stars and unit grid does it through these public fields.
 */
using UnityEngine;

// The widgets of the replay summary popup, set in the prefab.
public class PopupReplayScript : MonoBehaviour
{
	public UILabel attackerPlayerName;
	public UILabel attackerClanName;
	public UISprite attackerClanIcon;
	public UILabel attackerLootGold;
	public UILabel attackerLootWater;
	public UILabel attackerLootOil;
	public UILabel attackerLootAchiev;
	public Transform attackerOilTransform;
	public UITable attackerTable;
	public UILabel defenderPlayerName;
	public UILabel defenderClanName;
	public UISprite defenderClanIcon;
	public UILabel defenderLootGold;
	public UILabel defenderLootWater;
	public UILabel defenderLootOil;
	public UILabel defenderLootAchiev;
	public Transform defenderOilTransform;
	public UITable defenderTable;
	public UILabel percentLabel;
	public GameObject[] stars;
	public UIGrid unitsTable;
	/// <summary>
	/// Both are UIButtonMessage, so the target and function name set on them decide what a tap
	/// does.
	/// </summary>
	public UIButtonMessage btnPlayAgain;
	public UIButtonMessage btnReturn;
}
