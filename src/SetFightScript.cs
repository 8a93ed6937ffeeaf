/*
 * Holds the battle screen's widgets, most set in the prefab, but Init overwrites every
 * resource-bar field with widgets found under a given top-right panel. After Init, the bar's
 * anchor, table, labels, sliders and max labels point into that panel, not into the prefab's own
 * copies. Init reads the panel only by fixed child paths, so the panel's hierarchy must match
 * them.
 */
using UnityEngine;

// The widgets of the battle screen, set in the prefab; the resource bar comes from the screen's top right panel.
public class SetFightScript : MonoBehaviour
{
	public UIAnchor topLeftAnchor;
	public UIAnchor topRightAnchor;
	public UIAnchor btnNextAnchor;
	public UIAnchor overalDamgeAnchor;
	public UITable topLeftTable;
	public UITable topRightTable;
	public UIGrid unitGrid;
	public UILabel player1;
	public UILabel player2;
	public UILabel clan1;
	public UILabel clan2;
	public UISprite clanIcon1;
	public UISprite clanIcon2;
	public UILabel opponentName;
	public UILabel opponentClan;
	public UILabel levelLabel;
	public UILabel goldLabel;
	public UILabel liquidLabel;
	public UILabel darkLiquidLabel;
	public UILabel gemLabel;
	public UISlider goldSlider;
	public UISlider waterSlider;
	public UISlider darkWaterSlider;
	public StringProcessor maxGoldLabel;
	public StringProcessor maxWaterLabel;
	public StringProcessor maxDarkWaterLabel;
	public GameObject darkWaterPrefab;
	public UILabel lootableGold;
	public UILabel lootableWater;
	public UILabel lootableDarkWater;
	public GameObject lootableDarkWaterPanel;
	public UILabel winTrophy;
	public UILabel loseTrophy;
	public UIButtonMessage nextButton;
	public UILabel nextButtonLabel;
	public UIButtonMessage stopButtonMsg;
	public UILabel stopMessageText;
	public UIButtonMessage btnReturnHome;
	public UIButtonMessage btnPlaySpeed;
	public UILabel playSpeedText;
	public UILabel prepareTimeText;
	public UILabel timeText;
	public UISprite timeAnimation;
	public UILabel overalDamageLabel;
	public UISprite overallDamageStar1;
	public UISprite overallDamageStar2;
	public UISprite overallDamageStar3;
	public Transform cresentAnimation;
	public UILocalize cresentAnimationLabel;

	// Takes the resource bar of the panel, laid out as the village's top right bar.
	public void Init(Transform topRight)
	{
		// topRight itself must carry the UIAnchor; if it has none, GetComponent returns null and
		// the field becomes null.
		topRightAnchor = topRight.GetComponent<UIAnchor>();
		// Each Find uses a fixed path; a renamed or missing child makes Find return null and the
		// chained GetComponent throw NullReferenceException.
		topRightTable = topRight.Find("Table").GetComponent<UITable>();
		// This takes the whole 03_DarkWater row object from the panel, not a prefab asset.
		darkWaterPrefab = topRight.Find("Table/03_DarkWater").gameObject;
		goldLabel = topRight.Find("Table/01_Gold/CurrencyLabel").GetComponent<UILabel>();
		// Water and dark water use LiquidLabel children, while gold uses CurrencyLabel and gems
		// use GemLabel; the paths must match these names exactly.
		liquidLabel = topRight.Find("Table/02_Water/LiquidLabel").GetComponent<UILabel>();
		darkLiquidLabel = topRight.Find("Table/03_DarkWater/LiquidLabel").GetComponent<UILabel>();
		gemLabel = topRight.Find("Table/04_Gem/GemLabel").GetComponent<UILabel>();
		// The max labels are StringProcessor components, not UILabels like the current amounts.
		maxGoldLabel = topRight.Find("Table/01_Gold/MaxCurrencyLabel").GetComponent<StringProcessor>();
		maxWaterLabel = topRight.Find("Table/02_Water/MaxLiquidLabel").GetComponent<StringProcessor>();
		maxDarkWaterLabel = topRight.Find("Table/03_DarkWater/MaxLiquidLabel").GetComponent<StringProcessor>();
		goldSlider = topRight.Find("Table/01_Gold/ProgressBar").GetComponent<UISlider>();
		waterSlider = topRight.Find("Table/02_Water/ProgressBar").GetComponent<UISlider>();
		darkWaterSlider = topRight.Find("Table/03_DarkWater/ProgressBar").GetComponent<UISlider>();
	}
}
