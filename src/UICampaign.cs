/*
 * Runs the campaign popup, which has a single-player map of campaign nodes on the right and a
 * multiplayer match panel on the left. Init finds the widgets and binds button callbacks by method
 * name. LoadMap fills the nodes from CampaignManager. Open and StartOpen slide the panels in and
 * pick a default node, and the close methods slide them out and tear the popup down. A campaign
 * fight goes LoadCampaign, save, LoadCampaignCallback, ChangeToFightScreen. A match goes
 * OpenAttackScreen, DoOpenAttackScreen, SendRequest, GetOpponentData, the server request,
 * GetOpponentDataCallback, GotoFightScreen, and HandleErrorParse clears the shared flags after a
 * failure. The flags isLoading, isLoadingCampaign, isClosing and Global.loadingOpponent block
 * overlapping actions.
 */
using Boomlagoon.JSON;
using System;
using System.Collections;


using System.Collections.Generic;
using UnityEngine;


public class UICampaign : MonoBehaviour
{
	/// <summary>
	/// Looks up the table entry for the player's town hall level and XORs it with
	/// BuildingReference.random. It returns 0 when there is no HUDUser instance. The same value
	/// fills the price label, is checked for affordability, is deducted when a match starts and is
	/// refunded after a failed first search.
	/// </summary>
	public static int matchCost
	{
		get
		{
			bool exists = !(HUDUser.Instance == null);
			if (exists)
			{
				return (int)GameConstants.MATCH_COST[HUDUser.Instance.GetTownHallLevel()] ^ BuildingReference.random;
			}
			return 0;
		}
	}

	public static UICampaign Instance { get; private set; }

	/// <summary>
	/// With a null obj this only sets up the tween options and Instance, so every widget field
	/// stays unset and Open cannot run yet. Call it once per component: a second call adds "ease"
	/// to the optional Hashtable again, and Hashtable.Add throws on a duplicate key.
	/// </summary>
	public void Init(GameObject obj = null)
	{
		optional.Add("ease", LeanTweenType.easeOutCubic);
		isLoading = false;
		Instance = this;
		bool flag = obj == null;
		if (!flag)
		{
			NGUITools.SetActive(obj, true);
			campaignPopup = obj;
			this.thisTransform = campaignPopup.transform;
			leftScreen = thisTransform.Find("Left");
			rightScreen = thisTransform.Find("Right");
			this.draggableCamera = this.thisTransform.Find("Singleplayer").GetComponent<UIDraggableCamera>();
			dimBackground = thisTransform.Find ("Background").GetComponent<UISprite> ();
			dimBackgroundStretch = thisTransform.Find ("Background").GetComponent<UIStretch> ();
			dimBackgroundStretch.Reset ();
			backgroundDragCamera = dimBackground.gameObject.GetComponent<UIDragCamera>();
			// The background drag is detached while the popup opens. FinishOpenAnimation attaches
			// the map camera one second into StartOpen.
			backgroundDragCamera.draggableCamera = null;

			// Add collider 
			dimBackground.transform.GetComponent<BoxCollider> ().size = new Vector3 (dimBackground.width, dimBackground.height, 0);

			// UIButtonMessage calls a method by name on this object. Each functionName string must
			// match a method in this class exactly, or the button does nothing.
			btn = this.thisTransform.Find("Right/BtnClose/Btn").GetComponent<UIButtonMessage>();
			this.btn.target = base.gameObject;
			this.btn.functionName = "ClosePopup";
			this.thisTransform.Find("Singleplayer").GetComponent<UIViewport>().sourceCamera = UIManager.Instance.gameScreenCamera;
			LeftBg = this.thisTransform.Find("Left/Multiplayer/Background").GetComponent<UISprite>();
			SingleMap = this.thisTransform.Find("Right/MapPosition/SingleMap");
			bottomRight = SingleMap.Find("Map_Edge_Corner_BottomRight");
			btnSingle = thisTransform.Find("Right/BtnSingle");
			cameraForDrag = draggableCamera.GetComponent<Camera>();

			// The anchors are re-pointed only when LeftBg carries a UIAnchor. Each one gets the
			// game screen camera and is re-initialised, except the loot and star panels, which
			// anchor to the popup's own TopCamera.
			if (this.LeftBg.transform.GetComponent<UIAnchor>() != null)
			{
				this.tempAnchor = this.thisTransform.Find("Right/BtnClose").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.LeftBg.transform.GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("Left/Multiplayer/BtnWrapper").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("Left/Multiplayer/Leaderboard").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("Left/Multiplayer/MatchCost").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
					
				this.tempAnchor = this.thisTransform.Find("Left/Multiplayer/Trophy").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("Left/BtnMulti").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("ViewPort/BottomRight").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();
				this.tempAnchor = this.thisTransform.Find("ViewPort/Top").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = UIManager.Instance.gameScreenCamera;
				this.tempAnchor.Init();


				this.tempAnchor = this.thisTransform.Find("Right/CampaignLoot").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = this.thisTransform.Find("TopCamera").GetComponent<Camera>();
				this.tempAnchor.Init();

				this.tempAnchor = this.thisTransform.Find("Right/CampaignStar").GetComponent<UIAnchor>();
				this.tempAnchor.uiCamera = this.thisTransform.Find("TopCamera").GetComponent<Camera>();
				this.tempAnchor.Init();
			}
			this.btn = campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch").GetComponent<UIButtonMessage>();
			this.btn.target = base.gameObject;
			this.btn.functionName = "OpenAttackScreen";
			// The self-attack button is wired only when Global.isCheat is set; otherwise it is
			// hidden.
			bool isCheat = Global.isCheat;
			if (isCheat)
			{
				this.btn = campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack").GetComponent<UIButtonMessage>();
				this.btn.target = base.gameObject;
				this.btn.functionName = "OpenSelfAttack";
			}
			else
			{
				campaignPopup.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack").gameObject.SetActive(false);

			}
			this.matchCostLabel = campaignPopup.transform.Find ("Left/Multiplayer/MatchCost/Price")
				.GetComponent<UILabel> ();
			this.btn = campaignPopup.transform.Find ("Left/Multiplayer/Leaderboard/BtnLeaderboard")
				.GetComponent<UIButtonMessage> ();
			this.btn.target = base.gameObject;
			this.btn.functionName = "OpenLeaderboardInCampaign";
			campaignLoot = thisTransform.Find ("Right/CampaignLoot/Wrapper");
			lootableGoldLabel = campaignLoot.Find ("Gold/Label").GetComponent<UILabel> ();
			lootableWaterLabel = campaignLoot.Find ("Water/Label").GetComponent<UILabel> ();
			trophyLabel = this.thisTransform.Find("Left/Multiplayer/Trophy/NumTrophy").GetComponent<UILabel>();
			totalStarLabel = this.thisTransform.Find("Right/CampaignStar/Label").GetComponent<UILabel>();
				
			// UpdateSingleMapBg must run before LoadMap. LoadMap ends in SetDefaultSelectCampaign,
			// which moves the map camera against the bounds of the bottomRight corner, and those
			// bounds are only right after the map has been scaled and placed.
			UpdateSingleMapBg();
			LoadMap();
		}
	}

