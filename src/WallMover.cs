/*
 * Treats a straight run of walls as one movable object. Capture takes a touched wall, gathers the
 * connected row or column around it, clears their floor tiles and lifts them into a selecting
 * state. The touch handlers and Rotate then move or turn the whole run, and Release writes each
 * wall back to its tile, marks the floor occupied, stops row movement and may recalculate pathing.
 * Layout is a start tile plus a numXTilesOccupied by numYTilesOccupied footprint in which one side
 * is 1, and wall i always sits at startTile shifted i tiles along the long side. The class also
 * prices and performs a batch upgrade of the run in gold or water, and draws the green or red
 * footprint highlight and the four direction arrows.
 */
using UnityEngine;
using System.Collections.Generic;

public class WallMover : TileObject
{
	#region VARIABLES
	/// <summary>
	/// Footprint of the run in tiles: one side is 1 and the other is the run's length.
	/// SelectOtherWalls sets them and Rotate swaps them.
	/// </summary>
	private int numXTilesOccupied;
	private int numYTilesOccupied;

	/// <summary>
	/// Last footprint known to be valid. Release restores it when the run ends on an invalid spot,
	/// and EmptyPosition clears exactly this rectangle of the floor.
	/// </summary>
	private int oldNumXTilesOccupied;
	private int oldNumYTilesOccupied;

	/// <summary>
	/// Footprint paired with movingValidTile, which UnSelect restores when the current spot is
	/// invalid. Within this class only Rotate updates them.
	/// </summary>
	private int movingValidNumXTiles;
	private int movingValidNumYTiles;

	/// <summary>
	/// Walls of the run, ordered so that index i sits i tiles from startTile along the long side.
	/// Rotate reverses the list when needed to keep this order.
	/// </summary>
	private List<Wall> walls;
	private List<ShadowClient> shadowClients;

	/// <summary>
	/// The wall that was touched to capture the run. Rotate uses it as the pivot, and it supplies
	/// the level shown after an upgrade.
	/// </summary>
	private Wall anchorWall;

	/// <summary>
	/// Raised only around the UnSelect call in HandleButtonPress, so that Release reselects the
	/// wall under the finger.
	/// </summary>
	private bool shouldSelectTouchedWall = false;
	
	/// <summary>
	/// When true, Release places the anchor and ends the interaction. When false, Release leaves
	/// the anchor in SELECTING. Activate sets it, and HandleButtonLiftOff clears it before its own
	/// Release call.
	/// </summary>
	public bool shouldFinish;
	/// <summary>
	/// Guards Capture and Release so a run is captured once and released once.
	/// </summary>
	public bool isActive;
	/// <summary>
	/// True only while UpgradeWalls upgrades each wall and re-enters row movement.
	/// </summary>
	public bool isUpgradingRow;

	/// <summary>
	/// Level shown on the anchor's label. It comes from the reference at capture and from the
	/// anchor after an upgrade.
	/// </summary>
	public int wallMoverLevel;
	#endregion
	
	/// <summary>
	/// Pooled arrows instance. It is null when nothing is spawned, and AddDirectionArrows and
	/// DespawnArrows both rely on that.
	/// </summary>
	protected Transform arrows;
	private float fadeTime = 0.2f;
	/// <summary>
	/// Set by Rotate and cleared by Capture. Release uses it to recalculate paths even when the
	/// start tile ends where it began.
	/// </summary>
	private bool rotated = false;

	public HUDUser.UseResource selectedUpgradeResource = HUDUser.UseResource.GOLD;

	public override bool IsPlacedInEdit(){ return false; }
	#region METHODS
	/// <summary>
	/// Turns off saving and per-frame updates until Activate, and creates the list before any
	/// Capture fills it.
	/// </summary>
	private void Start() 
	{
		shouldUpdate = false;
		shouldSave = false;
		type = Type.NULL;
		walls = new List<Wall>();
	}
	
	public void Init(Floor aFloor) 
	{
		floor = aFloor;
	}
	
	/// <summary>
	/// Returns every per-capture field to its default and keeps the walls list as it is.
	/// </summary>
	public override void ResetAllVariables() 
	{
		base.ResetAllVariables();

		numXTilesOccupied = 0;
		numYTilesOccupied = 0;

		oldNumXTilesOccupied = 0;
		oldNumYTilesOccupied = 0;

		movingValidNumXTiles = 0;
		movingValidNumYTiles = 0;

		anchorWall = null;
		shouldSelectTouchedWall = false;
		
		shouldFinish = false;
		isActive = false;
		isUpgradingRow = false;

		wallMoverLevel = 0;
		
		arrows = null;
		rotated = false;
		selectedUpgradeResource = HUDUser.UseResource.GOLD;
	}
	
	/// <summary>
	/// Order matters here. The run and its footprint must be found before InitTiles copies them
	/// into the old, original and moving-valid tiles. The old rectangle is emptied before
	/// ValidatePosition so the run does not collide with its own tiles. SnapToWorld places the
	/// group before MoveWallsIn, called with firstTime, lifts each wall and records its original
	/// tile.
	/// </summary>
	public void Capture(Wall wall) 
	{
		// A second Capture while a run is held is ignored.
		if (isActive)
			return;
		
		// Stops any shape editing first, if that manager exists.
		if(EditingWallManager.Instance != null)
			EditingWallManager.Instance.StopShapes(true);

		anchorWall = wall;
		reference = wall.reference;
		wallMoverLevel = reference.level;

		walls.Clear();
		SelectOtherWalls();

		InitTiles();
		UnselectAnchorWall();
		EmptyPosition();
		ValidatePosition();
		SnapToWorld();
		MoveWallsIn(true);
		
		Activate();
		
		ShowSelectionHighLight(true);
		AddDirectionArrows();
		SetButtonsInfo();
		BaseResourceBuilding.HideCollectButtons();
		rotated = false;
	}

