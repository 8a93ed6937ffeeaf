/*
 * Reacts to popup, shop, campaign-map and object-info events while a guided chapter step runs,
 * pointing the highlight arrow and locking or unlocking buttons for the step named by the
 * "player-action" entry of CurrentActionParams. Nearly every handler first checks IsRunning; when
 * it is false, most return at once, while OnClosePopup, OnOpenCampaign, OnOpenShop and
 * OnOpenShopArmy undo earlier changes or finish a pending campaign hint. OnOpenCampaign points the
 * campaign node's attack button at OnAttackCampaign and keeps its old target and function in
 * BtnAttackMessage, BtnAttackObject and BtnAttackFunction. OnAttackCampaign and OnClosePopup put
 * those back and clear them, and OnClosePopup also re-enables the multiplayer buttons that
 * OnOpenCampaign greyed out. OnOpenCampaignWithoutTroop sets IsShowColonialFort or IsShowRevenge,
 * and a later OnOpenCampaign with the chapter stopped reads those flags to show the arrow on the
 * matching map node once.
 */
#region NameSpace
using UnityEngine;
using System.Collections.Generic;
using System;
using ProtoBuf;
#endregion

public sealed partial class ChapterManager : MonoBehaviour
{
	/// <summary>
	/// The sender is the closed popup's GameObject. With the chapter stopped, this only re-enables
	/// the three multiplayer buttons. While running, only destroy-army-camp, show-colonial-fort and
	/// show-revenge restore the campaign popup; every other action returns before any change.
	/// </summary>
	private void OnClosePopup(System.Object sender)
	{
		if (IsRunning == false)
		{
			GameObject obj = sender as GameObject;
			if (obj != null)
			{
				Transform trans = null;
				
				// Going to the transform and back gives the same GameObject, so this is only a
				// second null check.
				trans = obj.transform;
				obj = trans != null ? trans.gameObject : null;
				if (obj != null)
				{
					// These are the same three buttons OnOpenCampaign disables. A missing child is
					// skipped, but a found child must carry both UIButtonMessage and UIButton.
					trans = obj.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}
					
					trans = obj.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}
					
					trans = obj.transform.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}
				}
			}
			
			return;	
		}
		
		if (CurrentActionParams.ContainsKey("player-action"))
		{
			GameObject obj = sender as GameObject;
			Transform trans = null;
			if (obj != null)
			{
				trans = obj.transform;
				obj = trans != null ? trans.gameObject : null;
				if (obj != null)
				{
					string action = (string)CurrentActionParams["player-action"];
					// This first switch is a filter: unlisted actions leave the popup untouched.
					// The two campaign actions call SaveLevelState(false, ..., 0), which pairs
					// with the SaveLevelState(true, ..., 11 or 20) call made in OnOpenCampaign.
					switch (action)
					{
					case "destroy-army-camp":
						break;
					case "show-colonial-fort":
					case "show-revenge":
						SaveLevelState(false, obj.transform, 0);
						break;
					default:
						return;
					}
					
					
					if (Global.isCheat)
						EnableSkip(false);
					
					trans = obj.transform.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}
					
					trans = obj.transform.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}
					
					trans = obj.transform.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = true;	
					}					
					
					UIButtonMessage uiButtonMessage = null;
					Transform tempTrans = null;
					// This picks the map node the step used, Level_2, Level_11 or Level_20, and
					// stops the glow that OnOpenCampaign started on the colonial or black-army
					// node.
					switch (action)
					{
					case "destroy-army-camp":
						tempTrans = obj.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode");
						break;
					case "show-colonial-fort":
						if (UICampaign.Instance!=null)
						UICampaign.Instance.StopGlowMapNode(UICampaign.Instance.colonialNode);
						tempTrans = obj.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_11/CampaignNode");
						break;
					case "show-revenge":
						if (UICampaign.Instance!=null)
						UICampaign.Instance.StopGlowMapNode(UICampaign.Instance.blackArmyNode);
						tempTrans = obj.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_20/CampaignNode");
						break;
					}
					
					// This re-enables the selected node's button message, background sprite and
					// label.
					if (tempTrans != null)
					{
						trans = tempTrans.Find("Unlocked/Selected/Button");
						if (trans != null)
						{
							trans.gameObject.GetComponent<UIButtonMessage>().enabled = true;
						}
						
						trans = tempTrans.Find("Unlocked/Selected/Button/Background");
						if (trans != null)
						{
							trans.gameObject.GetComponent<UISprite>().enabled = true;
						}
						
						trans = tempTrans.Find("Unlocked/Selected/Button/Label");
						if (trans != null)
						{
							trans.gameObject.GetComponent<UILabel>().enabled = true;
						}
					}
					
					// This puts back the attack button's own target and function saved by
					// OnOpenCampaign. The saved fields are cleared even when nothing was saved, so
					// a later restore cannot reapply old values.
					if (BtnAttackMessage != null)
					{
						BtnAttackMessage.target = BtnAttackObject;
						BtnAttackMessage.functionName = BtnAttackFunction;	
					}
					
					BtnAttackMessage = null;
					BtnAttackObject = null;
					BtnAttackFunction = null;
					
					// The step is finished only after the popup's buttons and node are back to
					// normal.
					FinishedAction();
				}
			}
		}	
	}
	
	/// <summary>
	/// The attack button calls this after OnOpenCampaign redirects it. While a step runs, the
	/// action is copied, FinishedAction is called, and the copy then picks which campaign to load:
	/// 11 for show-colonial-fort and 20 for show-revenge, the same numbers as the Level_11 and
	/// Level_20 nodes.
	/// </summary>
	private void OnAttackCampaign()
	{
		if (IsRunning && CurrentActionParams.ContainsKey("player-action"))
		{
			string action = (string)CurrentActionParams["player-action"];			
			FinishedAction();
			
			switch (action)
			{
			case "show-colonial-fort":
				UICampaign.Instance.LoadCampaign(11);
				break;
			case "show-revenge":
				UICampaign.Instance.LoadCampaign(20);
				break;
			}
		}
		
		// The button gets its old target back whether or not the chapter is running, so the
		// redirect lasts for one press only.
		if (BtnAttackMessage != null)
		{
			BtnAttackMessage.target = BtnAttackObject;
			BtnAttackMessage.functionName = BtnAttackFunction;	
		}
		
		BtnAttackMessage = null;
		BtnAttackObject = null;
		BtnAttackFunction = null;
	}
	
	/// <summary>
	/// The two flags are set so that exactly one is true. The step is finished, and the barrack
	/// arrow coroutine starts. The flag is kept until OnOpenCampaign runs with IsRunning false and
	/// consumes it.
	/// </summary>
	private void OnOpenCampaignWithoutTroop()
	{
		if (IsRunning == false)
			return;
		
		if (CurrentActionParams.ContainsKey("player-action"))
		{
			if (Global.isCheat)
				EnableSkip(false);
			
			string action = (string)CurrentActionParams["player-action"];
			switch (action)
			{
			case "show-colonial-fort":
				IsShowColonialFort = true;
				IsShowRevenge = false;
				FinishedAction();
				StartCoroutine(_ShowBarrackHighlightArrow());
				break;
			case "show-revenge":
				IsShowColonialFort = false;
				IsShowRevenge = true;
				FinishedAction();
				StartCoroutine(_ShowBarrackHighlightArrow());
				break;
			default:
				return;
			}
		}
	}
	
	/// <summary>
	/// The sender must be the campaign popup's Transform. The showArrow lambda captures obj,
	/// btnLevel, mapcamera and trans, so it sees any value assigned to obj before it is called.
	/// </summary>
	private void OnOpenCampaign(System.Object sender)
	{
		Transform obj = null;
		obj = sender as Transform;
		Transform btnLevel = null;
		Transform mapcamera = null;
		Transform trans = null;
		
		// showArrow(true) works on the colonial fort (Level_11, colonialNode) and showArrow(false)
		// on the revenge target (Level_20, blackArmyNode). It points the arrow, shows and unlocks
		// the node, greys out the multiplayer buttons, makes the node glow and scrolls the map to
		// it.
		System.Action<bool> showArrow = (bool showColonialFort) => {
			ShowHighlightArrow(showColonialFort ? "show-colonial-fort" : "show-revenge", true, obj.gameObject, true);
			if (UICampaign.Instance != null)
			{
				UICampaign.Instance.shouldDestroy = true;
			}
			
			UIButtonMessage uiButtonMessage = null;
			
			btnLevel = obj.Find(showColonialFort ? "Right/MapPosition/SingleMap/MapNodes/Level_11/CampaignNode" : "Right/MapPosition/SingleMap/MapNodes/Level_20/CampaignNode");
			if (btnLevel != null)
			{
				uiButtonMessage = btnLevel.GetComponent<UIButtonMessage>();
				if (uiButtonMessage != null && UICampaign.Instance) 
				{
					UICampaign.Instance.SendMessage ("ShowCampaignBtn", uiButtonMessage, SendMessageOptions.DontRequireReceiver);	
				}
				
				trans = btnLevel.Find("Unlocked");
				if (trans != null)
				{
					NGUITools.SetActive(trans.gameObject, true);
					
					trans = trans.Find("Selected/Button");
					// The attack button is taken over only while the chapter runs. Its own target
					// and function are saved first so OnAttackCampaign or OnClosePopup can restore
					// them. Each redirect needs a restore before the next one; otherwise the
					// second save would capture this handler instead of the button's own.
					if (trans != null && IsRunning == true)
					{
						BtnAttackMessage = trans.gameObject.GetComponent<UIButtonMessage>();
						BtnAttackObject = BtnAttackMessage.target;
						BtnAttackFunction = BtnAttackMessage.functionName;
						
						BtnAttackMessage.target = this.gameObject;
						BtnAttackMessage.functionName = "OnAttackCampaign";
					}
				}
				
				// The Unlocked child is shown and the Locked child hidden, so the node always
				// looks unlocked during the hint.
				trans = btnLevel.Find("Locked");
				if (trans != null)
				{
					NGUITools.SetActive(trans.gameObject, false);
				}
			}
			trans = obj.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
			if (trans != null)
			{
				trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;
				trans.gameObject.GetComponent<UIButton>().disabledColor = Color.gray;
				trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
			}
			
			trans = obj.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
			if (trans != null)
			{
				trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;
				trans.gameObject.GetComponent<UIButton>().disabledColor = Color.gray;
				trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
			}
			
			trans = obj.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
			if (trans != null)
			{
				trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;
				trans.gameObject.GetComponent<UIButton>().disabledColor = Color.gray;
				trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
			}
			
			if (UICampaign.Instance != null)
			{
				UICampaign.Instance.GlowMapNode(showColonialFort ? UICampaign.Instance.colonialNode : UICampaign.Instance.blackArmyNode);
			}
			
			// Only the height of the Singleplayer object changes. For example, a camera at (0, 5,
			// -10) and a node at y = 12 gives (0, 12, -10).
			mapcamera = obj.Find ("Singleplayer");
			if (showColonialFort)
			{
				if (UICampaign.Instance != null && UICampaign.Instance.colonialNode != null && mapcamera!= null)
				{
					mapcamera.position = new Vector3(mapcamera.position.x, UICampaign.Instance.colonialNode.position.y, mapcamera.position.z);
				}
			}
			else
			{
				if (UICampaign.Instance != null && UICampaign.Instance.blackArmyNode != null && mapcamera != null)
				{
					mapcamera.position = new Vector3(mapcamera.position.x, UICampaign.Instance.blackArmyNode.position.y, mapcamera.position.z);
				}
			}
		};
		
		// With the chapter stopped, the flags from OnOpenCampaignWithoutTroop decide what happens.
		// The colonial fort case marks only that hint as complete, and the revenge case marks both
		// complete. Because a completed flag blocks its branch, each pending hint is shown once,
		// and any later opening hides the arrow.
		if (IsRunning == false)
		{
			if (!IsShowColonialFortCompleted && IsShowColonialFort)
			{
				IsShowColonialFort = false;
				IsShowRevenge = false;
				IsShowColonialFortCompleted = true;
				IsShowRevengeCompleted = false;
				
				GameData.EnableSaveGame();
				
				// obj is already a Transform, so .transform gives the same object back.
				obj = obj.transform;
				if (obj != null)
				{
					showArrow(true);
				}
			}
			else if (!IsShowRevengeCompleted && IsShowRevenge)
			{
				IsShowColonialFort = false;
				IsShowRevenge = false;
				IsShowColonialFortCompleted = true;
				IsShowRevengeCompleted = true;
				
				GameData.EnableSaveGame();
				
				obj = obj.transform;
				if (obj != null)
				{
					showArrow(false);
				}
			}		
			else
			{
				ShowHighlightArrow(null, false, null, true);	
			}
			
			return;	
		}
		
		// While running, destroy-army-camp also disables the popup's close button and points the
		// arrow at the Level_2 node. The two campaign actions save the level state with their
		// level number, then call showArrow. Each case returns, so the popup stays open.
		if (CurrentActionParams.ContainsKey("player-action") && obj != null)
		{
			obj = obj.transform;
			if (obj != null)
			{
				if (Global.isCheat)
					EnableSkip(false);
				
				trans = obj.Find("Left/Multiplayer/BtnWrapper/BtnFindMatch");
				
				string action = (string)CurrentActionParams["player-action"];
				switch (action)
				{
				case "destroy-army-camp":
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
					}
					
					trans = obj.Find("Left/Multiplayer/BtnWrapper/BtnSelfAttack");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
					}
					
					trans = obj.Find("Left/Multiplayer/Leaderboard/BtnLeaderboard");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;	
						trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
					}
					
					trans = obj.Find("Right/BtnClose/Btn");
					if (trans != null)
					{
						trans.gameObject.GetComponent<UIButtonMessage>().enabled = false;		
						trans.gameObject.GetComponent<UIButton>().isEnabled = false;	
					}
					
					ShowHighlightArrow("destroy-army-camp", true, obj.gameObject, true);
					
					UIButtonMessage uiButtonMessage = null;
					btnLevel = obj.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode");
					uiButtonMessage = btnLevel != null ? btnLevel.GetComponent<UIButtonMessage>() : null;
					if (uiButtonMessage != null && UICampaign.Instance) 
					{
						UICampaign.Instance.SendMessage ("ShowCampaignBtn", uiButtonMessage, SendMessageOptions.DontRequireReceiver);
					}
					return;
				case "show-colonial-fort":
					SaveLevelState(true, obj, 11);
					showArrow(true);
					return;
				case "show-revenge":
					SaveLevelState(true, obj, 20);
					showArrow(false);
					return;
				}
			}
		}
		
		// This is reached when no step matched or the sender was not a Transform. The popup is
		// hidden, and the chat panel is put on layer 20, as several handlers here do.
		UIManager.Instance.gameObject.SendMessage("HidePopup");
		GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
		if (panelChat != null)
			panelChat.layer = 20;
	}
	
	/// <summary>
	/// Setting DisableShop means a later OnOpenShop in this chapter hides the popup instead of
	/// opening a chosen shop tab. When the step also has a "text-id2" entry, the object is
	/// re-enabled and the second tween is played.
	/// </summary>
	private void OnPurchaseItem()
	{
		if (IsRunning == false)
			return;
		
		if (Global.isCheat)
			EnableSkip(true);
		
		if (CurrentAction <= 8)
			ShowGooglePlayButton();
		
		GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
		if (panelChat != null)
			panelChat.layer = 20;
		
		ShowHighlightArrow(null, false, null, true);
		
		DisableShop = true;
		
		if (CurrentActionParams.ContainsKey("text-id2"))
		{
			EnableObject(true);
			
			Tween2 = true;
			Tween();
		}		
	}
	
	/// <summary>
	/// The arrow is re-pointed only when nothing has been purchased and the hidden object is still
	/// under construction and not selected. The listed building steps show their own arrow, the
	/// campaign steps point at "attack", and any other action hides it.
	/// </summary>
	private void OnHideUIObjectInfo(System.Object obj)
	{
		if (CurrentActionParams.ContainsKey("player-action"))
		{
			string action = (string)CurrentActionParams["player-action"];
			TileObject tileObj = obj as TileObject;
			if (isPurchased == false && tileObj != null && tileObj.isInConstruction == true && !tileObj.IsSelected() && CurrentActionParams.ContainsKey("player-action"))
			{
				ShowHighlightArrow (null, false, null, true);
				
				bool showArrow = false;
				switch (action)
				{
					case "upgrade-diwan":
					case "finish-javelin":
					case "finish-well":
					case "finish-water-jug":
					case "finish-gold-chest":
					case "finish-training-grounds":
					case "train-barbarian":
					case "finish-training-barbarian":
					case "finish-upgrading-diwan":
						showArrow = true;
						break;
					case "show-colonial-fort":
					case "show-revenge":
						ShowHighlightArrow("attack", true, null, true);
						return;
				}
				
				ShowHighlightArrow (action, showArrow, null, true);
			}
			
			List<TileObject> ListTileObj = null;
			// The next three checks restart the building hint on the first barrack or town hall
			// that GetTileObjectByType returns: the hint is turned off and then back on, leaving
			// it shown.
			if (CurrentActionParams.ContainsKey("player-action") && action == "train-barbarian" && tileObj.IsSelected() == false)
			{
				ListTileObj = GetTileObjectByType(TileObject.Type.BARRACK);
				ListTileObj[0].ShowBuildingHintArrow(false);
				ListTileObj[0].ShowBuildingHintArrow(true);
			}
			
			if (CurrentActionParams.ContainsKey("player-action") && action == "finish-training-barbarian" && tileObj.IsSelected() == false)
			{
				ListTileObj = GetTileObjectByType(TileObject.Type.BARRACK);
				ListTileObj[0].ShowBuildingHintArrow(false);
				ListTileObj[0].ShowBuildingHintArrow(true);
			}
			
			if (CurrentActionParams.ContainsKey("player-action") && action == "upgrade-diwan" && tileObj.IsSelected() == false)
			{
				ListTileObj = GetTileObjectByType(TileObject.Type.TOWN_HALL);
				ListTileObj[0].ShowBuildingHintArrow(false);
				ListTileObj[0].ShowBuildingHintArrow(true);
			}
		}
	}
	
	/// <summary>
	/// During the campaign steps, the arrow goes back to "attack" only if neither hint arrow is
	/// showing and the troop-training view is closed.
	/// </summary>
	private void OnHideHintArrow()
	{
		if (IsRunning == false)
			return;
		
		if (CurrentActionParams.ContainsKey("player-action"))
		{
			string action = (string)CurrentActionParams["player-action"];
			switch (action)
			{
			case "show-colonial-fort":
			case "show-revenge":
				if (!UIObjectInfo.IsShowHintArrow && !TileObject.IsShowHintArrow && !UIObjectInfo.IsOpenTrainingTroops)
				{
					ShowHighlightArrow("attack", true, null, true);
				}
				break;				
			}
		}
	}

	/// <summary>
	/// The arrow is cleared first. For the building steps, it is shown only when nothing is
	/// purchased and the selected object is not that step's building. For example, finish-well with
	/// a GOLD_STORAGE selected gives true and shows the arrow, while an ELIXIR_COLLECTOR gives
	/// false and hides it.
	/// </summary>
	private void OnAddToListActiveButtons(System.Collections.Generic.List<UIButtonMessage> buttons)
	{
		if (IsRunning == false)
			return;

		ShowHighlightArrow (null, false, null, true);

		if (CurrentActionParams.ContainsKey("player-action"))
		{
			string action = (string)CurrentActionParams["player-action"];
			bool showArrow = false;
			switch (action)
			{
			case "upgrade-diwan":
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.TOWN_HALL;
				break;
			case "finish-javelin":
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.CANNON;
				break;
			case "finish-well":	
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null &&  UIObjectInfo.Instance.currentObj.type != TileObject.Type.ELIXIR_COLLECTOR;
				break;
			case "finish-water-jug":
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.ELIXIR_STORAGE;
				break;
			case "finish-gold-chest":
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.GOLD_STORAGE;
				break;
			case "finish-training-grounds":
				showArrow = !isPurchased && ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.BARRACK;
				break;
			case "finish-upgrading-diwan":
				showArrow = !isPurchased && UIObjectInfo.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type != TileObject.Type.TOWN_HALL;
				break;
			// For the campaign steps, a selected barrack sends the arrow to training. Otherwise
			// the arrow falls back to "attack" unless a hint arrow is already showing. The return
			// means the buttons list is ignored for these steps.
			case "show-colonial-fort":
			case "show-revenge":
				showArrow = ObjectManager.Instance != null && UIObjectInfo.Instance.currentObj!=null && UIObjectInfo.Instance.currentObj.type == TileObject.Type.BARRACK;
				if (showArrow == true)
				{
					ShowHighlightArrow("train-barbarian", true, null, true);
				}
				else if (!TileObject.IsShowHintArrow && !UIObjectInfo.IsShowHintArrow)
				{
					ShowHighlightArrow("attack", true, null, true);	
				}
				return;
			}
			
			ShowHighlightArrow (action, showArrow, null, true);
		}
		
		// When active buttons are supplied, the building hints on the first barrack and town hall
		// are hidden. The arrow then moves to the first button, using its GameObject name as the
		// arrow key.
		if (buttons != null && buttons.Count > 0)
		{
			List<TileObject> ListTileObj = null;
			ListTileObj = GetTileObjectByType(TileObject.Type.BARRACK);
			if (ListTileObj != null && ListTileObj.Count > 0)
			{
				ListTileObj[0].ShowBuildingHintArrow(false);
			}
			
			ListTileObj = GetTileObjectByType(TileObject.Type.BARRACK);
			if (ListTileObj != null && ListTileObj.Count > 0)
			{
				ListTileObj[0].ShowBuildingHintArrow(false);
			}
			
			ListTileObj = GetTileObjectByType(TileObject.Type.TOWN_HALL);
			if (ListTileObj != null && ListTileObj.Count > 0)
			{
				ListTileObj[0].ShowBuildingHintArrow(false);
			}
			
			GameObject obj = buttons[0].gameObject;
			ShowHighlightArrow(obj.name, true, obj, true);
		}
	}
	
	private void OnShowUIPopupNotEnough(System.Object obj)
	{
		if (IsRunning == false)
			return;
		
		EnableObject(false);
		
		// Past the IsRunning guard, showArrow is always true.
		bool showArrow = IsRunning;
		GameObject target = obj as GameObject;
		if (target != null)
		{
			ShowHighlightArrow("PopupFinishNow", showArrow, target, true);
		}
	}

	/// <summary>
	/// Only upgrade-diwan points the arrow, at the passed object with the last argument false;
	/// every other step leaves it hidden. For that step, obj must be a GameObject or null, because
	/// the direct cast throws on any other type.
	/// </summary>
	private void OnShowUIPopupInfor(System.Object obj)
	{
		if (IsRunning == false)
			return;
		
		ShowHighlightArrow (null, false, null, true);

		if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action"))
		{			
			EnableObject(false);
			
			string action = (string)CurrentActionParams["player-action"];
			
			GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
			if (panelChat != null)
				panelChat.layer = 20;
			
			GameObject test = null;
			switch (action)
			{
			case "upgrade-diwan":
				ShowHighlightArrow("upgrade-diwan", true, (GameObject)obj, false);
				break;
			default:
				ShowHighlightArrow(null, false, null, true);
				break;
			}
		}		
	}
	
	/// <summary>
	/// After the purchase popup closes during upgrade-diwan, the arrow points back at the info
	/// popup's unlockBuildingCamera with the same last argument as OnShowUIPopupInfor.
	/// </summary>
	public void ClosePopupPurchaseResource()
	{
		if (IsRunning == false)
			return;
		
		if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action"))
		{
			EnableObject(false);
			
			string action = (string)CurrentActionParams["player-action"];
			switch (action)
			{
			case "upgrade-diwan":
				if (UIPopupInfo.Instance != null)
				{
					ShowHighlightArrow("upgrade-diwan", true, (UIPopupInfo.Instance.unlockBuildingCamera).gameObject, false);
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// While running, any selected building is set to SELECTING, unselected and cleared before the
	/// shop opens. The chosen tab opens only when the step has an action, ResumeChapter has not
	/// passed CurrentAction, and DisableShop is not set; otherwise the popup is hidden.
	/// </summary>
	private void OnOpenShop(System.Object sender)
	{
		if (IsRunning)
		{
			if (ObjectManager.Instance.currentObject != null)
			{
				ObjectManager.Instance.currentObject.SetState(TileObject.State.SELECTING);
				ObjectManager.Instance.currentObject.UnSelect();
				ObjectManager.Instance.currentObject = null;
			}
			
			if (CurrentActionParams != null && CurrentActionParams.ContainsKey("player-action") && ResumeChapter <= CurrentAction && !DisableShop)
			{
				EnableObject(false);
				
				string action = (string)CurrentActionParams["player-action"];
				
				ShowHighlightArrow (null, false, null, true);

				GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
				if (panelChat != null)
					panelChat.layer = 20;
				

				GameObject test = null;
				// Each buy action maps to a tab name, for example buy-well to "05_BtnResources".
				// GOCached keeps one named GameObject per tab, so repeated openings reuse it
				// instead of creating another. Only the name is set on a new object. An unlisted
				// action leaves test null and hides the popup.
				switch (action)
				{
				case "buy-well":
				case "buy-carpenter-shop":
				case "buy-water-jug":
				case "buy-gold-chest":
					if (GOCached.ContainsKey("05_BtnResources"))
					{
						test = GOCached["05_BtnResources"];
					}
					else
					{
						test = new GameObject("05_BtnResources");
						GOCached.Add(test.name, test);
					}
					break;
				case "buy-javelin":
					HideGooglePlayButton();
					if (GOCached.ContainsKey("02_BtnDefenses"))
					{
						test = GOCached["02_BtnDefenses"];
					}
					else
					{
						test = new GameObject("02_BtnDefenses");
						GOCached.Add(test.name, test);
					}
					break;
				case "buy-training-grounds":
					if (GOCached.ContainsKey("01_BtnArmy"))
					{
						test = GOCached["01_BtnArmy"];
					}
					else
					{
						test = new GameObject("01_BtnArmy");
						GOCached.Add(test.name, test);
					}
					break;
				}
				
				if (test != null)
				{
					if (Global.isCheat)
						EnableSkip(false);
					UIManager.Instance.gameObject.SendMessage("OpenChosenShop", test);
				}
				else
				{
					UIManager.Instance.gameObject.SendMessage("HidePopup");
				}
			}
			else
			{
				UIManager.Instance.gameObject.SendMessage("HidePopup");
				
				GameObject panelChat = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelChat");
				if (panelChat != null)
					panelChat.layer = 20;	
			}
		}
		else
		{
			// With the chapter stopped, the shop's close button is shown again, looked up relative
			// to the sender Transform.
			Transform handle = sender as Transform;
			if (handle != null)
			{
				Transform tempTrans = handle.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
				if (tempTrans != null)
				{
					UISetActive(tempTrans.gameObject, true);
				}
			}
		}
	}
	
	/// <summary>
	/// While running, shop requirements are turned off, and the army shop's back and close buttons
	/// are hidden using absolute scene paths. The buy-training-grounds step then points the arrow
	/// at the training-grounds item.
	/// </summary>
	private void OnOpenShopArmy(System.Object sender)
	{
		if (IsRunning)
		{
			EnableShopRequirement(false);
			
			GameObject back = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/UICamera/Anchor/Panel/TopPanel/BtnBack");
			if (back != null)
			{
				UISetActive(back, false);
			}
			
			GameObject close = GameObject.Find("GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/UICamera/Anchor/Panel/TopPanel/BtnClose");
			if (close != null)
			{
				UISetActive(close, false);
			}
			
			
			if (CurrentActionParams.ContainsKey("player-action"))
			{
				string action = (string)CurrentActionParams["player-action"];
				switch (action)
				{
				case "buy-training-grounds":
					ShowHighlightArrow("training-grounds", true, null, true);
					break;
				}
			}
		}
		else
		{
			// With the chapter stopped, both buttons hidden above are shown again, looked up
			// relative to the sender Transform.
			Transform handle = sender as Transform;
			if (handle != null)
			{
				Transform tempTrans = handle.Find("UICamera/Anchor/Panel/TopPanel/BtnBack");
				if (tempTrans != null)
				{
					UISetActive(tempTrans.gameObject, true);
				}
				
				tempTrans = handle.Find("UICamera/Anchor/Panel/TopPanel/BtnClose");
				if (tempTrans != null)
				{
					UISetActive(tempTrans.gameObject, true);
				}
			}
		}
	}
}
