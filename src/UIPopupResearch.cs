/*
 * Shows the laboratory research popup. Init builds a grid of upgrade icons, one per barrack unit,
 * spell and dark barrack unit, and wires each icon to OpenInfoPanel through a UIButtonMessage.
 * Open and UpdateOnOpen then restyle every icon against the static laboratory: locked, price,
 * stars, grayed while research runs. Clicking an icon opens a detail panel through
 * UpdateInfoPanel, which spawns stat rows with SetInfoBar. Its upgrade button runs UpgradeItem,
 * which checks cost and hands off to DoUpgradeItem to start the research and deduct resources.
 * Buttons call methods by name string, so renaming a wired method silently breaks its button.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIPopupResearch : Popup 
{
	/// <summary>
	/// Set in Init, so it points at whichever instance ran Init last.
	/// </summary>
	public static UIPopupResearch Instance { get; private set; }
	
	/// <summary>
	/// Static and shared with the caller: it must be set before Open, which hands it this popup's
	/// timer and gem labels. ClosePopup takes them back.
	/// </summary>
	public static Laboratory laboratory;
	/// <summary>
	/// Static building for the hero altar path. When non-null, dark unit upgrade times come from
	/// its nextLevelReference instead of the unit table. ClosePopup resets it to null.
	/// </summary>
	public static TileObject building;
	
	/// <summary>
	/// One-time setup: caches child widgets, wires buttons and spawns the icon grid. Open and
	/// UpdateOnOpen rely on the fields filled here, so this must run first.
	/// </summary>
	public override void Init()
	{
		// Registers the singleton before anything else, so other code can reach the popup even
		// while setup is still running.
		Instance = this; 
		
		thisTransform = transform;
		// Centers the popup on its parent's origin with a fixed depth offset of -14 on z.
		thisTransform.localPosition = new Vector3(0f, 0f, -14f);
		
		topMiddle = thisTransform.Find("BackgroundTop/TopMiddle").GetComponent<UITexture>();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		
		// Turns the popup on for the rest of setup. The final step of this method turns it off
		// again until Open.
		NGUITools.SetActive(gameObject, true);
		
		btn = thisTransform.Find("BtnClose").GetComponent<UIButtonMessage>();
		btn.target = gameObject;
		// UIButtonMessage sends the message by this name, so it must match the CloseAll method
		// exactly.
		btn.functionName = "CloseAll";
		
		upgradeListPanel = thisTransform.Find("UpgradeList");
		
		// The "Upgrading" and "NoUpgrading" children sit side by side under Top. UpdateOnOpen
		// shows one or the other depending on whether the laboratory has research running.
		upgradingPanel = upgradeListPanel.Find("Top/Upgrading");
		upgradingUnitIcon = upgradingPanel.Find("UnitIcon").gameObject.GetComponent<UISprite>();
		upgradingUnitName = upgradingPanel.Find("UnitName").gameObject.GetComponent<UILabel>();
		upgradingTotalTime = upgradingPanel.Find("TotalTimeCount").gameObject.GetComponent<UILabel>();
		finishUpgradeLabel = upgradingPanel.Find("BtnFinishUpgrade/Label").gameObject.GetComponent<UILabel>();
		
		noUpgradingPanel = upgradeListPanel.Find("Top/NoUpgrading");
		// The finish-now button lives inside the upgrading panel, so it is only reachable while
		// research is running.
		finishUpgradeMsg = upgradingPanel.Find("BtnFinishUpgrade").gameObject.GetComponent<UIButtonMessage>();
		finishUpgradeMsg.target = gameObject;
		finishUpgradeMsg.functionName = "OpenFinishUpgradeConfirm";
		
		researchItemList = upgradeListPanel.Find("Bottom/ResearchItemList").gameObject.GetComponent<UITable>();
		// Lays the icons out in two rows: columns is half the total icon count, rounded up. With
		// 10 barrack units, 5 spells and 5 dark units that is ceil(20 / 2) = 10 columns; with 21
		// items it would be 11.
		researchItemList.columns = (int)Mathf.Ceil((barrackUnits.Length + spellList.Length + darkBarrackUnits.Length)/2f);
		
		title = thisTransform.Find("Title").gameObject.GetComponent<StringProcessor>();
		// Auto font sizing is off so that the scale set just below controls the title size.
		title.gameObject.GetComponent<UILabel>().autoFontSize = false;
		
		// Arabic gets its own title layout: y of 283 and a 0.3 scale. Every other language uses a
		// uniform 0.5 scale at the prefab position.
		if (Localization.GetLanguageCode() != Localization.ARABIC) {
			title.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
		}
		else{
			title.transform.localPosition = new Vector3(title.transform.localPosition.x, 283f, title.transform.localPosition.z);
			title.transform.localScale = new Vector3 (0.3f, 0.3f, 1f);
		}
		title.ProcessString("PopupResearch_Title1");
				
		// Activated again before spawning the icons, so the new children join an active hierarchy.
		NGUITools.SetActive(thisTransform.gameObject, true);
		
		// j keeps counting across all three loops, so the icons get consecutive grid positions:
		// barrack units first, then spells, then dark units.
		int j = 0;
		// Icons are spawned only when researchItemList reports no children, which keeps a repeated
		// Init from adding a second set.
		if(researchItemList.children.Count == 0) {
			for(int i = 0; i < barrackUnits.Length; i++) {
				// Icons come from the pool instead of being instantiated. They are parented into
				// upgradeGrid without copying.
				unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false);
				
				NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject);
				// UIDragScrollView lets a drag that starts on an icon scroll the list.
				unitPrefab.gameObject.AddComponent<UIDragScrollView>();
				// The name is the grid position, an underscore, then the numeric unit type.
				// OpenInfoPanel and UpdateOnOpen strip the position with RemoveSortCharacters and
				// parse the rest as the type, so the suffix must stay a plain integer.
				unitPrefab.name = Utils.CalcItemPos(j, researchItemList.columns) + "_" + (int)barrackUnits[i];
				
				upgradeUnitIconScript = unitPrefab.GetComponent<UpgradeUnitIconScript>();
				upgradeUnitIconScript.itemBtnMessage.target = gameObject;
				// Clicking the icon sends OpenInfoPanel with the icon's GameObject as its
				// argument.
				upgradeUnitIconScript.itemBtnMessage.functionName = "OpenInfoPanel";
				
				// Barrack unit sprites are looked up by the loop position i, so this table's order
				// is tied to barrackUnits.
				upgradeUnitIconScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[i];
				
				j++;
			}
			for(int i = 0; i < spellList.Length; i++) {
				unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false);
				NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject);
				unitPrefab.gameObject.AddComponent<UIDragScrollView>();
				unitPrefab.name = Utils.CalcItemPos(j, researchItemList.columns) + "_" + (int)spellList[i];
				
				upgradeUnitIconScript = unitPrefab.GetComponent<UpgradeUnitIconScript>();
				upgradeUnitIconScript.itemBtnMessage.target = gameObject;
				upgradeUnitIconScript.itemBtnMessage.functionName = "OpenInfoPanel";
				
				// Spell sprites are looked up by the spell's numeric type, so soldiers and spells
				// share one sprite-name table indexed by type value.
				upgradeUnitIconScript.unitIcon.spriteName = SoldierReference.unitSpriteNames[(int)spellList[i]];
				
				j++;
			}
			// Dark barrack icons are wired through child lookups ("UnitIcon") and the icon's own
			// UIButtonMessage, not through UpgradeUnitIconScript.
			for(int i = 0; i < darkBarrackUnits.Length; i++) {
				unitPrefab = MyPoolManager.Spawn("UpgradeUnitIcon", false);
				NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject).AddComponent<UIDragScrollView>();
				NGUITools.AddChildNoInstantiate(upgradeGrid.gameObject, unitPrefab.gameObject).name = Utils.CalcItemPos(j, researchItemList.columns) + "_" + (int)darkBarrackUnits[i];
				
				btn = unitPrefab.gameObject.GetComponent<UIButtonMessage>();
				btn.target = gameObject;
				btn.functionName = "OpenInfoPanel";
				
				unitIcon = unitPrefab.Find("UnitIcon").gameObject.GetComponent<UISprite>();
				unitIcon.spriteName = SoldierReference.unitSpriteNames[(int)darkBarrackUnits[i]];
				
				// The cost icon for dark units becomes "Icon_Oil", matching the DARK_WATER price
				// that ChangeItemInfoSoldier writes for types of 10 and up.
				unitPrefab.Find("Unlocked/MatchRequire/CurrencyIcon").gameObject.GetComponent<UISprite>().spriteName = "Icon_Oil";
				
				j++;
			}
		}
		// First lookup of the detail rows under "UnitInfo/DetailTable/UnitDetailArab".
		// UpdateInfoPanel finds them again from the panel it instantiates, so these values are
		// only a starting point.
		favoriteTarget = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/01_FavoriteTarget");
		damageType = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/02_DamageType");
		targets = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/03_Targets");
		movementSpeed = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/06_MovementSpeed");
		summonUnit = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/07_SummonUnit");
		abilityDuration = base.transform.Find("UnitInfo/DetailTable/UnitDetailArab/08_AbilityDuration");
		// Lays out the icons just parented into the grid.
		upgradeGrid.Reposition ();
		
		// Stays hidden until Open or OpenUpgradeUnit shows it.
		NGUITools.SetActive(thisTransform.gameObject, false);
		
	}
	
	/// <summary>
	/// Order sets both icon order and naming: these come first in the grid, and barrackUnits[i]
	/// must line up with unitSpriteNames[i].
	/// </summary>
	private static SoldierReference.UnitType[] barrackUnits = new SoldierReference.UnitType[]{
		SoldierReference.UnitType.BARBARIAN, 
		SoldierReference.UnitType.ARCHER,
		SoldierReference.UnitType.GOBLIN,
		SoldierReference.UnitType.GIANT,
		SoldierReference.UnitType.WALL_BREAKER,
		SoldierReference.UnitType.BALLOON,
		SoldierReference.UnitType.WIZARD,
		SoldierReference.UnitType.HEALER,
		SoldierReference.UnitType.DRAGON,
		SoldierReference.UnitType.PEKKA
	};
	/// <summary>
	/// These types are charged in DARK_WATER, because every check in this class treats a type of 10
	/// or more as dark.
	/// </summary>
	private static SoldierReference.UnitType[] darkBarrackUnits = new SoldierReference.UnitType[]{
		SoldierReference.UnitType.MINION,
		SoldierReference.UnitType.VALKYRIE,
		SoldierReference.UnitType.HOG_RIDER,
		SoldierReference.UnitType.GOLEM,
		SoldierReference.UnitType.WITCH
	};
	/// <summary>
	/// Spells come between barrack and dark units in the grid. UpdateOnOpen tells them apart with
	/// SoldierReference.IsSoldier on the parsed type.
	/// </summary>
	private static SpellReference.Type[] spellList = new SpellReference.Type[]{
		SpellReference.Type.LIGHTNING,
		SpellReference.Type.HEALING,
		SpellReference.Type.RAGE,
		SpellReference.Type.JUMP,
		SpellReference.Type.FREEZE
	};
	
	/// <summary>
	/// The last clicked icon. When the list panel is hidden, UpdateOnOpen calls OpenInfoPanel with
	/// it again so the detail view shows fresh data.
	/// </summary>
	private GameObject selectedUnit;
	private Transform unitPrefab;
	private UIButtonMessage btn;
	private UITable researchItemList;
	private Transform upgradeListPanel;
	private Transform unitInfoPanel;
	private UISprite unitIcon;
	private UIDraggableCamera draggableCamera;
	
	/// <summary>
	/// Scratch value for the type parsed from each icon name during UpdateOnOpen.
	/// </summary>
	private int itemType;
	/// <summary>
	/// Type parsed from the clicked icon. UpgradeItem uses it to look up the next level to buy.
	/// </summary>
	private int selectedItemType;
	
	/// <summary>
	/// Shared scratch for level lookups. OpenInfoPanel, UpdateOnOpen and the upgrade methods
	/// overwrite it, so its value depends on which ran last.
	/// </summary>
	private SpellLevelReference spellLevelRef;
	/// <summary>
	/// Also read by the skill view handlers as "the unit currently shown", so any call that
	/// overwrites it changes what they display.
	/// </summary>
	private SoldierLevelReference soldierLevelRef;
	
	private Transform unlockedPanel;
	private Transform notUnlockedPanel;
	private Transform matchRequirePanel;
	private Transform notMatchRequirePanel;
	
	private UITable starTable;
	private bool isDarkBarrack;
	
	private StringProcessor title;
	private List<UIPopupInfo.BarType> barTypes;
	
	/// <summary>
	/// Reference for level - 1 (level 1 for type 24). Its values are the "current" side of each
	/// stat bar.
	/// </summary>
	private SpellLevelReference spellLevelPrevRef;
	private SoldierLevelReference soldierLevelPrevRef;
	
	/// <summary>
	/// Reference for the unit's max level. It sets the full width of each stat bar.
	/// </summary>
	private SpellLevelReference spellMaxLevelRef;
	private SoldierLevelReference soldierMaxLevelRef;
	
	private Transform tempSprite;
	private Vector3 barMaxSize;
	
	/// <summary>
	/// Only one of selectedSpell and selectedSoldier is non-null after UpdateInfoPanel. UpgradeItem
	/// picks the spell branch when selectedSpell is set.
	/// </summary>
	private SpellLevelReference selectedSpell;
	private SoldierLevelReference selectedSoldier;
	
	// upgrade panel
	private Transform upgradingPanel;
	/// <summary>
	/// Shown instead of upgradingPanel while the laboratory is idle.
	/// </summary>
	private Transform noUpgradingPanel;
	private UISprite upgradingUnitIcon;
	private UILabel upgradingUnitName;
	/// <summary>
	/// Handed to the laboratory in Open so it can write the remaining time. ClosePopup takes it
	/// back.
	/// </summary>
	private UILabel upgradingTotalTime;
	private UIButtonMessage finishUpgradeMsg;
	/// <summary>
	/// Gem price label on the finish-now button. Open hands it to the laboratory as well.
	/// </summary>
	private UILabel finishUpgradeLabel;
	private UILabel priceLabel;
	
	// info panel
	private UIButtonMessage btnBack;
	/// <summary>
	/// Set in UpdateInfoPanel from the unit info panel's "Arab" spell container, which is used for
	/// every language.
	/// </summary>
	private Transform spellDetail;
	private Transform unitDetail;
	private UITable unitDetailTable;
	/// <summary>
	/// The detail rows that follow are found again by child name each time a detail view is built,
	/// because the unit info panel is created lazily.
	/// </summary>
	private Transform favoriteTarget;
	private Transform damageType;
	private Transform targets;
	private Transform housingSpace;
	private Transform trainingTime;
	private Transform movementSpeed;
	private Transform summonUnit;
	private Transform abilityDuration;
	/// <summary>
	/// Summon and ability duration rows appear only in the hero skill view (OpenSkillInfo).
	/// </summary>
	private Transform summonUnitTitle;
	private Transform abilityDurationTitle;
	
	/// <summary>
	/// Building used by ChangeItemInfoSpell/Soldier to decide whether an icon is unlocked.
	/// </summary>
	private TileObject tempBuilding;
	private UpgradeUnitIconScript upgradeUnitIconScript;
	
	// skill
	private UIButtonMessage btnSkillInfo;
	private bool isKingOrQueen;
	private Transform abilityProgressBar;
	private Transform abilityProgressBarAdd;
	private UILabel abilityLabel;
	private UISprite underlineSprite;
	/// <summary>
	/// True while a skill view is open. UpdateInfoPanelSoldier reads it to choose the bar types and
	/// to decide whether the skill button opens or closes that view.
	/// </summary>
	private bool isSkillInfoPopup;
	/// <summary>
	/// Prefab for the unit detail panel. UpdateInfoPanel instantiates it once, on first use.
	/// </summary>
	public GameObject unitInfoPrefab;
	private UnitInfoScript unitInfoPanelScript;
	/// <summary>
	/// Parent of every icon. UpdateOnOpen walks its children to restyle them.
	/// </summary>
	public UIGrid upgradeGrid;
	
	/// <summary>
	/// Close button target: closes every popup through UIPopup, not just this one.
	/// </summary>
	public void CloseAll()
	{
		UIPopup.Instance.CloseAll();
	}
	
	private void OpenFinishUpgradeConfirm()
	{
		// Opens the shared finish-now popup, passing the laboratory, its current gem price and the
		// UPGRADE_UNIT tag in that order.
		UIPopup.Instance.SetContent(UIPopup.PopupType.FINISH_BUILDING_NOW, null, new object[]{laboratory, laboratory.GetFinishNowPrice(), UIPopupFinishNow.Type.UPGRADE_UNIT});
	}
	
	/// <summary>
	/// Upgrade button action for the laboratory path, wired by name in UpdateInfoPanel. It refuses
	/// while research runs or the lab level is too low, then lets HUDUser.CanPurchase decide before
	/// DoUpgradeItem is called.
	/// </summary>
	private void UpgradeItem()
	{
		// A non-null startTime means the laboratory is busy. Only one research runs at a time, so
		// this returns with a red fly text.
		if(laboratory.startTime != null) {
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UpgradeInProgress"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
			return;
		}
		
		int resourceNeed = 0;
		int itemCost = 0;
		bool isInDarkElixir = false;
		object[] purchaseArgs;
		if(selectedSpell != null) {
			// Looks up the level the player would buy, one above the current level. Current level
			// 3 means the cost and lab requirement of level 4 are used.
			spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);
			
			// On failure the required lab level goes into the "level" variable, which
			// StringProcessor substitutes into the fly-text template.
			if(!spellLevelRef.CanUpgrade(laboratory.reference.level)) {
				UIVariables.AddVar("level", spellLevelRef.labLevelReq.ToString());
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				return;
			}
			
			itemCost = spellLevelRef.upgradeCostElixir;
		}
		else {
			soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);
			
			if(!soldierLevelRef.CanUpgrade(laboratory.reference.level)) {
				UIVariables.AddVar("level", soldierLevelRef.labLevelRequire.ToString());
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				return;
			}
			
			// Soldier types of 10 and up pay upgradeCostDarkElixir in DARK_WATER. Lower types and
			// all spells pay upgradeCostElixir in WATER.
			isInDarkElixir = soldierLevelRef.type >= 10;
			if(!isInDarkElixir) {
				itemCost = soldierLevelRef.upgradeCostElixir;
			}
			else {
				itemCost = soldierLevelRef.upgradeCostDarkElixir;
			}
		}
		
		if(!isInDarkElixir) {
			// Shortfall against the player's stock; it is negative when they already have enough.
			// Cost 5000 against 3000 held gives 2000, which CalcResourceToGem turns into a gem
			// price.
			resourceNeed = itemCost - HUDUser.Instance.GetWater();
			// Carries the shortfall, its gem price and the selected item, so they travel with the
			// CanPurchase check.
			purchaseArgs = new object[]{UIPopupPurchaseResource.Type.UPGRADE_ITEM, null, HUDUser.UseResource.WATER, UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, resourceNeed), resourceNeed, selectedSoldier, selectedSpell};
		}
		else {
			resourceNeed = itemCost - HUDUser.Instance.GetDarkWater();
			purchaseArgs = new object[]{UIPopupPurchaseResource.Type.UPGRADE_ITEM, null, HUDUser.UseResource.DARK_WATER, UIShop.CalcResourceToGem(HUDUser.UseResource.DARK_WATER, resourceNeed), resourceNeed, selectedSoldier, selectedSpell};
		}
		
		if(!isInDarkElixir) {
			// DoUpgradeItem is called here only when CanPurchase returns true.
			if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, itemCost, purchaseArgs)) {
				DoUpgradeItem(selectedSoldier, selectedSpell);
			}
		}else {
			if (HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, itemCost, purchaseArgs))
			{
				DoUpgradeItem(selectedSoldier, selectedSpell);
			}
		}
	}
	
	/// <summary>
	/// Public, and takes the item as arguments instead of reading the selection fields. It starts
	/// research on the laboratory, deducts the cost, fills the upgrading panel, closes any open
	/// resource purchase popup, refreshes the list and saves.
	/// </summary>
	public void DoUpgradeItem(SoldierLevelReference selectedSoldier, SpellLevelReference selectedSpell){
		// The laboratory must accept the upgrade first. If it refuses, nothing is deducted and the
		// UI is left alone.
		if(!laboratory.UpgradeItem(selectedSoldier, selectedSpell)) {
			return;
		}
		
		title.ProcessString("PopupResearch_Title3");
		
		if(selectedSpell != null) {
			// Cost is looked up again as current level + 1, the same lookup UpgradeItem used for
			// its check.
			spellLevelRef = SpellLevelReference.Get(selectedSpell.type, UnitTrainingManager.GetUnitLevel(selectedSpell.type) + 1);
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, spellLevelRef.upgradeCostElixir);
		}
		else {
			soldierLevelRef = SoldierLevelReference.Get(selectedSoldier.type, UnitTrainingManager.GetUnitLevel(selectedSoldier.type) + 1);
			// Same dark threshold as UpgradeItem, so the charged resource matches the one that was
			// checked.
			bool isInDarkElixir = soldierLevelRef.type >= 10;
			
			if(!isInDarkElixir) {
				HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, soldierLevelRef.upgradeCostElixir);
			}
			else {
				HUDUser.Instance.DeductResource(HUDUser.UseResource.DARK_WATER, soldierLevelRef.upgradeCostDarkElixir);
			}
		}
		
		if(selectedSpell != null) {
			// The label is built from laboratory.upgradingSpell, the state left by UpgradeItem
			// above, as "Name <Level N>".
			upgradingUnitName.gameObject.GetComponent<UILabel>().text = Localization.instance.Get(((SpellReference.Type)laboratory.upgradingSpell.spellRef.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSpell.level + ">";
			
			upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[selectedSpell.type];
			// Spell art uses a 110x145 frame. Soldier art below uses 160x160.
			upgradingUnitIcon.width = 110;
			upgradingUnitIcon.height = 145;
			// Hours are converted to seconds before formatting: 2 hours becomes 7200 seconds.
			upgradingTotalTime.text = Utils.GetTime(selectedSpell.upgradeTimeHours * 3600, 2);
			// Gem price to finish at once, based on the full upgrade time.
			finishUpgradeLabel.text = UIShop.CalcTimeToGem(selectedSpell.upgradeTimeHours * 3600).ToString();
		}
		else {
			upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[selectedSoldier.type];
			upgradingUnitIcon.width = 160;
			upgradingUnitIcon.height = 160;
			upgradingUnitName.gameObject.GetComponent<UILabel>().text = Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)laboratory.upgradingSoldier.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSoldier.level + ">";
			upgradingTotalTime.text = Utils.GetTime(selectedSoldier.upgradeTimeHours * 3600, 2);
			finishUpgradeLabel.text = UIShop.CalcTimeToGem(selectedSoldier.upgradeTimeHours * 3600).ToString();
		}
		
		// If the upgrade came through the resource purchase popup, that popup is still open, so it
		// is closed here.
		Popup popResource = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.PURCHASE_RESOURCE) as Popup;
		if(popResource != null) {
			popResource.ClosePopup();
		}
		
		NGUITools.SetActive(upgradingPanel.gameObject, true);
		NGUITools.SetActive(noUpgradingPanel.gameObject, false);
		
		// ShowUpgradeList already ends with UpdateOnOpen, which regrays every icon now that the
		// laboratory is busy. The extra call runs the same refresh again.
		ShowUpgradeList();
		UpdateOnOpen();
		
		// Persists the started research and the deducted resources.
		Manager.gameData.Save();
	}
	
	/// <summary>
	/// Upgrade button action for hero types 14 and 15 (set in UpdateInfoPanel): upgrades the static
	/// building directly instead of using the laboratory.
	/// </summary>
	private void UpgradeHeroAltar(){	
		building.UpgradeBuilding(true);
	}
	
	/// <summary>
	/// Back-button target. Hides the detail panel and shows the icon list again. It uses
	/// unitInfoPanel and unitInfoPanelScript, so UpdateInfoPanel must have created the detail panel
	/// first.
	/// </summary>
	private void ShowUpgradeList(){
		
		// Leaves any skill view, so the next UpdateInfoPanelSoldier shows the normal bar set.
		isSkillInfoPopup = false;
		
		btnSkillInfo = unitInfoPanel.Find("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		NGUITools.SetActive(btnSkillInfo.gameObject, false);
		
		NGUITools.SetActive(unitInfoPanel.gameObject, false);
		NGUITools.SetActive(upgradeListPanel.gameObject, true);
		
		// Shows BtnUpgrade and UpgradeTime again, since the skill views hide them.
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, true);
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, true);
		
		// Title 3 while research runs (both timestamps set), title 1 when idle.
		if (laboratory.startTime != null && laboratory.endTime != null) {
			title.ProcessString("PopupResearch_Title3");
		} else {
			title.ProcessString("PopupResearch_Title1");
		}
		
		UpdateOnOpen();
	}
	
	
	/// <summary>
	/// Click target for every icon. It parses the unit type from the icon name, then shows its next
	/// level in the detail panel. Units at max level or above the lab's reach show a fly text
	/// instead.
	/// </summary>
	private void OpenInfoPanel(GameObject selectedUnit){
		
		// Name "<position>_<type>" is reduced to the type number by RemoveSortCharacters. A name
		// with any other suffix makes int.Parse throw.
		selectedItemType = int.Parse(Utils.RemoveSortCharacters(selectedUnit.name));
		this.selectedUnit = selectedUnit;
		
		if(!SoldierReference.IsSoldier(selectedItemType)) {
			spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType));
			
			// At max level there is no next level to show, so the panel is not opened.
			if(spellLevelRef.level == spellLevelRef.spellRef.maxLevel) {
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitMaximumLevel"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				return;
			}
			
			// Next level: its lab requirement and cost are what the panel shows.
			spellLevelRef = SpellLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);
			
			if(!spellLevelRef.CanUpgrade(laboratory.reference.level)) {
				UIVariables.AddVar("level", spellLevelRef.labLevelReq.ToString());
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				
				// If the detail panel is already showing (for example, when UpdateOnOpen calls
				// this again), fall back to the list instead of leaving old data on screen.
				if(unitInfoPanel != null && unitInfoPanel.gameObject.active) {
					ShowUpgradeList();
				}
				
				return;
			}
			
			// The spell path passes null for the soldier, which sends UpdateInfoPanel down its
			// spell branch.
			UpdateInfoPanel(null, spellLevelRef);
		}
		else {
			soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType));
			
			if(soldierLevelRef.level == soldierLevelRef.soldierRef.maxLevel) {
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_UnitMaximumLevel"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				return;
			}
			
			soldierLevelRef = SoldierLevelReference.Get(selectedItemType, UnitTrainingManager.GetUnitLevel(selectedItemType) + 1);
			
			if(!soldierLevelRef.CanUpgrade(laboratory.reference.level)) {
				UIVariables.AddVar("level", soldierLevelRef.labLevelRequire.ToString());
				HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired"), Color.red, 0f, 2f, false, 1f, 0f, .5f, 0f);
				
				if(unitInfoPanel != null && unitInfoPanel.gameObject.active) {
					ShowUpgradeList();
				}
				
				return;
			}
			
			// The soldier path passes null for the spell.
			UpdateInfoPanel(soldierLevelRef, null);
		}
	}
	
	/// <summary>
	/// Skill button action for types 22 and 23. It shows the stats of a linked unit type at the
	/// level carried in the button's inputParams and hides the upgrade controls.
	/// </summary>
	private void OpenSkillGolemAndWitch( UIButtonMessage btnMes )
	{
		isSkillInfoPopup = true;
		unitInfoPanelScript.infoBarTable.ClearChildren ();
		int type = 0;
		// Maps the shown type to the type whose stats are displayed: 22 to 21, 23 to 24, anything
		// else to itself.
		if (soldierLevelRef.soldierRef.unitType == 22)
		{
			type = 21;
		} 
		else if (soldierLevelRef.soldierRef.unitType == 23)
		{
			type = 24;
		}
		else
		{
			type = soldierLevelRef.soldierRef.unitType;
		}
		// inputParams[0] was set in UpdateInfoPanel: the soldierLevelRef level for type 22, or 1
		// for type 23.
		SoldierLevelReference GolemLevelRef = SoldierLevelReference.Get(type, (int)btnMes.inputParams [0]);
		SoldierReference unitRef = GolemLevelRef.soldierRef;
		btnSkillInfo = unitInfoPanel.Find ("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		// The same button now closes this view.
		btnSkillInfo.functionName = "CloseSkillGolemAndWitch";
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		// Back leaves the skill view straight for the list, not the previous detail view.
		btnBack.functionName = "ShowUpgradeList";
		unitDetail = unitInfoPanelScript.unitDetailArab;
		Utils.SetActive(unitDetail.gameObject, true);
		favoriteTarget = unitDetail.Find ("01_FavoriteTarget");
		damageType = unitDetail.Find ("02_DamageType");
		targets = unitDetail.Find ("03_Targets");
		housingSpace = unitDetail.Find ("04_HousingSpace");
		trainingTime = unitDetail.Find ("05_TrainingTime");
		movementSpeed = unitDetail.Find ("06_MovementSpeed");
		// The upgrade time and button are hidden, because this view only informs.
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, false);
		NGUITools.SetActive(unitInfoPanelScript.btnUpgrade.gameObject, false);
		
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		
		// Housing space and training time are hidden here; movement speed stays.
		NGUITools.SetActive(housingSpace.gameObject, false);
		NGUITools.SetActive(trainingTime.gameObject, false);
		NGUITools.SetActive(movementSpeed.gameObject, true);

		// Non-Arabic layouts put values in each row's "Title" label; Arabic swaps and puts them in
		// "Info". Type 24 also gets single-target, ground-only labels.
		if(Localization.GetLanguageCode() != Localization.ARABIC) {
			if (type == 21 || type == 24)
			{
				movementSpeed.Find("Title").GetComponent<UILabel>().text = unitRef.moveSpeed.ToString();
				if (type == 24)
				{
					damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE");
					targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround");
				}
			}
		}
		else {
			if (type == 21 || type == 24)
			{
				movementSpeed.Find("Info").GetComponent<UILabel>().text = unitRef.moveSpeed.ToString();
				if (type == 24)
				{
					damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SINGLE");
					targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGround");
				}
			}
		}

		// Asks the detail table to re-lay itself out on its next update, after rows were shown and
		// hidden.
		unitDetail.GetComponent<UITable>().repositionNow = true;
		
		// Fills the stat bars from the linked type's level reference.
		UpdateInfoPanelSoldier(GolemLevelRef);
		
	}
	
	/// <summary>
	/// Skill button action that leaves the view opened by OpenSkillGolemAndWitch. It maps 21 back
	/// to 22 and 24 back to 23, and shows the next upgrade level again with the upgrade controls.
	/// </summary>
	private void CloseSkillGolemAndWitch()
	{
		isSkillInfoPopup = false;
		unitInfoPanelScript.infoBarTable.ClearChildren ();
		int type = 0;
		if (soldierLevelRef.soldierRef.unitType == 21)
		{
			type = 22;
		}
		else if (soldierLevelRef.soldierRef.unitType == 24)
		{
			type = 23;
		}
		else
		{
			type = soldierLevelRef.soldierRef.unitType;
		}
		// Current level + 1, the same level the normal detail view shows for upgrade.
		SoldierLevelReference prevGolemLevelRef = SoldierLevelReference.Get(type, UnitTrainingManager.GetUnitLevel(type) + 1);
		SoldierReference unitRef = prevGolemLevelRef.soldierRef;
		btnSkillInfo = unitInfoPanel.Find ("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.functionName = "OpenSkillGolemAndWitch";
		btnBack = unitInfoPanel.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.functionName = "ShowUpgradeList";
		unitDetail = unitInfoPanelScript.unitDetailArab;
		Utils.SetActive(unitDetail.gameObject, true);
		favoriteTarget = unitDetail.Find ("01_FavoriteTarget");
		damageType = unitDetail.Find ("02_DamageType");
		targets = unitDetail.Find ("03_Targets");
		housingSpace = unitDetail.Find ("04_HousingSpace");
		trainingTime = unitDetail.Find ("05_TrainingTime");
		movementSpeed = unitDetail.Find ("06_MovementSpeed");
		// Shows the upgrade time and button that the skill view hid.
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("UpgradeTime").gameObject, true);
		NGUITools.SetActive(unitInfoPanelScript.btnUpgrade.gameObject, true);
		
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		
		NGUITools.SetActive(housingSpace.gameObject, true);
		NGUITools.SetActive(trainingTime.gameObject, true);
		NGUITools.SetActive(movementSpeed.gameObject, true);
		
		if(Localization.GetLanguageCode() != Localization.ARABIC) {
			if (type == 22 || type == 23)
			{
				movementSpeed.Find("Title").GetComponent<UILabel>().text = unitRef.moveSpeed.ToString();
				if (type == 23)
				{
					// Type 23 gets splash and ground-and-air labels.
					damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH");
					targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir");
				}
			}
		}
		else {
			if (type == 22 || type == 23)
			{
				movementSpeed.Find("Info").GetComponent<UILabel>().text = unitRef.moveSpeed.ToString();
				if (type == 23)
				{
					damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_SPLASH");
					targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("BtnGroundAir");
				}
			}
		}
		// Re-lays out the detail table after the rows were reshown.
		unitDetail.GetComponent<UITable>().repositionNow = true;
		UpdateInfoPanelSoldier(prevGolemLevelRef);
	}
	
	/// <summary>
	/// Public entry point for the detail panel. It expects exactly one argument non-null; a
	/// non-null soldier wins, otherwise spellLvlRef must be set. It creates the panel on first use,
	/// wires its buttons, writes cost and affordability, and then fills it through
	/// UpdateInfoPanelSoldier or UpdateInfoPanelSpell.
	/// </summary>
	public void UpdateInfoPanel(SoldierLevelReference soldierLvlRef, SpellLevelReference spellLvlRef){
		
		if (unitInfoPanel == null) {
			// The detail panel is instantiated lazily under this popup and named "UnitInfo". Later
			// calls just reactivate it.
			unitInfoPanel = NGUITools.AddChild(gameObject, unitInfoPrefab).transform;
			unitInfoPanel.name = "UnitInfo";
			unitInfoPanelScript = unitInfoPanel.GetComponent<UnitInfoScript>();
			
		} else {
			unitInfoPanel.gameObject.SetActive(true);
		}
		
		// The "Arab" containers serve every language and the plain ones are hidden. The language
		// difference is handled later by swapping which label holds values.
		spellDetail = unitInfoPanelScript.spellDetailArab;
		unitDetail = unitInfoPanelScript.unitDetailArab;
		unitDetailTable = unitInfoPanelScript.unitDetailTableArab;
		unitInfoPanelScript.spellDetail.gameObject.SetActive(false);
		unitInfoPanelScript.unitDetail.gameObject.SetActive(false);
		
		// Rows are looked up again on each call, because the panel may have just been created.
		favoriteTarget = unitDetail.Find ("01_FavoriteTarget");
		damageType = unitDetail.Find ("02_DamageType");
		targets = unitDetail.Find ("03_Targets");
		housingSpace = unitDetail.Find ("04_HousingSpace");
		trainingTime = unitDetail.Find ("05_TrainingTime");
		movementSpeed = unitDetail.Find ("06_MovementSpeed");
		summonUnit = unitDetail.Find ("07_SummonUnit");
		abilityDuration = unitDetail.Find ("08_AbilityDuration");
		
		// The list and the detail panel are never shown together. ShowUpgradeList reverses this.
		upgradeListPanel.gameObject.SetActive(false);
		unitInfoPanelScript.btnBack.gameObject.SetActive(true);
		
		// Deactivates rows left from the previous view before new ones are spawned.
		HideAllInfoBar();
		unitInfoPanelScript.btnBack.target = gameObject;
		unitInfoPanelScript.btnBack.functionName = "ShowUpgradeList";
		unitInfoPanelScript.btnUpgradeMsg.target = gameObject;
		// Default upgrade action for the laboratory path. Hero types switch it below.
		unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeItem";
		// Clears any grayscale left from a previous view. The hero and busy-lab checks below may
		// gray it again.
		GrayScaleNGUI.SetNormal(unitInfoPanelScript.btnUpgrade.gameObject, true);
		
		bool isEnoughResource = false;
		
		if(soldierLvlRef != null) {
			selectedSpell = null;
			selectedSoldier = soldierLvlRef;
			// Types of 10 and up pay in DARK_WATER, shown with "Icon_Oil".
			isDarkBarrack = soldierLvlRef.type >= 10;
			if(isDarkBarrack) {
				btnSkillInfo = unitInfoPanelScript.transform.Find ("SkillInfoButton").GetComponent<UIButtonMessage>();
				// Hero types 14 and 15 upgrade the static building, so building must be set. Back
				// is hidden, and the button is grayed when the town hall requirement is not met.
				if ((soldierLvlRef.type == 14) || 
					(soldierLvlRef.type == 15) ){
					NGUITools.SetActive(btnSkillInfo.gameObject, true);
					unitInfoPanelScript.btnBack.gameObject.SetActive(false);
					unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeHeroAltar";
					
					if(!building.nextLevelReference.PassTownHallRequireToUpgrade()) {
						GrayScaleNGUI.SetGrayScale(unitInfoPanelScript.btnUpgrade.gameObject, true);
					}
				}	
				// Types 22 and 23 get a skill button at (410, -110) that opens
				// OpenSkillGolemAndWitch.
				if ((soldierLvlRef.type == 22) 
					|| soldierLvlRef.type == 23
				){
					NGUITools.SetActive(btnSkillInfo.gameObject, true);
					btnSkillInfo.transform.localPosition = new Vector3 (410f, -110f, 0f);
					btnSkillInfo.target = gameObject;
					btnSkillInfo.functionName = "OpenSkillGolemAndWitch";
					if (selectedItemType == 22)
					{
						// Reads the soldierLevelRef field, which OpenInfoPanel or OpenUpgradeUnit
						// set to the next level before this call.
						btnSkillInfo.inputParams = new object[]{soldierLevelRef.level};
					}
					else
					{
						btnSkillInfo.inputParams = new object[]{1};
					}
				}
				else{
					// Types 14 and 15 also land here and lose the skill button.
					// UpdateInfoPanelSoldier shows it again at its end.
					NGUITools.SetActive(btnSkillInfo.gameObject, false);
				}
				unitInfoPanelScript.btnUpgradeLabel.text = soldierLvlRef.upgradeCostDarkElixir.ToString();
				unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Icon_Oil";
				// This two-argument CanPurchase only decides the label color; the actual purchase
				// check happens in UpgradeItem.
				if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, soldierLvlRef.upgradeCostDarkElixir)) {
					isEnoughResource = true;
				}
			}
			else{
				unitInfoPanelScript.btnUpgradeMsg.functionName = "UpgradeItem";
				unitInfoPanelScript.btnUpgradeLabel.text = soldierLvlRef.upgradeCostElixir.ToString();
				unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Icon_Water";
				if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, soldierLvlRef.upgradeCostElixir)) {
					isEnoughResource = true;
				}
			}
			
			// Fills bars and detail rows after cost and buttons are set.
			UpdateInfoPanelSoldier(soldierLvlRef);
		}
		else {
			selectedSpell = spellLvlRef;
			selectedSoldier = null;
			unitInfoPanelScript.btnUpgradeLabel.text = spellLvlRef.upgradeCostElixir.ToString();
			unitInfoPanelScript.btnUpgradeCurrencyIcon.spriteName = "Icon_Water";
			if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, spellLvlRef.upgradeCostElixir)) {
				isEnoughResource = true;
			}
			
			UpdateInfoPanelSpell(spellLvlRef);
		}
		
		if(isEnoughResource) {
			unitInfoPanelScript.btnUpgradeLabel.color = Color.white;
		}
		else {
			// Soft red, (250, 120, 120) out of 255, marks a cost the player cannot pay.
			unitInfoPanelScript.btnUpgradeLabel.color = new Color(250/255f, 120/255f, 120/255f);
		}
		
		// Keeps the popup visible even when opened straight from OpenUpgradeUnit.
		gameObject.SetActive(true);
		unitInfoPanelScript.infoBarTable.Reposition();
		// Laboratory path only (no building): the upgrade button is grayed while research runs, so
		// a second upgrade cannot start.
		if (building == null) {
			if (laboratory.startTime != null) {
				GrayScale.SetGrayScale (unitInfoPanelScript.btnUpgrade.gameObject, true);
			} else {
				GrayScale.SetNormal (unitInfoPanelScript.btnUpgrade.gameObject, true);
			}
		}
	}
	
	/// <summary>
	/// Fills the detail panel for a spell level. Each bar shows the previous level's value, the
	/// gain to this level and the max-level value, so upgrading to level 3 shows level 2's figure
	/// plus the difference.
	/// </summary>
	private void UpdateInfoPanelSpell(SpellLevelReference spellLvlRef) {
		unitInfoPanelScript.noteInfo.gameObject.SetActive(false);
		unitInfoPanelScript.spellInfo.gameObject.SetActive(true);
		unitInfoPanelScript.spellInfo.text = Localization.instance.Get("Spell_" + ((SpellReference.Type)spellLvlRef.type).ToString().ToUpper());
		// The "level" variable is read by the PopupResearch_Title2 template just below.
		UIVariables.AddVar("level", spellLvlRef.level.ToString());
		title.ProcessString("PopupResearch_Title2");
		
		unitInfoPanelScript.spellFullSprite.gameObject.SetActive(true);
		unitInfoPanelScript.unitFullSprite.gameObject.SetActive(false);
		
		unitInfoPanelScript.spellFullSprite.spriteName = SoldierReference.unitFullSpriteName[spellLvlRef.type];
		// Upgrade time is stored in hours; 3 hours becomes 10800 seconds.
		unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(spellLvlRef.upgradeTimeHours * 3600, 2);
		
		// UIPopupInfo decides which bars a spell type gets. Unlisted bar types produce no row
		// here.
		barTypes = UIPopupInfo.GetSpellBarTypes(spellLvlRef.type);
		
		spellLevelPrevRef = SpellLevelReference.Get(spellLvlRef.type, spellLvlRef.level - 1);
		
		spellMaxLevelRef = SpellLevelReference.Get(spellLvlRef.type, spellLvlRef.spellRef.maxLevel);
		
		// Empties the table's child list before the new rows are spawned.
		unitInfoPanelScript.infoBarTable.children.Clear();
		unitInfoPanelScript.infoBarTable.Reposition();
		for(int i = 0; i < barTypes.Count; i++) {
			switch(barTypes[i]) {
			case UIPopupInfo.BarType.COST_WATER:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.buildCostElixir, spellLvlRef.buildCostElixir, spellMaxLevelRef.buildCostElixir);
				break;
			case UIPopupInfo.BarType.DAMAGE_BOOST:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.damageBoost, spellLvlRef.damageBoost, spellMaxLevelRef.damageBoost);
				break;
			case UIPopupInfo.BarType.SPEED_BOOST:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.speedBoost, spellLvlRef.speedBoost, spellMaxLevelRef.speedBoost);
				break;
			case UIPopupInfo.BarType.SIZE_LIMIT:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.sizeLimit, spellLvlRef.sizeLimit, spellMaxLevelRef.sizeLimit);
				break;
			// Regen time and spell duration share the duration field.
			case UIPopupInfo.BarType.REGEN_TIME_spell:
			case UIPopupInfo.BarType.SPELL_DURATION:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.duration, spellLvlRef.duration, spellMaxLevelRef.duration);
				break;
			// Heal, damage and damage-per-second bars all read totalEffect.
			case UIPopupInfo.BarType.TOTAL_HEAL:
			case UIPopupInfo.BarType.TOTAL_DAMAGE:
			case UIPopupInfo.BarType.DAMAGE_PER_SEC:
				SetInfoBar(false, i, barTypes[i], spellLevelPrevRef.totalEffect, spellLvlRef.totalEffect, spellMaxLevelRef.totalEffect);
				break;
			}
		}
		
		unitDetail.gameObject.SetActive(false);
		spellDetail.gameObject.SetActive(true);
		
		// Default "effect" label; spell types 16 and 17 switch to damage or heal wording.
		string effectLabel = Localization.instance.Get("PopupCreateSpell_SpellInfo_EffectTypeLabel");
		if(spellLvlRef.type == 16) {
			effectLabel = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel");
		}
		else if(spellLvlRef.type == 17) {
			effectLabel = Localization.instance.Get("PopupCreateSpell_SpellInfo_HealTypeLabel");
		}
		
		SpellReference spellRef = spellLevelRef.spellRef;
		// Non-Arabic puts the row captions in the *Info labels and the values in the plain labels;
		// Arabic swaps them.
		if (Localization.GetLanguageCode () != Localization.ARABIC) {
			spellDetail.Find("TypeInfo").GetComponent<UILabel>().text = effectLabel;
			spellDetail.Find("TimeInfo").GetComponent<UILabel>().text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
			spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
			
			spellDetail.Find("Type").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_AREA_SPLASH");
			spellDetail.Find("Time").GetComponent<UILabel>().text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute");
			spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_TOTAL");
			
			// Spell type 19 has its target text set to ground.
			if(spellLvlRef.type == 19) {
				spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_GROUND");
			}
			
		} else {
			spellDetail.Find("Type").GetComponent<UILabel>().text = effectLabel;
			spellDetail.Find("Time").GetComponent<UILabel>().text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
			spellDetail.Find("Target").GetComponent<UILabel>().text = Localization.instance.Get("PopupInfo_CommonInfo_Defense_Label3");
			
			spellDetail.Find("TypeInfo").GetComponent<UILabel>().text = Localization.instance.Get("DamageType_AREA_SPLASH");
			spellDetail.Find("TimeInfo").GetComponent<UILabel>().text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute");
			spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_TOTAL");		
			
			if(spellLvlRef.type == 19) {
				spellDetail.Find("TargetInfo").GetComponent<UILabel>().text = Localization.instance.Get("TargetType_GROUND");
			}
		}
	}
	
	/// <summary>
	/// Fills bars and detail rows for a soldier level. It is shared by the normal detail view and
	/// both skill views; isSkillInfoPopup picks the bar set and the skill button's action.
	/// </summary>
	private void UpdateInfoPanelSoldier(SoldierLevelReference soldierLvlRef){
		
		unitInfoPanelScript.spellInfo.gameObject.SetActive(false);
		// Recomputed here because skill views call this without going through UpdateInfoPanel.
		isDarkBarrack = soldierLvlRef.type >= 10;
		// Type 24 shows one level higher in the title: level 2 displays as 3.
		UIVariables.AddVar("level", soldierLvlRef.type == 24 ? (soldierLvlRef.level + 1).ToString() : soldierLvlRef.level.ToString());
		title.ProcessString("PopupResearch_Title2");
		
		unitInfoPanelScript.spellFullSprite.gameObject.SetActive(false);
		unitInfoPanelScript.unitFullSprite.gameObject.SetActive(true);
		
		unitInfoPanelScript.unitFullSprite.spriteName = SoldierReference.unitFullSpriteName[soldierLvlRef.type];
		// Hero altar path with a dark type: the time shown is the altar's next build time.
		// Otherwise hours are converted to seconds.
		if(building != null && isDarkBarrack) {
			unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(building.nextLevelReference.buildTime, 2);
		}
		else {
			unitInfoPanelScript.upgradeTimeLabel.text = Utils.GetTime(soldierLvlRef.upgradeTimeHours * 3600, 2);
		}
		
		if(isDarkBarrack) {
			// Dark unit art is drawn at 512x512, other units at 400x400.
			unitInfoPanelScript.unitFullSprite.width = 512;
			unitInfoPanelScript.unitFullSprite.height = 512;
		}
		else {
			unitInfoPanelScript.unitFullSprite.width = 400;
			unitInfoPanelScript.unitFullSprite.height = 400;
		}
		
		barTypes = UIPopupInfo.GetUnitBarTypes(soldierLvlRef.type, isSkillInfoPopup);
		
		// Type 24 compares against level 1; every other type uses level - 1.
		if (soldierLvlRef.type == 24)
		{
			soldierLevelPrevRef = SoldierLevelReference.Get(soldierLvlRef.type, 1);
		} 
		else
		{
			soldierLevelPrevRef = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.level - 1);
		}
		
		soldierMaxLevelRef = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.soldierRef.maxLevel);
		
		SoldierLevelReference soldierMaxSkillLevelRef = SoldierLevelReference.Get(soldierLvlRef.type, soldierLvlRef.soldierRef.maxLevel);
		// Skill table 0 is used for type 14, table 1 for the rest. A skill level of 0 is looked up
		// as 1 so an entry always exists.
		HeroSkillReference heroSkillCurrentRef = 
			HeroSkillReference.Get(soldierLvlRef.type == 14? 0 : 1, soldierLvlRef.skillLevel == 0? 1 : soldierLvlRef.skillLevel);
		HeroSkillReference heroSkillPrevRef = 
			HeroSkillReference.Get(soldierLvlRef.type == 14? 0 : 1, soldierLevelPrevRef.skillLevel == 0? 1 : soldierLevelPrevRef.skillLevel);
		HeroSkillReference heroSkillMaxRef = 
			HeroSkillReference.Get(soldierLvlRef.type == 14? 0 : 1, soldierMaxSkillLevelRef.skillLevel);
		// Spawns one row per bar type. Row names use the loop index, which is how the ability row
		// is found further down.
		for(int i = 0; i < barTypes.Count; i++) {
			switch(barTypes[i]) {
			case UIPopupInfo.BarType.HIT_POINT:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.hitPoints, soldierLvlRef.hitPoints, soldierMaxLevelRef.hitPoints);
				break;
			case UIPopupInfo.BarType.COST_WATER:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.trainingCostElixir, soldierLvlRef.trainingCostElixir, soldierMaxLevelRef.trainingCostElixir);
				break;
			case UIPopupInfo.BarType.COST_DARK_WATER:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.trainingCostDarkElixir, soldierLvlRef.trainingCostDarkElixir, soldierMaxLevelRef.trainingCostDarkElixir);
				break;
			case UIPopupInfo.BarType.REGEN_TIME:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.regenTimeMins, soldierLvlRef.regenTimeMins, soldierMaxLevelRef.regenTimeMins);
				break;
			case UIPopupInfo.BarType.HEAL:
			case UIPopupInfo.BarType.TOTAL_DAMAGE:
			// Heal, total damage and damage per second all read damagePerSec.
			case UIPopupInfo.BarType.DAMAGE_PER_SEC:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.damagePerSec, soldierLvlRef.damagePerSec, soldierMaxLevelRef.damagePerSec);
				break;
			case UIPopupInfo.BarType.MAX_SUMMONED_UNITS:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.maxNumUnitSummoned, soldierLvlRef.maxNumUnitSummoned, soldierMaxLevelRef.maxNumUnitSummoned);
				break;
			case UIPopupInfo.BarType.ABILITY_LEVEL:
				SetInfoBar(false, i, barTypes[i], soldierLevelPrevRef.skillLevel, soldierLvlRef.skillLevel, soldierMaxLevelRef.skillLevel);
				break;
			// Skill bars compare hero skill references instead of unit levels.
			case UIPopupInfo.BarType.DAMAGE_INCREASE:
				SetInfoBar(false, i, barTypes[i], heroSkillPrevRef.damageIncrease, heroSkillCurrentRef.damageIncrease, heroSkillMaxRef.damageIncrease);
				break;
			case UIPopupInfo.BarType.HEALTH_RECOVERY:
				SetInfoBar(false, i, barTypes[i], heroSkillPrevRef.healthRecovery, heroSkillCurrentRef.healthRecovery, heroSkillMaxRef.healthRecovery);
				break;	
			case UIPopupInfo.BarType.SPEED_INCREASE:
				SetInfoBar(false, i, barTypes[i], heroSkillPrevRef.speedIncrease, heroSkillCurrentRef.speedIncrease, heroSkillMaxRef.speedIncrease);
				break;	
			case UIPopupInfo.BarType.SUMMON_UNIT:
				SetInfoBar(false, i, barTypes[i], heroSkillPrevRef.numbSummonedUnit, heroSkillCurrentRef.numbSummonedUnit, heroSkillMaxRef.numbSummonedUnit);
				break;
			case UIPopupInfo.BarType.ABILITY_TIME:
				SetInfoBar(false, i, barTypes[i], heroSkillPrevRef.duration, heroSkillCurrentRef.duration, heroSkillMaxRef.duration);
				break;		
			}
		}
		
		spellDetail.gameObject.SetActive(false);
		unitDetail.gameObject.SetActive(true);
		
		// Non-Arabic puts captions in "Info" and values in "Title"; Arabic reverses that. This is
		// the same swap as the spell panel.
		if(Localization.GetLanguageCode() != Localization.ARABIC) {
			favoriteTarget.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget");
			damageType.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType");
			// An attackTarget of 2 uses the plural targets caption; other values use TextTarget.
			if (soldierLvlRef.soldierRef.attackTarget == 2) {
				targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets");
			} else {
				targets.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget");
			}
			housingSpace.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace");
			trainingTime.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime");
			movementSpeed.Find("Info").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed");
			
			favoriteTarget.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierLvlRef.soldierRef);
			damageType.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierLvlRef.soldierRef.damageType);
			targets.Find("Title").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierLvlRef.soldierRef.attackTarget);
			housingSpace.Find("Title").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.housingSpace.ToString();
			trainingTime.Find("Title").GetComponent<UILabel>().text = Utils.GetTime(soldierLvlRef.soldierRef.trainingTimeSeconds, 2);
			movementSpeed.Find("Title").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.moveSpeed.ToString();
			
	
			// Note text pivots left for left-to-right layouts and right for Arabic.
			unitInfoPanelScript.noteLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
			unitInfoPanelScript.noteText.GetComponent<UILabel>().pivot = UIWidget.Pivot.Left;
		}
		else {
			favoriteTarget.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetPreferredTarget(soldierLvlRef.soldierRef);
			damageType.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetDamageType(soldierLvlRef.soldierRef.damageType);
			targets.Find("Info").GetComponent<UILabel>().text = SoldierReference.GetTargets(soldierLvlRef.soldierRef.attackTarget);
			housingSpace.Find("Info").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.housingSpace.ToString();
			trainingTime.Find("Info").GetComponent<UILabel>().text = Utils.GetTime(soldierLvlRef.soldierRef.trainingTimeSeconds, 2);
			movementSpeed.Find("Info").GetComponent<UILabel>().text = soldierLvlRef.soldierRef.moveSpeed.ToString();
			
			favoriteTarget.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_FavoriteTarget");
			damageType.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_DamageType");
			if (soldierLvlRef.soldierRef.attackTarget == 2) {
				targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_Targets");
			} else {
				targets.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("TextTarget");
			}
			housingSpace.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_HousingSpace");
			trainingTime.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_TrainingTime");
			movementSpeed.Find("Title").GetComponent<UILabel>().text = Localization.instance.Get("PopupTraining_UnitInfo_MovementSpeed");
			
	
			unitInfoPanelScript.noteLabel.GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;
			unitInfoPanelScript.noteText.GetComponent<UILabel>().pivot = UIWidget.Pivot.Right;

		}		

		// Hero types 14 and 15 hide training and housing rows and show a town hall requirement
		// note when their building's next level is blocked. This branch reads building, so it must
		// be non-null.
		if ((soldierLvlRef.soldierRef.unitType == 14) || 
			(soldierLvlRef.soldierRef.unitType == 15) ){
			trainingTime.gameObject.SetActive(false);
			housingSpace.gameObject.SetActive(false);
			
			if(!building.nextLevelReference.PassTownHallRequireToUpgrade()) {
				unitInfoPanelScript.noteInfo.gameObject.SetActive(true);
				// "name" and "requiredLevel" feed the PopupInfo_UpgradeInfo_NoteLabel template.
				UIVariables.AddVar("name", Localization.instance.Get("TOWN_HALL_NAME"));
				UIVariables.AddVar("requiredLevel", building.nextLevelReference.townHallRequire + "");
				unitInfoPanelScript.noteLabel.ProcessString("PopupInfo_UpgradeInfo_NoteLabel");
			}
			else {
				unitInfoPanelScript.noteInfo.gameObject.SetActive(false);
			}
			// At level 5 or below, outside skill view, the ability row becomes an unlock hint. Its
			// bars are hidden and its label is shifted and replaced.
			if (!isSkillInfoPopup && soldierLvlRef.level <=5)
			{
				
				// "3_ABILITY_LEVEL" is the name SetInfoBar gives when ABILITY_LEVEL is the fourth
				// bar, so this lookup depends on that bar order.
				abilityProgressBar = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/ProgressBar");
				abilityProgressBarAdd = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/ProgressBarAdd");
				abilityLabel = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/Label").GetComponent<UILabel>();
				underlineSprite = unitInfoPanelScript.infoBarTable.transform.Find("3_ABILITY_LEVEL/Underline").GetComponent<UISprite>();
				
				NGUITools.SetActive (abilityProgressBar.gameObject, false);
				
				NGUITools.SetActive (abilityProgressBarAdd.gameObject, false);
				
				NGUITools.SetActive (underlineSprite.gameObject, true);
				
				
				abilityLabel.transform.localPosition = new Vector3 (10f, 
				                                                    abilityLabel.transform.localPosition.y, 
				                                                    abilityLabel.transform.localPosition.z);
				
				abilityLabel.text = Localization.instance.Get ("Ability_Unlock_Description");
			}
			 
			btnSkillInfo = unitInfoPanelScript.transform.Find ("SkillInfoButton").GetComponent<UIButtonMessage>();
				
				btnSkillInfo.target = gameObject;
				// The same button toggles between OpenSkillInfo and CloseSkillInfo, depending on
				// the view now shown.
				if (isSkillInfoPopup){
					btnSkillInfo.functionName = "CloseSkillInfo";
					NGUITools.SetActive(unitInfoPanelScript.noteInfo.gameObject, false);
				}
				else{
					btnSkillInfo.functionName = "OpenSkillInfo";
				}
			NGUITools.SetActive(btnSkillInfo.gameObject, true);
			
		}
		else {
			
			unitInfoPanelScript.noteInfo.gameObject.SetActive(false);
			
			// Types 21 and 24 also hide training time and housing space.
			if (soldierLvlRef.type == 21 || soldierLvlRef.type == 24)
			{
				trainingTime.gameObject.SetActive(false);
				housingSpace.gameObject.SetActive(false);
			}
			else
			{
				trainingTime.gameObject.SetActive(true);
				housingSpace.gameObject.SetActive(true);
			}
		}
		// Re-lays out the detail table after rows were shown or hidden.
		unitDetailTable.Reposition();
	}
	
	/// <summary>
	/// Skill button action for hero types 14 and 15: swaps the stat view for skill details, hides
	/// the upgrade button and shows an unlock hint. It reads the soldierLevelRef field as the unit
	/// being shown.
	/// </summary>
	private void OpenSkillInfo()
	{
		isSkillInfoPopup = true;
		// Removes the current stat rows, because UpdateInfoPanelSoldier spawns a new
		// skill-specific set below.
		unitInfoPanelScript.infoBarTable.ClearChildren ();
		int type = soldierLevelRef.soldierRef.unitType;
		HeroSkillReference heroSkillCurrentRef = 
			HeroSkillReference.Get(type == 14? 0 : 1, soldierLevelPrevRef.skillLevel == 0? 1 : soldierLevelRef.skillLevel);
		btnBack = unitInfoPanelScript.transform.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		btnBack.target = gameObject;
		// Back and the skill button both return to the normal view here.
		btnBack.functionName = "CloseSkillInfo";
		NGUITools.SetActive(btnBack.gameObject, true);
		btnSkillInfo = unitInfoPanelScript.transform.Find ("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.target = gameObject;
		btnSkillInfo.functionName = "CloseSkillInfo";
		
		// Open Skill Ability Duration Info by King and Queen Abilities
		if (Localization.GetLanguageCode() != Localization.ARABIC)
		{
			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/07_SummonUnit/Info").GetComponent<UILabel> ().text = 
				Localization.instance.Get ("Summon_Unit");
			
			// Summoned unit name: the barbarian name for type 14, the archer name for any other
			// type.
			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/07_SummonUnit/Title").GetComponent<UILabel> ().text =
				type == 14? 
					Localization.instance.Get ("Soldier_BARBARIAN_NAME") : Localization.instance.Get ("Soldier_ARCHER_NAME");

			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/08_AbilityDuration/Info").GetComponent<UILabel> ().text = 
				Localization.instance.Get ("Ability_Duration_Label");

			// Only type 14 shows an ability duration. The stored value is divided by 1000, so
			// 10000 shows as 10.
			if(type == 14) 
			{				
				NGUITools.SetActive(abilityDuration.gameObject, true);
				UIVariables.AddVar("firstValue", (heroSkillCurrentRef.duration / 1000).ToString());
				
				unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/08_AbilityDuration/Title").GetComponent<StringProcessor>().ProcessString("ABILITY_DURATION");
			}
			else
			{
				NGUITools.SetActive(abilityDuration.gameObject, false);
			}
		}
		else
		{
			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/07_SummonUnit/Title").GetComponent<UILabel> ().text = 
				Localization.instance.Get ("Summon_Unit");
			
			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/07_SummonUnit/Info").GetComponent<UILabel> ().text =
				type == 14? 
					Localization.instance.Get ("Soldier_BARBARIAN_NAME") : Localization.instance.Get ("Soldier_ARCHER_NAME");
			
			unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/08_AbilityDuration/Title").GetComponent<UILabel> ().text = 
				Localization.instance.Get ("Ability_Duration_Label");
			
			if(type == 14) 
			{				
				NGUITools.SetActive(abilityDuration.gameObject, true);
				UIVariables.AddVar("firstValue", (heroSkillCurrentRef.duration / 1000).ToString());
				
				unitInfoPanelScript.transform.Find ("DetailTable/UnitDetailArab/08_AbilityDuration/Info").GetComponent<StringProcessor>().ProcessString("ABILITY_DURATION");
			}
			else
			{
				NGUITools.SetActive(abilityDuration.gameObject, false);
			}	
		}
		// Upgrading is hidden in skill view; a direction label replaces it.
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, false);
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("DirectionLabel").gameObject, true);
		if (type == 14)
		{
			unitInfoPanelScript.transform.Find("DirectionLabel").gameObject.GetComponent<StringProcessor>().ProcessString("Direction_Upgrade_King");
		}
		else
		{
			unitInfoPanelScript.transform.Find("DirectionLabel").gameObject.GetComponent<StringProcessor>().ProcessString("Direction_Upgrade_Queen");
		}
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("InformLabel").gameObject, true);
		// Hint text: skill level 0 or below asks to upgrade to unlock. At a level that is a
		// multiple of 5 it names that level; otherwise it names (skillLevel + 1) * 5, so skill
		// level 2 gives level 15.
		if (soldierLevelRef.skillLevel <= 0)
		{
			unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = Localization.instance.Get("Upgrade_To_Unlock_Ability");
		}
		else if (soldierLevelRef.level % 5 == 0)
		{
			unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = StringProcessor.GetProcessString ("PopupTraining_InformLevelLabel", new string[] {"unitLevel"}, new string[] {soldierLevelRef.level.ToString()});
		}
		else
		{
			unitInfoPanelScript.transform.Find("InformLabel").gameObject.GetComponent<UILabel>().text = 
				StringProcessor.GetProcessString ("PopupTraining_InformLevelLabel", new string[] {"unitLevel"}, new string[] {((soldierLevelRef.skillLevel + 1) * 5).ToString()});
		}
		// Normal detail rows give way to the summon row.
		NGUITools.SetActive(favoriteTarget.gameObject, false);
		NGUITools.SetActive(damageType.gameObject, false);
		NGUITools.SetActive(targets.gameObject, false);
		NGUITools.SetActive(movementSpeed.gameObject, false);
		NGUITools.SetActive(summonUnit.gameObject, true);
		
		// isSkillInfoPopup is already true, so the skill bar set and the "CloseSkillInfo" action
		// are applied.
		UpdateInfoPanelSoldier(soldierLevelRef);
		
		unitDetailTable.Reposition();
		
		if (unitInfoPanelScript.unitFullSprite != null)
		{
			// Set after UpdateInfoPanelSoldier, which would otherwise reset the sprite to the unit
			// art.
			unitInfoPanelScript.unitFullSprite.spriteName = type == 14 ? "Ability_Faris" : "Ability_Teacher";
		}
	}
	
	/// <summary>
	/// Leaves the hero skill view: hides back, direction and hint labels, shows the normal rows and
	/// upgrade button, and rebuilds the normal bars.
	/// </summary>
	private void CloseSkillInfo()
	{
		isSkillInfoPopup = false;
		unitInfoPanelScript.infoBarTable.ClearChildren ();
		int type = soldierLevelRef.soldierRef.unitType;
		btnBack = unitInfoPanelScript.transform.Find("BtnBack").gameObject.GetComponent<UIButtonMessage>();
		// Back stays hidden, matching the hero detail view that UpdateInfoPanel sets up.
		NGUITools.SetActive(btnBack.gameObject, false);
		btnSkillInfo = unitInfoPanelScript.transform.Find ("SkillInfoButton").gameObject.GetComponent<UIButtonMessage>();
		btnSkillInfo.target = gameObject;
		btnSkillInfo.functionName = "OpenSkillInfo";
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("BtnUpgrade").gameObject, true);
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("DirectionLabel").gameObject, false);
		NGUITools.SetActive(unitInfoPanelScript.transform.Find("InformLabel").gameObject, false);
		NGUITools.SetActive(favoriteTarget.gameObject, true);
		NGUITools.SetActive(damageType.gameObject, true);
		NGUITools.SetActive(targets.gameObject, true);
		NGUITools.SetActive(movementSpeed.gameObject, true);
		NGUITools.SetActive(summonUnit.gameObject, false);
		NGUITools.SetActive(abilityDuration.gameObject, false);
		
		// isSkillInfoPopup is now false, so the normal bars and the "OpenSkillInfo" action return.
		UpdateInfoPanelSoldier(soldierLevelRef);
		
		unitDetailTable.Reposition();
		if (unitInfoPanelScript.unitFullSprite != null)
		{
			// Restores the unit art that OpenSkillInfo replaced.
			unitInfoPanelScript.unitFullSprite.spriteName = SoldierReference.unitFullSpriteName[type];
		}
	}
	
	/// <summary>
	/// Spawns one pooled stat row. It shows currentValue, the gain to nextValue and two bars scaled
	/// against maxValue. With 50, 60 and 100, the label gets firstValue "50", secondValue "10" and
	/// connectCharacter "+".
	/// </summary>
	private void SetInfoBar(bool isSoldier, int i, UIPopupInfo.BarType type, float currentValue, float nextValue, float maxValue){
		
		Transform newItem = MyPoolManager.Spawn ("InfoBarRow", false);
		// Row name is "<index>_<BarType>". UpdateInfoPanelSoldier finds "3_ABILITY_LEVEL" by this
		// name.
		newItem.name = i + "_" + type;
		NGUITools.AddChildNoInstantiate(unitInfoPanelScript.infoBarTable.gameObject, newItem.gameObject);
		
		
		UISlider progressBarAdd = newItem.Find ("ProgressBarAdd").GetComponent<UISlider>();
		// The add bar is reactivated because pooled rows may come back with it switched off.
		progressBarAdd.gameObject.SetActive(true);
		
		UISlider progressBar = newItem.Find ("ProgressBar").GetComponent<UISlider>();
		UISprite icon = newItem.Find ("Icon").GetComponent<UISprite>();
		UILabel label = newItem.Find ("Label").gameObject.GetComponent<UILabel>();
		
		// Icon sprite is taken from UIPopupInfo.iconArray by the bar type's numeric value.
		icon.spriteName = UIPopupInfo.iconArray[(int)type];
		// Ability time values are stored in thousandths, so all three are divided by 1000 before
		// display and bar sizing.
		if (type == UIPopupInfo.BarType.ABILITY_TIME)
		{
			UIVariables.AddVar("firstValue", (currentValue / 1000f).ToString());
			// When nothing changes, secondValue and the "+" are blanked so the label shows only
			// the current value.
			if (nextValue - currentValue != 0f)
			{
				UIVariables.AddVar("secondValue", ((nextValue - currentValue) / 1000f).ToString());
				
			}
			else{
				UIVariables.AddVar("secondValue", string.Empty);
			}
			if (nextValue - currentValue != 0f)
			{
				UIVariables.AddVar("connectCharacter", "+");
			}
			else{
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
			label.gameObject.GetComponent<StringProcessor>().ProcessString("InfoBarRow_" + type.ToString().ToUpper());
			progressBar.sliderValue = Utils.GetBarWidth( currentValue / 1000f, maxValue / 1000f);
			progressBarAdd.sliderValue = Utils.GetBarWidth( nextValue / 1000f, maxValue / 1000f);
		}
		else
		{	
			// Other bars show whole numbers: 12.6 becomes 13, and the gain is rounded the same
			// way.
			UIVariables.AddVar("firstValue", Mathf.Round(currentValue).ToString());
			if (nextValue - currentValue != 0f)
			{
				UIVariables.AddVar("secondValue", Mathf.Round(nextValue - currentValue).ToString());
			}
			else{
				UIVariables.AddVar("secondValue", string.Empty);
			}
			if (nextValue - currentValue != 0f)
			{
				UIVariables.AddVar("connectCharacter", "+");
			}
			else{
				UIVariables.AddVar("connectCharacter", string.Empty);
			}
			
			label.gameObject.GetComponent<StringProcessor>().ProcessString("InfoBarRow_" + type.ToString().ToUpper());
			
			// The base bar shows the current value and the add bar, behind it, reaches to the next
			// value.
			progressBar.sliderValue = Utils.GetBarWidth(currentValue, maxValue);
			progressBarAdd.sliderValue = Utils.GetBarWidth(nextValue, maxValue);
		}
		
		// Re-lays out the table after each row is added.
		unitInfoPanelScript.infoBarTable.Reposition();
	} 
	
	/// <summary>
	/// Rows are only deactivated, not destroyed, before a view rebuilds its bars.
	/// </summary>
	private void HideAllInfoBar() {
		foreach(Transform child in unitInfoPanelScript.infoBarTable.transform) {
			child.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Destroys each child of target at once with DestroyImmediate.
	/// </summary>
	private void ClearChildren(Transform target){
		foreach(Transform child in target) {
			DestroyImmediate(child.gameObject);
		}
	}
	
	/// <summary>
	/// Shows one star per level up to maxLevel, lit for levels already reached. With 10 star
	/// children, max 5 and current 3: stars 0-2 are active, 3-4 are grey and 5-9 are hidden.
	/// </summary>
	private void DisplayStarLevel(UITable tempStarTable, int currentLevel, int maxLevel) {
		for(int i = 0; i < tempStarTable.transform.childCount; i++) {
			if(i < maxLevel) {
				tempStarTable.transform.GetChild(i).gameObject.SetActive(true);
				
				if(i < currentLevel) {
					tempStarTable.transform.GetChild(i).GetComponent<UISprite>().spriteName = "Training_Star_Active";
				}
				else {
					tempStarTable.transform.GetChild(i).GetComponent<UISprite>().spriteName = "Training_Star_Grey";
				}
			}
			else {
				tempStarTable.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Restyles one grid icon. At max level it shows the max badge and full stars and clears its
	/// grayscale; otherwise it hands the icon to the spell or soldier styler with the next-level
	/// reference.
	/// </summary>
	private void ChangeItemInfo(Transform item, SoldierLevelReference soldierLvlRef, SpellLevelReference spellLvlRef, bool isMaxLevel = false) {
		upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();
		
		if(isMaxLevel) {
			upgradeUnitIconScript.maxLevel.SetActive(true);
			upgradeUnitIconScript.matchRequire.SetActive(false);
			upgradeUnitIconScript.notMatchRequire.SetActive(false);
			
			int currentLevel;
			if(soldierLvlRef != null) {
				// At max level, the stars show the unit's actual level, not the level of the
				// reference passed in.
				currentLevel = UnitTrainingManager.GetUnitLevel(soldierLvlRef.type);
			}
			else { // spell
				currentLevel = UnitTrainingManager.GetUnitLevel(spellLvlRef.type);
			}
			if(soldierLvlRef != null) { // soldier
				DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, soldierLvlRef.soldierRef.maxLevel);
			}
			else { // spell
				DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, spellLvlRef.spellRef.maxLevel);
			}
			
			// The icon script's isGrayScaled flag tracks state, so SetNormal runs only when the
			// icon is actually gray.
			if(upgradeUnitIconScript.isGrayScaled) {
				GrayScale.SetNormal(item.gameObject, true);
				upgradeUnitIconScript.isGrayScaled = false;
			}
		}
		else {
			upgradeUnitIconScript.maxLevel.SetActive(false);
			
			if(soldierLvlRef != null) {
				ChangeItemInfoSoldier(item, soldierLvlRef);
			}
			else { // spell
				ChangeItemInfoSpell(item, spellLvlRef);
			}
		}
	}
	
	/// <summary>
	/// Styles a spell icon in one of three states. With no spell factory, or one still in first
	/// construction, it is locked. A factory whose level unlocks the spell shows price and stars.
	/// Otherwise it is locked again. Locked icons are grayed and ignore clicks.
	/// </summary>
	private void ChangeItemInfoSpell(Transform item, SpellLevelReference spellLvlRef) {
		upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();
		
		tempBuilding = ObjectManager.Instance.GetBuilding(TileObject.Type.SPELL_FACTORY);
		
		if(tempBuilding == null || tempBuilding.UnderConstructionFirstBuild()) {
			upgradeUnitIconScript.unlockedPanel.SetActive(false);
			upgradeUnitIconScript.notUnlockedPanel.SetActive(true);
			
			// Disabling the button and its scale effect stops clicks and press feedback on locked
			// icons.
			upgradeUnitIconScript.itemBtnMessage.enabled = false;
			upgradeUnitIconScript.itemBtnScale.enabled = false;
			
			if(!upgradeUnitIconScript.isGrayScaled) {
				GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
				upgradeUnitIconScript.isGrayScaled = true;
			}
		}
		else if(spellLvlRef.Unlocked(tempBuilding.reference.level)) {
			upgradeUnitIconScript.unlockedPanel.SetActive(true);
			upgradeUnitIconScript.notUnlockedPanel.SetActive(false);
			
			upgradeUnitIconScript.itemBtnMessage.enabled = true;
			upgradeUnitIconScript.itemBtnScale.enabled = true;
			
			int currentLevel = UnitTrainingManager.GetUnitLevel(spellLvlRef.type);
			DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, spellLvlRef.spellRef.maxLevel);
			upgradeUnitIconScript.priceLabel.color = Color.white;
			// Price turns red when the player cannot pay it in WATER.
			if(!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, spellLvlRef.upgradeCostElixir)) {
				upgradeUnitIconScript.priceLabel.color = Color.red;
			}
			
			// "Match" means the laboratory level meets the requirement. Otherwise the icon shows
			// the required lab level instead of a price.
			if(spellLvlRef.CanUpgrade(laboratory.reference.level)) { // match
				upgradeUnitIconScript.matchRequire.gameObject.SetActive(true);
				upgradeUnitIconScript.notMatchRequire.gameObject.SetActive(false);
				
				upgradeUnitIconScript.priceLabel.text = spellLvlRef.upgradeCostElixir.ToString("N0");
				
				// While research runs, every upgradable icon is grayed. It is restored once the
				// laboratory is idle again.
				if(laboratory.startTime != null && laboratory.endTime != null) {
					if(!upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
						GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
						upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;
					}
					
					if(!upgradeUnitIconScript.isGrayScaled) {
						GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
						upgradeUnitIconScript.isGrayScaled = true;
					}
				}
				else {
					if(upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
						GrayScale.SetNormal(upgradeUnitIconScript.unlockedPanel.gameObject, true);
						upgradeUnitIconScript.isGrayScaledUnlockedPanel = false;
					}
					
					if(upgradeUnitIconScript.isGrayScaled) {
						GrayScale.SetNormal(upgradeUnitIconScript.unitIcon.gameObject, true);
						upgradeUnitIconScript.isGrayScaled = false;
					}
				}
			}
			else { // not match
				upgradeUnitIconScript.matchRequire.gameObject.SetActive(false);
				upgradeUnitIconScript.notMatchRequire.gameObject.SetActive(true);
				
				// The "level" variable fills the level-required template for the label.
				UIVariables.AddVar("level", spellLvlRef.labLevelReq.ToString ());
				upgradeUnitIconScript.levelReqLabel.text = StringProcessor.GetProcessString ("FlyText_Laboratory_LevelRequired");
				
				if(!upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
					GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
					upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;
				}
				
				if(!upgradeUnitIconScript.isGrayScaled) {
					GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
					upgradeUnitIconScript.isGrayScaled = true;
				}
			}
		}
		else { // not unlocked
			upgradeUnitIconScript.unlockedPanel.gameObject.SetActive(false);
			upgradeUnitIconScript.notUnlockedPanel.gameObject.SetActive(true);
			
			upgradeUnitIconScript.itemBtnMessage.enabled = false;
			upgradeUnitIconScript.itemBtnScale.enabled = false;
			
			if(!upgradeUnitIconScript.isGrayScaled) {
				GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
				upgradeUnitIconScript.isGrayScaled = true;
			}
		}
	}
	
	/// <summary>
	/// Styles a soldier icon with the same three states. Unlocking is judged against the
	/// highest-level barrack of the unit's kind, and a barrack still in first construction counts
	/// as level 0.
	/// </summary>
	private void ChangeItemInfoSoldier(Transform item, SoldierLevelReference soldierLvlRef) {
		upgradeUnitIconScript = item.GetComponent<UpgradeUnitIconScript>();
		
		// Types of 10 and up check dark barracks and DARK_WATER; the rest check barracks and
		// WATER.
		if(soldierLvlRef.type >= 10) {
			isDarkBarrack = true;
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.DARK_BARRACK);
		}
		else {
			isDarkBarrack = false;
			tempBuilding = ObjectManager.Instance.GetHighestLevelBuilding(TileObject.Type.BARRACK);
		}
		
		if(tempBuilding == null) {
			upgradeUnitIconScript.unlockedPanel.gameObject.SetActive(false);
			upgradeUnitIconScript.notUnlockedPanel.gameObject.SetActive(true);
			
			upgradeUnitIconScript.itemBtnMessage.enabled = false;
			upgradeUnitIconScript.itemBtnScale.enabled = false;
			
			if(!upgradeUnitIconScript.isGrayScaled) {
				GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
				upgradeUnitIconScript.isGrayScaled = true;
			}
		}
		else if(soldierLvlRef.Unlocked(tempBuilding.UnderConstructionFirstBuild()? 0 : tempBuilding.reference.level)) {
			upgradeUnitIconScript.unlockedPanel.gameObject.SetActive(true);
			upgradeUnitIconScript.notUnlockedPanel.gameObject.SetActive(false);
			
			upgradeUnitIconScript.itemBtnMessage.enabled = true;
			upgradeUnitIconScript.itemBtnScale.enabled = true;
			
			int currentLevel = UnitTrainingManager.GetUnitLevel(soldierLvlRef.type);
			DisplayStarLevel(upgradeUnitIconScript.starIcons, currentLevel, soldierLvlRef.soldierRef.maxLevel);
			
			if(soldierLvlRef.CanUpgrade(laboratory.reference.level)) { // match
				upgradeUnitIconScript.matchRequire.SetActive(true);
				upgradeUnitIconScript.notMatchRequire.SetActive(false);
				
				// Price starts white and turns red when the player cannot afford it in the
				// matching resource.
				upgradeUnitIconScript.priceLabel.color = new Color(1f, 1f, 1f, 1f);
				
				if(!isDarkBarrack && !HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, soldierLvlRef.upgradeCostElixir)) {
					upgradeUnitIconScript.priceLabel.color = new Color(1f, 0f, 0f, 1f);
				}
				
				if(isDarkBarrack && !HUDUser.Instance.CanPurchase(HUDUser.UseResource.DARK_WATER, soldierLvlRef.upgradeCostDarkElixir)) {
					upgradeUnitIconScript.priceLabel.color = new Color(1f, 0f, 0f, 1f);
				}
				
				if(isDarkBarrack) {
					// "N0" adds group separators with no decimals: 25000 shows as "25,000" in an
					// English culture.
					upgradeUnitIconScript.priceLabel.text = soldierLvlRef.upgradeCostDarkElixir.ToString("N0");
				}
				else {
					upgradeUnitIconScript.priceLabel.text = soldierLvlRef.upgradeCostElixir.ToString("N0");
				}
				
				// Same busy-laboratory graying as the spell icons.
				if(laboratory.startTime != null && laboratory.endTime != null) {
					if(!upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
						GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
						upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;
					}
					
					if(!upgradeUnitIconScript.isGrayScaled) {
						GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
						upgradeUnitIconScript.isGrayScaled = true;
					}
				}
				else {
					if(upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
						GrayScale.SetNormal(upgradeUnitIconScript.unlockedPanel.gameObject, true);
						upgradeUnitIconScript.isGrayScaledUnlockedPanel = false;
					}
					
					if(upgradeUnitIconScript.isGrayScaled) {
						GrayScale.SetNormal(upgradeUnitIconScript.unitIcon.gameObject, true);
						upgradeUnitIconScript.isGrayScaled = false;
					}
				}
			}
			else { // not match
				upgradeUnitIconScript.matchRequire.SetActive(false);
				upgradeUnitIconScript.notMatchRequire.SetActive(true);
				
				// The "level" variable fills the level-required template for the label.
				UIVariables.AddVar("level", soldierLvlRef.labLevelRequire.ToString());
				upgradeUnitIconScript.levelReqLabel.text = StringProcessor.GetProcessString("FlyText_Laboratory_LevelRequired");
				
				if(!upgradeUnitIconScript.isGrayScaledUnlockedPanel) {
					GrayScale.SetGrayScale(upgradeUnitIconScript.unlockedPanel.gameObject, true);
					upgradeUnitIconScript.isGrayScaledUnlockedPanel = true;
				}
				
				if(!upgradeUnitIconScript.isGrayScaled) {
					GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
					upgradeUnitIconScript.isGrayScaled = true;
				}
			}
		}
		else { // not unlocked
			upgradeUnitIconScript.unlockedPanel.SetActive(false);
			upgradeUnitIconScript.notUnlockedPanel.SetActive(true);
			
			upgradeUnitIconScript.itemBtnMessage.enabled = false;
			upgradeUnitIconScript.itemBtnScale.enabled = false;
			
			if(!upgradeUnitIconScript.isGrayScaled) {
				GrayScale.SetGrayScale(upgradeUnitIconScript.unitIcon.gameObject, true);
				upgradeUnitIconScript.isGrayScaled = true;
			}
		}
	}
	
	/// <summary>
	/// Public refresh. With the list showing, it updates the upgrading or idle header and restyles
	/// every icon. With the detail panel showing, it reopens the detail for selectedUnit so its
	/// data is current.
	/// </summary>
	public void UpdateOnOpen() {
		thisTransform.gameObject.SetActive(true);
		
		// The active flag of upgradeListPanel decides which view is refreshed.
		if(upgradeListPanel.gameObject.active == true)
		{		
			researchItemList.repositionNow = true;
			
			// Both timestamps must be set to count as researching. That differs from UpgradeItem,
			// which blocks on startTime alone.
			if(laboratory.startTime != null && laboratory.endTime != null) {
				title.ProcessString("PopupResearch_Title3");
				
				if(laboratory.isSpell) {
					upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[laboratory.upgradingSpell.type];
					upgradingUnitIcon.width = 110;
					upgradingUnitIcon.height = 145;
					upgradingUnitName.gameObject.GetComponent<UILabel>().text = Localization.instance.Get(((SpellReference.Type)laboratory.upgradingSpell.spellRef.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSpell.level + ">";
				}
				else {
					upgradingUnitIcon.spriteName = SoldierReference.unitFullSpriteName[laboratory.upgradingSoldier.type];
					upgradingUnitIcon.width = 160;
					upgradingUnitIcon.height = 160;
					upgradingUnitName.gameObject.GetComponent<UILabel>().text = Localization.instance.Get("Soldier_" + ((SoldierReference.UnitType)laboratory.upgradingSoldier.type).ToString().ToUpper() + "_NAME") + " <" + Localization.instance.Get("TextLevel") + " " + laboratory.upgradingSoldier.level + ">";
				}
				
				// Remaining time comes from the laboratory. UpdatePopupUpgradingTime lets it
				// update the labels handed over in Open.
				upgradingTotalTime.text = laboratory.GetUpgradingTimeLeft(4);
				laboratory.UpdatePopupUpgradingTime();
				
				upgradingPanel.gameObject.SetActive(true);
				noUpgradingPanel.gameObject.SetActive(false);
				// The idle panel is turned off once more through NGUITools.SetActive.
				NGUITools.SetActive(noUpgradingPanel.gameObject, false);
			}
			else {
				// lab idle
				title.ProcessString("PopupResearch_Title1");
				upgradingPanel.gameObject.SetActive(false);
				noUpgradingPanel.gameObject.SetActive(true);
			}
		

			// Each icon's type is parsed from its name. Max-level items pass their current
			// reference with isMaxLevel; others pass current level + 1.
			for(int i = 0; i < upgradeGrid.GetChildList().Count; i++) {
				itemType = int.Parse(Utils.RemoveSortCharacters(upgradeGrid.GetChild(i).name));
				
				if(!SoldierReference.IsSoldier(itemType)) { // spell

					spellLevelRef = SpellLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType));
					if(spellLevelRef.level == spellLevelRef.spellRef.maxLevel) {
						// max level
						ChangeItemInfo(upgradeGrid.GetChild(i), null, spellLevelRef, true);
					}
					else {
						ChangeItemInfo(upgradeGrid.GetChild(i), null, SpellLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType) + 1));
					}
				}
				else { // unit soldier
					soldierLevelRef = SoldierLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType));
					if(soldierLevelRef.level == soldierLevelRef.soldierRef.maxLevel) {
						// max level
						ChangeItemInfo(upgradeGrid.GetChild(i), soldierLevelRef, null, true);
					}
					else {
						ChangeItemInfo(upgradeGrid.GetChild(i), SoldierLevelReference.Get(itemType, UnitTrainingManager.GetUnitLevel(itemType) + 1), null);
					}
				}
			}
			
			// Refreshes the panel after many widgets changed in one pass.
			thisTransform.GetComponent<UIPanel>().Refresh();
		}
		else {
			if(selectedUnit != null) {
				OpenInfoPanel(selectedUnit);
			}
		}
		
	}
	
	/// <summary>
	/// Laboratory entry point: shows the icon list and hands the timer and gem labels to the
	/// laboratory, so laboratory must be set beforehand.
	/// </summary>
	public override void Open()
	{
		base.Open();
		
		upgradeListPanel.gameObject.SetActive(true);
		
		// ClosePopup takes these label references back.
		laboratory.totalTimeLabel = upgradingTotalTime;
		laboratory.finishNowGemLabel = finishUpgradeLabel;
		
		UpdateOnOpen();
	}

	/// <summary>
	/// Hero altar entry point. It opens the detail panel straight away for the altar's next soldier
	/// level and skips the list. building must be a BaseHeroAltar.
	/// </summary>
	public void OpenUpgradeUnit(){
		
		base.Open();
		// Level + 1 is the level the altar upgrade would reach.
		soldierLevelRef = SoldierLevelReference.Get(((building as BaseHeroAltar).soldierLevelRef).type, ((building as BaseHeroAltar).soldierLevelRef).level + 1);
		UpdateInfoPanel(soldierLevelRef, null);
		
	}
	
	/// <summary>
	/// After the close animation this popup destroys itself and clears UIPopup's reference, so the
	/// next open builds a fresh instance.
	/// </summary>
	public override void HandleClosePopupCallback(){
	
		base.HandleClosePopupCallback();
		Destroy(gameObject);
		UIPopup.Instance.popupResearch = null;
	}
	
	/// <summary>
	/// Clears the laboratory's references to this popup's labels and resets building before the
	/// base close runs.
	/// </summary>
	public override void ClosePopup()
	{	
		if(laboratory != null){
			laboratory.totalTimeLabel = null;
			laboratory.finishNowGemLabel = null;
		}
		
		building = null;

		base.ClosePopup();
	}
	
	/// <summary>
	/// Back key handling, from the innermost view outward. A laboratory detail panel returns to the
	/// list. A hero skill view returns to the hero detail. Anything else closes the popup.
	/// </summary>
	public override void ClosePopupByBtnBack ()
	{
		// The hero altar path has no list to return to, so it skips the first branch.
		if (unitInfoPanel != null && unitInfoPanel.gameObject.activeSelf && (building as BaseHeroAltar) == null)
		{
			ShowUpgradeList();
		} 
		else if (btnBack != null && btnBack.gameObject.activeSelf && btnBack.functionName == "CloseSkillInfo")
		{
			CloseSkillInfo();
		}
		else
		{
			ClosePopup ();
		}
	}
	
	/// <summary>
	/// thisTransform is set only in Init, so a popup that never ran Init is not destroyed here.
	/// </summary>
	public override void Destroy()
	{
		if(thisTransform != null) {
			Destroy(gameObject);
		}
	}

}