	/// <summary>
	/// Walks CampaignManager.listCampaigns, using nodeList[i] as the node for campaign i, so
	/// nodeList needs at least as many entries. For each campaign it sums stars, binds the select
	/// and fight buttons, and shows the locked or unlocked view. It also keeps the unlocked
	/// campaign with the highest type, skipping 11 and 20, as the default selection. For example,
	/// with types 1, 2 and 3 unlocked, type 3 is selected.
	/// </summary>
	private void LoadMap ()
	{
		int count = CampaignManager.listCampaigns.Count;
		int totalStarTmp = 0;
		CampaignData c;
		// Whether campaign 3 is unlocked is read once, before the loop, for the tutorial gating at
		// the end of each pass.
		bool isCampaignLevel2Unlock = CampaignManager.Get (3).isUnlock;

		for (int i = 0; i < count; ++i) {
			c = CampaignManager.listCampaigns[i];
			totalStarTmp = totalStarTmp + c.gainedStar;
			tempNode = nodeList [i];
			tempNode.dragCamera.draggableCamera = draggableCamera;
			tempNode.nameLabel.text = Localization.instance.Get ("Campaign_Title" + c.type);

			NGUITools.SetActive (tempNode.selectedView, false);

				btn = tempNode.btnMessage;
				btn.target = base.gameObject;
				btn.functionName = "ShowCampaignBtn";
				// ShowCampaignBtn reads the campaign type from slot 0 and the node's button object
				// from slot 1.
				btn.inputParams = new object[] {c.type, btn.gameObject };

			btn = tempNode.btnFight;
			btn.target = base.gameObject;
			btn.functionName = "LoadCampaign";
			btn.inputParams = new object[] {c.type};

			if (c.type == 11) {
				colonialNode = tempNode.transform;
				colonialCampaign = c;
			}

			if (c.type == 20) {
				blackArmyNode = tempNode.transform;
				blackArmyCampaign = c;
			}

			if (c.isUnlock) {
				NGUITools.SetActive (tempNode.lockedView, false);
				NGUITools.SetActive (tempNode.selectedView, false);
				NGUITools.SetActive (tempNode.unlockedView, true);

				// The first gainedStar icons are filled and the rest show empty slots. With 2
				// stars and 3 icons, icons 0 and 1 are filled and icon 2 is empty.
				for (int j = 0; j < tempNode.starIcons.Length; j++) {
					if (j < c.gainedStar) {
						tempNode.starIcons [j].spriteName = "BattleLog_CresentMini";
					} else {
						tempNode.starIcons [j].spriteName = "BattleLog_CresentSlot";
					}
				}

				if (c.type != 11 && c.type != 20) {
					if (highestUnlockedcampRef == null) {
						highestUnlockedcampRef = c;
						highestUnlockedcamp = tempNode.transform;
					} else {
						if (c.type > highestUnlockedcampRef.type) {
							highestUnlockedcampRef = c;
							highestUnlockedcamp = tempNode.transform;
						}
					}
				}

			} else {
				NGUITools.SetActive (tempNode.lockedView, true);
				NGUITools.SetActive (tempNode.unlockedView, false);
			}
			// The label is rewritten on every pass. After the loop it holds the total over all
			// campaigns against maxStar.
			totalStarLabel.text = Utils.GetCorrectString (totalStarTmp, maxStar);

			// While level 2 has not been played and campaign 3 is locked, only the node at list
			// index 1 stays clickable. EnableNodeCampaign turns the others back on.
			if (!ChapterManager.IsLevel02Played) {
				if (!isCampaignLevel2Unlock) {
					if (i != 1) {
						tempNode.boxCollider.enabled = false;
					}
				}
			}
		}

		SetDefaultSelectCampaign (highestUnlockedcampRef, highestUnlockedcamp);
	}

	/// <summary>
	/// Button entry point. Clicks are ignored while a campaign is loading or the popup is closing.
	/// isLoadingCampaign stays set until ChangeToFightScreen, a missing map or HandleErrorParse
	/// clears it.
	/// </summary>
	private void LoadCampaign(UIButtonMessage button)
	{
		bool flag = isLoadingCampaign || isClosing;
		if (!flag)
		{
			this.isLoadingCampaign = true;
			int campaignType = (int)button.inputParams[0];
			this.LoadCampaign(campaignType);
		}
	}