	/// <summary>
	/// Sums the next-level gold cost of each wall below maxLevel whose next level passes the town
	/// hall check. An empty run costs 0. Example: three walls with next-level costs 100, 100 and
	/// 200, where the 200 one fails the check, give 200.
	/// </summary>
	public int GetUpgradeGoldCost()
	{
		int cost = 0;
		for(int i=0; i<walls.Count; ++i)
		{
			if(walls[i].reference.level < walls[i].reference.maxLevel)
			{
				if(walls[i].nextLevelReference.PassTownHallRequireToUpgrade())
					cost += walls[i].nextLevelReference.buildCostGold;
			}
		}
		return cost;
	}
	
	/// <summary>
	/// Same rule as the gold cost, but sums buildCostElixir, which this class spends as water.
	/// </summary>
	public int GetUpgradeWaterCost()
	{
		int cost = 0;
		for(int i=0; i<walls.Count; ++i)
		{
			if(walls[i].reference.level < walls[i].reference.maxLevel)
			{
				if(walls[i].nextLevelReference.PassTownHallRequireToUpgrade())
					cost += walls[i].nextLevelReference.buildCostElixir;
			}
		}
		return cost;
	}

	/// <summary>
	/// True when no wall is below its maxLevel, which includes an empty list.
	/// </summary>
	private bool IsAllMaxLevel()
	{
		bool isAllMaxLevel = true;
		for(int i=0; i<walls.Count; ++i)	
		{
			if(walls[i].reference.level < walls[i].reference.maxLevel)
				isAllMaxLevel = false;
		}
		return isAllMaxLevel;
	}

	/// <summary>
	/// True only when every wall is at level 8 or higher, so a single lower wall hides the water
	/// upgrade button. An empty list gives true.
	/// </summary>
	private bool CanUpgradeWater()
	{
		bool canUpgradeWater = true;
		for(int i=0; i<walls.Count; ++i)
		{
			if(walls[i].reference.level < 8)
				canUpgradeWater = false;
		}
		return canUpgradeWater;
	}
	
