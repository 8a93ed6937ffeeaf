/*
 * Runs a spell-brewing popup for the tile in selectedTile, which must be a SpellFactory: it lists
 * the spells that can be brewed, the factory's creation queue and its ready spells, and it can
 * swap to a per-spell info pane. Init finds the widgets once and wires their buttons; SetContent
 * then binds the factory and rebuilds every list. A click on a spell tile goes through
 * ClickSpell's checks and then either opens a resource purchase popup or reaches
 * AddSpellToCreatingList, which queues the spell and deducts water. Cancelling from a queue row
 * goes through a confirmation popup, and DoCancelPurchase refunds half the cost. The methods share
 * spellFactory, currentSpellType and spellLevelRef as scratch state, so each handler looks them up
 * again from an object name before using them.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class UIPopupCreateSpells : Popup
{
	/// <summary>
	/// Spell types that have a row in spellReadyList, in the order the rows were spawned; a type's
	/// index here is baked into its row name, so Destroy and UpdateReadySpells can rebuild that
	/// name and find the row again.
	/// </summary>
	private List<int> showingReadySpell = new List<int>();
	
	private Transform createSpellPanel;
	private Transform spellInfoPane;
	private Transform top;
	private Transform creatingSpellTransform;
	
	private UITable creatingSpellList;
	private UITable spellList;
	private UITable spellReadyList;
	
	private UILabel spellReadyNum;
	private UILabel finishNowGem;
	private UISlider progressImage;
	private StringProcessor title;
	
	private int currentSpellType;
	private int spellFactoryReq;
	/// <summary>
	/// Cached from the factory's level in SetContent; ClickSpell and HerbalistShopIsFull also use
	/// it as the spell capacity, so level 2 allows two spells counted across ready and creating.
	/// </summary>
	private int spellFactoryLevel = 1;
	private SpellLevelReference spellLevelRef;
		
	private UILabel goldLabel;
	private UIButtonMessage btn;
	private UIButtonMessage btnPrevBarrack;
	private UIButtonMessage btnNextBarrack;
	private UILabel creatingNumLabel;
	
	private int numCreatingSpell;

	private Transform readySpell;
	
	private int countReadySpell;	
	private int countUsingSpell;
	
	private string spellName;	
	private UITable barPanel;
	private List<UIPopupInfo.BarType> barTypes;
	
	private SpellFactory spellFactory;
	public static TileObject selectedTile;

	private UILabel target;
	private UILabel targetInfo;
	private UILabel time;
	private UILabel timeInfo;
	private UILabel type;
	private UILabel typeInfo;

	private Transform infoBarRow;
	private Transform background;
	private Transform stars;
	private UISlider progressRowBar;
	private UISprite icon;
	private UILabel label;

	private int mFinishCreatingPrice;
	/// <summary>
	/// Only the XOR with BuildingReference.random is ever stored, and the getter applies the same
	/// XOR again, which gives back the original value: setting 30 stores 30^r, and reading returns
	/// (30^r)^r = 30.
	/// </summary>
	private int finishCreatingPrice{
		get { return mFinishCreatingPrice ^ BuildingReference.random; }
		set { mFinishCreatingPrice = value ^ BuildingReference.random; }
	}

	/// <summary>
	/// Set in Init, so it stays null until the popup has been initialised once.
	/// </summary>
	public static UIPopupCreateSpells Instance { get; private set; }		
	
	public override void Init ()
	{
		// Init must run before any other method, because every cached Transform and widget below
		// is looked up here.
		Instance = this;
		thisTransform = transform;
		createSpellPanel = thisTransform.Find ("CreateSpellPanel");
		spellInfoPane =thisTransform.Find("SpellInfoPanel");
		
		// topMiddle is reused for both panels; each one's background gets the shared texture from
		// AtlasManager.
		topMiddle = createSpellPanel.Find ("Background/BackgroundTop/TopMiddle").GetComponent<UITexture> ();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		
		topMiddle = spellInfoPane.Find ("Background/BackgroundTop/TopMiddle").GetComponent<UITexture> ();
		topMiddle.mainTexture = AtlasManager.Instance.topMiddle;
		
		// Both panels' close buttons call CloseAll, which closes every popup instead of only this
		// one.
		btn = createSpellPanel.Find("Background/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "CloseAll";
		btn = spellInfoPane.Find("Background/BtnClose").GetComponent<UIButtonMessage>();
		btn.target = this.gameObject;
		btn.functionName = "CloseAll";
		
		creatingSpellList = createSpellPanel.Find("Top/AddSpellList").GetComponent<UITable>();
		spellReadyList = createSpellPanel.Find("SpellReadyList").GetComponent<UITable>();
		
		spellReadyNum = createSpellPanel.Find("Table/02_SpellReadyNum").gameObject.GetComponent<UILabel>();
		
		top = createSpellPanel.Find("Top");		
		progressImage = top.Find("ProgressBar").GetComponent<UISlider>();
		finishNowGem = top.Find("TopRight/BtnFinishNow/Label").gameObject.GetComponent<UILabel>();
		
		btn = top.Find("TopRight/BtnFinishNow").GetComponent<UIButtonMessage>();
		btn.target = thisTransform.gameObject;
		btn.functionName = "FinishCreating";
		
		btn = thisTransform.Find("SpellInfoPanel/BtnBack").GetComponent<UIButtonMessage>();
		btn.target = thisTransform.gameObject;
		btn.functionName = "Back";

		//Previous barrack button
		btnPrevBarrack = createSpellPanel.Find ("BtnPrev").GetComponent <UIButtonMessage> ();
		btnPrevBarrack.target = this.gameObject;
		btnPrevBarrack.functionName = "GoToPrevBarrack";
		
		//Next barrack button
		btnNextBarrack = createSpellPanel.Find ("BtnNext").GetComponent <UIButtonMessage> ();
		btnNextBarrack.target = this.gameObject;
		btnNextBarrack.functionName = "GoToNextBarrack";
		
		barPanel = spellInfoPane.Find("BarPanel").gameObject.GetComponent<UITable>();
		spellList = createSpellPanel.Find("SpellList").GetComponent<UITable>();
		
		// The creating queue area stays hidden until a spell is queued or SetContent finds the
		// queue non-empty.
		NGUITools.SetActive(top.gameObject, false);
		barTypes = new List<UIPopupInfo.BarType>();

		Transform detailArab = spellInfoPane.Find("DetailArab");						
		NGUITools.SetActive(spellInfoPane.Find("DetailArab").gameObject, true);
		target = detailArab.Find("Target").GetComponent<UILabel>();
		targetInfo = detailArab.Find("TargetInfo").GetComponent<UILabel>();
		time = detailArab.Find("Time").GetComponent<UILabel>();
		timeInfo = detailArab.Find("TimeInfo").GetComponent<UILabel>();
		type = detailArab.Find("Type").GetComponent<UILabel>();
		typeInfo = detailArab.Find("TypeInfo").GetComponent<UILabel>();			

		// Any language but Arabic uses the "Title" label; Arabic uses "TitleArabic" at a smaller
		// scale and a fixed y of 297. Only the one chosen here is stored in title and updated
		// later.
		if (Localization.GetLanguageCode() != LanguageCode.AR) {
            thisTransform.Find("Title").gameObject.SetActive(true);
            thisTransform.Find("TitleArabic").gameObject.SetActive(false);

            title = thisTransform.Find("Title").gameObject.GetComponent<StringProcessor>();
            title.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        }
        else {
            thisTransform.Find("Title").gameObject.SetActive(false);
            thisTransform.Find("TitleArabic").gameObject.SetActive(true);

            title = thisTransform.Find("TitleArabic").gameObject.GetComponent<StringProcessor>();
            title.transform.localScale = new Vector3(.27f, .27f, 1f);
            title.transform.localPosition = new Vector3(title.transform.localPosition.x, 297f, 1f);
        }
        // Turned off for whichever title was chosen, so the explicit scale set above is not
        // overridden by automatic sizing.
        title.gameObject.GetComponent<UILabel>().autoFontSize = false;
	}

	/// <summary>
	/// Asks the training manager for the barrack one step back (-1) from the current object, closes
	/// this popup without animation and opens the troop training popup for it. GoToNextBarrack does
	/// the same with +1. SetContent hides both buttons.
	/// </summary>
	private void GoToPrevBarrack () {
			UIObjectInfo.Instance.currentObj = ((GameScreen)Director.Instance.currentScreen).unitTrainingManager.GetNextBarrack(null, -1);
			CloseNoAnimation(false, true, false);
			UIManager.Instance.OpenPopupTrainTroops(UIObjectInfo.Instance.currentObj);
	}

	private void GoToNextBarrack () {
			UIObjectInfo.Instance.currentObj = ((GameScreen)Director.Instance.currentScreen).unitTrainingManager.GetNextBarrack(null, 1);
			CloseNoAnimation(false, true, false);
			UIManager.Instance.OpenPopupTrainTroops(UIObjectInfo.Instance.currentObj);
	}

	public void CloseAll()
	{
		UIPopup.Instance.CloseAll ();
	}
	
	/// <summary>
	/// Call order matters here: the factory must be bound before the three list rebuilds, and
	/// UpdateProgress runs last so that it works against the widgets just handed over.
	/// </summary>
	public void SetContent ()
	{
		btnPrevBarrack.gameObject.SetActive (false);
		btnNextBarrack.gameObject.SetActive (false);
		
		Open ();
        title.ProcessString("PopupCreateSpell_Title");
		if(spellInfoPane != null) NGUITools.SetActive(spellInfoPane.gameObject, false);	
		NGUITools.SetActive(createSpellPanel.gameObject, true);
				
		// The "as" cast yields null for any tile that is not a SpellFactory, and the next line
		// would then throw, so selectedTile has to be set to a spell factory first.
		spellFactory = selectedTile as SpellFactory;
		// These labels and the progress slider are handed to the factory; ClosePopup clears the
		// same references again.
		spellFactory.totalTimeLabel = top.Find("TopRight/TotalTimeCountLabel").gameObject.GetComponent<UILabel>();
		spellFactory.creatingTimeLabel = top.Find("CreatingTimeLabel").gameObject.GetComponent<UILabel>();
		
		spellFactory.creatingProgressImage = progressImage;
		spellFactoryLevel = spellFactory.level;
		
		UpdateCreatingSpellList();
		UpdateReadySpells ();	
		SetSpellUnits ();
		
		spellFactory.UpdateProgress();
	}
	
	/// <summary>
	/// Sets up every spell tile except the COMING_SOON placeholder: it wires the info and click
	/// buttons, shows the elixir cost for the current level and draws the level stars, then lets
	/// UpdateAvaiableSpellList apply the lock, cost and full-queue styling.
	/// </summary>
	void SetSpellUnits ()
	{
		NGUITools.SetActive(thisTransform.gameObject, true);
						
		foreach (Transform soldier in spellList.children) {			
			if(soldier.gameObject.name != "COMING_SOON"){
				btn = soldier.Find ("BtnInfo").GetComponent <UIButtonMessage> ();
				btn.target = this.gameObject;
				btn.functionName = "ShowInfo";				
					
				btn = soldier.GetComponent <UIButtonMessage> ();
				btn.target = this.gameObject;
				btn.functionName = "ClickSpell";
				
				// The tile's object name carries the spell type, which this parse reads back after
				// Utils.RemoveSortCharacters.
				currentSpellType = int.Parse(Utils.RemoveSortCharacters(soldier.gameObject.name));			
				spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
				soldier.Find("Info/Bottom/GoldLabel").GetComponent<UILabel>().text = spellLevelRef.buildCostElixir.ToString();					

				stars = soldier.Find("Info/Star");				
				stars.gameObject.SetActive(true);
				
				int spellLevel = UnitTrainingManager.GetUnitLevel(currentSpellType);

				// Star ii is shown only while ii is at most maxLevel, and it is active while ii is
				// at most the current level. With five stars, maxLevel 3 and level 2: stars 1 and
				// 2 are active, star 3 is grey, and stars 4 and 5 are hidden.
				for (int ii = 1; ii <= stars.childCount; ii++) {
					if(ii <= spellLevelRef.spellRef.maxLevel) {
						NGUITools.SetActive(stars.Find(ii.ToString()).gameObject, true);						
						if(ii <= spellLevel) {
							stars.Find(ii.ToString()).GetComponent<UISprite>().spriteName = "Training_Star_Active";
						} else {
							stars.Find(ii.ToString()).GetComponent<UISprite>().spriteName = "Training_Star_Grey";
						}
					} else {
						NGUITools.SetActive(stars.Find(ii.ToString()).gameObject, false);
					}
				}				
			}
		}	
		UpdateAvaiableSpellList();
	}
	
	/// <summary>
	/// Applies three checks in order and stops at the first that fails: the factory level
	/// requirement, then capacity, then water. Only a spell that passes all three is queued
	/// directly.
	/// </summary>
	public void ClickSpell (GameObject selectedSpell)
	{
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(selectedSpell.name));		
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));		

		// UIVariables "level" is filled before GetProcessString so the fly text can include the
		// required level.
		if(spellLevelRef.spellRef.spellFactoryReq > spellFactoryLevel) {
			UIVariables.AddVar("level", spellLevelRef.spellRef.spellFactoryReq.ToString());
			HUDRoot.Instance.AddFlyText(Vector3.zero, StringProcessor.GetProcessString("FlyText_SpellFactoryRequired"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
		// Ready plus creating spells are counted against spellFactoryLevel: at level 2, with one
		// ready and one creating, 1 + 1 >= 2 rejects the click.
		if(spellFactory.CountReadySpell() + spellFactory.CountCreatingSpell() >= spellFactoryLevel) {
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("FlyText_SpellFactoryFull"), Color.red, 0f, 2f, false, 1f, 0f, 0.5f, 0f, true);
			return;
		}
		
		if(spellLevelRef.buildCostElixir > HUDUser.Instance.GetWater()) {
			//Create spell while missing resource -> just go purchase water functions
			int numElixir = spellLevelRef.buildCostElixir - HUDUser.Instance.GetWater();

			// The purchase popup receives these values in this fixed order, including the factory
			// and the level reference of the spell that was clicked.
			object[] objsArray = new object[] { 
				UIPopupPurchaseResource.Type.CREATE_SPELL, 
				null, 
				HUDUser.UseResource.WATER,
				UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, numElixir), 
				numElixir,
				spellFactory,
				spellLevelRef
			};
			//Open "resource is not enough popup"
			UIPopup.Instance.ClosePopupConfirm();
			UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, objsArray);
			return;			
		} else {
			//Enough resource then go for next process
			AddSpellToCreatingList(spellLevelRef);			
		}
	}
	
	/// <summary>
	/// Queues the spell in the factory and updates the queue row for it, then deducts the water
	/// cost. Both branches deduct, so every call charges buildCostElixir once. ClickSpell checks
	/// the water before calling.
	/// </summary>
	public void AddSpellToCreatingList (SpellLevelReference spellLevelRef)
	{
		if(!spellFactory.AlreadyInQueue(spellLevelRef))
		{
			//Add new spell to factory
			spellFactory.AddSpellToQueue(spellLevelRef);
			
			// A new pooled row is named ticks + "_" + type; later lookups parse the type back from
			// that name, so the suffix must stay the spell type.
			creatingSpellTransform = MyPoolManager.Spawn("UnitTraining", false, true);
			creatingSpellTransform.name = DateTime.Now.Ticks.ToString() + "_" + currentSpellType;
			
			NGUITools.AddChildNoInstantiate(creatingSpellList.transform.gameObject, creatingSpellTransform.gameObject);			
			creatingSpellTransform.localScale = new Vector3(1f, 1f, 1f);
			creatingSpellTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
			
			creatingSpellTransform.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
			
			btn = creatingSpellTransform.GetComponent<UIButtonMessage>();
			btn.target = this.gameObject;
			btn.functionName = "CancelPurchase";
			// The row passes itself as the parameter, so CancelPurchase can tell which queue entry
			// was pressed.
			btn.inputParams = new object[]{creatingSpellTransform.gameObject};
			
			creatingNumLabel = creatingSpellTransform.Find("TrainingNumLabel").GetComponent<UILabel>();
			creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x";
		}
		else
		{
			spellFactory.AddSpellToQueue(spellLevelRef);
			
			int itemIndex;			
			// For a type that is already queued, every row whose parsed type matches gets the new
			// count, such as "3x".
			foreach (Transform item in creatingSpellList.children)
			{	
				itemIndex = int.Parse(Utils.RemoveSortCharacters(item.name));
				if(currentSpellType == itemIndex)
				{
					creatingNumLabel = item.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>();
					creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x";
				}
			}
		}
		
		NGUITools.SetActive(top.gameObject, true);	
		creatingSpellList.Reposition();
		
		// Water is taken only after the spell has entered the factory queue.
		HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, spellLevelRef.buildCostElixir);
		UpdateFinishNowPrice();
		
		UpdateAvaiableSpellList();
		// UpdateCreatingSpellList clears the list and rebuilds it from creatingSpellQueue, so the
		// rows created or updated above are replaced by fresh ones.
		UpdateCreatingSpellList();	
	}
	
	/// <summary>
	/// DestroyImmediate detaches child 0 at once, so childCount drops on each pass and the loop
	/// ends; repositionNow then asks the table to lay itself out again.
	/// </summary>
	void ClearCreatingList (){
		while(creatingSpellList.transform.childCount>0){						
			UnityEngine.Object.DestroyImmediate(creatingSpellList.transform.GetChild(0).gameObject);
		}
		creatingSpellList.repositionNow = true;
	}

	/// <summary>
	/// Rebuilds the queue strip from scratch: one row per entry in creatingSpellQueue, each
	/// labelled with its type's total count. With an empty queue it hides the strip instead.
	/// </summary>
	void UpdateCreatingSpellList (){

		
		ClearCreatingList ();
		//Add
		if(spellFactory.CountCreatingSpell() > 0)
		{
			foreach (SpellLevelReference creatingSpell in spellFactory.creatingSpellQueue)
			{
				creatingSpellTransform = MyPoolManager.Spawn("UnitTraining", false, true);
				creatingSpellTransform.name = DateTime.Now.Ticks.ToString() + "_" + creatingSpell.type;
				
				NGUITools.AddChildNoInstantiate(creatingSpellList.transform.gameObject, creatingSpellTransform.gameObject);			
				creatingSpellTransform.localScale = new Vector3(1f, 1f, 1f);
				creatingSpellTransform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 180f));
				
				creatingSpellTransform.Find("UnitIcon").GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[creatingSpell.type];
				
				btn = creatingSpellTransform.GetComponent<UIButtonMessage>();
				btn.target = this.gameObject;
				btn.functionName = "CancelPurchase";
				btn.inputParams = new object[]{creatingSpellTransform.gameObject};
				
				creatingNumLabel = creatingSpellTransform.Find("TrainingNumLabel").GetComponent<UILabel>();
				creatingNumLabel.text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(creatingSpell.type)) + "x";
			}
			
			NGUITools.SetActive(top.gameObject, true);	
			creatingSpellList.Reposition();
		}
		else
		{
			HideCreatingSpellList();	
		}
	}	
	
	/// <summary>
	/// Does not cancel anything itself. It recovers the type from the row's name and opens the
	/// CANCEL_SPELL confirmation popup, passing the row and that type's current level reference.
	/// </summary>
	public void CancelPurchase (UIButtonMessage button)
	{		
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(((GameObject)button.inputParams[0]).name));		
		SpellLevelReference cancelSpellRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));			
		
		UIPopup.Instance.ClosePopupNotEnough();
		UIPopup.Instance.SetContent(UIPopup.PopupType.CANCEL_SPELL, null, new object[] { (GameObject)button.inputParams[0], cancelSpellRef });
	}
	
	/// <summary>
	/// Leaves early when the factory has none of this type in creation, so nothing is removed and
	/// no water is refunded.
	/// </summary>
	public void DoCancelPurchase (GameObject creatingSpell, SpellLevelReference spellLevelRef)
	{
		numCreatingSpell = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(spellLevelRef.type));
		if(numCreatingSpell <= 0)
		{
			return;	
		}
		spellFactory.RemoveSpellFromQueue(spellLevelRef);
		RemoveCreatingSpell(creatingSpell, spellLevelRef);	
		
		// Refunds half the cost with integer division: a cost of 100 returns 50, and a cost of 75
		// returns 37.
		HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, spellLevelRef.buildCostElixir / 2, false);
		
		UpdateAvaiableSpellList();
	}
	
	/// <summary>
	/// With no row given, the list is scanned for a row whose parsed type matches; the loop does
	/// not break, so the last match wins.
	/// </summary>
	void RemoveCreatingSpell (GameObject creatingSpell, SpellLevelReference spellLevelRef)
	{	if (creatingSpell == null) {
				for (int i=0; i<creatingSpellList.children.Count; i++) {
					if (int.Parse (Utils.RemoveSortCharacters (creatingSpellList.children [i].name)) == spellLevelRef.type)
						creatingSpell = creatingSpellList.children [i].gameObject;
			}
		}
		currentSpellType = int.Parse(Utils.RemoveSortCharacters(creatingSpell.name));		
		// The reference that was passed in is replaced by a lookup from the row's name, so it is
		// only read in the scan above; this is why RemoveCurrentCreatingSpell can pass null along
		// with a row.
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));			
		
		numCreatingSpell = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType));
		// While copies of the type remain, only the count label changes; the row is destroyed and
		// the table repositioned only once the count reaches zero.
		if(numCreatingSpell > 0)
		{
			creatingSpell.transform.Find("TrainingNumLabel").gameObject.GetComponent<UILabel>().text = numCreatingSpell + "x";
		}
		else
		{
			UnityEngine.Object.DestroyImmediate(creatingSpell);
			
			creatingSpellList.Reposition();
		}
		
		// The whole queue strip is hidden only once the factory has nothing left in creation.
		if(spellFactory.CountCreatingSpell() <= 0)
		{
			NGUITools.SetActive(top.gameObject, false);
		}
		
		UpdateAvaiableSpellList();
	}
	
	public void HideCreatingSpellList()
	{
		// Setting the factory's popup tween duration to 0 and then dropping the reference before
		// hiding the strip.
		if(spellFactory.popupTween != null)
		{
			spellFactory.popupTween.duration = 0f;
			spellFactory.popupTween = null;
		}
		NGUITools.SetActive(top.gameObject, false);
	}
	
	/// <summary>
	/// Removes the first row in the list; RemoveCreatingSpell takes its type from that row's name.
	/// </summary>
	public void RemoveCurrentCreatingSpell()
	{
		RemoveCreatingSpell(creatingSpellList.children[0].gameObject, null);
	}

	/// <summary>
	/// Returns from the info pane to the spell list, restoring the list title and re-laying out
	/// both tables, which may have been hidden while their sizes changed.
	/// </summary>
	public void Back ()
	{
        title.ProcessString("PopupCreateSpell_Title");

		NGUITools.SetActive(spellInfoPane.gameObject, false);
		NGUITools.SetActive(createSpellPanel.gameObject, true);
		UpdateAvaiableSpellList();
		creatingSpellList.Reposition ();
		spellReadyList.Reposition ();
	}
	
	public void UpdateUnitInfo (bool isReload = false) {
	}
	
	/// <summary>
	/// Ignored while a popup is animating or closing. Otherwise it spends finishCreatingPrice gems
	/// when the player can afford them, or opens the gem shop popup and stops.
	/// </summary>
	void FinishCreating ()
	{
		if(Global.isAnimatingPopup || Global.isClosingPopup) return;

		if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.GEM, finishCreatingPrice)) {
			try {
                HUDUser.Instance.DeductResource(HUDUser.UseResource.GEM, finishCreatingPrice);

                //Track gem used
                GemTracking.AddGemUsed(GemTracking.CREATE_SPELL_INSTANT, finishCreatingPrice, HUDUser.Instance.GetGem());
			} catch (ArgumentNullException e1) {
				Debug.LogError("ArgumentNullException " + e1.ToString());
			} catch (System.Exception e) {
				Debug.LogError("Second ArgumentNullException " + e.ToString());
			}
			// The queue rows are cleared right after payment, before the factory completes the
			// spells below.
			ClearCreatingList ();
			UpdateUnitInfo (false);
		} else {	
			UIPopup.Instance.SetContent(UIPopup.PopupType.OPEN_SHOP_TREASURE, null);
			return;
		}
		
		
		// A cancel confirmation that is still open would refer to a queue row that no longer
		// exists, so it is closed without animation.
		Popup confirmationPopup = UIPopup.Instance.GetOpeningPopup(UIPopup.PopupType.CANCEL_SPELL);		
		if (confirmationPopup != null) {
			confirmationPopup.CloseNoAnimation (false, true, false);
		}

		// Must come before UpdateReadySpells so that the ready counts include the spells just
		// finished.
		spellFactory.FinishNow ();		
		
		UpdateReadySpells ();	
		HideCreatingSpellList();	
		UpdateAvaiableSpellList();
	}
	
	/// <summary>
	/// Updates the "ready / capacity" label and then adds or refreshes one ready row for each of
	/// spell types 16 to 20 that the player holds. Rows are only added, never removed, in this
	/// method.
	/// </summary>
	public void UpdateReadySpells ()
	{
		countReadySpell = spellFactory.CountReadySpell();
		
		spellReadyNum.text = Utils.GetCorrectString (countReadySpell, spellFactoryLevel);
		if (Localization.GetLanguageCode() != LanguageCode.AR)
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Ascending;
		else
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Descending;
		createSpellPanel.Find("Table").GetComponent<UITable>().Reposition();

		int index = 0;
		// Covers the five types 16, 17, 18, 19 and 20; a type with a unit count of 0 is skipped.
		for (int soldierType = 16; soldierType < 21; soldierType++) {
			if (UnitTrainingManager.GetUnit (soldierType) > 0) {
				spellLevelRef = SpellLevelReference.Get (soldierType, UnitTrainingManager.GetUnitLevel (soldierType));
				index = showingReadySpell.IndexOf (spellLevelRef.type);				
				
				if (index < 0) {						
					readySpell = MyPoolManager.Spawn ("SpellReadyItem", false, true);
					// The row name starts with the sort characters for this row's index in
					// showingReadySpell; the else branch rebuilds exactly this name to find the
					// row again.
					readySpell.name = Utils.GetSortCharacters (showingReadySpell.Count) + "_" + spellLevelRef.type;
					NGUITools.AddChildNoInstantiate(spellReadyList.gameObject, readySpell.gameObject);
					readySpell.localPosition = new Vector3(readySpell.localPosition.x, readySpell.localPosition.y, 0f);
					readySpell.Find ("SpellIcon").GetComponent <UISprite> ().spriteName = SoldierReference.unitSpriteNames [spellLevelRef.type];
					
					showingReadySpell.Add (spellLevelRef.type);
					// 9 + Count is added as integers before the string is joined, so after the
					// first ready row is added (Count 1) the slot "10_EmptyItem" is hidden, after
					// the second "11_EmptyItem", and so on. Destroy turns the same slots back on.
					spellReadyList.transform.Find (9+showingReadySpell.Count + "_EmptyItem").gameObject.SetActive (false);
				} else {
					readySpell = spellReadyList.transform.Find (Utils.GetSortCharacters(index) + "_" + spellLevelRef.type);
				}					
				
				readySpell.Find ("NumLabel").GetComponent<UILabel> ().text = UnitTrainingManager.GetUnit (soldierType) + "x";
				spellReadyList.Reposition ();
				
				stars = readySpell.Find("Star");				
				int i, spellLevel = UnitTrainingManager.GetUnitLevel(spellLevelRef.type);

				for (i = 1; i <= stars.childCount; i++) {				
					if(i <= spellLevelRef.spellRef.maxLevel) {
						NGUITools.SetActive(stars.Find(i.ToString()).gameObject, true);						
						if(i <= spellLevel) {
							stars.Find(i.ToString()).GetComponent<UISprite>().spriteName = "Training_Star_Active";
						} else {
							stars.Find(i.ToString()).GetComponent<UISprite>().spriteName = "Training_Star_Grey";
						}
					} else {
						NGUITools.SetActive(stars.Find(i.ToString()).gameObject, false);
					}
				}
			}
		}
		spellReadyList.Reposition ();
    }
    
    
    /// <summary>
    /// totalTimeLeftSecond is divided by 1000 and truncated before the gem price is computed:
    /// 125400 becomes 125.
    /// </summary>
    public void UpdateFinishNowPrice()
	{
        finishCreatingPrice = UIShop.CalcTimeToGem((int)(spellFactory.totalTimeLeftSecond/1000d));

        // The label is only rewritten when the price is above zero and has changed, so a price of
        // 0 leaves the last shown value in place.
        if ((finishCreatingPrice.ToString() != finishNowGem.text) && (finishCreatingPrice > 0))
        {
            finishNowGem.text = finishCreatingPrice.ToString();
        }
    }

	/// <summary>
	/// Undoes what SetContent handed to the factory. Tweens on the progress bar's object are
	/// cancelled while the reference still exists, and only then is it cleared.
	/// </summary>
	public override void ClosePopup ()
	{
		spellFactory.totalTimeLabel = null;
		spellFactory.creatingTimeLabel = null;
		
		LeanTween.cancel(spellFactory.creatingProgressImage.gameObject);
		spellFactory.creatingProgressImage = null;
		spellFactory.popupTween = null;
		base.ClosePopup();
	}


	/// <summary>
	/// The back button first leaves the info pane when it is open and only closes the popup from
	/// the spell list.
	/// </summary>
	public override void ClosePopupByBtnBack ()
	{
		if(spellInfoPane.gameObject.activeSelf) {
			Back ();
		} else {
			ClosePopup ();
		}
	}

	/// <summary>
	/// Restyles every spell tile from current state: the queued count, a locked tile when the
	/// factory level is too low, a red cost when water is short, and grey when the queue is full.
	/// The finish price and the ready count label are refreshed first.
	/// </summary>
	public void UpdateAvaiableSpellList()
	{
		UpdateFinishNowPrice();
						
		countReadySpell = spellFactory.CountReadySpell();
		// The tiles' full check compares ready plus creating against the factory reference's
		// maxUnitQueue, while ClickSpell and HerbalistShopIsFull compare against
		// spellFactoryLevel.
		countUsingSpell = spellFactory.CountCreatingSpell() + countReadySpell;
		spellReadyNum.text = Utils.GetCorrectString (countReadySpell, spellFactoryLevel);
		if (Localization.GetLanguageCode() != LanguageCode.AR)
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Ascending;
		else
			createSpellPanel.Find("Table").GetComponent<UITable>().order = UITable.Order.Descending;
		createSpellPanel.Find("Table").GetComponent<UITable>().Reposition();
		
		for(int i = 0; i < spellList.transform.childCount; i++) {
			Transform soldier = spellList.transform.GetChild(i);			
			if(soldier.gameObject.name != "COMING_SOON") {
				currentSpellType = int.Parse(Utils.RemoveSortCharacters(soldier.gameObject.name));			
				
				spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));			
				spellFactoryReq = spellLevelRef.spellRef.spellFactoryReq;
				
				goldLabel = soldier.Find("Info/Bottom/GoldLabel").gameObject.GetComponent<UILabel>();
				goldLabel.color = Color.white;

				Transform soldierNum = soldier.Find("Info/Num");
				soldierNum.GetComponent<UILabel>().text = string.Empty;				
				
				if (spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) > 0){					
					soldierNum.GetComponent<UILabel>().text = spellFactory.GetNumCreatingSpell(spellFactory.GetSpellIndex(currentSpellType)) + "x";
				} else {
					soldierNum.GetComponent<UILabel>().text = string.Empty;					
				}
				
				// A locked tile hides its cost info and shows a label that includes the required
				// level through the "level" variable, which must be added before ProcessString
				// runs.
				if(spellFactoryReq > spellFactoryLevel) {
					NGUITools.SetActive(soldier.Find("Info").gameObject, false);
					NGUITools.SetActive(soldier.Find("Label").gameObject, true);					
					GrayScale.SetGrayScale(soldier.gameObject, true);
					UIVariables.AddVar("level", spellFactoryReq.ToString());
					soldier.Find("Label").GetComponent<StringProcessor>().ProcessString("PopupCreateSpell_RequiredLevel");
					soldier.Find("Box").GetComponent<UISprite>().spriteName = "Training_Tile_Grey";
				} else {
					// An unlocked tile is first reset to normal colours, so a tile that was grey
					// before returns to normal unless the full check below greys it again.
					GrayScale.SetNormal(soldier.gameObject, true);
					NGUITools.SetActive(soldier.Find("Label").gameObject, false);
					NGUITools.SetActive(soldier.Find("Info").gameObject, true);
					
					if(spellLevelRef.buildCostElixir > HUDUser.Instance.GetWater()) {
						goldLabel.color = Color.red;
					}
					
					soldier.Find("Box").GetComponent<UISprite>().spriteName = "Tile_Spells";
					
					if(countUsingSpell >= spellFactory.reference.maxUnitQueue) {
						GrayScale.SetGrayScale(soldier.gameObject, true);
					}
				}
			} else {
				// The COMING_SOON tile keeps only its box; the info button, icon and cost are
				// hidden.
				NGUITools.SetActive(soldier.Find("BtnInfo").gameObject, false);
				NGUITools.SetActive(soldier.Find("Icon").gameObject, false);
				NGUITools.SetActive(soldier.Find("Info").gameObject, false);
			}
		}		
	}	

	/// <summary>
	/// Fills the info pane for the spell whose info button was pressed. Any old bar rows are
	/// destroyed first, the two panels are swapped, and one bar row is built for each bar type of
	/// the spell.
	/// </summary>
	public void ShowInfo (GameObject gameObject) {			
		foreach(Transform item in barPanel.children)
		{
			UnityEngine.Object.DestroyImmediate(item.gameObject);
		}
		
		createSpellPanel.gameObject.SetActive(false);
		spellInfoPane.gameObject.SetActive(true);
		
		// The pressed object is the BtnInfo child, so the spell type is read from its parent
		// tile's name.
		spellName = Utils.RemoveSortCharacters(gameObject.transform.parent.gameObject.name);
		currentSpellType = int.Parse(spellName);			
		spellLevelRef = SpellLevelReference.Get(currentSpellType, UnitTrainingManager.GetUnitLevel(currentSpellType));
		
		// The display name key is the SpellReference.Type name in upper case plus "_NAME";
		// "spellName" and "level" must be added before the title is processed.
		UIVariables.AddVar("spellName", Localization.instance.Get(((SpellReference.Type)(currentSpellType)).ToString().ToUpper() + "_NAME"));
		UIVariables.AddVar("level", UnitTrainingManager.GetUnitLevel(currentSpellType).ToString());
		title.ProcessString("PopupCreateSpell_SpellInfoTitle");
		
		spellInfoPane.Find("Icon").gameObject.GetComponent<UISprite>().spriteName = SoldierReference.unitSpriteNames[spellLevelRef.type];
		spellInfoPane.Find("Icon").gameObject.GetComponent<UISprite>().MakePixelPerfect();
		
		SpellReference spellRef = spellLevelRef.spellRef;			
		// Both branches show the same texts but swap caption and value labels, so the Arabic
		// layout puts captions in the labels that hold values elsewhere. Type 16 is shown as
		// damage, 17 as heal and every other type as effect; type 19 alone targets ground.
		if(Localization.GetLanguageCode() != LanguageCode.AR) {
			if(currentSpellType == 16)
            {
				typeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel");
			}
			else if (currentSpellType == 17)
				typeInfo.text = Localization.instance.Get ("PopupCreateSpell_SpellInfo_HealTypeLabel");
			else
				typeInfo.text = Localization.instance.Get ("PopupCreateSpell_SpellInfo_EffectTypeLabel");
			
			timeInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
			targetInfo.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_Targets");
			type.text = Localization.instance.Get ("DamageType_AREA_SPLASH");

			time.text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute");			
			target.text = Localization.instance.Get ("TargetType_TOTAL");

			if(currentSpellType == 19)
			target.text = Localization.instance.Get ("TargetType_GROUND");
		} else {
			if(currentSpellType == 16)
				type.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_DamageTypeLabel");
			else if (currentSpellType == 17)
			{
				type.text = Localization.instance.Get ("PopupCreateSpell_SpellInfo_HealTypeLabel");
			}
			else
				type.text = Localization.instance.Get ("PopupCreateSpell_SpellInfo_EffectTypeLabel");
			
			time.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_TimeToCreate");
			target.text = Localization.instance.Get("PopupCreateSpell_SpellInfo_Targets");
			typeInfo.text = Localization.instance.Get ("DamageType_AREA_SPLASH");

			timeInfo.text = spellRef.createTimeMin + Localization.instance.Get("Time_Minute");			
			targetInfo.text = Localization.instance.Get ("TargetType_TOTAL");

			if(currentSpellType == 19)
				targetInfo.text = Localization.instance.Get ("TargetType_GROUND");
		}
		
		spellInfoPane.Find("DirectionLabel").GetComponent<UILocalize>().SetText("Spell_" + ((SpellReference.Type)spellRef.type).ToString().ToUpper());
		// Each bar compares the spell's current level against its own max level, so this fetches
		// the max-level reference once.
		SpellLevelReference maxLevelRef = SpellLevelReference.Get(currentSpellType, spellLevelRef.spellRef.maxLevel);
		
		barTypes.Clear();
		barTypes = UIPopupInfo.GetSpellBarTypes(currentSpellType);
		
		int firstValue = 0;
		int secondValue = 0;
		
		for(int i = 0; i < barTypes.Count; i++)
		{
			infoBarRow = MyPoolManager.Spawn ("InfoBarRow", false, true);
			infoBarRow.name = i + "_" + barTypes[i].ToString();
			NGUITools.AddChildNoInstantiate(barPanel.transform.gameObject, infoBarRow.gameObject);
			background = infoBarRow.Find("Background");
			NGUITools.SetActive(infoBarRow.Find ("ProgressBarAdd").gameObject, false);
			progressRowBar = infoBarRow.Find("ProgressBar").GetComponent<UISlider>();				
			icon = infoBarRow.Find("Icon").GetComponent<UISprite>();
			label = infoBarRow.Find("Label").gameObject.GetComponent<UILabel>();
			
			icon.spriteName = UIPopupInfo.iconArray[(int)barTypes[i]];
			
			UIVariables.AddVar("connectCharacter", string.Empty);
			UIVariables.AddVar("secondValue", string.Empty);
			
			// firstValue holds the max-level figure and secondValue the current one.
			// REGEN_TIME_spell and SPELL_DURATION both use duration, and a bar type not listed
			// keeps the values from the previous row.
			switch(barTypes[i])
			{
			case UIPopupInfo.BarType.TOTAL_DAMAGE:
				firstValue = maxLevelRef.totalEffect;
				secondValue = spellLevelRef.totalEffect;
				break;
			case UIPopupInfo.BarType.COST_WATER:
				firstValue = maxLevelRef.buildCostElixir;
				secondValue = spellLevelRef.buildCostElixir;
				break;							
			case UIPopupInfo.BarType.TOTAL_HEAL:
				firstValue = maxLevelRef.totalEffect;
				secondValue = spellLevelRef.totalEffect;
				break;
			case UIPopupInfo.BarType.DAMAGE_BOOST:
				firstValue = maxLevelRef.damageBoost;
				secondValue = spellLevelRef.damageBoost;
				break;					
			case UIPopupInfo.BarType.SPEED_BOOST:
				firstValue = maxLevelRef.speedBoost;
				secondValue = spellLevelRef.speedBoost;
				break;
			case UIPopupInfo.BarType.REGEN_TIME_spell:
			case UIPopupInfo.BarType.SPELL_DURATION:
				firstValue = maxLevelRef.duration;
				secondValue = spellLevelRef.duration;
				break;										
			}							
			// The label shows only the current-level figure; the second value and connector are
			// blanked so the template prints a single number.
			UIVariables.AddVar("firstValue", secondValue.ToString());
			UIVariables.AddVar("secondValue", string.Empty);
			UIVariables.AddVar("connectCharacter", string.Empty);
			label.text = StringProcessor.GetProcessString("InfoBarRow_" + barTypes[i].ToString().ToUpper());
			// The bar's fill comes from current against max level: damage 40 at level 2 against
			// 100 at max gives the width Utils.GetBarWidth returns for 40 and 100.
			progressRowBar.sliderValue = Utils.GetBarWidth(secondValue, firstValue);
		}				
		barPanel.Reposition();
	}	

	/// <summary>
	/// Runs only when Init has set thisTransform. The ready rows are destroyed by rebuilding their
	/// names from index and type, from the last index down, and the tracking list is then reset.
	/// </summary>
	public override void Destroy ()
	{
		if(thisTransform != null){
			for (int i =showingReadySpell.Count-1; i>=0; i--)
				UnityEngine.Object.DestroyImmediate(spellReadyList.transform.Find(Utils.GetSortCharacters(i)+ "_" + showingReadySpell[i]).gameObject);
			showingReadySpell.Clear ();
			spellReadyList.Reposition ();
			
			// Turns the numbered empty slots back on from "10_EmptyItem" up, one for each child
			// still under the list, before the popup goes back to the pool.
			for (int i =0; i<spellReadyList.transform.childCount; i++)	
			{
				NGUITools.SetActive(spellReadyList.transform.Find(10 + i + "_EmptyItem").gameObject, true);
			}	
			MyPoolManager.Despawn(thisTransform);
		}
	}

	/// <summary>
	/// Uses the same capacity rule as ClickSpell: ready plus creating spells at or above
	/// spellFactoryLevel counts as full.
	/// </summary>
	public bool HerbalistShopIsFull()
	{
		if(spellFactory.CountReadySpell() + spellFactory.CountCreatingSpell() >= spellFactoryLevel)
		{
			return true;
		}
		return false;
	}
	
	
}