	/// <summary>
	/// Stores the type for the callback, fades the screen out and stops the repeating save, then
	/// saves. LoadCampaignCallback runs on success and HandleErrorParse on failure.
	/// isFirstLoadOpponent is cleared so that a failed save here does not refund match gold.
	/// </summary>
	public void LoadCampaign(int campaignType)
	{
		this.crtLoadingCampaign = campaignType;
		LoadingTransition.Instance.FadeOut(false);

		Manager.gameData.StopRepeatSave();
		isFirstLoadOpponent = false;
		Manager.gameData.SaveWithCallback(base.gameObject, "LoadCampaignCallback", "HandleErrorParse", true);
	}

	private void LoadCampaignCallback()
	{

		// Setting this flag makes ClosePopup and ClosePopupImmediately ignore close requests until
		// it is cleared again.
		Global.loadingOpponent = true;
		CampaignData c = CampaignManager.Get (crtLoadingCampaign);
		Boomlagoon.JSON.JSONObject map = CampaignReference.GetMap(crtLoadingCampaign);
		// When there is no map for this type, the flags are cleared and the fade is undone, which
		// leaves the popup usable again.
		if (map == null) {
			Global.loadingOpponent = false;
			isLoadingCampaign = false;
			LoadingTransition.Instance.FadeIn();
			return;
		}

		AudioManager.Instance.StopAllMusic ();
		Global.isMovingToFightScreen = true;
		AudioManager.Instance.StopAllMusic ();
		FightScreen.SetOpponent(map,
			null,
			Localization.instance.Get("Campaign_Title" + c.type),
			1,
			String.Empty,
			null,
			0,
			0,
			c.lootableGold,
			c.lootableWater,
			c.lootableDarkWater,
			true,
			c.lootableGold,
			c.lootableWater,
			c.lootableDarkWater,
			c.type);
		FightScreen.inTutorial = ChapterManager.IsRunning;
		// The coroutine waits for the fade-out before switching screens. The chapter flags below
		// are set in the same frame.
		StartCoroutine (ChangeToFightScreen ());

		// Chapter flags are set per campaign type. Types 1 and 2 mark those tutorial levels as
		// played. Type 11 marks a colonial fort attack and sets IsColonialFortLose ahead of the
		// result, and type 20 does the same for the revenge attack. Any other type clears both
		// attack flags.
		if (crtLoadingCampaign == 1) {
			ChapterManager.IsLevel01Played = true;
			ChapterManager.IsAttackColonialFort = false;
			ChapterManager.IsAttackRevenge = false;
		} else if (crtLoadingCampaign == 2) {
			ChapterManager.IsLevel02Played = true;
			ChapterManager.IsAttackColonialFort = false;
			ChapterManager.IsAttackRevenge = false;
		} else if (crtLoadingCampaign == 11) {
			ChapterManager.IsAttackColonialFort = true;
			ChapterManager.IsAttackRevenge = false;
			ChapterManager.IsColonialFortLose = true;
		} else if (crtLoadingCampaign == 20) {
			ChapterManager.IsDialogue06Completed = true;
			ChapterManager.IsAttackColonialFort = false;
			ChapterManager.IsAttackRevenge = true;
			ChapterManager.IsRevengeLose = true;
		} else {
			ChapterManager.IsAttackColonialFort = false;
			ChapterManager.IsAttackRevenge = false;
		}
	}
	
	/// <summary>
	/// Polls once per frame until LoadingTransition has finished fading out, then clears
	/// isLoadingCampaign and switches to screen 2.
	/// </summary>
	private IEnumerator ChangeToFightScreen()
	{
		while (LoadingTransition.Instance.IsAnimatingFadeout) {
			yield return null;
		}
		isLoadingCampaign = false;
		Director.Instance.SetScreen(2, new object[0]);
	}

	/// <summary>
	/// Ignored while Global.loadingOpponent is set. It sets isClosing, which blocks the button
	/// actions, then slides the left panel left by its own width, slides the right panel to its
	/// off-screen x, and fades the dim layer to 0. HideDimCallback finishes the close when the fade
	/// completes.
	/// </summary>
	public void ClosePopup()
	{
		if (Global.loadingOpponent) {
			return;
		}

		UIManager.Instance.EnableUI(false);
		ChapterManager.Instance.SendMessage ("OnClosePopup", base.gameObject, SendMessageOptions.DontRequireReceiver);
		if (Director.Instance.IsGameScreen ()) {
			GameObject hud = Director.Instance.currentScreen.transform.Find ("GameScreenUI/HUDFlyingTextCamera").gameObject;
			if (hud != null) {
				hud.SetActive (true);
			}
		}
		
		isClosing = true;
		isLoadingCampaign = false;
		HUDUser.Instance.DisplayFinalGold ();
		draggableCamera.HidePopup ();
		backgroundDragCamera.draggableCamera = null;
		UIPopup.Instance.CloseAll();

		//Transform for Top Bar
		LeanTween.moveLocal(leftScreen.gameObject,new Vector3(-LeftBg.localSize.x,0,0),screenFlyTime,optional);
		// The target x matches the one Open starts from: the virtual screen width at height 768,
		// minus the left panel's width.
		LeanTween.moveLocal(rightScreen.gameObject,new Vector3(768*Screen.width/Screen.height-LeftBg.localSize.x,0,0),screenFlyTime,optional);

		//Transform for BG
		Hashtable dimOptional = new Hashtable ();
		dimOptional.Add ("onComplete", "HideDimCallback");
		dimOptional.Add ("onCompleteTarget", base.gameObject);
		LeanTween.value (dimBackground.gameObject, DoUpdateDimAlpha, dimBackground.alpha, 0, screenFlyTime, dimOptional);
	}

	/// <summary>
	/// Last step of either close path. It clears isClosing, hides the popup, drops the open flag
	/// and unloads the campaign atlas.
	/// </summary>
	public void HideDimCallback()
	{
		isClosing = false;
		UIManager.Instance.HidePopup ();
		UIManager.Instance.isUICampOpen = false;
		AtlasManager.Instance.UnloadUICampaign ();
	}

