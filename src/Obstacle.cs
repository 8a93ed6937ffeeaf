/*
 * Manages removable obstacles and graves on the tile map: how they are placed, which removal
 * buttons they show, and the paid removal with its finish, cancel and save steps. Remove checks
 * the cost and a free builder, deducts the cost and starts the removal timer. DisplayBuildTimeLeft
 * polls that timer and calls FinishBuilding when no time text is left. FinishRemove grants
 * rewards, appends to the static listRemovedObstacle, fades the prefab and destroys the object
 * after fadeoutSeconds. SaveRemovedObstacles drains that list into JSON, and graves skip this flow
 * by collecting every grave on a single tap.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class Obstacle : TileObject {
	/// <summary>
	/// Record of one finished removal, held in listRemovedObstacle until SaveRemovedObstacles
	/// serializes it.
	/// </summary>
	public struct RemovedObstacle {
		string uId;
		public int gem;
		Type type;

		public RemovedObstacle(string uId, Type type, int gem) {
			this.uId = uId;
			this.gem = gem;
			this.type = type;
		}

		public JSONObject ToJsonObject() {
			JSONObject returnObject = new JSONObject();
			returnObject.Add("uId", uId);
			returnObject.Add("gem", gem);
			// The type is written as its integer enum value under "ty", so reordering the Type
			// enum changes what saved records mean.
			returnObject.Add("ty", (int)type);
			return returnObject;
		}
	}
	
	/// <summary>
	/// numResourceToBuy and gemPrice hold the shortfall and its gem price from the last failed
	/// affordability check in Remove. They are written only there.
	/// </summary>
	private int numResourceToBuy;
	private int gemPrice;
	/// <summary>
	/// Blocks a second grave collection while the fade coroutine runs. RemoveGrave and
	/// ResetAllVariables clear it.
	/// </summary>
	private bool removingObstacle = false;
	
	/// <summary>
	/// Static, so every Obstacle shares it. FinishRemove appends to it and SaveRemovedObstacles
	/// empties it.
	/// </summary>
	public static List<RemovedObstacle> listRemovedObstacle = new List<RemovedObstacle>();
	List<TileObject> tileObjectsWillBeRemove = new List<TileObject>();
	/// <summary>
	/// Used as both the fade length and the delay before the object is handed off or destroyed, so
	/// the two stay in step.
	/// </summary>
	float fadeoutSeconds = 0.5f;

	public override void Awake() {
		spriteScale = new Vector3(1, 1f, 1);
		
		// Obstacles cannot be moved and are not added to tile blocks. Both flags are set before
		// base.Awake runs.
		canMove = false;
		addToTileBlock = false;
		
		base.Awake();
	}
	
	public override void ResetAllVariables() {
		base.ResetAllVariables();
		// Clears the grave-collection guard along with the base state.
		removingObstacle = false;
	}

	/// <summary>
	/// Switches on the argument, not the type field. It sets the building offset and the prefab's
	/// local offset, and types not listed keep their current values. Returns this so callers can
	/// chain.
	/// </summary>
	public TileObject SetType(Type type){
		switch(type){
		case TileObject.Type.MUSHROOM:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.BUSH:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.TRUNK1:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.TRUNK2:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.TRUNK_FALLEN:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;		
		case TileObject.Type.SMALL_TREE:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.MEDIUM_TREE:
			buildingOffset = 5;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.LARGE_TREE:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.SMALL_STONE1:
			buildingOffset = 7;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.SMALL_STONE2:
			buildingOffset = 7;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.SMALL_STONE3:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.SMALL_STONE4:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.PILLAR_STONE:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 20);
			break;
		case TileObject.Type.LARGE_STONE:
			buildingOffset = 8;
			// The large stone is the only type shifted sideways as well as in depth.
			spriteOffset = new Vector3(-4f, 0, 23f);
			break;
		case TileObject.Type.TOMB_STONE:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 6.5f);
			break;
		case TileObject.Type.DARK_TOMB_STONE:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 6.5f);
			break;
		case TileObject.Type.BOX_OF_PEARLS:
			buildingOffset = 8;
			spriteOffset = new Vector3(0, 0, 18);
			break;
		}
		return this;
	}

	/// <summary>
	/// Rebuilds the button list from scratch. It leaves the list empty when viewing another player,
	/// while a removal timer is running (startBuildTime set) or in erase mode. Stones get a gold
	/// removal button, and trees, bushes, trunks, mushrooms and the box of pearls get an elixir
	/// one. Graves get none because their tap is handled in HandleButtonPress.
	/// </summary>
	public override void SetButtonsInfo(){
		uiObjectInfo.Clear();
		
		if(Global.isViewingOther)
			return;
		
		if(startBuildTime != null)
			return;

		if (Global.isEditMode && EditVillageUI.Instance != null && EditVillageUI.Instance.isEraseMode)
			return;
		
		switch(type){
			case TileObject.Type.MUSHROOM:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.BUSH:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.TRUNK1:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.TRUNK2:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.TRUNK_FALLEN:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.SMALL_TREE:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.MEDIUM_TREE:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.LARGE_TREE:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
			case TileObject.Type.SMALL_STONE1:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.SMALL_STONE2:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.SMALL_STONE3:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.SMALL_STONE4:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.PILLAR_STONE:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.LARGE_STONE:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_GOLD);
				break;
			case TileObject.Type.BOX_OF_PEARLS:
				uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_ELIXIR);
				break;
		}
	}

	protected override void HandleButtonPress(UniTouch touch){
		// Tapping any grave collects every grave on the map at once. All other types go through
		// the base handling.
		if(type == Type.TOMB_STONE || type == Type.DARK_TOMB_STONE){
			// Works only on the game screen and only when no collection is already in progress.
			if(Global.isOnGameScreen && !removingObstacle){
				removingObstacle = true;
				List<TileObject> tileObjects = ObjectManager.Instance.GetTileObjects;
				// Graves are gathered into tileToRemove instead of being removed here.
				// ObjectManager removes them after the fade, through RemoveGrave.
				List<TileObject> tileToRemove = new List<TileObject>();
				// destroy all grave yard in tile map
				for (int i = 0; i < tileObjects.Count; i++)
				{
					TileObject tileObject = tileObjects[i];
					if(tileObject.type == TileObject.Type.TOMB_STONE || tileObject.type == TileObject.Type.DARK_TOMB_STONE){
						if(tileObject.buildingPrefab != null){
							tileObject.buildingPrefab.Fadeout(fadeoutSeconds);
						}
						tileToRemove.Add(tileObject);

						if(tileObject.type == Type.TOMB_STONE){
							EffectManager.Instance.Add(EffectReference.Type.TombstoneCollectOil,
							                           tileObject.transform,
							                           2.5f, -1000, -1000, new Color());
							// Rewards are read from reference data per grave. For example, with
							// removalBenefitElixir 10 and two tomb stones on the map, WATER grows
							// by 20 and two fly texts of "10" appear.
							ObstacleReference graveYard = ObstacleReference.Get(2014, 1);

							HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, graveYard.removalBenefitElixir, false);

							HUDRoot.Instance.AddFlyTextFollowObject(
									tileObject.transform.position,
									"" + graveYard.removalBenefitElixir,
									new Color(120f / 255, 210f / 255, 1f, 1),
									0,
									1f, 1f, 0, 0.5f, 0f, 80.3f
							);
						}else{
							// Dark graves pay DARK_WATER from removalBenefitDarkElixir instead,
							// with their own colour and effect.
							ObstacleReference darkGrave = ObstacleReference.Get(2015, 1);

							HUDUser.Instance.AddResource(HUDUser.UseResource.DARK_WATER, darkGrave.removalBenefitDarkElixir, false);

							HUDRoot.Instance.AddFlyTextFollowObject(
									tileObject.transform.position,
									"" + darkGrave.removalBenefitDarkElixir,
									new Color(45f / 255, 9f / 255, 45f / 255, 1),
									0,
									1f, 1f, 0, 0.5f, 0f, 80.3f
							);
							EffectManager.Instance.Add(EffectReference.Type.DarkTombstoneCollectOil,
							                           tileObject.transform,
							                           2.5f, -1000, -1000, new Color());
						}
					}
				}
				AudioManager.Instance.PlayOtherSound(3003);
				// The hand-off waits for the same fadeoutSeconds that the Fadeout calls above use.
				StartCoroutine(RemoveGrave(tileToRemove, fadeoutSeconds));
			}
		}else{
			base.HandleButtonPress(touch);
		}
	}

	IEnumerator RemoveGrave(List<TileObject> tileObjectsWillBeRemove, float delaySeconds){
		// After the delay, the collected graves are passed to ObjectManager through its
		// ShouldRemoveGraves flag and Graves list, and the guard is released.
		yield return new WaitForSeconds(delaySeconds);
        ObjectManager.Instance.ShouldRemoveGraves = true;
        ObjectManager.Instance.Graves = tileObjectsWillBeRemove;
		removingObstacle  = false;
	}

	/// <summary>
	/// Declared with new, so it hides TileObject.Remove and only calls made through an Obstacle
	/// reference reach it. Any nonzero removalCostGold means gold pays; otherwise removalCostElixir
	/// is paid from WATER. The order is affordability check, builder check, deduction, then the
	/// timer start.
	/// </summary>
	public new void Remove(TileObject currentObj, bool checkBuilder=true){
		// While a removal is already under way, this only reopens the info panel.
		if (IsInConstruction) {
			UIObjectInfo.Instance.Show (currentObj, true);
			return;
		}

		uiObjectInfo.Clear();
		ObstacleReference obsRef = currentObj.reference as ObstacleReference;
		if(obsRef.removalCostGold != 0){
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, obsRef.removalCostGold))
			{
				// Example: cost 1000 gold with 400 held gives numResourceToBuy 600. That is
				// converted to gems for the purchase popup, and nothing is deducted yet.
				numResourceToBuy = obsRef.removalCostGold - HUDUser.Instance.GetGold();
				gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, numResourceToBuy);
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { UIPopupPurchaseResource.Type.REMOVE_OBSTACLE, currentObj, HUDUser.UseResource.GOLD, gemPrice, numResourceToBuy });
				return;
			}
		}
		else
		{
			if (!HUDUser.Instance.CanPurchase(HUDUser.UseResource.WATER, obsRef.removalCostElixir))
			{
				numResourceToBuy = obsRef.removalCostElixir - HUDUser.Instance.GetWater();
				gemPrice = UIShop.CalcResourceToGem(HUDUser.UseResource.WATER, numResourceToBuy);
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, null, new object[] { UIPopupPurchaseResource.Type.REMOVE_OBSTACLE, currentObj, HUDUser.UseResource.WATER, gemPrice, numResourceToBuy });
				return;
			}
		}

		// With checkBuilder false the free-builder check is skipped entirely.
		if(checkBuilder){
			if(!Director.Instance.currentScreen.IsFreeBuilder()){
				// With no free builder, the popup offers to pay gems for the building nearest to
				// finishing. If its remaining time prices at 0 gems, the popup is skipped and
				// removal proceeds.
				TileObject mostReady = Director.Instance.currentScreen.GetMostFinishBuilding();
				if(mostReady != null){
					int goldNeed = UIShop.CalcTimeToGem(mostReady.GetBuildTimeLeftInt ());
					if(goldNeed > 0){
						UIPopup.Instance.SetContent(UIPopup.PopupType.FREE_BUILDER, null, new object[]{UIPopupFreeBuilder.Type.REMOVE_OBSTACLE, mostReady, this, goldNeed});
						return;
					}
				}
			}
		}

		if (obsRef.removalCostGold != 0)
		{
			// A negative cost stops here after the checks, so nothing is deducted and no timer
			// starts.
			if (obsRef.removalCostGold < 0)
				return;
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, obsRef.removalCostGold);
		}
		else
		{
			if (obsRef.removalCostElixir < 0)
				return;
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, obsRef.removalCostElixir);
		}
			
			
		// The timer starts from server time. FinishRemove later adds the reference buildTime to
		// this start time to schedule a respawn.
		currentObj.StartBuildTime(false, SFSConnector.GetCurrentServerTime());
		UIObjectInfo.Instance.Show (currentObj, true);
		// Marks the game for saving once the cost has been deducted.
		GameData.EnableSaveGame();
	}

	/// <summary>
	/// The isReload flag only suppresses the "found gems" message. Gems, experience text, the
	/// effect and removal all still happen.
	/// </summary>
	public void FinishRemove(TileObject currentObj, bool isReload){
		UIAchievements.UpdateAchievement(3, 1);

		int randomGem = 0;
		if(currentObj.type == Type.BOX_OF_PEARLS){
			// The box of pearls takes its gem value from GameConstants.BOX_PEARLS_VALUE XOR
			// BuildingReference.random and schedules its next random spawn.
			randomGem = GameConstants.BOX_PEARLS_VALUE ^ BuildingReference.random;
			ObstacleManager.RandomSpawnBOPTime();	// box of pearls random spawn
		}else{
			// Random.Range with ints excludes the upper bound, so other obstacles give 0 to 3
			// gems.
			randomGem = UnityEngine.Random.Range(0, 4);
			// Respawn timing is the removal's start time plus the reference buildTime, which is
			// when the removal timer was due to end.
			ObstacleManager.SetRespawnObstacleTime(
				currentObj.startBuildTime.Value.AddSeconds(currentObj.reference.buildTime));
		}

		// Recorded before saving is enabled, so the next save reports this removal once.
		listRemovedObstacle.Add(new RemovedObstacle(currentObj.uId, currentObj.type, randomGem));
		GameData.EnableSaveGame();

		// Show exp
		if(!Global.openingShopOrCampaign){
			// Only the experience value is shown here. Nothing in this method adds the experience
			// itself.
			HUDRoot.Instance.AddFlyTextFollowObject (floor.TileToWorld(GetTopTile()),
			                               "" + currentObj.reference.experienceGained,
			                               Color.blue,
			                               0.15f, 1f, 1f, 0, 0.5f, 0.8f, 80.3f
			                              );
		}

		// Add gem
		if(randomGem > 0){
			HUDUser.Instance.AddResource(HUDUser.UseResource.GEM, randomGem, false);
			if(!Global.openingShopOrCampaign){
				HUDRoot.Instance.AddFlyTextFollowObject (floor.TileToWorld(GetTopTile()),
				                               "" + randomGem,
				                               Color.green,
				                               0, 1f, 1f, 0, 0.5f, 0.8f, 80.3f);
			}

			if(!isReload){
				// A single gem and several gems use different text keys. The name key is built
				// from this object's reference type in upper case plus "_NAME", for example
				// LARGE_TREE becomes "LARGE_TREE_NAME".
				if(randomGem == 1){
					UIVariables.AddVar("name", Localization.instance.Get(reference.type.ToString().ToUpper() + "_NAME"));
					if(!Global.openingShopOrCampaign){
						HUDRoot.Instance.AddFlyText (Vector3.zero,
						                     StringProcessor.GetProcessString ("FlyText_RemoveObstacleFoundGem", true),
						                     Color.white, 0, 3f, false, 1, 0, 0.5f, 0f, true
						                    );
					}
				}else{
					UIVariables.AddVar("gemNum", randomGem.ToString());
					UIVariables.AddVar("name", Localization.instance.Get(reference.type.ToString().ToUpper() + "_NAME"));
					if(!Global.openingShopOrCampaign){
						HUDRoot.Instance.AddFlyText (Vector3.zero,
						                     StringProcessor.GetProcessString ("FlyText_RemoveObstacleFoundMoreGems", true),
						                     Color.white, 0, 3f, false, 1, 0, 0.5f, 0f, true
						                    );
					}
				}
			}
		}

		//Dust Effect or sth
		ShowEffectWhenFinishRemove();

		// Assumes the prefab exists. The object is removed from ObjectManager right away but stays
		// visible while it fades.
		currentObj.buildingPrefab.Fadeout(fadeoutSeconds);

		// Closes the info panel only if this obstacle is the selected object.
		if(ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject == currentObj)
			UIObjectInfo.Instance.Hide(currentObj, false);
		ObjectManager.Instance.Remove(currentObj, true);

		StartCoroutine(DestroyObstacleAfterRemove(currentObj, fadeoutSeconds, currentObj.reference.experienceGained, randomGem));
			
		
	}

	/// <summary>
	/// After the fade delay, destroys the GameObject immediately. It then revalidates whichever
	/// object is selected or being placed, since the freed tiles can change paths and valid
	/// positions.
	/// </summary>
	IEnumerator DestroyObstacleAfterRemove(TileObject currentObj, float delaySeconds, int expGained, int gem){
		yield return new WaitForSeconds(delaySeconds);
		GameObject.DestroyImmediate(currentObj.gameObject);

		if(ObjectManager.Instance.currentObject != null && ObjectManager.Instance.currentObject == currentObj){
			ObjectManager.Instance.currentObject.forcedRecalculatePath = true;
			
			// A selected object that is now on a valid position and not held is put down:
			// FINISH_MOVING, PlaceWall, then back to SELECTING. After that, surrounding blocks are
			// recalculated.
			if(ObjectManager.Instance.currentObject.ValidatePositionWhenFinishObstacle() && !ObjectManager.Instance.currentObject.isHolding)
			{
				ObjectManager.Instance.currentObject.SetState(State.FINISH_MOVING);
				ObjectManager.Instance.currentObject.PlaceWall();
				ObjectManager.Instance.currentObject.SetState(State.SELECTING);
				
				ObjectManager.Instance.CalculateSurroundBlocks();
			}
		}else if(ObjectManager.Instance.tempTileObject != null){
			// Otherwise an object being placed is revalidated and snapped back to the grid before
			// blocks are recalculated.
			ObjectManager.Instance.tempTileObject.forcedRecalculatePath = true;
			ObjectManager.Instance.tempTileObject.ValidatePositionWhenFinishObstacle();
			ObjectManager.Instance.tempTileObject.SnapToWorld(false);

			ObjectManager.Instance.CalculateSurroundBlocks();
		}

	}

	public override void DisplayBuildTimeLeft(){

		// Shows nothing when viewing another player or editing a war layout.
		if(Global.isViewingOther || (Global.isEditMode && EditVillageUI.Instance != null && EditVillageUI.Instance.IsWarLayout()))
			return;

		string timeText = GetBuildTimeLeftString ();

		// Progress is the elapsed fraction. For example, a 10-second removal with 4 seconds left
		// gives (10 - 4) / 10 = 0.6.
		BuildProgress.slider.value = (buildFinishTimeSeconds - GetBuildTimeLeftFloat()) / buildFinishTimeSeconds;

		// While time text exists the removal is still running, so the procedure state is kept
		// cleared.
		if(timeText != null){
			BuildTimeHUD.label.text = timeText;

			canProcedure = false;
			startProcedureTime = null;
		}else{
			canProcedure = true;

			// A null time text means the time is up. The procedure time is taken only once, and
			// FinishBuilding is called.
			if(startProcedureTime == null)
				startProcedureTime = GetProcedureTime();

			FinishBuilding(false, false);
		}
	}
	
	private void ShowEffectWhenFinishRemove(){
		// Picks a destruction effect by type. Graves and the box of pearls get none.
		switch(type){
			case TileObject.Type.MUSHROOM:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsFlowerPlantDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.BUSH:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsFlowerPlantDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.TRUNK1:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDeadTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.TRUNK2:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDeadTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.TRUNK_FALLEN:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsDeadTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.SMALL_TREE:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.MEDIUM_TREE:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.LARGE_TREE:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTreeDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.SMALL_STONE1:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.SMALL_STONE2:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.SMALL_STONE3:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.SMALL_STONE4:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.PILLAR_STONE:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
			case TileObject.Type.LARGE_STONE:
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsRockDestroyed, GetCenterTilePos(), 2.5f);
				break;
		}
	}

	/// <summary>
	/// Each record is serialized once and then dropped. An empty list gives an empty array.
	/// </summary>
	public static JSONArray SaveRemovedObstacles(){
		JSONArray result = new JSONArray();
		for(int i = 0; i < listRemovedObstacle.Count; i++)
			result.Add(listRemovedObstacle[i].ToJsonObject());
		listRemovedObstacle.Clear();
		return result;
	}

	/// <summary>
	/// Refunds the full cost in the same currency Remove charged, chosen by the same nonzero-gold
	/// rule. It then restores the buttons, returns to SELECTING and marks the game for saving.
	/// </summary>
	public void CancelRemove(TileObject currentObj){
		ObstacleReference obsRef = currentObj.reference as ObstacleReference;
		if(obsRef.removalCostGold != 0){
			HUDUser.Instance.AddResource (HUDUser.UseResource.GOLD, obsRef.removalCostGold, false);
		}else{
			HUDUser.Instance.AddResource (HUDUser.UseResource.WATER, obsRef.removalCostElixir, false);
		}
		(currentObj as Obstacle).SetButtonsInfo();
		UIObjectInfo.Instance.Show (currentObj, true);

		currentObj.SetState(State.SELECTING);
		GameData.EnableSaveGame();
	}
	
	/// <summary>
	/// IsObstacle and IsGrave are exact complements: only the two tomb stone types count as graves.
	/// </summary>
	public override bool IsObstacle ()
	{
		switch(type){
		case Type.TOMB_STONE:
			return false;
		case Type.DARK_TOMB_STONE:
			return false;
		default:
			return true;
		}
	}

	public override bool IsGrave ()
	{
		switch(type){
		case Type.TOMB_STONE:
			return true;
		case Type.DARK_TOMB_STONE:
			return true;
		default:
			return false;
		}
	}

	/// <summary>
	/// Turns the sprite gray for eTime. A running animation is stopped and, through Invoke,
	/// restarted eTime seconds later. Outside replays the hit is reported with getHitType 3, which
	/// is then reset to 0.
	/// </summary>
	public override void GetFreeze(int eTime)
	{
		GrayScaleOn(eTime);

        if (isPlayingAnimation)
        {
            Invoke("PlayAnimation", eTime);
            StopAnimation();
        }

        if (!FightScreen.isReplay)
        {
            getHitType = 3;
            BattleEvent.BuildingGetHit(objectIndex, 0, getHitType, eTime);
            getHitType = 0;
        }
	}
	
	public void GrayScaleOn(int eTime)
	{
		Singleton<SpecialEffectManager>.Instance.GrayScaleWallsOn(this.obstacleSprite, 0.25f, eTime);
	}

	/// <summary>
	/// Runs only when no prefab is attached yet. It takes a pooled instance, renames it, parents it
	/// at spriteOffset, and uses its second ShadowClient as the obstacle sprite, so the prefab must
	/// carry at least two.
	/// </summary>
	public override void PreloadBuildingPrefab(string prefabName){
		if(buildingPrefab == null){
			child = MyPoolManager.Spawn(prefabName);
			child.name = prefabName;		// change prefab name to original prefab name
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);
			child.localPosition = spriteOffset;
			buildingPrefab = child.GetComponent<BuildingPrefab>();
			obstacleSprite = child.GetComponents<ShadowClient>()[1];
			
			buildingPrefab.Init(prefabName);
			buildingPrefab.BuildingObject = this;
		}
	}

	/// <summary>
	/// The first call wires the given child as the prefab, and later calls only show its shadows
	/// again. Both paths then refresh the prefab level and stop the selection animation.
	/// </summary>
	public override void CommonInit(Transform child)
	{
		if(buildingPrefab == null){
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);
			child.localPosition = spriteOffset;
			// GetType() here is the runtime class, so the object is renamed to "Obstacle" or to
			// its subclass name.
			name = GetType().ToString();
			buildingPrefab = child.GetComponent<BuildingPrefab>();
			buildingPrefab.Init(prefabName);
			buildingPrefab.BuildingObject = this;
			obstacleSprite = child.GetComponents<ShadowClient>()[1];
		}
		else
		{
			buildingPrefab.ShowAllShadow();
		}
		
		buildingPrefab.SetLevel(level, false, type, true);
		StopAnimateSelecting();
	}
}