	/// <summary>
	/// Prices the run in the selected resource. If the player can pay, it hands off to
	/// CheckFreeBuilder with the upgrade-walls type. Otherwise it opens the purchase popup with the
	/// shortfall and its gem price. Example: a cost of 500 with 320 gold held passes a shortfall of
	/// 180, both raw and through CalcResourceToGem.
	/// </summary>
	public void CheckUpgradeWalls()
	{
		int cost;
		if(selectedUpgradeResource == HUDUser.UseResource.GOLD)
			cost = GetUpgradeGoldCost();
		else
			cost = GetUpgradeWaterCost();

		if(HUDUser.Instance.CanPurchase(selectedUpgradeResource, cost))
			CheckFreeBuilder(UIPopupPurchaseResource.Type.UPGRADE_WALLS);
		else
		{
			// Both branches build the same argument array. They differ only in whether the
			// shortfall is measured against gold or water.
			if(selectedUpgradeResource == HUDUser.UseResource.GOLD)
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, 
				                            null, 
				                            new object[] {UIPopupPurchaseResource.Type.UPGRADE_WALLS, this, selectedUpgradeResource,
					UIShop.CalcResourceToGem(selectedUpgradeResource, cost - HUDUser.Instance.GetGold()),
					cost - HUDUser.Instance.GetGold()});
			else
				UIPopup.Instance.SetContent(UIPopup.PopupType.PURCHASE_RESOURCE, 
				                            null, 
				                            new object[] {UIPopupPurchaseResource.Type.UPGRADE_WALLS, this, selectedUpgradeResource,
					UIShop.CalcResourceToGem(selectedUpgradeResource, cost - HUDUser.Instance.GetWater()),
					cost - HUDUser.Instance.GetWater()});
		}
	}
	
	/// <summary>
	/// Deducts the whole run's cost before any wall upgrades, so the cost is summed over the
	/// pre-upgrade levels. MoveWallsIn is then called again so each upgraded wall rejoins row
	/// movement. Afterwards the state returns to SELECTING and the anchor's label shows its new
	/// level.
	/// </summary>
	public void UpgradeWalls()
	{
		isUpgradingRow = true;

		if(selectedUpgradeResource == HUDUser.UseResource.GOLD)
			HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, GetUpgradeGoldCost());
		else
			HUDUser.Instance.DeductResource(HUDUser.UseResource.WATER, GetUpgradeWaterCost());

		for(int i = 0; i < walls.Count; ++i)
		{
			walls[i].UpgradeWall();
		}
		
		MoveWallsIn();
		
		isUpgradingRow = false;
		wallMoverLevel = anchorWall.level;
		
		// SetState(SELECTING) recomputes movingOffset from the depth map, so the current lift is
		// saved here and put back after the call.
		Vector3 tempOffset = movingOffset;
		SetState(State.SELECTING);
		movingOffset = tempOffset;

		SnapToWorld();

		anchorWall.LevelLabel.SetText(Localization.instance.Get("TextLevel") + " " + wallMoverLevel);
		ShowSelectionHighLight(isInValidTile);
	}
	
	/// <summary>
	/// Measures how far the connected walls reach on each axis from the anchor and keeps the longer
	/// one; a tie goes to the row. Example: a reach of x 3 to 7 and y 5 to 6 gives 4 &gt;= 1, so
	/// the result is a row starting at (3, anchor y) with a 5 by 1 footprint.
	/// </summary>
	private void SelectOtherWalls()
	{
		int mostLeft = WallManager.FindMostLeftWallTileXIndex(anchorWall);
		int mostRight = WallManager.FindMostRightWallTileXIndex(anchorWall);
		int mostUp = WallManager.FindMostUpWallTileYIndex(anchorWall);
		int mostDown = WallManager.FindMostDownWallTileYIndex(anchorWall);
		
		if (mostRight - mostLeft >= mostDown - mostUp)
		{
			walls = WallManager.GetWallRow(mostLeft, mostRight, anchorWall.startTile.yPos);
			startTile = new Tile(mostLeft, anchorWall.startTile.yPos);
			numXTilesOccupied = mostRight - mostLeft + 1;
			numYTilesOccupied = 1;
		}
		else
		{
			walls = WallManager.GetWallColumn(mostUp, mostDown, anchorWall.startTile.xPos);
			startTile = new Tile(anchorWall.startTile.xPos, mostUp);
			numYTilesOccupied = mostDown - mostUp + 1;
			numXTilesOccupied = 1;
		}
	}
	
	/// <summary>
	/// The anchor was selecting on its own. It goes back to PLACED and drops its arrows, so only
	/// the run's state and arrows remain.
	/// </summary>
	private void UnselectAnchorWall()
	{
		anchorWall.SetState(State.PLACED);
		anchorWall.RemoveDirectionArrows();
	}
	
	/// <summary>
	/// Seeds oldStartTile, originalTile and movingValidTile from the fresh start. Later fallbacks
	/// and Release's moved check then compare against the captured spot.
	/// </summary>
	private void InitTiles() 
	{
		oldStartTile = startTile.Clone();
		originalTile.Copy(startTile);

		oldNumXTilesOccupied = numXTilesOccupied;
		oldNumYTilesOccupied = numYTilesOccupied;
		
		movingValidTile.Copy(startTile);
		UpdateWallsMovingValidTiles();
	}
	
	/// <summary>
	/// markedFrameId lets UnSelect ignore a deselect that arrives in the same frame as the capture.
	/// </summary>
	private void Activate() 
	{
		SetState(State.SELECTING);
		
		shouldUpdate = true;
		isActive = true;
		
		markedFrameId = Global.frameId;
		shouldFinish = true;
	}
	
	public bool IsActive() 
	{
		return isActive;
	}

	private void MoveWallsOut()
	{
		for (int i = 0; i < walls.Count; i++) 
		{
			walls[i].shadowClients[0].UpdateLayerWall(0f);
		}
	}
	
	/// <summary>
	/// Flags each wall as part of the row, stops its own update and starts row movement with a tile
	/// offset. In a column the first wall gets 1 and the rest 2; in a row the last wall gets 1 and
	/// the rest 4. The trailing booleans are true for the last wall of a column and for the first
	/// wall of a row.
	/// </summary>
	private void MoveWallsIn(bool firstTime = false)	
	{
		if(numXTilesOccupied == 1)
		{
			int normalOffsetTileCount = 2;
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].isInRow = true;
				walls[i].shouldUpdate = false;
				WallManager.StartMovingByRows(walls[i], (i == 0 ) ? 1 : normalOffsetTileCount, firstTime, (i == walls.Count - 1), true);
				
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}
		else
		{
			int normalOffsetTileCount = 4;
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].isInRow = true;
				walls[i].shouldUpdate = false;
				WallManager.StartMovingByRows(walls[i], (i == walls.Count - 1) ? 1 : normalOffsetTileCount, firstTime, true, (i == 0));
				
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}

		// Only the capture call records original tiles, so later calls from rotation and upgrade
		// keep the tiles from capture.
		if(firstTime)
			UpdateWallsOriginalTiles();
	}
	
	/// <summary>
	/// Commits the run. Each wall gets its tile by index, is snapped, marked occupied, reindexed
	/// and taken out of row movement. These are done in four separate passes, so every wall has its
	/// tile before any wall is marked or reindexed. Rows walk the last two passes from the end,
	/// columns from the start.
	/// </summary>
	public void Release(bool removeFromBlockPath = true) 
	{
		if (!isActive)
			return;
		
		// At an invalid spot the run falls back to the last moving-valid tile and the last valid
		// footprint.
		if (!isInValidTile)
		{
			startTile.Copy(movingValidTile);
			numXTilesOccupied = oldNumXTilesOccupied;
			numYTilesOccupied = oldNumYTilesOccupied;
		}

		if (numXTilesOccupied == 1)
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				Tile targetTile = startTile.Translate(0, i);
				walls[i].SetStartTile(targetTile);
				walls[i].isInRow = false;
				walls[i].shouldUpdate = true;
				walls[i].SnapToWorld();			
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
			
			for (int i = 0; i < walls.Count; i++)
			{
				walls[i].SetTileOccupied();
			}
			
			for (int i = 0; i < walls.Count; i++)
			{
				WallManager.ResetReferenceIndexes(walls[i]);
			}
			
			for (int i = 0; i < walls.Count; i++)
			{
				WallManager.StopMovingByRows(walls[i]);
			}
		}
		else
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].SetStartTile(startTile.Translate(i, 0));
				walls[i].shouldUpdate = true;
				walls[i].isInRow = false;
				walls[i].SnapToWorld();
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
			
			for (int i = 0; i < walls.Count; i++)
			{
				walls[i].SetTileOccupied();
			}
			
			for (int i = walls.Count - 1; i >= 0; i--)
			{
				WallManager.ResetReferenceIndexes(walls[i]);
			}
			
			for (int i = walls.Count - 1; i >= 0 ; i--)
			{
				WallManager.StopMovingByRows(walls[i]);
			}
		}
	
		// Only a valid spot updates the floor map. With shouldFinish set, the anchor is placed
		// and, after a press, the touched wall is reselected. Without it, the anchor stays
		// selecting with no old tile.
		if (isInValidTile)	
		{
			UpdateWallsInFloorMap();
			if(shouldFinish)
			{
				anchorWall.SetState(State.PLACED);
				anchorWall.UnSelect(false, false, false);
				EffectManager.Instance.Add(EffectReference.Type.AllBuildingsPlaceOnGround, thisTransform, 2.5f);

				if (shouldSelectTouchedWall)
				{
					// HandleButtonDown measured the touch offset from startTile, so adding it back
					// gives the tile under the finger.
					Tile touchedTile = startTile + touchedOffsetTile;
					
					for (int i = 0; i < walls.Count; i++)
					{
						if (walls[i].startTile.IsEqual(touchedTile))
						{
							walls[i].SetOldStartTile(null);
							walls[i].SetState(State.SELECTING);
							
							break;
						}
					}
				}
			}
			else
			{
				// -1 stops the same-frame guard in UnSelect from matching.
				markedFrameId = -1;
				anchorWall.SetOldStartTile(null);
				anchorWall.SetState(State.SELECTING);
				
				anchorWall.isInValidTile = true;
			}
		}
		else
		{
			anchorWall.SetState(State.PLACED);
			anchorWall.UnSelect(false, false, false);
		}
		
		// Paths are recalculated when the run moved, ended invalid or was rotated.
		// AddWallsBuildingToList passes false to skip this.
		if (!originalTile.IsEqual(startTile) || !isInValidTile || rotated)
		{
			if (removeFromBlockPath)
				ObjectManager.Instance.RecalculatePathWallRow(walls);
		}
		
		if (Global.isScreenLoaded)
			AudioManager.Instance.PlayPlaceSound(TileObject.Type.WALL);

		isActive = false;
	}
	
	/// <summary>
	/// Uses the same per-index layout as UpdateTileWallPosition and also resets each shadow layer.
	/// </summary>
	private void UpdateWallsPositions()
	{
		if (numXTilesOccupied == 1)
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				Tile targetTile = startTile.Translate(0, i);
				walls[i].SetStartTileInRows(targetTile);
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}
		else
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].SetStartTileInRows(startTile.Translate(i, 0));
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}
	}
	
	/// <summary>
	/// Puts wall i at startTile plus (0, i) in a column or (i, 0) in a row. Example: a row of three
	/// starting at (3,5) gives (3,5), (4,5) and (5,5).
	/// </summary>
	private void UpdateTileWallPosition()
	{
		if (numXTilesOccupied == 1)
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				Tile targetTile = startTile.Translate(0, i);
				walls[i].SetStartTileInRows(targetTile);
			}
		}
		else
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].SetStartTileInRows(startTile.Translate(i, 0));
			}
		}
	}
	
	/// <summary>
	/// Turns the run about the anchor. Each other wall rotates itself around it, the footprint
	/// sides swap, and the list is reversed if needed so walls[0] can become startTile. Valid spots
	/// are saved as fallbacks both before and after the turn, so a rotation that lands on an
	/// invalid spot still releases to the last valid layout.
	/// </summary>
	public void Rotate()
	{
		if (isInValidTile)
		{
			oldNumXTilesOccupied = numXTilesOccupied;
			oldNumYTilesOccupied = numYTilesOccupied;
			oldStartTile.Copy(startTile);
		}

		// Rotate rows
		for (int i = 0; i < walls.Count; i++)
		{
			if (walls[i] != anchorWall)
				walls[i].Rotate(anchorWall);
		}

		// Rotate multiRow
		Tile firstTile = walls[0].startTile;
		Tile lastTile = walls[walls.Count - 1].startTile;
		
		// firstTile and lastTile are read after the per-wall rotation, so they hold the new
		// positions. Example: a new row with walls at x 7, 6 and 5 is reversed so that x 5 comes
		// first.
		if (numXTilesOccupied == 1)
		{
			numXTilesOccupied = numYTilesOccupied;
			numYTilesOccupied = 1;
			
			if (firstTile.xPos > lastTile.xPos)
				walls.Reverse();
		}
		else
		{
			numYTilesOccupied = numXTilesOccupied;
			numXTilesOccupied = 1;

			if (firstTile.yPos > lastTile.yPos)
				walls.Reverse();
		}

		// SetStartTile also validates, which sets isInValidTile for the check below.
		SetStartTile(walls[0].startTile.Clone());
		movingOffset = Vector3.zero;
		
		SnapToWorld();
		
		if (isInValidTile)
		{
			oldNumXTilesOccupied = numXTilesOccupied;
			oldNumYTilesOccupied = numYTilesOccupied;
			oldStartTile.Copy(startTile);
			
			movingValidTile.Copy(startTile);
			movingValidNumXTiles = numXTilesOccupied;
			movingValidNumYTiles = numYTilesOccupied;
			UpdateWallsMovingValidTiles();
		}
		
		MoveWallsIn();
		// Lifts the group to the move-building depth, measured from the shadowPos that SnapToWorld
		// just computed.
		movingOffset = Vector3.up *	(ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
		for (int i = 0; i < walls.Count; i++)	
		{
			walls[i].SnapToWorld();
			walls[i].shadowClients[0].UpdateLayerWall(140f);
		}
		
		ShowSelectionHighLight(isInValidTile);
		AddDirectionArrows();

		rotated = true;
	}

	/// <summary>
	/// Stores each wall's fallback tile using the same per-index layout as the positions.
	/// </summary>
	private void UpdateWallsMovingValidTiles()
	{
		if (numXTilesOccupied == 1)
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].SetMovingValidTile(startTile.Translate(0, i));
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}
		else
		{
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].SetMovingValidTile(startTile.Translate(i, 0));
				walls[i].shadowClients[0].UpdateLayerWall(0f);
			}
		}
	}
	
	private void UpdateWallsOriginalTiles()
	{
		for (int i = 0; i < walls.Count; i++)
		{
			walls[i].UpdateOriginalTile();
			walls[i].shadowClients[0].UpdateLayerWall(0f);
		}
	}
	
	private void UpdateWallsInFloorMap()
	{
		for (int i = 0; i < walls.Count; i++)	
		{
			walls[i].UpdatePositionInFloorMap();
			walls[i].shadowClients[0].UpdateLayerWall(0f);
		}
	}
	
	/// <summary>
	/// Copies into the existing startTile and returns whether the new spot validates.
	/// </summary>
	public override bool SetStartTile(Tile tile) 
	{
		startTile.Copy(tile);
		return ValidatePosition();
	}

	/// <summary>
	/// Rotation is offered only when the run has more than one wall. Removal is always offered.
	/// </summary>
	public override void SetButtonsInfoEditMode ()
	{
		uiObjectInfo.Clear();
		
		if (walls.Count > 1)
			uiObjectInfo.Add(UIObjectInfo.ButtonType.ROTATE_ROW);
		
		uiObjectInfo.Add(UIObjectInfo.ButtonType.REMOVE_IN_EDIT_MODE);
	}

	/// <summary>
	/// Sends the whole run to the edit list. It drops arrows and selection, releases without path
	/// recalculation, adds each wall from last to first, removes the walls from surrounding blocks
	/// and empties the list. This object is left PLACED.
	/// </summary>
	public void AddWallsBuildingToList()
	{
		RemoveDirectionArrows();
		UnSelect(false,true);
		Release(false);
		if (walls != null)
		{
			for (int i = walls.Count - 1; i >= 0; i--) 
			{
				EditVillageUI.Instance.AddBuildingToList(walls[i], 1, true);
			}
		}

		ObjectManager.Instance.RemoveWallListFromSurroundBlocks(walls, true);
		walls.Clear();
		
		if (ObjectManager.Instance.currentObject != null) 
		{
			ObjectManager.Instance.currentObject.UnSelect();
			ObjectManager.Instance.ResetCurrentObject();
		}
		
		SetState(State.PLACED);
	}

	/// <summary>
	/// Upgrade buttons appear only for a run of two or more walls with at least one wall below max.
	/// Each resource button also needs the total cost to fit within that resource's capacity, and
	/// water additionally needs every wall at level 8 or higher.
	/// </summary>
	public override void SetButtonsInfo()
	{
		uiObjectInfo.Clear();
		if (walls.Count > 1)
		{
			uiObjectInfo.Add(UIObjectInfo.ButtonType.ROTATE_ROW);

			if(!IsAllMaxLevel()) // If upgradeable
			{
				if(GetUpgradeGoldCost() <= HUDUser.Instance.GetMaxGoldCapacity())
					uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_GOLD);

				if(CanUpgradeWater() && GetUpgradeWaterCost() <= HUDUser.Instance.GetMaxWaterCapacity())
					uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_MULTI_WALL_ELIXIR);
			}
		}
	}
	
	/// <summary>
	/// Records the previous state, then acts by case. PLACED clears the offset and the current
	/// object. SELECTING refreshes the arrows and buttons and lifts every shadow. MOVING
	/// revalidates. FINISH_MOVING returns the run to oldStartTile.
	/// </summary>
	public override void SetState(State newState) 
	{
		oldState = state;
		state = newState;

		switch (newState) 
		{
		case State.PLACED:
			if(ObjectManager.Instance.tempTileObject == null)
				BaseResourceBuilding.ShowCollectButtons();

			if(eventHandler != null)
				eventHandler.SendMessage("ResetCurrentObject");
			
			movingOffset = Vector3.zero;
			break;
			
		case State.SELECTING:
			markedFrameId = Global.frameId;
			if (canMove)
			{
				RemoveDirectionArrows();
				AddDirectionArrows();
			}
			
			if (!BuildingReference.IsTombStone(type) && objectManager.tempTileObject == null)
				UIManager.Instance.ShowButtonsInfo(this);
			
			HideSelectionHighLight();
			
			// The lift is the distance from the current shadow height up to the move-building
			// depth.
			movingOffset = Vector3.up *	(ZDepthMap.Get(ZDepthMap.Type.MOVE_BUILDING) - shadowPos.y);
			
			for (int i = 0; i < walls.Count; i++)	
			{
				walls[i].shadowClients[0].UpdateLayerWall(movingOffset.y);
			}
			
			break;
			
		case State.MOVING:
			ValidatePosition();
				
			break;
			
		case State.FINISH_MOVING:
			movingOffset = Vector3.zero;
			BaseResourceBuilding.ShowCollectButtons();
			UIManager.Instance.HideButtonsInfo(this);
			
			if (objectManager.tempTileObject == null && !originalTile.IsInvalid())
			{
				originalTile.BeInvalid();
			}
			
			// Snaps back to the last validated tile and makes it the fallback as well.
			SetStartTile(oldStartTile);
			movingValidTile.Copy(startTile);
			
			RemoveDirectionArrows();
			break;
		}

		if (isInValidTile && hasMoved)
		{
			if (state == State.FINISH_MOVING)
				hasMoved = false;
		}
	}
	
	/// <summary>
	/// The end tile is inclusive: a start of (3,5) with a 5 by 1 footprint gives (7,5).
	/// </summary>
	public override Tile GetEndTile() 
	{
		return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos + numYTilesOccupied - 1);
	}
	
	/// <summary>
	/// Last row at the start column; for a one-row run this equals startTile.
	/// </summary>
	public override Tile GetBottomTile() 
	{
		return new Tile(startTile.xPos, startTile.yPos + numYTilesOccupied - 1);
	}
	
	public override Tile GetTopTile()
	{
		return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos);
	}
	
	/// <summary>
	/// The bottom tile shifted one left and one down.
	/// </summary>
	public override Tile GetLowestSurroundTile()
	{
		return GetBottomTile().Translate(-1, 1);
	}
	
	protected override void StopAnimateSelecting() 
	{
	}
	
	/// <summary>
	/// Midpoint between the start tile's left point and the end tile's right point.
	/// </summary>
	public override Vector3 GetCenterTilePos() 
	{
		return (floor.LeftTileToWorld(startTile, 0f) + floor.RightTileToWorld(GetEndTile(), 0f)) * 0.5f;
	}
	
	/// <summary>
	/// Centres shadowPos between the first and last tiles, adds movingOffset and nudges it 0.01
	/// down. It places this transform there, moved back in z by numTilesOneSideOccupied / 2 tile
	/// heights. Then it lays out every wall by index and updates each wall's shadow position and
	/// layer.
	/// </summary>
	public override void SnapToWorld(bool firstInit = false) 
	{
		endTile = GetEndTile();
		
		Vector3 firstPos = floor.TileToWorld(startTile, 0f);
		Vector3 lastPos = floor.TileToWorld(endTile, 0f);
		
		shadowPos = (firstPos + lastPos) * 0.5f + movingOffset;	
		shadowPos = new Vector3(shadowPos.x, shadowPos.y - 0.01f, shadowPos.z);
		
		float temp = (numTilesOneSideOccupied / 2) * floor.GetTileHeight();
		
		thisTransform.position = new Vector3(shadowPos.x, shadowPos.y, shadowPos.z - temp);
		
		UpdateTileWallPosition();
		
		for (int i = 0; i < walls.Count; i++)
		{
			int xPos = walls[i].startTile.xPos;
			int yPos = walls[i].startTile.yPos;
			walls[i].shadowClients[0].UpdatePositionWallInRow(xPos, yPos);
			walls[i].shadowClients[0].UpdateLayerWall(140f);
		}
		
		// firstInit skips the highlight. Otherwise it is redrawn only while moving, or while
		// selecting with a temp object.
		if (!firstInit)
		{
			if(state == State.MOVING || (objectManager.tempTileObject != null && state == State.SELECTING))
				ShowSelectionHighLight(isInValidTile);
		}
	}

	/// <summary>
	/// Same as ValidatePosition, but a valid result also saves the current footprint as the last
	/// valid one.
	/// </summary>
	public override bool ValidatePositionWhenFinishObstacle()
	{
		// invalid the old position
		if (floor.IsValidTile(oldStartTile))
			floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
		
		if (CanBePlaced(startTile.xPos, startTile.yPos))
		{
			isInValidTile = true;
			oldNumXTilesOccupied = numXTilesOccupied;
			oldNumYTilesOccupied = numYTilesOccupied;
			
			oldStartTile.Copy(startTile);
			return true;
		}
		else
		{
			isInValidTile = false;
			return false;
		}
	}
	
	/// <summary>
	/// Clears the old square of numTilesOneSideOccupied tiles before testing, so the run does not
	/// block itself. On success, oldStartTile moves to the new spot.
	/// </summary>
	public override bool ValidatePosition() 
	{
		// invalid the old position
		if (floor.IsValidTile(oldStartTile))
			floor.SetTiles(oldStartTile, numTilesOneSideOccupied, Tile.Type.EMPTY);
		
		if (CanBePlaced(startTile.xPos, startTile.yPos))
		{
			isInValidTile = true;
			oldStartTile.Copy(startTile);
			return true;
		}
		else
		{
			isInValidTile = false;
			return false;
		}
	}
	
	/// <summary>
	/// Clears the exact old rectangle instead of a square; Capture needs this before its first
	/// validation.
	/// </summary>
	private void EmptyPosition()
	{
		floor.SetTiles(oldStartTile.xPos, oldStartTile.yPos, oldNumXTilesOccupied, oldNumYTilesOccupied, Tile.Type.EMPTY);
	}
	
	/// <summary>
	/// At a valid spot, lift-off settles the run: it is snapped at rest, its state reset, and
	/// Release runs with shouldFinish cleared so the anchor stays selecting. At an invalid spot
	/// only the walls are resnapped and an error sound plays, and the run stays held.
	/// </summary>
	protected override void HandleButtonLiftOff()
	{
		// Lift-off is ignored while a popup animates.
		if(Global.isAnimatingPopup)
			return;
		
		isHolding = false;
		
		switch (state) 
		{
		case State.SELECTING:
		case State.MOVING:
		case State.FINISH_MOVING:
			if(isInValidTile) 
			{
				UnSelect(false, true);
				
				StopAnimateSelecting();
				
				if (BuildingReference.IsBuilding(type) && hasMoved && Global.isScreenLoaded) 
					AudioManager.Instance.PlayPlaceSound(TileObject.Type.WALL);
				
				if (objectManager.tempTileObject == null && !originalTile.IsInvalid()) 
				{
					originalTile.BeInvalid();
				}
				
				movingOffset = Vector3.zero;
				SnapToWorld();
				
				if (isInValidTile && hasMoved && state == State.MOVING && objectManager.tempTileObject == null)
					hasMoved = false;
				
				if (objectManager.tempTileObject == null)
				{
					RemoveDirectionArrows();
					SetState(State.SELECTING);
				}
				else
					SetState(State.MOVING);
				
				ResetGrassObject(movingOffset.y);
				
				shouldFinish = false;
				Release();
				HideSelectionHighLight();
			}
			else
			{
				for (int i = 0; i < walls.Count; i++)	
				{
					walls[i].SnapToWorld();
					walls[i].shadowClients[0].UpdateLayerWall(140f);
				}
				
				AudioManager.Instance.PlaySound("incorrectPlace");
			}
			
			break;
		}
	}
	
	/// <summary>
	/// Records the touch's tile offset from startTile, which Release later uses to find the touched
	/// wall.
	/// </summary>
	protected override void HandleButtonDown(UniTouch touch) 
	{
		isButtonTouchCancelled = false;
		
		switch (state) 
		{
		case State.PLACED:
			break;
			
		case State.SELECTING:
			hasMoved = false;
			
			originalTile.Copy(startTile);
			touchedOffsetTile = floor.WorldToTile(touch) - startTile;
			break;
			
		case State.MOVING:
			touchedOffsetTile = floor.WorldToTile(touch) - startTile;
			break;
			
		case State.FINISH_MOVING:
			break;
		}
	}
	
	/// <summary>
	/// A press while selecting deselects the run and then reselects the wall under the finger, with
	/// shouldSelectTouchedWall raised only for that UnSelect.
	/// </summary>
	protected override void HandleButtonPress(UniTouch touch) 
	{
		switch (state) 
		{
		case State.PLACED:
			break;
			
		case State.SELECTING:
			shouldSelectTouchedWall = true;
			UnSelect();
			shouldSelectTouchedWall = false;
			break;
		}
		
		isButtonTouchCancelled = true;
	}
	
	/// <summary>
	/// Refuses a non-forced deselect in the same frame the run was selected. Otherwise an invalid
	/// spot falls back to movingValidTile and its footprint, the group is snapped and the shadows
	/// reset. Unless called from lift-off, it also releases the run and returns it to PLACED.
	/// </summary>
	public override bool UnSelect(bool cancelPurchase = false, bool touchLiftOff = false, bool isForce = false, bool isInEditMode = false) 
	{
		if (markedFrameId == Global.frameId && state == State.SELECTING && !isForce)
			return false;
		
		if (!isInValidTile)
		{
			startTile.Copy(movingValidTile);
			numXTilesOccupied = movingValidNumXTiles;
			numYTilesOccupied = movingValidNumYTiles;
		}

		SnapToWorld();
		for (int i = 0; i < walls.Count; i++)	
		{
			walls[i].shadowClients[0].UpdateLayerWall(0f);
		}

		if (!touchLiftOff)
		{
			RemoveDirectionArrows();
			Release();
			shouldUpdate = false;
			SetState(State.PLACED);
		}
		
		HideSelectionHighLight();
		UIManager.Instance.HideButtonsInfo(this);
		
		return true;
	}
	
	/// <summary>
	/// Despawns any earlier highlight before spawning a green or red one, so only one exists at a
	/// time.
	/// </summary>
	public override void ShowSelectionHighLight(bool isValidPos) 
	{
		if (highlightSelection != null) 
		{
			MyPoolManager.Despawn(highlightSelection);
			highlightSelection = null;
		}
		
		if (isValidPos)
		{
			highlightSelection = MyPoolManager.Spawn("SelectionGreen");
			isHighlightSelectionValid = true;
		}
		else
		{
			highlightSelection = MyPoolManager.Spawn("SelectionRed");
			isHighlightSelectionValid = false;
		}
		
		highlightSelection.parent = thisTransform;
		highlightSelection.position = new Vector3(shadowPos.x, movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT), shadowPos.z);

		// ajust the scale to manipulate the number of tiles of the wall
		Transform tempTransform = highlightSelection.Find("Plane");
		// The plane's axes are swapped against the footprint: x scales by numY and z by numX, and
		// the texture tiles to match. Example: a 5 by 1 row scales x by 1 and z by 5, with a
		// texture scale of (1, 5).
		tempTransform.localScale = new Vector3(highLightLocalScale.x * numYTilesOccupied, 
		                                       highLightLocalScale.y, 
		                                       highLightLocalScale.z * numXTilesOccupied);
		tempTransform.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(numYTilesOccupied, numXTilesOccupied));
		ResetGrassObject(movingOffset.y);
	}

	public override void HideSelectionHighLight()
	{
		if (highlightSelection != null)	
		{
			MyPoolManager.Despawn(highlightSelection);
			highlightSelection = null;
			isHighlightSelectionValid = false;
		}
	}
	
	/// <summary>
	/// Middle of the top edge, rounded down: a width of 5 gives an offset of 2, a width of 4 gives
	/// 1.
	/// </summary>
	public Tile GetNorthWestTile()
	{
		return new Tile(startTile.xPos + (numXTilesOccupied - 1)/2, startTile.yPos);
	}
	
	public Tile GetNorthEastTile()
	{
		return new Tile(startTile.xPos + numXTilesOccupied - 1, startTile.yPos + (numYTilesOccupied - 1)/2);
	}

	public Tile GetSouthEastTile()
	{
		return new Tile(startTile.xPos + (numXTilesOccupied - 1)/2, startTile.yPos + numYTilesOccupied - 1);
	}
	
	public Tile GetSouthWestTile()
	{
		return new Tile(startTile.xPos, startTile.yPos + (numYTilesOccupied - 1)/2);
	}
	
	/// <summary>
	/// Works only on screen id 1. It reuses the arrows if already spawned, places NW, NE, SE and SW
	/// at the edge-middle tiles half a tile outward, and fades them in from transparent over
	/// fadeTime.
	/// </summary>
	public override void AddDirectionArrows(bool forceAdd = false)
	{
		if(Director.Instance.currentScreenId != 1)
			return;

		Transform tempTransform;
		Vector3 tempPos;
		Vector3 tempPos1 = Vector3.zero;
		
		// add arrows
		if (arrows == null)
			arrows = MyPoolManager.Spawn("DirectionArrows");
		
		arrows.parent = thisTransform;

		// The parity of the longer side picks the layout: a run of 5 is odd, a run of 4 is even. A
		// 1 by 1 run counts as odd.
		bool isOddSize = true;
		if (numXTilesOccupied > numYTilesOccupied)
			isOddSize = (numXTilesOccupied % 2 != 0);
		else
			isOddSize = (numYTilesOccupied % 2 != 0);

		if (isOddSize)
		{
			tempTransform = arrows.Find("NW");
			tempPos = floor.TileToWorld(GetNorthWestTile(), 
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
			
			tempTransform = arrows.Find("NE");
			tempPos = floor.TileToWorld(GetNorthEastTile(), 
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
			
			tempTransform = arrows.Find("SE");
			tempPos = floor.TileToWorld(GetSouthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
			
			tempTransform = arrows.Find("SW");
			tempPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
		}
		else if (numXTilesOccupied > numYTilesOccupied)
		{
			// For an even row the middle falls between two tiles, so NW and SE sit halfway between
			// the rounded-down tile's edge and a point half a tile further along.
			tempTransform = arrows.Find("NW");
			tempPos = floor.TileToWorld(GetNorthWestTile(),
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos1.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempPos.Set(tempPos.x, tempPos.y, tempPos.z + Floor.tileHeight/2);
			tempTransform.position = (tempPos + tempPos1)/2;
			

			tempTransform = arrows.Find("SE");
			tempPos = floor.TileToWorld(GetSouthEastTile(),
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos1.Set(tempPos.x + Floor.tileWidth, tempPos.y, tempPos.z + Floor.tileHeight/2);
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = (tempPos + tempPos1)/2;
			
			tempTransform = arrows.Find("NE");
			tempPos = floor.TileToWorld(GetNorthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
			
			tempTransform = arrows.Find("SW");
			tempPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
		}
		else
		{
			// For an even column the same halfway placement is applied to NE and SW instead.
			tempTransform = arrows.Find("NW");
			tempPos = floor.TileToWorld(GetNorthWestTile(),
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;

			tempTransform = arrows.Find("SE");
			tempPos = floor.TileToWorld(GetSouthEastTile(),
			                            movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = tempPos;
			
			tempTransform = arrows.Find("NE");
			tempPos = floor.TileToWorld(GetNorthEastTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos1.Set(tempPos.x + Floor.tileWidth, tempPos.y, tempPos.z - Floor.tileHeight/2);
			tempPos.Set(tempPos.x + Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = (tempPos + tempPos1)/2;
			

			tempTransform = arrows.Find("SW");
			tempPos = floor.TileToWorld(GetSouthWestTile(), movingOffset.y + ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			tempPos1.Set(tempPos.x, tempPos.y, tempPos.z - Floor.tileHeight/2);
			tempPos.Set(tempPos.x - Floor.tileWidth/2, tempPos.y, tempPos.z);
			tempTransform.position = (tempPos + tempPos1)/2;
		}

		SpriteManager.SetColor(arrows.gameObject, new Color(1f,1f,1f,0f));
		SpriteManager.ColorTo(arrows.gameObject, new Color(1f,1f,1f,1f), fadeTime);
	}
	
	public override void RemoveDirectionArrows()
	{
		if (arrows != null)
			DespawnArrows();
	}

	public override void DespawnArrows()
	{
		if (arrows != null)	
		{
			MyPoolManager.Despawn(arrows);
			arrows = null;
		}
	}
	#endregion
}