	/// <summary>
	/// Does the same teardown as ClosePopup without the tweens, calling HideDimCallback directly.
	/// The panels keep their positions, but Open resets them before animating.
	/// </summary>
	public void ClosePopupImmediately()
	{
		if (Global.loadingOpponent) {
			return;
		}
		
		
		UIManager.Instance.EnableUI(false);
		ChapterManager.Instance.SendMessage ("OnClosePopup", base.gameObject, SendMessageOptions.DontRequireReceiver);
		if (Director.Instance.IsGameScreen ()) {
			GameObject hud = Director.Instance.currentScreen.transform.Find ("GameScreenUI/HUDFlyingTextCamera").gameObject;
			if (hud != null) {
				hud.SetActive (true);
			}
		}
		
		isClosing = true;
		isLoadingCampaign = false;
		HUDUser.Instance.DisplayFinalGold ();
		draggableCamera.HidePopup ();
		backgroundDragCamera.draggableCamera = null;
		UIPopup.Instance.CloseAll();

		HideDimCallback();
	}

	/// <summary>
	/// Does nothing when the clicked campaign is already selected. Otherwise it resets the old node
	/// to the base scale 0.08386169 and the gold name colour, and enlarges the new node on x and y
	/// to 0.08486169 with a white name. The loot panel drops to y -90 over 0.2 s, and
	/// UpdateLootableValue writes the new numbers and slides it back.
	/// </summary>
	private void ShowCampaignBtn(UIButtonMessage button)
	{
		CampaignData c = CampaignManager.Get((int)button.inputParams [0]);

		if (crtSelectCampRef == null || (crtSelectCampRef != null && crtSelectCampRef.type != c.type)) {
			if (crtSelectCampaign != null) {
				NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, false);
				crtSelectCampaign.localScale = new Vector3(0.08386169f, 0.08386169f, 0.08386169f);
				crtSelectCampaign.Find("Name").GetComponent<UILabel>().color = textSelectingColor;
			}

			crtSelectCampaign = ((GameObject)button.inputParams [1]).transform;
			crtSelectCampaign.localScale = new Vector3(0.08486169f, 0.08486169f, 0.08386169f);
			crtSelectCampaign.Find("Name").GetComponent<UILabel>().color = Color.white;
			crtSelectCampRef = c; 
			NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, true);

