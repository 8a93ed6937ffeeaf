/*
 * Represents one wall piece: it picks a sprite variant from an integer connection code, and it
 * manages its own tile bookkeeping while walls are moved singly or as a row. Build completion and
 * fight-screen setup register the wall with WallManager, and destruction inside the fight screen
 * removes it. WallManager then sends the codes through UpdateWallImage. In edit mode, SetState
 * replaces the base state machine and drives EditingWallManager shapes plus four direction arrows
 * placed on tiles two steps out from startTile. startTile, originalTile, movingValidTile and
 * oldStartTile are kept in step so a moved or rotated row can be written back to the floor map and
 * saved.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class Wall : BuildingAnimation 
{
	/// <summary>
	/// Only written by SetConnectedNumber and the reset paths (ResetAllVariables, Destroy,
	/// ResetInEditMode), which set it back to 0.
	/// </summary>
	public int numWallsConnected = 0;
	public bool isInRow = false;				// to check if this wall object is in a row
	public int listIndex = -1;					// position index in WallManager.listObjects
	private bool canReceiveTouch = true;		// to make sure touching a row of walls only 1 is responded
	/// <summary>
	/// -1 means no variant applied yet, so any non-negative code passes the early return in
	/// UpdateWallImage.
	/// </summary>
	public int currentSpriteIndex = -1;			// check if needed to update UM		
	public int currentSpriteIndexInEditMode = -1;		// check if needed to update UM		
	/// <summary>
	/// With 5, the arrow tiles below sit (5-1)/2 = 2 tiles from startTile.
	/// </summary>
	private int numTileInEditMode = 5;
	
	// update image of wall (magic code)
	public void UpdateWallImage(int val, bool forceUpdate = false) 
	{
		// forceUpdate lets callers redraw the same code after the wall's level or position
		// changed.
		if (currentSpriteIndex == val && !forceUpdate)
			return;
		// Code mapping: 8 gives both sides, 4 right, 2 left; any other value, including 0, 6 or
		// -1, falls through to the pillar sprite.
		if (val == 8)
			wallSprite.ChangeWallSprite("_both", level);
		else if (val == 4)
			wallSprite.ChangeWallSprite("_right", level);
		else if (val == 2)
			wallSprite.ChangeWallSprite("_left", level);
		else
			wallSprite.ChangeWallSprite("_pillar", level);
		currentSpriteIndex = val;
		// Both indices are synced so edit-mode comparisons start from the sprite actually shown.
		currentSpriteIndexInEditMode = val;

	}

	/// <summary>
	/// Edit-mode variant that merges sides: with a stored edit code of 4 or 8, a new 2 shows
	/// "_both" rather than "_left". Example: stored 4, val 2 draws "_both" and stores 2. A later 4
	/// is then compared against 2 and draws "_both" again. Values other than 0, 2, 4 and 8 change
	/// no sprite but are still stored.
	/// </summary>
	public void UpdateWallImageInEditMode(int val) 
	{
	    // Also returns when val equals the non-edit index, so a code already shown by
	    // UpdateWallImage is not redrawn.
	    if (currentSpriteIndex == val || currentSpriteIndexInEditMode == val)
		    return;

		switch (val)
		{
		case 2:
			if (currentSpriteIndexInEditMode == 4 || currentSpriteIndexInEditMode == 8)
			{
				wallSprite.ChangeWallSprite("_both", level);
			}
			else
			{
				wallSprite.ChangeWallSprite("_left", level);
			}
			break;
		case 4:
			if (currentSpriteIndexInEditMode == 2 || currentSpriteIndexInEditMode == 8)
			{
				wallSprite.ChangeWallSprite("_both", level);
			}
			else
			{
				wallSprite.ChangeWallSprite("_right", level);
			}
			break;
		case 8:
			wallSprite.ChangeWallSprite("_both", level);
			break;
		case 0:
			wallSprite.ChangeWallSprite("_pillar", level);
			break;
		}
		currentSpriteIndexInEditMode = val;
	}

	// update image according to current position if wall connect to new position
	public void ResetWallImageDirection() 
	{
		// Forced redraw with the stored code; if that code is still -1, the pillar sprite is drawn
		// and the index stays -1.
		UpdateWallImage(currentSpriteIndex, true);
	}
	
	public override void ResetAllVariables()
	{
		base.ResetAllVariables ();
		// The prefab is reactivated before the fields are cleared, so a wall reused after being
		// hidden is visible again.
		if(!buildingPrefab.gameObject.activeSelf)
		{
			buildingPrefab.gameObject.SetActive(true);
		}

		numWallsConnected = 0;
		listIndex = -1;
		isInRow = false;
		canReceiveTouch = true;
		currentSpriteIndex = -1;
		currentSpriteIndexInEditMode = -1;
		numTileInEditMode = 5;
		canMove = true;
	}

	public void SetOldStartTile(Tile aTile = null)
	{
		if(aTile==null)
		{
			// A null argument falls back to the wall's own startTile.
			oldStartTile = startTile.Clone();
		}
		else
		{
			oldStartTile = aTile.Clone();
		}
	}

	public void SetMovingValidTile(Tile aTile)
	{
		movingValidTile.Copy(aTile);
	}

	public void UpdateOriginalTile()
	{
		originalTile.Copy(startTile);
	}

	public void SetConnectedNumber(int number)
	{
		numWallsConnected = number;
	}

	public override void Awake()
	{
		// Set before base.Awake; spriteOffset is later used as the child's localPosition in
		// PreloadBuildingPrefab and CommonInit.
		spriteScale = new Vector3(1,1,1);
		spriteOffset = new Vector3(0,0,6);
		base.Awake();
	}
	
	#region	INIT
	/// <summary>
	/// Walls read no extra data from the JSON array.
	/// </summary>
	public override void SubInit(JSONArray dataArr){}
	#endregion
	

	
	#region GET HIT
	public override void GetFreeze (int eTime)
	{
		GrayScaleOn(eTime);
		if(isPlayingAnimation) 
		{
			// The resume is scheduled before the animation is stopped; Invoke takes eTime as
			// seconds.
			Invoke("PlayAnimation", eTime);
			StopAnimation();
		}
        if(!FightScreen.isReplay)
		{
			// The hit is reported with type 3 and then set back to 0, so the freeze type does not
			// linger in getHitType. Replays skip the report.
			getHitType = 3;
			BattleEvent.BuildingGetHit(objectIndex, 0f, getHitType, eTime);
			getHitType = 0;
		}
	}
	#endregion
	
	#region BUILDING STUFF
	public override void PrepareAfterInit ()
	{
		reference.groupType = 1;
		// A newly initialised wall starts as a pillar until WallManager supplies a connection
		// code.
		UpdateWallImage(0);
	}

	public void GrayScaleOn(int eTime)
	{		
		Singleton<SpecialEffectManager>.Instance.GrayScaleWallsOn(wallSprite, 0.25f, eTime);
	}
	
	public override void SetButtonsInfoEditMode ()
	{
		uiObjectInfo.Clear();
		// "Select row" appears only when startTile is on the floor and WallManager finds a
		// connected wall there; "remove" is always offered.
		if(floor.IsValidTile(startTile) && WallManager.HasWallConnect(startTile))
			uiObjectInfo.Add(UIObjectInfo.ButtonType.SELECT_ROW);
		uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
	}

	public override void SetButtonsInfo ()
	{
		base.SetButtonsInfo ();
		if(!Global.isViewingOther)
		{
			if(floor.IsValidTile(startTile) && WallManager.HasWallConnect(startTile))
				uiObjectInfo.Add(UIObjectInfo.ButtonType.SELECT_ROW);
   			// Example: at level 8 with maxLevel 10 both upgrade buttons show; at level 5 only the
   			// gold one; at max level neither.
   			if(level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);			
   			if(level < reference.maxLevel && level > 7)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
		}
	}

	
	public override void SetInfoBarType ()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);		
	}
	#endregion

	#region DESTROY SEQUENCE
	public override void RemoveAroundWalls ()
	{
		// remove from WallManager after within FightScreen
		if(Director.Instance.IsFightScreen())
			WallManager.Remove(this);
	}

	public override void AddDestroyAchievement ()
	{
		UIAchievements.UpdateAchievement(9, 1);
	}
	#endregion


	#region	FINISH BUILDING STUFF
	public override void FinishBuilding (bool isReload, bool changeTarget = false)
	{
		// Clearing the index makes the next UpdateWallImage call redraw even if the code is
		// unchanged.
		currentSpriteIndex = -1;
		// changeTarget is always passed as false, whatever the caller gave.
		base.FinishBuilding (isReload, false);

		// An upgrade finishing does not add the wall to WallManager a second time.
		if(!isUpgrading)
			WallManager.Add(this, isReload);
	}

	public override void FinishBuildingCallback ()
	{
		// Runs after build completion so WallManager can redraw this wall with its connection
		// code.
		WallManager.UpdateImage(this, true);
	}

	public override void InitDataForFightScreen ()
	{
		base.InitDataForFightScreen ();
		// Fight-screen walls register with isReload true, the same flag used when reloading built
		// walls.
		WallManager.Add(this, true);
	}
	#endregion
	
	#region MISC
	public override void Destroy()
	{
		// Row and sprite bookkeeping are cleared before base.Destroy so a reused instance starts
		// without stale links.
		listIndex = -1;
		numWallsConnected = 0;
		currentSpriteIndex = -1;
		isJumpEffect = false;
		base.Destroy();
	}

	public void Rotate(Wall anchor)
	{
		// rotate this wall 90 degree clockwise around the anchor
		Tile tmpTile = startTile.Rotate(anchor.startTile, true);
		// Only startTile changes; the floor map is moved separately by UpdatePositionInFloorMap,
		// from originalTile to startTile.
		startTile.Copy(tmpTile);
	}

	public void SetTileOccupied()
	{
		floor.SetTiles(startTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
	}

	public void SetStartTileInRows(Tile newTile)
	{
		startTile.Copy(newTile);
	}

	public void UpdatePositionInFloorMap()
	{
		try
		{
			// Moves this wall's occupied tiles in the current screen from originalTile to
			// startTile.
			Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
		}
		catch(System.ArgumentNullException ex)
		{
			Debug.LogError("ArgumentNullException " + ex.ToString());
		}
		catch(System.Exception ex)
		{
			Debug.LogError("Second ArgumentNullException " + ex.ToString());
		}
	}

	protected override Tile GetValidTileToSave ()
	{
		// While moving or part of a dragged row, the last valid tile is saved instead of the
		// possibly invalid startTile.
		if(state == State.MOVING || isInRow) 
			return movingValidTile;
		else 
		   	return startTile;
	}

	public void ResetInEditMode()
	{
		listIndex = -1;
		numWallsConnected = 0;
		// The wall is left as a pillar until connections are computed again.
		UpdateWallImage(0);
	}

    public void ResetCurrentImageIndex()
    {
        currentSpriteIndex = -1;
		currentSpriteIndexInEditMode = -1;
    }
	#endregion

	#region EditMode
	public override bool UnSelect (bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false)
	{
		// On a touch lift-off the edit-wall shapes are kept; any other unselect stops them first.
		if(!touchLiftOff)
		{
			if(EditingWallManager.Instance != null)
			{
				EditingWallManager.Instance.StopShapes(true);
			}
		}
		
		return base.UnSelect(cancelPurchase, touchLiftOff, isForce, isInEditMode);
	}

	public override void AddDirectionArrows (bool forceAdd = false)
	{
  		// Outside edit mode, or when forced, the base arrows are used; the edit-mode path below
  		// depends on EditingWallManager's per-direction wall counts.
  		if(!Global.isEditMode || forceAdd)
		{
			base.AddDirectionArrows(false);
		}
		else
		{
			// With two or fewer walls available there is nothing to drag out, so no arrows are
			// shown.
			if(EditingWallManager.Instance.numWallAvailable <=2) { return;}
			if(Director.Instance.currentScreenId != 1) { return; }	// only show in edit mode screen.

			// Existing arrows are only faded back in rather than spawned again.
			if(directionArrows != null)
			{
				SpriteManager.ColorTo(directionArrows.go, new Color(1,1,1,1), fadeTime);
				return;
			}
			directionArrows = MyPoolManager.Spawn("DirectionArrows").GetComponent<DirectionArrows>();
			directionArrows.trans.parent = thisTransform;

			//NW
			Vector3 worldPos = floor.TileToWorld(GetNorthWestTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			worldPos.Set(worldPos.x - Floor.tileWidth/2, worldPos.y, worldPos.z);
			directionArrows.spriteNW.transform.position = worldPos;
			// A direction with fewer than 2 walls hides its arrow; otherwise the arrow ping-pongs
			// a quarter tile back toward the wall.
			if(EditingWallManager.Instance.wallInfo.numWallUp<2)
			{
				directionArrows.spriteNW.gameObject.SetActive(false);
			}
			else
			{
				worldPos.Set(worldPos.x + Floor.tileWidth/4, worldPos.y, worldPos.z-Floor.tileHeight/4);
				AnimateArrowsWhileSelectingWall(directionArrows.spriteNW.gameObject, worldPos);
			}

			// NE
			worldPos = floor.TileToWorld(GetNorthEastTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			worldPos.Set(worldPos.x + Floor.tileWidth/2, worldPos.y, worldPos.z);
			directionArrows.spriteNE.transform.position = worldPos;
			if(EditingWallManager.Instance.wallInfo.numWallRight<2)
			{
				directionArrows.spriteNE.gameObject.SetActive(false);
			}
			else
			{
				worldPos.Set(worldPos.x - Floor.tileWidth/4, worldPos.y, worldPos.z-Floor.tileHeight/4);
				AnimateArrowsWhileSelectingWall(directionArrows.spriteNE.gameObject, worldPos);
			}

			//SE
			worldPos = floor.TileToWorld(GetSouthEastTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			worldPos.Set(worldPos.x + Floor.tileWidth/2, worldPos.y, worldPos.z);
			directionArrows.spriteSE.transform.position = worldPos;
			if(EditingWallManager.Instance.wallInfo.numWallDown<2)
			{
				directionArrows.spriteSE.gameObject.SetActive(false);
			}
			else
			{
				worldPos.Set(worldPos.x - Floor.tileWidth/4, worldPos.y, worldPos.z + Floor.tileHeight/4);
				AnimateArrowsWhileSelectingWall(directionArrows.spriteSE.gameObject, worldPos);
			}

			// SW
			worldPos = floor.TileToWorld(GetSouthWestTileEditMode(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			worldPos.Set(worldPos.x - Floor.tileWidth/2, worldPos.y, worldPos.z);
			directionArrows.spriteSW.transform.position = worldPos;
			if(EditingWallManager.Instance.wallInfo.numWallLeft<2)
			{
				directionArrows.spriteSW.gameObject.SetActive(false);
			}
			else
			{
				worldPos.Set(worldPos.x + Floor.tileWidth/4, worldPos.y, worldPos.z + Floor.tileHeight/4);
				AnimateArrowsWhileSelectingWall(directionArrows.spriteSW.gameObject, worldPos);
			}

			// Starts fully transparent so the arrows fade in.
			SpriteManager.SetColor(directionArrows.go, new Color(1, 1, 1, 0));
			SpriteManager.ColorTo(directionArrows.go, new Color(1, 1, 1, 1), fadeTime);
			
		}
	}

	public override void DespawnArrows()
	{
		if(directionArrows != null)
		{
			// Tweens are cancelled before the object returns to the pool, and the reference is
			// cleared so the next AddDirectionArrows spawns fresh arrows.
			StopAnimateArrows();
			directionArrows.Reset();
			MyPoolManager.Despawn(directionArrows.trans);
			directionArrows = null;
		}
	}

	private void AnimateArrowsWhileSelectingWall(GameObject obj, Vector3 newPos)
	{
		// Any running tween is cancelled first so repeated calls do not stack; setRepeat(-1) loops
		// until cancelled.
		LeanTween.cancel(obj);
		LeanTween.move(obj, newPos, colorAnimateSeconds).setLoopPingPong().setRepeat(-1);
	}

	private void StopAnimateArrows()
	{
		LeanTween.cancel(directionArrows.spriteNW.gameObject);
		LeanTween.cancel(directionArrows.spriteNE.gameObject);
		LeanTween.cancel(directionArrows.spriteSE.gameObject);
		LeanTween.cancel(directionArrows.spriteSW.gameObject);

	}

	public Tile GetNorthWestTileEditMode()
	{
		// Tile offsets are (numTileInEditMode-1)/2 = 2 with the default 5; the x or y axis and
		// sign differ per direction.
		return new Tile(startTile.xPos, startTile.yPos - (numTileInEditMode-1)/2);
	}

	public Tile GetNorthEastTileEditMode()
	{
		return new Tile(startTile.xPos + (numTileInEditMode-1)/2, startTile.yPos);
	}

	public Tile GetSouthEastTileEditMode()
	{
		return new Tile(startTile.xPos, startTile.yPos + (numTileInEditMode-1)/2);
	}

	public Tile GetSouthWestTileEditMode()
	{
		return new Tile(startTile.xPos - (numTileInEditMode-1)/2, startTile.yPos);
	}
	#endregion

	public override void PreloadBuildingPrefab(string prefabName)
	{
		// Runs only once per wall: the spawned child is parented with spriteOffset, and the
		// BuildingPrefab and ShadowClient components are cached for sprite changes.
		if (buildingPrefab == null)
		{
			child = MyPoolManager.Spawn(prefabName);
			child.name = prefabName;
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);
			child.localPosition = spriteOffset;
			buildingPrefab = child.GetComponent<BuildingPrefab>();
			wallSprite = child.GetComponent<ShadowClient>();
			buildingPrefab.Init(prefabName);
			buildingPrefab.BuildingObject = this;
		}
	}

	public override void CommonInit (Transform child)
	{
		// Without a prefab, the given child is adopted the same way; otherwise the existing prefab
		// just shows its shadows. Both paths then set the level and stop the selection animation.
		if (buildingPrefab == null)
		{
			Utils.SetLayerRecursively(child.gameObject, "Default");
			Utils.SetParent(thisTransform, child);
			child.localPosition = spriteOffset;
			name = this.GetType ().ToString ();
			buildingPrefab = child.GetComponent<BuildingPrefab> ();
			wallSprite = child.GetComponent<ShadowClient> ();
			buildingPrefab.Init(prefabName);
			buildingPrefab.BuildingObject = this;
		}
		else
		{
			buildingPrefab.ShowAllShadow();
		}
		buildingPrefab.SetLevel(level,false,type,true);
		
		StopAnimateSelecting();
	}

	public override void SetState (TileObject.State newState)
	{
		// Outside edit mode the base state machine runs; the rest is the edit-mode version, which
		// also drives wall shapes and sprites.
		if(!Global.isEditMode)
		{
			base.SetState(newState);
		}
		else
		{
			SetShadowTempStatic();
			// oldState is recorded first because the SELECTING branch chooses its pickup animation
			// from it.
			oldState = state;
			state = newState;
			switch (state) 
			{
			case State.PLACED: 
				
				if (ObjectManager.Instance.tempTileObject == null)
				{
					BaseResourceBuilding.ShowCollectButtons();
				}
				if(IsResourceBuilding())
					 ShowHideCollectMarkPoint(true);
				if(eventHandler != null)
					eventHandler.SendMessage("ResetCurrentObject");
				movingOffset = Vector3.zero;
				StopAnimateSelecting();
				HideSelectionHighLight();
				// A placed wall drops back to depth 0 and layer 0 after the lift applied while
				// moving.
				buildingPrefab.SetZdepth(0);
				wallSprite.UpdateLayerWall(0);
				ResetGrassObject(0);
				break;

			case State.SELECTING: 
				markedFrameId = Global.frameId;
				if (!BuildingReference.IsTombStone(type) && objectManager.tempTileObject == null)
				{
					NameLabel.FadeIn();
					if (listType != BuildingReference.ListType.DECORATIONS && listType != BuildingReference.ListType.OBSTACLES 	&&  type != TileObject.Type.BUILDERS_HUT && !IsHero())
					{
						LevelLabel.FadeIn();
					}
					UIManager.Instance.ShowButtonsInfo(this);
				}
				if (BuildingReference.IsBuilding (type)){
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnABuilding, GetCenterTilePos(), 2,ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING)+0.1f);
				}
				
				if (BuildingReference.IsRock (type)){
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnAStone, GetCenterTilePos(), 2,ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING)+0.1f);
				}

				if (BuildingReference.IsTree (type)){
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnATree, GetCenterTilePos(), 2,ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING)+0.1f);
				}

				if (BuildingReference.IsBush (type)){
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsTouchOnABush, GetCenterTilePos(), 2,ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING)+0.1f);
				}

				// The pickup animation and sound play only when re-selecting from a placed or
				// moved state; the sound also waits until the screen has loaded.
				if(oldState == State.PLACED || oldState == State.FINISH_MOVING || oldState == State.MOVING)
				{
					AnimateScale();
					AnimateSelecting();
					if(Global.isScreenLoaded)
					{
						AudioManager.Instance.PlayPickupSound(type);
					}
				}
				if(oldState == State.MOVING)
				{
					wallSprite.UpdateLayerWall(0);
				}
				if(!IsInConstruction && IsDefensiveBuilding()){
					buildingPrefab.ShowUnit(true);
				}
				buildingPrefab.SetZdepth(0);
				HideSelectionHighLight();
				movingOffset = Vector3.zero;
		 		// Old shapes are stopped before ShowShapes(true) so only this wall's shapes
		 		// remain.
		 		EditingWallManager.Instance.StopShapes(true);
				ShowShapes(true);

				break;

			case State.MOVING: 
				BaseResourceBuilding.HideCollectButtons();
				if(!IsDecoration() && !IsBomb()) 
					UIManager.Instance.HideButtonsInfo(this);	// hide info of defensive buildings

				buildingPrefab.ResetZdepth();

				// Lifts the wall by the MOVE_BUILDING depth minus its shadow height, and the wall
				// layer follows that lift.
				movingOffset = Vector3.up * ( ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
				ValidatePosition();
				if(!IsInConstruction && IsDefensiveBuilding()){
					buildingPrefab.ShowUnit(false);
				}
				if(IsWall())
				{
					wallSprite.UpdateLayerWall(movingOffset.y);
					WallManager.StartMoving(this);
				}
				ShowShapes(false);
				// A dragged wall is drawn as a pillar because its neighbours no longer match.
				UpdateWallImageInEditMode(0);
				break;

			case State.FINISH_MOVING:
				movingOffset = Vector3.zero;
				BaseResourceBuilding.ShowCollectButtons();
				UIManager.Instance.HideButtonsInfo(this); // for editmode
				NameLabel.FadeOut();
				if (listType != BuildingReference.ListType.DECORATIONS && 
				    listType != BuildingReference.ListType.OBSTACLES && type != TileObject.Type.BUILDERS_HUT)
				{
					LevelLabel.FadeOut();
				}

				if (BuildingReference.IsBuilding (type) && hasMoved){
					EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, GetCenterTilePos(), 2.5f, -1000);
				}
				// When dropped on an invalid spot, the original tiles are marked occupied again
				// (obstacle for obstacles and graves).
				if(!isInValidTile)
				{
					if(IsObstacle() || IsGrave())
					{
						floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OBSTACLE);
					}
					else
					{
						floor.SetTiles(originalTile, numTilesOneSideOccupied, Tile.Type.OCCUPIED);
					}
				}
				if(!IsInConstruction && IsDefensiveBuilding()){
					buildingPrefab.ShowUnit(true);
				}
				if(objectManager.tempTileObject == null  && !originalTile.IsInvalid())
				{		
					// reverse ero tiles & occuppied tiles
					if(!originalTile.IsEqual(startTile))
					{
						Director.Instance.currentScreen.ItemToNewPlace(originalTile, startTile, numTilesOneSideOccupied, this);
						Director.Instance.currentScreen.ItemFinishMoving(this.go);
					}
					
					if(type == TileObject.Type.TOWN_HALL)
					{
						CalculateGatePos();
					}
					
					// Invalidating originalTile makes the next move start from fresh bookkeeping
					// and blocks a second floor-map move.
					originalTile.BeInvalid();
				}
				RemoveDirectionArrows();
				break;
			}
			SnapToWorld();
			// hasMoved is cleared only after a valid finishing move, so an invalid drop keeps it
			// set.
			if(isInValidTile && hasMoved && state == State.FINISH_MOVING)
			{
				hasMoved = false;
			}
			
			SetStatusLabel(newState);
		    
			SubUpdateWhenSelect();
		}
	}

	protected override void UpdateLayerWall ()
	{
		// The wall sprite's layer follows the current vertical lift, which is 0 when not moving.
		wallSprite.UpdateLayerWall(movingOffset.y);
}

	
	// place wall (singel or linked wall row) at new position
	public void PlaceWall()
	{
		// The labels are faded here because the edit-mode PLACED branch of SetState does not fade
		// them.
		RemoveDirectionArrows();

		NameLabel.FadeOut();
		if (listType != BuildingReference.ListType.DECORATIONS && listType != BuildingReference.ListType.OBSTACLES && type != TileObject.Type.BUILDERS_HUT)
		{
			LevelLabel.FadeOut();
		}

		SetState( State.PLACED );
	}

	/// <summary>
	/// Shows the shapes.
	/// </summary>
	/// <param name="show">If set to <c>true</c> show.</param>
	public void ShowShapes(bool show = true)
	{
		// Acts only in edit mode with the edit UI present. Showing shapes needs a building holder
		// for this type and level; without a holder, a selected movable wall just gets forced
		// arrows.
		if(Global.isEditMode && EditVillageUI.Instance != null)
		{
			BuildingHolderScript bHolder = EditVillageUI.Instance.GetBuildingHolder(type, level);

			if( bHolder != null)
			{
				if(show)
					StartCoroutine(DoShowShapes(bHolder));
				else
				{
					EditingWallManager.Instance.StopShapes(true);

					// Hiding shapes while moving swaps in the forced base arrows.
					if(state == State.MOVING && canMove)
					{
						DespawnArrows();
						AddDirectionArrows(true);
					}
				}
			}
			else
			{
				if(state == State.SELECTING && canMove)
				{
					DespawnArrows();
					AddDirectionArrows(true);
				}
			}
		}	
	}

	IEnumerator DoShowShapes(BuildingHolderScript bHolder)
	{
		// Waits until the end of the frame before showing shapes sized by the holder's available
		// quantity. Then non-forced arrows are added, which use the per-direction wall counts.
		yield return new WaitForEndOfFrame();
		EditingWallManager.Instance.ShowShapes(this, bHolder.QuantityAvailable);
						
		if(state == State.SELECTING && canMove)
		{
			DespawnArrows();
			AddDirectionArrows(false);
		}
	}

	protected override void HandleButtonDown(UniTouch touch)
	{
		if(!Global.isEditMode)
		{
			base.HandleButtonDown(touch);
		}
		else
		{
			base.HandleButtonDown (touch);
			
			// Flags a touch that lands back on the original tile of the wall being edited.
			if(EditingWallManager.Instance.wallInfo.currentObj != null 
			   && floor.WorldToTile(touch).IsEqual(EditingWallManager.Instance.wallInfo.originalTile))
			{
				EditingWallManager.Instance.touchToOriginWall = true;
			}
		}
	}

    public override bool IsTouchingButton(UniTouch touch)
    {
		// if editing walls --> not allow bring up caller bar
		if(EditingWallManager.Instance != null && EditingWallManager.Instance.isDragging)
		{
			// Arrows and highlight are cleared here because the button check is skipped while
			// dragging.
			RemoveDirectionArrows();
			HideSelectionHighLight();
			return false;
		}
		return base.IsTouchingButton(touch);
    }
     

    public void UnselectWhileDraggingWalls()
    {
        // Same cleanup as IsTouchingButton's dragging case, without any touch test.
        RemoveDirectionArrows();
        HideSelectionHighLight();
    }
}
