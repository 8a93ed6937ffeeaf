/*
 * Applies chapter and tutorial scripting to the on-screen UI. EnableGUI reads the "level" entry of
 * CurrentActionParams and shows, hides or re-layers parts of the game-screen or fight-screen UI to
 * match. PlayComic resets all comic paging state, starts loading the first page and hides the main
 * UI. CloseComic fades every comic element out over one second and then schedules
 * OnFadeOutComplete. The smaller helpers map color names, toggle the background, cache the shop
 * button and clear the highlight arrow.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using GameAnalyticsSDK;

public sealed partial class ChapterManager : MonoBehaviour
{
	private void EnableGUI ()
	{
		// Locking on this instance makes overlapping EnableGUI calls run one after another, so two
		// level changes never interleave their show/hide steps.
		lock (this) {
			// Without a "level" entry nothing runs, and that includes FinishedAction, so the
			// action is not completed here.
			if (CurrentActionParams.ContainsKey ("level")) {
				GameObject MainUIPrefab = null;
				Transform battleUI = null;
				GameObject topRightRoot = null;
				// The first step returns the active screen's main UI to layer 8, so every case
				// below starts from the same layer. On the fight screen, battleUI and topRightRoot
				// are moved together, and only when battleUI is not already on layer 8.
				if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
					MainUIPrefab = GameObject.Find ("GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
					if (MainUIPrefab != null && MainUIPrefab.layer != 8) {
						MainUIPrefab.layer = 8;
						
					}
					
				} else if (Director.Instance != null && Director.Instance.IsFightScreen ()) {
					battleUI = Director.Instance.currentScreen.transform.Find ("FightScreenUI/FightScreenUI/Camera/Anchor/Panel/MainUI");
					
					topRightRoot = (Director.Instance.currentScreen as FightScreen).topRightRoot.gameObject;
					if (battleUI != null && battleUI.gameObject.layer != 8) {
						NGUITools.SetLayer (battleUI.gameObject, 8);
						NGUITools.SetLayer (topRightRoot, 8);
					}
				}
				
				// root is set only on the game screen; on the fight screen MainUIPrefab stays
				// null, so root is null too.
				Transform root = MainUIPrefab != null ? MainUIPrefab.transform : null;
				string level = (string)CurrentActionParams ["level"];
				switch (level) {
				// The tutorial start hides the main UI groups and moves the chat panel to layer
				// 20. On the fight screen it moves the battle UI and top-right root to layer 20
				// instead. Either way the tutorial hand flag is cleared.
				case "init-tutorial":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							if (UIManager.Instance != null) {
								UIManager.Instance.EnableUINoTween (false);
							}
							
							GameObject panelChat = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
							if (panelChat != null) {
								panelChat.layer = 20;
							}

							
							if (root != null) {
								UISetActive (root.Find ("BottomLeft").gameObject, false);
								UISetActive (root.Find ("BottomRight").gameObject, false);
								UISetActive (root.Find ("TopCenter").gameObject, false);
								UISetActive (root.Find ("TopLeft").gameObject, false);
								UISetActive (root.Find ("TopRight/Table/04_Gem/BtnAddGem").gameObject, false);
							}
						} else if (Director.Instance != null && Director.Instance.IsFightScreen () && battleUI != null) {
							NGUITools.SetLayer (battleUI.gameObject, 20);
							NGUITools.SetLayer (topRightRoot, 20);
						}
						
						IsShowTutorialHand = false;
						break;
					}
				// The parent group is shown first and then two of its children are hidden.
				// Children not named here keep whatever active state they already had.
				case "enable-shop":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							UISetActive (root.Find ("BottomRight").gameObject, true);
							UISetActive (root.Find ("BottomRight/BtnSetting").gameObject, false);
							UISetActive (root.Find ("BottomRight/BtnEditVillage").gameObject, false);
						}
						break;
					}
				case "enable-attack":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							UISetActive (root.Find ("BottomLeft").gameObject, true);
							UISetActive (root.Find ("BottomLeft/BtnCup").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnMail").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnClanWar").gameObject, false);
						}
						break;
					}
				// Hides the bottom-left group and also each of its buttons, including the attack
				// button, so a later enable-attack shows the group with attack still hidden.
				case "disable-attack":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							UISetActive (root.Find ("BottomLeft").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnAttack").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnCup").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnMail").gameObject, false);
							UISetActive (root.Find ("BottomLeft/BtnClanWar").gameObject, false);
						}
						
						break;
					}
				
				// Shows the top-center and top-left groups but hides their add-builder, add-shield
				// and info buttons, and hides both bottom groups.
				case "enable-achievement":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							GameObject panel = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
							if (panel != null) {
								if (panel.layer != 8) {
									panel.layer = 8;
								}
								UISetActive (panel.transform.Find ("BottomLeft").gameObject, false);
								UISetActive (panel.transform.Find ("BottomRight").gameObject, false);
								UISetActive (panel.transform.Find ("TopCenter").gameObject, true);
								UISetActive (panel.transform.Find ("TopCenter/Builder/BtnAddBuilder").gameObject, false);
								UISetActive (panel.transform.Find ("TopCenter/Shield/BtnAddShield").gameObject, false);
								UISetActive (panel.transform.Find ("TopLeft").gameObject, true);						
								UISetActive (panel.transform.Find ("TopLeft/Level/BtnInfo").gameObject, false);
							}
						}
						break;
					}
					
				// Undoes every earlier restriction. It shows all groups and buttons, puts the chat
				// panel back on layer 8, clears the button, tile and shop filters, and removes the
				// hint arrows from gold mines, gold storages, elixir storages and builder huts.
				case "enable-normal":
					{
						if (Director.Instance != null && Director.Instance.IsGameScreen ()) {
							GameObject panel = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
							if (panel != null) {
								if (panel.layer != 8) {
									panel.layer = 8;
								}
								UISetActive (panel.transform.Find ("BottomLeft/BtnCup").gameObject, true);
								UISetActive (panel.transform.Find ("BottomLeft/BtnMail").gameObject, true);
								UISetActive (panel.transform.Find ("BottomLeft/BtnAttack").gameObject, true);
								UISetActive (panel.transform.Find ("BottomLeft").gameObject, true);
								UISetActive (panel.transform.Find ("BottomRight/BtnSetting").gameObject, true);
								UISetActive (panel.transform.Find ("BottomRight/BtnEditVillage").gameObject, true);
								UISetActive (panel.transform.Find ("BottomRight/BtnShop").gameObject, true);
								UISetActive (panel.transform.Find ("BottomRight").gameObject, true);
								UISetActive (panel.transform.Find ("TopCenter/Builder/BtnAddBuilder").gameObject, true);
								UISetActive (panel.transform.Find ("TopCenter/Shield/BtnAddShield").gameObject, true);
								UISetActive (panel.transform.Find ("TopCenter").gameObject, true);
								UISetActive (panel.transform.Find ("TopLeft").gameObject, true);						
								UISetActive (panel.transform.Find ("TopLeft/Level/BtnInfo").gameObject, true);
							}
							
							panel = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
							if (panel != null && panel.layer != 8) {
								panel.layer = 8;
							}
							
							UIManager.Instance.EnableUINoTween (false);
							
							EnableMoveTile (true);
							ClearHighlightArrow ();
							
							buttonFilter = null;
							tileFilter = null;
							shopFilter = null;
							IsShowTutorialHand = false;
							DisableShop = false;
							
							List<TileObject> tileObjs = GetTileObjectByType (TileObject.Type.GOLD_MINE);
							
							for (int i = 0, size = tileObjs.Count; i < size; i++) {
								tileObjs [i].ShowBuildingHintArrow (false);
							}
							
							
							tileObjs = GetTileObjectByType (TileObject.Type.GOLD_STORAGE);
							
							for (int i = 0, size = tileObjs.Count; i < size; i++) {
								tileObjs [i].ShowBuildingHintArrow (false);
							}
							
							
							tileObjs = GetTileObjectByType (TileObject.Type.ELIXIR_STORAGE);
							
							for (int i = 0, size = tileObjs.Count; i < size; i++) {
								tileObjs [i].ShowBuildingHintArrow (false);
							}
							
							
							// The builder tile list can hold other tile types, so only entries
							// whose type is BUILDERS_HUT lose their arrow.
							tileObjs = Director.Instance.CurrentScreen.GetBuilderTileObject ();
							
							for (int i = 0, size = tileObjs.Count; i < size; i++) {
								if (tileObjs [i].type == TileObject.Type.BUILDERS_HUT) {
									tileObjs [i].ShowBuildingHintArrow (false);
								}
							}
							
							EnableShopRequirement (true);
							
							// EnableSkip(false) is called only when Global.isCheat is set.
							if (Global.isCheat) {
								EnableSkip (false);
							}
						} else if (Director.Instance != null && Director.Instance.IsFightScreen () && battleUI != null) {
							NGUITools.SetLayer (battleUI.gameObject, 8);
							NGUITools.SetLayer (topRightRoot, 8);
						}
						
						break;
					}
				}
				
				// The panel is refreshed only on the game screen, because MainUIPrefab is null
				// elsewhere. A level string that matches no case still reaches FinishedAction,
				// having changed only layers.
				UIPanel panelUI = MainUIPrefab != null ? MainUIPrefab.GetComponent<UIPanel> () : null;
				if (panelUI != null) {
					panelUI.Refresh ();
				}
				FinishedAction ();
			}
		}
	}
	
	private void CloseComic ()
	{
		// Logs a design event that contains the comic index, e.g. index 2 gives "Comic Part 2
		// Cancelled".
		GameAnalytics.NewDesignEvent ("Comic Part " + CurrentChapter.ComicIndex + " Cancelled");
		IsTranstion = true;
		// The UI atlas is reloaded only when returning to the game screen.
		if (Director.Instance.IsGameScreen ()) {
			AtlasManager.Instance.LoadUI ();
		}
		
		FadeOutMusic (1);
		
		DraggableTextCamera.scale = Vector2.zero;
		ComputeComicPage ();
		
		
		Transform target = null;
		
		// Each element below fades to fully transparent black over one second and is skipped if it
		// is not found.
		target = TextCamera.Find ("Left/Character");
		if (target != null) {
			SpriteManager.ColorTo (target.gameObject, new Color (0, 0, 0, 0), 1f, null, string.Empty, false);
		}
		
		if (CurrentTextPage != null) {
			
			target = CurrentTextPage.Find ("BottomPanel/Text/Label");
			if (target != null) {
				// TweenAlpha.Begin sets up a one-second tween; overwriting .to with 0 makes it
				// fade out whatever alpha was passed.
				global::TweenAlpha.Begin (target.gameObject, 1, 0.5f).to = 0f;
				
			}
			
			target = CurrentTextPage.Find ("BottomPanel/Swipe");
			if (target != null) {
				SpriteManager.ColorTo (target.gameObject, new Color (0, 0, 0, 0), 1f, null, string.Empty, false);
			}
			
			target = CurrentTextPage.Find ("BottomPanel/Head");
			if (target != null) {
				SpriteManager.QuadColorTo (target.parent.gameObject, new Color (0, 0, 0, 0), 1f, null, string.Empty);
			}
		}
		
		
		if (CurrentComicPage != null) {
			SpriteManager.QuadColorTo (CurrentComicPage.transform.Find ("Background").gameObject, new Color (0, 0, 0, 0), 1f, null, string.Empty);
		
			// The one-second delay matches the fade durations above, so OnFadeOutComplete runs
			// once the background has faded. It is scheduled only when a comic page is present.
			Invoke ("OnFadeOutComplete", 1f);
		}
			
		if (ComicProgressBar != null) {
			global::TweenAlpha.Begin (ComicProgressBar.gameObject, 1, 0.5f).to = 0f;
			global::TweenAlpha.Begin (ComicProgressBar.transform.parent.Find ("Background").gameObject, 1, 0.5f).to = 0f;
		}

		// The button's message component is disabled before the fade, so the skip button cannot be
		// pressed while it disappears.
		if (btnSkip != null && btnSkip.activeSelf) {
			UIButtonMessage comp = btnSkip.GetComponent<UIButtonMessage> ();
			if (comp != null) {
				comp.enabled = false;
			}
			
			global::TweenAlpha.Begin (btnSkip.gameObject, 1, 0.5f).to = 0f;
		}
	}
	
	private void PlayComic ()
	{
		// All paging state is reset on every play. Previous and next indices of -1 mean no
		// neighbouring page, and the current comic and text start at index 0.
		ComicReader = null;
		ComicPanel = null;
		TextPanel = null;
		
		
		BeginTextCameraX = 0;
		BeginComicCameraX = 0;
		IsDragging = false;
		
		PreviousComicPage = null;
		PreviousTextPage = null;
		PreviousComic = -1;
		PreviousText = -1;
		
		NextComicPage = null;
		NextTextPage = null;
		NextComic = -1;
		NextText = -1;
		
		CurrentComicPage = null;
		CurrentTextPage = null;
		CurrentComic = 0;
		CurrentText = 0;
		
		IsTranstion = false;
		
		LastPressed = -1;
		
		BeginTouchX = 0;
		IsTapping = false;
		
		// Timing and touch thresholds are restored to fixed values each time, so values changed
		// during an earlier comic do not carry over.
		ComicDelay = 0.05f;
		ComicTimes = 0.23f;
		CurrentMusic = -1;
		
		maxTouch = 5;
		minSwipe = 30;
		Global.openingShopOrCampaign = true;

		GameAnalytics.NewDesignEvent ("Comic Part " + CurrentChapter.ComicIndex + " Started");
		
		// The "reader" parameter names the reader object. If it is missing or not found, only the
		// state reset and the analytics event take effect.
		if (CurrentActionParams.ContainsKey ("reader")) {
			string name = (string)CurrentActionParams ["reader"];
			GameObject go = Find (name);
			if (go != null) {
				ComicReader = go.transform;
				
				ComicPanel = ComicReader.Find ("Comic/Anchor/Container/Panel");
				TextPanel = ComicReader.Find ("Text/Anchor/Container/Panel");
				
				CurrentComic = 0;
				CurrentText = 0;
				
				// Loading of comic page 0 runs as a coroutine, so the first page may not exist yet
				// when this method returns.
				StartCoroutine (_LoadComic (CurrentComic));

				AudioManager.Instance.StopAll (true);
				
				GameObject MainUI = GameObject.Find ("GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI");
				
				if (MainUI != null) {
					Transform root = MainUI.transform;
					
					UIManager.Instance.EnableUINoTween (false);
					
					GameObject panelChat = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
					if (panelChat != null) {
						panelChat.layer = 20;
					}

					
					// Hides the same main UI groups as the init-tutorial case, so the comic covers
					// an empty HUD.
					UISetActive (root.Find ("BottomLeft").gameObject, false);
					UISetActive (root.Find ("BottomRight").gameObject, false);
					UISetActive (root.Find ("TopCenter").gameObject, false);
					UISetActive (root.Find ("TopLeft").gameObject, false);
					UISetActive (root.Find ("TopRight/Table/04_Gem/BtnAddGem").gameObject, false);

					if(UIPopup.Instance != null){
						// Popups are closed by a delayed call one second later, looked up by
						// method name, so renaming ClosePopup breaks this call without any compile
						// error.
						Invoke("ClosePopup", 1);
					}
				}
			}
		}
	}
	
	private void ClosePopup () {
		UIPopup.Instance.CloseAll ();
	}
	
	/// <summary>
	/// Maps a color name to a color; unknown or empty names give a clear color.
	/// </summary>
	/// <param name='color'>
	/// Color name.
	/// </param>
	private static Color ColorFromString (string color)
	{
		// Null and empty names both give Color.clear, the same result as an unknown name.
		if (string.IsNullOrEmpty (color)) {
			return Color.clear;
		}
		
		// Matching ignores case, e.g. "Red" becomes "red" and returns Color32 (247, 96, 96, 255),
		// which converts to about (0.969, 0.376, 0.376, 1) as a Color. "gray" and "grey" give
		// Unity's built-in gray.
		switch (color.ToLower ()) {
		case "black":
			return Color.black;
			
		case "blue":
			return new Color32 (123, 216, 255, 255);
			
		case "clear":
			return Color.clear;
			
		case "cyan":
			return Color.cyan;
			
		case "gray":
			return Color.gray;
			
		case "green":
			return new Color32 (185, 132, 90, 255);
			
		case "grey":
			return Color.grey;
			
		case "magenta":
			return Color.magenta;
			
		case "red":
			return new Color32 (247, 96, 96, 255);
			
		case "white":
			return new Color32 (255, 255, 255, 255);
			
		case "yellow":
			return Color.yellow;

		case "orange":
			return new Color32 (247, 195, 96, 255);
			
		default:
			return Color.clear;
		}
	}
	
	private void Background (bool state)
	{
		// Uses this class's Find by name and does nothing if no "Background" object exists.
		GameObject bg = Find ("Background");
		if (bg != null) {
			bg.SetActive (state);
		}
	}
	
	private void ShowShopButton (bool state)
	{
		// The button is looked up by its full path only while the cached reference is null. A
		// failed lookup is simply retried on the next call.
		if (BtnShop == null) {
			BtnShop = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomRight/BtnShop");
		}
		
		if (BtnShop != null) {
			UISetActive (BtnShop, state);
		}
	}

	private void HideHighlightArrow ()
	{
		// Delegates to ShowHighlightArrow with fixed arguments, so hiding follows the same path as
		// showing.
		ShowHighlightArrow (null, false, null, true);
	}
}