			GameObject tempLoot = campaignLoot.gameObject;
			Vector3 endPos = new Vector3 (0, -90, 0);
			float dur = 0.2f;
			Hashtable lootOptional = new Hashtable ();
			lootOptional.Add ("onComplete", "UpdateLootableValue");
			lootOptional.Add ("onCompleteTarget", base.gameObject);
			// Gold is passed as the boxed int and water as a string. UpdateLootableValue runs both
			// through ToString and int.Parse, so either form works.
			lootOptional.Add ("onCompleteParam", new Hashtable(){
				{"lootableGold", c.lootableGold},
				{"lootableWater",c.lootableWater.ToString()
			}});
			LeanTween.moveLocal(tempLoot, endPos, dur, lootOptional);
		}
	}

	/// <summary>
	/// Formats with "N0", using group separators of the current culture and no decimals. For
	/// example, 12500 shows as "12,500" under an English culture.
	/// </summary>
	private void UpdateLootableValue(Hashtable data) {
		lootableGoldLabel.text = int.Parse(data["lootableGold"].ToString()).ToString("N0");
		lootableWaterLabel.text = int.Parse(data["lootableWater"].ToString()).ToString("N0");
		LeanTween.moveLocal (campaignLoot.gameObject, new Vector3 (0, 0, 0), 0.2f);
	}

	/// <summary>
	/// Moves the highlight to the given node the same way ShowCampaignBtn does, but sets the loot
	/// labels without the slide. campRef and crtSelectCamp must both be non-null, since they are
	/// dereferenced without a check.
	/// </summary>
	private void SetDefaultSelectCampaign(CampaignData campRef, Transform crtSelectCamp) {
		if (crtSelectCampaign != null && crtSelectCampaign != crtSelectCamp) {
			NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, false);
			crtSelectCampaign.localScale = new Vector3(0.08386169f, 0.08386169f, 0.08386169f);
			crtSelectCampaign.Find("Name").GetComponent<UILabel>().color = textSelectingColor;
		}
			
		crtSelectCampaign = crtSelectCamp;
		crtSelectCampRef = campRef; 
		crtSelectCampaign.localScale = new Vector3(0.08486169f, 0.08486169f, 0.08386169f);
		crtSelectCampaign.Find("Name").GetComponent<UILabel>().color = Color.white;
		NGUITools.SetActive(crtSelectCampaign.Find("Unlocked/Selected").gameObject, true);
			
		lootableGoldLabel.text = campRef.lootableGold.ToString("N0");
		lootableWaterLabel.text = campRef.lootableWater.ToString("N0");

		// The map camera moves only for types above 7, or above 3 on non-tablets.
		if (campRef.type > 7 || (!Utils.IsTablet() && campRef.type > 3)) {
			// Centres the camera vertically on the node, then checks the camera's bottom edge
			// against the top of the map's bottom-right corner. If the edge sits lower, the camera
			// moves up by the difference. For example, an edge at -5 and a corner top at -3 move
			// the camera up by 2.
			draggableCamera.transform.position = new Vector3(draggableCamera.transform.position.x, crtSelectCamp.position.y, draggableCamera.transform.position.z);
			
			// Camera.rect is in viewport fractions, so it is scaled by the screen size to pixels
			// before ScreenToWorldPoint.
			Vector3 packBoundLeftBottom = new Vector3(cameraForDrag.rect.xMin * Screen.width, cameraForDrag.rect.yMin * Screen.height, 0);
			packBoundLeftBottom = cameraForDrag.ScreenToWorldPoint(packBoundLeftBottom);
			
			if (packBoundLeftBottom.y < bottomRight.GetComponent<Renderer>().bounds.max.y) {
				draggableCamera.transform.position = new Vector3(draggableCamera.transform.position.x, draggableCamera.transform.position.y + (bottomRight.GetComponent<Renderer>().bounds.max.y - packBoundLeftBottom.y), draggableCamera.transform.position.z);
			}
		}
	}

	/// <summary>
	/// Waits 0.1 s, then clears other popups and refreshes the match cost and trophy labels. At
	/// town hall 3 or above the colonial node (type 11) is unlocked, and at 4 or above the black
	/// army node (type 20) is unlocked once the colonial fort has been won. While such a node has
	/// no star, it is enabled, shown, glowing and made the default selection, which overrides
	/// LoadMap's choice. Because type 20 is checked second, it wins when both qualify. Background
	/// dragging is enabled one second later.
	/// </summary>
	IEnumerator StartOpen()
	{
		yield return new WaitForSeconds (0.1f);
		UIPopup.Instance.CloseAllNoAnimation();
		UIPopup.Instance.HideDim();

		NGUITools.SetActive(this.campaignPopup, true);
		Global.openingPopup = true;
		matchCostLabel.text = matchCost.ToString();
		this.trophyLabel.text = HUDUser.Instance.GetTrophies().ToString();

		if (this.colonialNode != null && HUDUser.Instance.GetTownHallLevel() >= 3) {
			if (!colonialCampaign.isUnlock) {
				CampaignManager.UnlockMap (11);
			}

			if (colonialCampaign.gainedStar < 1) {
				colonialNode.GetComponent<BoxCollider> ().enabled = true;
				NGUITools.SetActive (colonialNode.Find ("Locked").gameObject, false);
				NGUITools.SetActive (colonialNode.Find ("Unlocked").gameObject, true);
				GlowMapNode (colonialNode);
				highestUnlockedcampRef = colonialCampaign;
				highestUnlockedcamp = colonialNode;
			} else {
				StopGlowMapNode (colonialNode);
			} 
		}

		if (this.blackArmyNode != null && HUDUser.Instance.GetTownHallLevel() >= 4 && ChapterManager.IsColonialFortWin) {
			if (!blackArmyCampaign.isUnlock) {
				CampaignManager.UnlockMap (20);
			}

			if (blackArmyCampaign.gainedStar < 1) {
				blackArmyNode.GetComponent<BoxCollider> ().enabled = true;
				NGUITools.SetActive (blackArmyNode.Find ("Locked").gameObject, false);
				NGUITools.SetActive (blackArmyNode.Find ("Unlocked").gameObject, true);

				highestUnlockedcampRef = blackArmyCampaign;
				highestUnlockedcamp = blackArmyNode;
				GlowMapNode (blackArmyNode);
			} else {
				StopGlowMapNode (blackArmyNode);
			} 
		}

		SetDefaultSelectCampaign (highestUnlockedcampRef, highestUnlockedcamp);
		yield return new WaitForSeconds (1f);

		this.FinishOpenAnimation();
	}

	/// <summary>
	/// Hides the tooltips, raises the open flags, places both panels off screen and tweens them to
	/// the origin over screenFlyTime. It fades the dim layer to 1, and ShowDimCallback then
	/// disables the rest of the UI. Node selection continues in the StartOpen coroutine.
	/// </summary>
	public void Open()
	{
		if (UIClanChat.Instance != null) {
			UIClanChat.Instance.HideTipbox();
		}

		if (ObjectManager.Instance.currentObject != null) {
			UIObjectInfo.Instance.HideImmediately(ObjectManager.Instance.currentObject);
		}

		NGUITools.SetActive(this.gameObject, true);
		UIManager.Instance.isShopOpening = true;
		UIManager.Instance.isUICampOpen = true;
		Global.openingPopup = true;

		//Transform for Top Bar
		leftScreen.localPosition = new Vector3(-LeftBg.localSize.x,0,0);
		rightScreen.localPosition = new Vector3(768*Screen.width/Screen.height-LeftBg.localSize.x,0,0);
		LeanTween.moveLocal(leftScreen.gameObject,Vector3.zero,screenFlyTime,optional);
		Hashtable openOptional =  new Hashtable();
		openOptional.Add("ease", LeanTweenType.easeOutCubic);
		LeanTween.moveLocal(rightScreen.gameObject,Vector3.zero,screenFlyTime,openOptional);



		//Transform for BG
		openOptional = new Hashtable ();
		openOptional.Add ("onComplete", "ShowDimCallback");
		openOptional.Add ("onCompleteTarget", base.gameObject);
		LeanTween.value (dimBackground.gameObject, DoUpdateDimAlpha, dimBackground.alpha, 1, screenFlyTime, openOptional);

		StartCoroutine (StartOpen ());
	}
	
	private void FinishOpenAnimation()
	{
		backgroundDragCamera.draggableCamera = draggableCamera;
	}
	
	/// <summary>
	/// Maps type 11 to the colonial node and type 20 to the black army node, then shows its
	/// unlocked view with no selection highlight.
	/// </summary>
	private void UnlockCampaignNodeUI(int type)
	{
		if (type == 11) {
			tempCampaignNode = colonialNode;
		}
		if (type == 20) {
			tempCampaignNode  = blackArmyNode;
		}

		NGUITools.SetActive(tempCampaignNode.Find ("Locked").gameObject, false);
		NGUITools.SetActive(tempCampaignNode.Find ("Unlocked/Selected").gameObject, false);
		NGUITools.SetActive (tempCampaignNode.Find ("Unlocked").gameObject, true);
	}

	private void ShowDimCallback()
	{
		UIManager.Instance.DisableUI();
	}

	/// <summary>
	/// Swaps the node's point sprite to the glow image and enables the colour and scale tweens on
	/// the point and the name.
	/// </summary>
	public void GlowMapNode(Transform mapNode)
	{
		UISprite spr = mapNode.Find ("Unlocked/Point").GetComponent<UISprite>();
		spr.spriteName = "Campaign_SinglePlayer_BattleGlow";
		spr.gameObject.GetComponent<TweenColor> ().enabled = true;
		spr.gameObject.GetComponent<TweenScale> ().enabled = true;
		mapNode.Find ("Name").GetComponent<TweenColor> ().enabled = true;
	}

	/// <summary>
	/// Besides disabling the tweens, it resets the point to white and the name to
	/// textSelectingColor. Disabled tweens leave whatever colour they last set.
	/// </summary>
	public void StopGlowMapNode(Transform mapNode)
	{
		UISprite spr = mapNode.Find ("Unlocked/Point").GetComponent<UISprite>();
		spr.spriteName = "Campaign_SinglePlayer_BattleActive";
		spr.color = Color.white;
		spr.gameObject.GetComponent<TweenColor> ().enabled = false;
		spr.gameObject.GetComponent<TweenScale> ().enabled = false;
		mapNode.Find ("Name").GetComponent<TweenColor> ().enabled = false;
		mapNode.Find ("Name").GetComponent<UILabel> ().color = textSelectingColor;
	}

	/// <summary>
	/// LeanTween.value calls this every frame with the tweened value, between the current alpha and
	/// 0 or 1.
	/// </summary>
	private void DoUpdateDimAlpha(float updateVal) {
		dimBackground.alpha = updateVal;
	}

	/// <summary>
	/// Fits the single-player map to the area right of LeftBg. 768*Screen.width/Screen.height uses
	/// integer division, so 1920x1080 gives 1365. With LeftBg 500 wide, singleMapSize is 865 and
	/// the scale is 865*10.8/526, about 17.76.
	/// </summary>
	private void UpdateSingleMapBg()
	{
		float singleMapSize = 768*Screen.width/Screen.height-LeftBg.localSize.x; 

		float tempScale = singleMapSize*10.8f/526; 
		SingleMap.localScale = new Vector3(tempScale,tempScale,SingleMap.localScale.z);
		// Starts from the top-right corner of LeftBg's world bounds and shifts left by the
		// horizontal gap between the game and map cameras. It then moves the map so that its
		// top-left corner renderer lines up with that point, setting z to 0.
		SingleMap.position = NGUIMath.CalculateAbsoluteWidgetBounds(LeftBg.transform).max;
		SingleMap.position = new Vector3(SingleMap.position.x - Mathf.Abs (UIManager.Instance.gameScreenCamera.transform.position.x - draggableCamera.transform.position.x), SingleMap.position.y, SingleMap.position.z);

		Renderer tempPos = SingleMap.Find("Map_Edge_Corner_TopLeft").GetComponent<Renderer>();
		SingleMap.position = new Vector3(SingleMap.position.x + Mathf.Abs(SingleMap.position.x - tempPos.bounds.min.x), SingleMap.position.y - Mathf.Abs(SingleMap.position.y - tempPos.bounds.max.y), 0);

		// Centres the single-player button in the pixel area right of LeftBg, relative to the
		// screen centre. With a 1920 width and LeftBg 500, that is 500 + 710 - 960 = 250.
		btnSingle.localPosition = new Vector3 (LeftBg.localSize.x + (Screen.width - LeftBg.localSize.x)/2 - (Screen.width/2), btnSingle.localPosition.y, 0);
	}
	
	/// <summary>
	/// Returns true if no match request has been sent yet (time 0) or if at least
	/// SEND_ATTACK_REQUEST_INTERVAL real seconds have passed since the last one. Only
	/// OpenAttackScreen uses it.
	/// </summary>
	private bool CanSendRevengeRequest()
	{
		return lastSendAttackTime == 0 || Time.realtimeSinceStartup - lastSendAttackTime >= GameConstants.SEND_ATTACK_REQUEST_INTERVAL;
	}

	// button actions
	public void OpenAttackScreen()
	{
		// Does nothing while loading, closing or throttled. With an active shield it asks for
		// confirmation first, passing false, where OpenSelfAttack passes true. If the player
		// cannot afford the match, it offers to buy the missing gold with gems: a cost of 250 with
		// 100 gold held needs 150. Otherwise it records the send time and starts the search.
		bool flag = isLoading || this.isClosing;
		if (!flag)
		{
			if (!CanSendRevengeRequest()) {
				return;
			}
			if (HUDUser.Instance.GetShieldActiveTime().HasValue)
			{
				UIPopup.Instance.CloseAllNoAnimation();
				UIPopup.Instance.SetContent(UIPopup.PopupType.ENTER_FIGHT_SCREEN, null, new object[] {false});
			}
			else
			{
				bool canPurchase = HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, matchCost);
				if (!canPurchase)
				{
					int remainingResource = UICampaign.matchCost - HUDUser.Instance.GetGold();
					gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, remainingResource);
					UIPopup.Instance.CloseAllNoAnimation ();
					UIPopup.Instance.SetContent (UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[]{
					UIPopupPurchaseResource.Type.FIND_A_MATCH, null, HUDUser.UseResource.GOLD, gemPrice, remainingResource
					});
				}
				else
				{
					this.isLoading = true;
					lastSendAttackTime = Time.realtimeSinceStartup;
					this.DoOpenAttackScreen(false, false, false, 0);
				}
			}
		}
	}

	/// <summary>
	/// Also the entry point after the shield and purchase popups. Every call deducts matchCost in
	/// gold, self-attacks included. The gem flag and price are kept for a next-opponent request,
	/// and the first argument selects self-attack in GetOpponentData after a 0.4 s delay.
	/// </summary>
	public void DoOpenAttackScreen(bool sendRequest, bool isNext = false, bool aUsingGem = false, int gemPriceToPurchase = 0)
	{
		isLoading = true;
		isNextOpponent = isNext;
		HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, matchCost);
		this.usingGem = aUsingGem;
		this.gemPrice = gemPriceToPurchase;
		LoadingTransition.Instance.FadeOut(false, true);
		StartCoroutine (SendRequest (sendRequest));
	}

	/// <summary>
	/// Blocked while a search is loading or the popup is closing.
	/// </summary>
	void OpenLeaderboardInCampaign() 
	{
		if (isLoading || this.isClosing) {
			return;
		}
		UIPopup.Instance.SetContent(UIPopup.PopupType.LEADERBOARD, null, null);
	}

	/// <summary>
	/// Cheat-only path. It skips the throttle and the gold check, but DoOpenAttackScreen still
	/// deducts matchCost.
	/// </summary>
	private void OpenSelfAttack()
	{
		bool flag = isLoading || this.isClosing;
		if (!flag)
		{
			if (HUDUser.Instance.GetShieldActiveTime().HasValue)
			{
				UIPopup.Instance.CloseAllNoAnimation();
				UIPopup.Instance.SetContent(UIPopup.PopupType.ENTER_FIGHT_SCREEN, null, new object[] {true});
			}
			else
			{	
				this.isLoading = true;
				this.DoOpenAttackScreen(true, false);
			}
		}
	}

	private IEnumerator SendRequest(bool isSelfAttack)
	{
		yield return new WaitForSeconds(0.4f);
		this.GetOpponentData(isSelfAttack);
	}

	/// <summary>
	/// Has three branches. A self-attack saves first, then loads the player's own base. A
	/// next-opponent search goes straight to the server with the gem flag and price, either
	/// gemPrice or matchCost, without a save. A first search saves, then requests an opponent, and
	/// marks isFirstLoadOpponent so that a failure refunds the gold. Global.shouldCheckHack stays
	/// false until a callback or error turns it back on.
	/// </summary>
	private void GetOpponentData(bool isSelfAttack)
	{
		this.isSelfAttack = isSelfAttack;
		if (isSelfAttack)
		{
			isFirstLoadOpponent = false;
			Global.loadingOpponent = true;
			Manager.gameData.SaveWithCallback(base.gameObject, "SendRequestSelfAttack", "HandleErrorParse");
		}
		else
		{
			Global.shouldCheckHack = false;
			if (isNextOpponent) {
				isFirstLoadOpponent = false;
				SFSConnector.Self.LoadOpponentData(FightScreen.GetLoadedOpponents(), usingGem, usingGem ? gemPrice : matchCost, base.gameObject, "GetOpponentDataCallback", "HandleErrorParse");
			} else {
				isFirstLoadOpponent = true;
				Global.loadingOpponent = true;
				Manager.gameData.SaveWithCallback(base.gameObject, "SendRequestAttack", "HandleErrorParse");
			}
		}
	}

	private void SendRequestAttack()
	{
		SFSConnector.Self.LoadOpponentData(FightScreen.GetLoadedOpponents(), false, 0, base.gameObject, "GetOpponentDataCallback", "HandleErrorParse");
	}

	public void SendRequestSelfAttack()
	{
		SFSConnector.Self.LoadUserData(AccountManager.userId, false, string.Empty, base.gameObject, "GetOpponentDataCallback", "HandleErrorParse", false);
	}

	/// <summary>
	/// A null response is treated as error 1, which shows the generic error popup. For a
	/// self-attack the player's own HUD values fill the opponent slots, with an empty four-entry
	/// trophy array. For a normal search, hInfo entries 2, 3 and 4 go in the same slots where the
	/// self-attack call passes gold, water and dark water.
	/// </summary>
	public void GetOpponentDataCallback(JSONObject response)
	{
		if (response != null)
		{
			Global.isMovingToFightScreen = true;
			Manager.gameData.StopRepeatSave();
			AudioManager.Instance.StopAllMusic();
			if (isSelfAttack)
			{
				FightScreen.SetOpponent(response.GetObject("Objects"), AccountManager.userId, AccountManager.username, 
					HUDUser.Instance.GetLevel(), AccountManager.clanId, AccountManager.clanName, AccountManager.clanSymbol, 
					HUDUser.Instance.GetTrophies(), 
					HUDUser.Instance.GetGold(), 
					HUDUser.Instance.GetWater(), 
					HUDUser.Instance.GetDarkWater(), false, 0, 0, 0, 
					1,
					response.GetObject("clanUnits"),
					new int[4],
                    response.GetString("battleId"),
					false);
			}
			else
			{
				Debug.Log ("Find Opponent " + response.GetString ("opponentId"));
				ClanCastle.LoadWarBonus (response.GetObject ("warBonus"));
				JSONArray oppInfo = response.GetObject ("HUD").GetArray ("hInfo");
				FightScreen.SetOpponent(response.GetObject("Objects"), 
					response.GetString("opponentId"), 
					response.GetString("opponentName"), 
					response.GetInt("opponentLevel"),
					response.GetString("opponentClanId"),
					response.GetString("opponentClanName"),
					response.GetInt("opponentClanSymbol"),
					response.GetInt("opponentTrophies"),
                    int.Parse(oppInfo[2].ToString()),
                    int.Parse(oppInfo[3].ToString()),
                    int.Parse(oppInfo[4].ToString()),
					false, 0, 0, 0, 
					1,
					response.GetObject("clanUnits"),
					response.GetIntArray("battleTrophies"),
                    response.GetString("battleId"),
					false);
			}

			if (Director.Instance.IsGameScreen ()) {
				UIShopShield.DisableShield ();
			}
			Global.openingPopup = false;
			StartCoroutine(GotoFightScreen());
		}
		else
		{
			Global.shouldCheckHack = true;
			LoadingTransition.Instance.FadeIn();
			HandleErrorParse(1);
		}
	}

	/// <summary>
	/// Waits until LoadingTransition has finished fading out before switching to screen 2.
	/// isLoading is not cleared here.
	/// </summary>
	private IEnumerator GotoFightScreen()
	{
		while (LoadingTransition.Instance.IsAnimatingFadeout)
		{
			yield return null;
		}
		
		Director.Instance.SetScreen(2, new object[0]);
	}
	
	/// <summary>
	/// The shared failure handler for saves and server requests. It clears every loading flag and
	/// fades back in. In the fight screen it hides the next button; otherwise it refunds matchCost
	/// only when the failed request was a first search. Code 105 shows the "attack not available"
	/// popup, 109 shows two red flying texts, and any other code shows the generic error.
	/// </summary>
	private void HandleErrorParse(int error)
	{
		Utils.Log ("HandleErrorParse " + error);
		isLoading = false;
		isLoadingCampaign = false;
		Global.loadingOpponent = false;
		Global.shouldCheckHack = true;
		LoadingTransition.Instance.FadeIn();
		if (Director.Instance.IsFightScreen())
		{
			FightUIManager.Instance.HideNextButton(true);
		}
		else if (isFirstLoadOpponent)
		{
			HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, matchCost, false);
		}
		UIPopup.Instance.CloseAllNoAnimation();
		switch (error) {
		case 105:
			UIManager.Instance.OpenPopupError(Localization.instance.Get("Error_ATTACK_NOT_AVAILABLE"));
			break;
		case 109:
			HUDRoot.Instance.AddFlyText(UIManager.Instance.gameScreenCamera.ViewportToWorldPoint(new Vector3(0, 0.8f, 140f)), StringProcessor.GetProcessString("Error_ONLINE_CONSTANTLY"), Color.red, 1f, 3f, false, 0f, 1f, 0.55f, 0f, true);
			HUDRoot.Instance.AddFlyText(UIManager.Instance.gameScreenCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.8f, 0f)), StringProcessor.GetProcessString("Error_BLOCK_ATTACK_BEFORE_KICK"), Color.red, 1f, 3f, false, 0f, 1f, 0.55f, 0f, true);
			break;
		default:
			UIManager.Instance.OpenPopupError(Localization.instance.Get("Error_LabelContent"));
			break;
		}
	}
	
	/// <summary>
	/// Returns the popup to the pool, and only if Init assigned it.
	/// </summary>
	public void Destroy()
	{
		if (campaignPopup != null)
		{
			MyPoolManager.Despawn(campaignPopup.transform, 0);
		}
	}

	/// <summary>
	/// Re-enables the colliders on every node, including those disabled by the tutorial gating in
	/// LoadMap.
	/// </summary>
	public void EnableNodeCampaign() {
		int count = nodeList.Count;
		for (int i = 0; i < count; i++) {
			nodeList[i].GetComponent<BoxCollider>().enabled = true;
		}
	}
	
	/// <summary>
	/// True while either a match search or a campaign load is in progress.
	/// </summary>
	public bool IsLoading() 
	{
		return isLoading || isLoadingCampaign;
	}
	
	public GameObject campaignPopup;
	private Transform thisTransform;
	private UIDraggableCamera draggableCamera;
	private Transform topLeftDragCamera;
	private UISprite LeftBg;
	private Transform RightBg;
	private Transform SingleMap;
	private UILabel trophyLabel;
	private Transform tempCampaignNode;
	private CampaignNode tempNode;
	
	private bool isSelfAttack;
	private Transform tempCampaignNodeHolder;
	private Transform tempOldNode;
	private UISprite tempSprite;
	private Transform campaignLoot;
	private UILabel lootableGoldLabel;
	private UILabel lootableWaterLabel;
	private UILabel totalStarLabel;
	private UILabel matchCostLabel;
	private UIButtonMessage btn;
	/// <summary>
	/// The denominator of the total star label.
	/// </summary>
	private int maxStar = 150;

	private CampaignData highestUnlockedcampRef;
	private Transform highestUnlockedcamp;

	public bool shouldDestroy = false;
	/// <summary>
	/// Duration in seconds of the panel slides and the dim fade, for both open and close.
	/// </summary>
	private float screenFlyTime = 0.5f;
		
	private UIAnchor tempAnchor;
	private Transform leftScreen;
	private Transform rightScreen;

	private UISprite dimBackground;
	private UIStretch dimBackgroundStretch;

	private bool isNextOpponent;
	private Transform btnSingle;
	/// <summary>
	/// The ease options built in Init, shared by the left panel slide in Open and both slides in
	/// ClosePopup.
	/// </summary>
	private Hashtable optional = new Hashtable();
	private bool isLoading;
	public Transform colonialNode;
	public Transform blackArmyNode;
	public CampaignData colonialCampaign;
	public CampaignData blackArmyCampaign;
	/// <summary>
	/// Holds the nodes in the same order as CampaignManager.listCampaigns, paired by index in
	/// LoadMap.
	/// </summary>
	public List<CampaignNode> nodeList;

	public UIDragCamera backgroundDragCamera;

	/// <summary>
	/// The name colour for nodes that are not selected, also restored by StopGlowMapNode.
	/// </summary>
	private Color textSelectingColor = new Color(0.9607843f, 0.8627451f, 0.5019608f, 1);

	private bool usingGem;
	private int gemPrice;
	private Transform crtSelectCampaign;
	private CampaignData crtSelectCampRef;

	private Camera cameraForDrag;
	private Transform bottomRight;
	private bool isLoadingCampaign;
	private int crtLoadingCampaign;
	/// <summary>
	/// Set only for a first opponent search, and tells HandleErrorParse to refund the match gold.
	/// </summary>
	private bool isFirstLoadOpponent;

	private bool isClosing;
	/// <summary>
	/// Real time of the last match request. Zero means none has been sent yet, which
	/// CanSendRevengeRequest always allows.
	/// </summary>
	private float lastSendAttackTime = 0;
	
}
