/*
 * Runs a hero unit: it shows a health bar, a crown that carries the target's level, and a regen
 * time label, and it walks to a random stand tile around its target object or back to its home
 * object. Substart must run first, since it sets hit points, speed, stand tiles and target, shows
 * the HUD and initializes the UnitSelector. Path callbacks choose a new stand tile and search
 * again when the target moves or the path stops being valid. GoToSleep and StartGuard flip
 * isMovingHome, which decides whether GetTargetTile aims at the home position or at the chosen
 * stand tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitHero : UnitBasic {
	public HUDSlider healthProgress;
	private HUDButton crownImage;
	public HUDText regenTimeLabel;
	
	private float topSprite;
	private UnitSelector selectorControl;
	private Transform healthPoint;

	/// <summary>
	/// Tiles the hero may stand on around its target; randomIndex picks one of them, and
	/// GetTargetTile reads standPos[randomIndex] when not moving home.
	/// </summary>
	private List<Tile> standPos = new List<Tile>();

	/// <summary>
	/// These HUD offsets are added on top of the HealthPoint child's local z; for example, with z
	/// 40 the crown lands at (-38.3, 0, 46) from its spawned local position.
	/// </summary>
	private Vector3 healthBarPos = new Vector3(-24, 0, 6);
	private Vector3 crownPos = new Vector3(-38.3f, 0, 6);
	private Vector3 regenTimePos = new Vector3(3, 0, 12);
	
	/// <summary>
	/// Spawns the crown from the pool on first access, needing a child named "HealthPoint" to place
	/// it; later reads return the same instance until RemoveCrownImage clears it.
	/// </summary>
	public HUDButton CrownImage {
		get {
			if (crownImage == null)	{
				if (healthPoint == null) {	healthPoint = this.transform.Find("HealthPoint");	}
				Transform btnCrown = MyPoolManager.Spawn("BtnHeroCrown");
				
				Utils.SetParent(thisTransform, btnCrown);
				topSprite = healthPoint.localPosition.z;
				
				Utils.SetParent(thisTransform, btnCrown);
				btnCrown.localPosition = btnCrown.localPosition + crownPos + new Vector3(0, 0, topSprite);
				crownImage = btnCrown.GetComponent<HUDButton>();
				crownImage.Init(true, false);
			}
			return crownImage;
		}
	}
	
	/// <summary>
	/// Returns the crown to the pool and nulls the field, so the next CrownImage read spawns a
	/// fresh one.
	/// </summary>
	public void RemoveCrownImage() {
		if (crownImage != null) {
			crownImage.RemoveButton();
			MyPoolManager.DespawnPrefab(crownImage.transform);
			crownImage = null;
		}
	}

	
	/// <summary>
	/// Spawned lazily like CrownImage, from the "BuildTimeLabel" pool entry, and placed with
	/// regenTimePos above the HealthPoint height.
	/// </summary>
	public HUDText RegenTimeLabel {
		get {
			if (healthPoint == null) {	healthPoint = this.transform.Find("HealthPoint");	}
			if (regenTimeLabel == null)	{
				Transform buildTimeHUD = MyPoolManager.Spawn("BuildTimeLabel");				
				Utils.SetParent(thisTransform, buildTimeHUD);
				topSprite = healthPoint.localPosition.z;
				
				Utils.SetParent(thisTransform, buildTimeHUD);
				buildTimeHUD.localPosition = buildTimeHUD.localPosition + regenTimePos + new Vector3(0, 0, topSprite);
				regenTimeLabel = buildTimeHUD.GetComponent<HUDText>();
				regenTimeLabel.Init();
			}
			return regenTimeLabel;
		}
	}
	
	public void RemoveBuildTimeHUD() {
		if (regenTimeLabel != null) {
			MyPoolManager.DespawnPrefab(regenTimeLabel.transform);
			regenTimeLabel = null;
		}
	}

	
	/// <summary>
	/// Spawned lazily like CrownImage, from the "HeroHealthBar" pool entry, and placed with
	/// healthBarPos.
	/// </summary>
	public HUDSlider HealthProgress {
		get {
			if (healthPoint == null) {	healthPoint = this.transform.Find("HealthPoint");	}
			if (healthProgress == null)	{
				Transform healthBar = MyPoolManager.Spawn("HeroHealthBar");
				
				Utils.SetParent(thisTransform, healthBar);
				topSprite = healthPoint.localPosition.z;
				
				Utils.SetParent(thisTransform, healthBar);
				healthBar.localPosition = healthBar.localPosition + healthBarPos + new Vector3(0, 0, topSprite);
				healthProgress = healthBar.GetComponent<HUDSlider>();
				healthProgress.Init(true);
			}
			return healthProgress;
		}
	}

	public void RemoveHealthProgress() {
		if(healthProgress != null) {
			healthProgress.RemoveSlider();
			MyPoolManager.DespawnPrefab(healthProgress.transform);
			healthProgress = null;
		}
	}
	
	public override void DestroyItems() {
		RemoveHealthProgress();
		RemoveCrownImage();
		selectorControl.UnSelect();
		RemoveBuildTimeHUD();
	}
	
	/// <summary>
	/// Checks the backing fields rather than the properties, so hiding or showing never spawns HUD
	/// items that do not yet exist.
	/// </summary>
	public override void HideAnimator (bool isHide) {
		if (isHide) {
			if (healthProgress != null) {
				HealthProgress.MoveOutOfView();
			}
			if (crownImage != null) {
				CrownImage.MoveOutOfView();
			}
			if (regenTimeLabel != null) {
				regenTimeLabel.MoveOutOfView();
			}
		} else {
			if (healthProgress != null) {
				healthProgress.MoveBackToView();
			}
			if (crownImage != null) {
				crownImage.MoveBackToView();
			}
			if (regenTimeLabel != null) {
				regenTimeLabel.MoveBackToView();
			}
		}
		base.HideAnimator (isHide);
	}

	/// <summary>
	/// Keeps the current speed in oldSpeed so GoToSleep and StartGuard can set speed from it later;
	/// a sleeping start runs at 1.5 times that speed (4 becomes 6) and is shifted -6 on z.
	/// </summary>
	public override void Substart(List<Tile> targetPos, TileObject targetTile, bool isSleep) { 
		hitPoints = 10.0f;

		isMovingHome = isSleep;
		oldSpeed = moveSpeed;
		if (isMovingHome) {
			moveSpeed = moveSpeed * 1.5f;
			thisTransform.position = thisTransform.position + new Vector3(0, 0, -6);
		}
		
		standPos = targetPos;
		
		targetObj = targetTile;		
		this.HealthProgress.Show();
		this.CrownImage.SetText(targetObj.reference.level.ToString());
		CrownImage.Show();
		
		
		// The UnitSelector must sit on the same object; its Init reads targetObj, so targetObj has
		// to be set before this call.
		selectorControl = this.gameObject.GetComponent<UnitSelector>();
		selectorControl.Init( SoldierReference.GetUnitAttackRange(unitType));
					
	}
	
	public override void SetTarget(TileObject tileObject) {				
		this.SetRandomIndex();
		
		// When the wall path and the move path end on the same point, a new stand tile is chosen
		// and the search restarts; otherwise the hero runs the current path, with the home center
		// added when it is heading home.
		if (targetObj != null) {
			if (wallPath.Count > 0 && movePath.Count > 0 && wallPath[wallPath.Count - 1] == movePath[movePath.Count - 1]) {
				standPos = targetObj.GetRunTile();				
				this.SetRandomIndex();
				this.ResearchTarget();
			}
			else {

				this.isGetPos = false;
				isJumping = false;
				if (isMovingHome) {
					movePath.Add(homeObject.GetCenterTilePos());
				}	
				
				pathCount = movePath.Count;
				if (pathCount > 0) {
					this.UpdateMoveDirection(movePath[0]);
				}
				SetState(UnitBaseObject.State.RUN, spriteDirection);
			}
		}		
	}

	/// <summary>
	/// With more than one stand tile it rerolls until the index differs from the previous one; with
	/// a single tile the loop never runs and the index is 0.
	/// </summary>
	public override void SetRandomIndex()
	{
		int randomTmp = Random.Range (0, standPos.Count);			
		while (randomTmp == randomIndex && standPos.Count > 1) {
			randomTmp = Random.Range(0, standPos.Count);
		}
		
		randomIndex = randomTmp;
	}	
	
	/// <summary>
	/// A hero heading home faces center, is shifted -6 on z and sleeps; any other hero starts
	/// working at its stand tile.
	/// </summary>
	public override void ReachDestination() {
		isReachDestination = true;
		
		if (isMovingHome) {
			isFaceLeft = false;
			spriteDirection = DortefenCharacter.Substate.CENTER;
			thisTransform.position = thisTransform.position + new Vector3(0, 0, -6);
			SetState(UnitBaseObject.State.SLEEP, spriteDirection);
		}
		else {
			StartWork();
		}
	}
	
	public override void StartWork() {
		// WorkAroundObject searches again once Time.time passes startWorkTime, so this random
		// duration sets how long the hero stays put.
		workingTime = Random.Range(startRandomTime, 10);
		startWorkTime = Time.time + workingTime;
		lastAttackTime = Time.time + animationDelay;
		SetState(UnitBaseObject.State.WORK, spriteDirection);
	}
	
	public override void WorkAroundObject() {	
		if (Time.time > startWorkTime) { 
			ResearchTarget();
		}	
	}

	public override void ItemFinishMoving(GameObject gameObj) {
		bool isStepOnBuilding = this.IsStepOnBuilding(gameObj) ;
		if (isStepOnBuilding) {
			return;
		}
		
		// If the target itself moved or the path is no longer correct, a new stand tile is picked
		// and the search restarts.
		if (((targetObj != null && gameObj == targetObj.gameObject) || !pathFinder.IsPathCorrect(movePath))) {
			if (targetObj != null) {
				standPos = targetObj.GetRunTile();
			}
			this.SetRandomIndex();
			this.ResearchTarget();
		}			
		// A hero that is not running only refreshes its stand tiles and index here, without
		// searching again.
		if (state != State.RUN && targetObj != null && gameObj == targetObj.gameObject) {
			standPos = targetObj.GetRunTile();
			this.SetRandomIndex();	
		}
		
	}
	
	/// <summary>
	/// When the hero stands on the target building, its path is cut to one point: 18 above the home
	/// hero position (switching to RUN) if it is sleeping or heading home, otherwise the chosen
	/// stand tile.
	/// </summary>
	public override bool IsStepOnBuilding(GameObject gameObj) {
		bool isStepOnBuilding = pathFinder.IsStepOnBuilding(thisTransform.position, gameObj);			
		if (isStepOnBuilding) {
			if (targetObj != null && gameObj == targetObj.gameObject) {
				standPos = targetObj.GetRunTile();
				this.SetRandomIndex();
				
				this.movePath.Clear();
				pathCount = 1;
				this.isGetPos = false;
				isJumping = false;
				if (state == State.SLEEP || isMovingHome) {		
					movePath.Add(homeObject.GetHeroPos() + new Vector3(0, 0, 18));
					SetState(UnitBaseObject.State.RUN, spriteDirection);
				} else {
					movePath.Add(pathFinder.GetPosFromTile(standPos[randomIndex]));
				}
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Returns the tile shifted by the offsets; for example, tile (10,7) with offsets (2,3) gives
	/// (8,4).
	/// </summary>
	public override TileNode GetTargetTile(Floor floor, int offsetX, int offsetY) {
		if (isMovingHome) {
			pointPos = homeObject.GetHeroPos();
			tmpTile = floor.WorldToTile(pointPos.x, pointPos.z);
		}
		else {
			tmpTile = standPos[randomIndex];
		}
		
		return new TileNode (tmpTile.xPos - offsetX, tmpTile.yPos - offsetY);
	}
	
	/// <summary>
	/// Does nothing while already asleep; speed is set from oldSpeed, so repeated calls do not
	/// compound the 1.5 factor.
	/// </summary>
	public void GoToSleep() {
		if (state != UnitBaseObject.State.SLEEP) {
			isMovingHome = true;
			moveSpeed = oldSpeed * 1.5f;
			this.ResearchTarget();
		}
	}
	
	/// <summary>
	/// Restores normal speed, runs to the home hero position and shows the HUD again, reading
	/// targetObj for the crown level.
	/// </summary>
	public void StartGuard() {
		isMovingHome = false;
		moveSpeed = oldSpeed;
		movePath.Add(homeObject.GetHeroPos());
		
		
		SetState(UnitBaseObject.State.RUN, spriteDirection);
				
		this.HealthProgress.Show();
		this.CrownImage.SetText(targetObj.reference.level.ToString());
		CrownImage.Show();
	}
	
}
