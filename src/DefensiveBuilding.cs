/*
 * A defensive building's targeting and firing loop, its range circles, bomb rearming and freeze
 * effects. After AfterInitForDefensiveBuilding loads stats and, on a fight screen outside replays
 * for an unbroken building, starts polling GetSoldier every 0.1 s, GetSoldier picks a target and
 * DoUpdate fires at it, spacing shots with lastShotFired until the target dies or leaves range. In
 * replays, StartAttackReplay and StopAttackReplay drive the recorded replayTarget instead. Bombs
 * skip the shooting loop and use the Attack coroutine, then are marked broken and saved through
 * SubSave until Rearm clears them. Virtual hooks let subclasses add search, update and effect
 * behaviour.
 */
using UnityEngine;
using System.Collections;
using Boomlagoon.JSON;
using System;

public class DefensiveBuilding : BuildingAnimation
{
	/** Value finding from config. */
	public float rangeStart;
	/// <summary>
	/// Ranges are in tiles: IsStopFire compares rangeEnd with the tile distance to the target.
	/// </summary>
	public float rangeEnd;
	/** Current range. */
	public float currentRangeStart;
	/// <summary>
	/// Set by ShowStartRange and ShowEndRange to the radius last drawn.
	/// </summary>
	public float currentRangeEnd;
	/** The attack speed of each turret's shot.*/
	public float attackSpeed;
	/** The types of damage.*/
	public int damageType = 0;
	/** If of effect, pass to SetBulletProperties.*/
	public float damageRadius = 0;
	/** Indentify of which unitType (air/ground).*/
	public int targetType = 0;
	/** The preferedTarget of turret's shot.*/
	public int preferredTarget = 0;
	/** The preferedBonusDamage of turret's shot.*/
	public float preferredBonus = 0;
	/** Prepare for effect tower */
	public float hitPerSecond;
    public float hitPerShot;
	/**Size Limit for bomb */
	public int sizeLimit;
	/// <summary>
	/// Filled from config by SetProperties together with the other stats.
	/// </summary>
	public int airRange;
	public float explodeTime;
	protected SoldierManager soldierManager;
	/** The current unit being targeted (When attacked). This is NULL when no current target.*/
	protected SoldierBaseObject targetSoldier;
	/// <summary>
	/// Target used during replays in place of targetSoldier.
	/// </summary>
	protected BattleUnit replayTarget;
	public bool isAttack = false;
	protected Vector3 buildingPos = new Vector3 (0, 0, 0);
	/// <summary>
	/// Pooled range circle; null while no circle is shown, so ShowEndRange knows to spawn one.
	/// </summary>
	private Transform endRangeCircle;
	/// <summary>
	/// Twice the circle's spawned local scale, used as the per-tile scale unit.
	/// </summary>
	private Vector3 oldScaleOfEndRangeCircle = new Vector3 (0, 0, 0);
	private Transform startRangeCircle;
	private Vector3 oldScaleOfStartRangeCircle = new Vector3 (0, 0, 0);
    /// <summary>
    /// Duration in seconds of the range circle grow and colour tweens; hiding uses half of it.
    /// </summary>
    private float TIME_SCALE = 0.5f;
	protected bool isFightScreen = false;
	private float shootDirection = 0;
	/// <summary>
	/// Game time before which DoUpdate fires no shot and GetSoldier starts no new search.
	/// </summary>
	protected float lastShotFired;
	protected Vector3 targetSoldierPos;
	/// <summary>
	/// Ensures the capped first-target delay in GetSoldier is applied only once per battle.
	/// </summary>
	private bool isAttackTrigger = false;
	protected bool isDisable = false;
	protected bool isBombExploded = false;

	public bool isBroken = false;

	protected Tile buildingTile;
	protected Tile unitTile;
	protected float realDistance;

	/// <summary>
	/// While true, DoUpdate does nothing; cleared by StopFreezeEffect.
	/// </summary>
	protected bool isFreeze = false;
	private float freezeEffectTime = 0;

	/// <summary>
	/// Returns every field to its default, which matters because instances are pooled and reused.
	/// </summary>
	public override void ResetAllVariables(){
		base.ResetAllVariables ();
		rangeStart = 0.0f;
		rangeEnd = 0.0f;
		currentRangeStart = 0.0f;
		currentRangeEnd = 0.0f;
		attackSpeed = 0.0f;
		damageType = 0;
		damageRadius = 0;
		targetType = 0;
		preferredTarget = 0;
		preferredBonus = 0;
		hitPerSecond = 0;
		hitPerShot = 0;
		sizeLimit = 0;
		airRange = 0;
		explodeTime = 0;
		soldierManager = null;
		targetSoldier = null;
		replayTarget = null;
		isAttack = false;
		buildingPos = new Vector3 (0, 0, 0);
		endRangeCircle = null;
		oldScaleOfEndRangeCircle = new Vector3 (0, 0, 0);
		startRangeCircle = null;
		oldScaleOfStartRangeCircle = new Vector3 (0, 0, 0);
		TIME_SCALE = 0.5f;
		isFightScreen = false;
		shootDirection = 0;
		lastShotFired = 0;
		targetSoldierPos = new Vector3 (0, 0, 0);
		isAttackTrigger = false;
		isDisable = false;
		isBombExploded = false;
		isBroken = false;
		buildingTile = null;
		unitTile = null;
		realDistance = 0;
		isFreeze = false;
		freezeEffectTime = 0;
	}

	public override void PrepareAfterInit (){
		reference.groupType = TileObject.GroupType.DEFENSIVE_BUILDING;
		// Loads range, timing, damage and targeting stats for this type and level into the fields.
		DefensiveBuildingReference.SetProperties(reference.type, reference.level, out rangeStart, out rangeEnd, out explodeTime, out attackSpeed, out damageType, out damageRadius, out targetType, out preferredTarget, out preferredBonus, out sizeLimit, out airRange, out hitPerSecond, out hitPerShot);
	}

	public int GetRearmPrice(){
		return (reference as DefensiveBuildingLevelReference).costToLoad;
	}

	/// <summary>
	/// Rearming clears isBroken. Only a single-building rearm removes it from the broken-bomb list
	/// and unselects it, and on the paid path also deducts the gold; the gem fallback amount passed
	/// to CanPurchase is the gold shortfall.
	/// </summary>
	public override void Rearm(bool isRearmAll = false, bool isFree = false){
		if (CanRearm()) {
			if(isFree){
				isBroken = false;
				if(!isRearmAll){
					ObjectManager.Instance.RemoveBrokenBomb(this);
					this.UnSelect(false, false, false, false);
				}
				HideInactiveTraps();
			}else{
				object[] objList = new object[5] {UIPopupPurchaseResource.Type.REARM, (IPurchase)this, HUDUser.UseResource.GOLD, UIShop.CalcResourceToGem(HUDUser.UseResource.GOLD, GetRearmPrice() - HUDUser.Instance.GetGold()), GetRearmPrice() - HUDUser.Instance.GetGold()};
				if(HUDUser.Instance.CanPurchase(HUDUser.UseResource.GOLD, GetRearmPrice(), objList)){
					isBroken = false;
					if(!isRearmAll){
						ObjectManager.Instance.RemoveBrokenBomb(this);
						HUDUser.Instance.DeductResource(HUDUser.UseResource.GOLD, GetRearmPrice());
						this.UnSelect(false, false, false, false);
					}

					if(!IsInConstruction){
						HideInactiveTraps();
					}
				}
			}
		}
	}

	/// <summary>
	/// When the upgrade is cancelled but not removed, a bomb that still needs rearming shows its
	/// destroyed look again; otherwise the inactive-trap visual is hidden.
	/// </summary>
	public override void CancelUpgradeCallback(bool isRemoved = false){
		if (!isRemoved) {
			if(CanRearm()){
				ShowDestroyedBuilding();
			}else{
				HideInactiveTraps();
			}
		}
	}

	public override void FinishBuildingCallback(){
		if (CanRearm()) {
			Rearm(false, true);
		}
	}

	/// <summary>
	/// Sets up stats and, on a fight screen, the battle state; a building under construction
	/// outside war only records its position and returns, so it never starts polling for targets.
	/// </summary>
	public override void AfterInitForDefensiveBuilding(){
		isDisable = false;
		reference.groupType = TileObject.GroupType.DEFENSIVE_BUILDING;
		DefensiveBuildingReference.SetProperties(reference.type, reference.level, out rangeStart, out rangeEnd, out explodeTime, out attackSpeed, out damageType, out damageRadius, out targetType, out preferredTarget, out preferredBonus, out sizeLimit, out airRange, out hitPerSecond, out hitPerShot);
		
		//Check if Building is inconstruction.
		if (IsInConstruction && !FightScreen.isWar) {
			buildingPos = GetCenterTilePos();

			if(Global.isViewingOther){
				PrepareSubStart();
			}
			return;
		} else {
			if(reference.type == TileObject.Type.INFERNO_TOWER){
				// The inferno tower always fires every 0.5 s once built, whatever its config
				// value.
				attackSpeed = 0.5f;
			}
		}		

		isFightScreen = Director.Instance.IsFightScreen ();
		
		if(isFightScreen){
			isAttack = false;
			isAttackTrigger = false;
			targetSoldier = null;
			lastShotFired = Time.time;
			buildingPos = GetCenterTilePos();
			buildingTile = floor.WorldToTile(buildingPos.x, buildingPos.z);
			
			this.soldierManager = Director.Instance.CurrentScreen.GetSoldierManager ();
			
			PrepareSubStart();
			
			//Prepare weapon for attack.
			PrepareGun ();
			
			// The random start delay spreads the first GetSoldier polls of many buildings over up
			// to a second instead of all running on one frame.
			testName = this.name + UnityEngine.Random.Range(0, 100);
			
			if(!FightScreen.isReplay && !isBroken){
				InvokeRepeating("GetSoldier", UnityEngine.Random.Range (0.1f, 1), 0.1f);
			}
		}

		if(Global.isViewingOther){
			PrepareSubStart();
		}
	}

	public virtual float GetRangeEnd(){
		return rangeEnd;
	}
	
	public override void SetState (TileObject.State newState)
	{
		base.SetState (newState);
		
		ShowRange (newState);
	}

	/// <summary>
	/// Range is shown when selecting an existing building or a new one past its first build, and
	/// hidden once moving finishes.
	/// </summary>
	public virtual void ShowRange(TileObject.State newState){
		switch (newState) {
		case TileObject.State.PLACED:
			break;
		case TileObject.State.SELECTING:
			if ((isNewBuilding && !IsFirstBuild()) || !IsInConstruction) {
				ShowAttackRange();
			}
			break;
		case TileObject.State.FINISH_MOVING:
			HideAttackRange();
			break;
		default:
			break;
		}	
	}

	public void ShowAttackRange(){
		//Defending range.
		
		if (rangeEnd >= 0) {
			ShowEndRange (GetRangeEnd (), Color.white);
		}
		
		//Start-less range (Silver Tesla).
		if (rangeStart >= 0 && this.reference.type != TileObject.Type.HIDDEN_TESLA) {
			ShowStartRange (rangeStart, Color.red);
		}
	}
	
	/// <summary>
	/// With immediate the circles are despawned at once; otherwise they shrink and fade before
	/// despawning.
	/// </summary>
	public void HideAttackRange(bool immediate = false){
		//Defending range.
		if (rangeEnd >= 0) {
			if(immediate){
				DespawnEndRange();
			}else{
				DisableEndRange ();
			}
		}
		
		//Start-less range.
		if (rangeStart >= 0 && this.reference.type != TileObject.Type.HIDDEN_TESLA) {
			if(immediate){
				DespawnStartRange();
			}else{
				DisableStartRange ();
			}
		}
	}

	public override void ShowCancelConfirmButtons ()
	{
		base.ShowCancelConfirmButtons ();
		ShowAttackRange ();
	}

	public override void CancelPurchase (){
		if(ChapterManager.IsRunning){ 
		} else {
			base.CancelPurchase();
			HideAttackRange();
		}
	}

	public override void ConfirmPurchase ()
	{
		base.ConfirmPurchase ();
		HideAttackRange ();
	}

	public override void Purchase ()
	{
		base.Purchase ();
     
		if (rangeEnd >= 0) {
			DisableEndRange ();
		}
		
		if (rangeStart >= 0 && this.reference.type != TileObject.Type.HIDDEN_TESLA) {
			DisableStartRange ();
		}
	}

	public virtual void PrepareGun(){
        buildingPrefab.SetBulletProperties(this, attackSpeed, hitPerShot, damageType, damageRadius, preferredTarget, preferredBonus);
    }

	public virtual void PrepareSubStart(){}
	
	/// <summary>
	/// Sends a stop-attack event only if an attack was under way, and destroys the weapon only when
	/// the building was killed. Always returns false.
	/// </summary>
	public override bool BattleEnd (bool isKill = false)
	{
		if (buildingPrefab != null) {
			if (isAttack) {
				isAttack = false;
				BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero, -1);
			}
			
			buildingPrefab.StopAttackEvent ();

			if (isKill) {
				buildingPrefab.DestroyWeapon ();
			}
		}

		return false;
	}
	
	public override void HideCharacter ()
	{
		buildingPrefab.DestroyWeapon ();
	}
	
	public override bool IsDefensiveBuilding ()
	{
		return true;
	}

	/// <summary>
	/// Fires at most once per cooldown. When the target died or left range, attacking stops and the
	/// next search waits 0.3 s. Otherwise the next shot waits attackSpeed divided by replay speed
	/// plus the turret rotation time: attackSpeed 1, playSpeed 2 and rotation 0.2 give 0.7 s. Off
	/// the fight screen, only the idle update runs.
	/// </summary>
	protected override void DoUpdate (float elapsedSeconds)
	{
		if (Time.time > lastShotFired && !isFreeze) {
			if (isFightScreen) {
				if(isAttack && !IsBomb()){
					if(IsTargetDie() || IsStopFire()){
						isAttack = false;
						targetSoldier = null;
						replayTarget = null;
                        lastShotFired = Time.time + 0.3f;
                        
						buildingPrefab.StopFightEvent();
						
						if(!FightScreen.isReplay){
							BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero, -1);
						}
                        
					} else {
                        lastShotFired = Time.time + attackSpeed / BattleReplay.playSpeed;
                        Shooting();
                        
                        //After animation done.
                        lastShotFired += buildingPrefab.GetRotateTime ();
					}
				}
			}else{
				SubUpdate();
				base.DoUpdate (elapsedSeconds);
			}
		}
	}
	
	public virtual void Shooting (){
        buildingPrefab.SetNewTargetPos (GetUnitSoldierPos());
    }

	public virtual void SubUpdate(){}

	/// <summary>
	/// Called every 0.1 s by InvokeRepeating. A cancel condition stops the polling for good; a
	/// subclass may take over through SearchForAttackMulti; otherwise a new target is searched only
	/// while idle and past the cooldown.
	/// </summary>
	public void GetSoldier ()
	{
		//Defending building will be cancel attack when there is no bomb and tower is empty.
		if(IsCancelFire()){
			CancelInvoke ("GetSoldier");
			
			if(isAttack && !IsBomb()){
				isAttack = false;
				buildingPrefab.StopFightEvent();
				
				if(!FightScreen.isReplay){
					BattleEvent.BuildingAttack(objectIndex, false, Vector3.zero, -1);
				}
			}
			return;
		}

		if (SearchForAttackMulti ()) {
			return;
		}
		
		if (!isAttack && targetSoldier == null && Time.time > lastShotFired) {
			targetSoldier = soldierManager.SearchSoldierByTile (buildingPos, rangeStart, rangeEnd, targetType, IsSeekingAirBomb(), IsQuickSand(), IsBomb());
			
			if (targetSoldier != null) {

                if (!isAttackTrigger) {
					isAttackTrigger = true;
					// First target only: the delay is attackSpeed capped at 1 s, so 0.4 gives 0.4
					// s and 2.5 gives 1 s.
					lastShotFired = Time.time + Mathf.Min (1, attackSpeed);
				}

				isAttack = true;
				PlaySound("Active");

				PrepareFight();
			}
		}
	}

	public Vector3 GetUnitSoldierPos(){
		if (FightScreen.isReplay) {
			// In a replay the target is replayTarget, the recorded unit; targetSoldier is not used.
			return replayTarget.GetTargetUnitPos();
		}

		// The inferno tower aims at the unit's next move position rather than its current target
		// position.
		if(reference.type == TileObject.Type.INFERNO_TOWER){
			return targetSoldier.GetNextMovePos(gameObject);
		}

		return targetSoldier.GetTargetUnitPos();
	}

	/// <summary>
	/// Bombs measure to the unit's target position, other buildings to its current position.
	/// </summary>
	public Vector3 GetSoldierPosForCheckingDistance(){
		if (FightScreen.isReplay) {
			return IsBomb()? replayTarget.GetTargetUnitPos() : replayTarget.GetCurrentPos();
		}
		
		return IsBomb()? targetSoldier.GetTargetUnitPos() : targetSoldier.GetCurrentPos();
	}

	/// <summary>
	/// Bombs only receive the target; only non-bomb buildings with a living target record an attack
	/// event.
	/// </summary>
	public override void PrepareFight (){
		buildingPrefab.SetNewTarget(targetSoldier);
		if (!IsBomb() && targetSoldier != null && !targetSoldier.IsDie()) {
			BattleEvent.BuildingAttack(objectIndex, true, GetUnitSoldierPos(), targetSoldier.GetUnitEventId());
		}
    }
	
	public bool ShouldHideObject ()
	{
		return (isFightScreen && !IsInConstruction) || (Global.isViewingOther && !ViewOtherScreen.IsSameClan ());
	}

	private bool IsTargetDie(){
		if(FightScreen.isReplay){
			return isKill || replayTarget == null || replayTarget.IsDie() || replayTarget.IsSkillVisible();
		}

		return isKill || targetSoldier == null || targetSoldier.IsDie() || targetSoldier.IsSkillVisible();
	}

	/// <summary>
	/// Uses straight-line tile distance: building tile (10,10) and unit tile (13,14) give 5, so
	/// firing stops when rangeEnd is below 5. Replays never stop on distance.
	/// </summary>
	public virtual bool IsStopFire(){
		if(FightScreen.isReplay){
			return false;
		}
		targetSoldierPos = GetSoldierPosForCheckingDistance();
		unitTile = floor.WorldToTile (targetSoldierPos.x, targetSoldierPos.z);
		realDistance = Mathf.Sqrt( Mathf.Pow(buildingTile.xPos - unitTile.xPos, 2) + Mathf.Pow(buildingTile.yPos - unitTile.yPos, 2) );
		
		return realDistance > rangeEnd;
	}
	
	public virtual bool IsCancelFire(){

		return isKill;
	}
	
	public override void PlaySound (string action)
	{
		if (isKill || isDisable) {
            return;
		}
		AudioManager.Instance.PlaySound(name + "_" + action);
	}
	
	//Ranges.
	public void ShowEndRange (float numTiles, Color aColor){
		numTiles = numTiles == 0 ? 0 : numTiles;

		currentRangeEnd = numTiles;
		if (endRangeCircle == null) {
			endRangeCircle = MyPoolManager.Spawn("Circle").transform;
			endRangeCircle.parent = thisTransform;
			//Make sure it starts right above the floor.
			endRangeCircle.position = shadowPos;
			Utils.SetPositionY(endRangeCircle, ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			oldScaleOfEndRangeCircle = endRangeCircle.localScale * 2;
		}

		Hashtable showHash = new Hashtable ();
		showHash.Add ("ease", LeanTweenType.easeOutBack);
		SpriteManager.Cancel(endRangeCircle.gameObject);
		SpriteManager.ColorTo (endRangeCircle.gameObject, aColor, TIME_SCALE);
		LeanTween.cancel (endRangeCircle.gameObject);
		LeanTween.scale (endRangeCircle.gameObject, oldScaleOfEndRangeCircle * numTiles, TIME_SCALE, showHash);
		
	}
	
	/// <summary>
	/// Shrinks the circle back to one tile's scale while fading it to transparent, and on
	/// completion calls DespawnEndRange on this object to return it to the pool.
	/// </summary>
	public void DisableEndRange (){
		if (endRangeCircle != null) {
			LeanTween.cancel (endRangeCircle.gameObject);
			Hashtable hash = new Hashtable ();
			hash.Add ("onComplete", "DespawnEndRange");
			hash.Add ("onCompleteTarget", gameObject);
			hash.Add ("ease", LeanTweenType.easeInQuint);
			LeanTween.scale (endRangeCircle.gameObject, oldScaleOfEndRangeCircle, TIME_SCALE / 2, hash);
			SpriteManager.ColorTo (endRangeCircle.gameObject, new Color (1, 1, 1, 0), TIME_SCALE / 2);
		}
	}
	
	public void ShowStartRange (float numTiles, Color aColor){
		numTiles = numTiles == 0 ? 0 : numTiles;
		currentRangeStart = numTiles;
		if (startRangeCircle == null) {
			startRangeCircle = MyPoolManager.Spawn("Circle").transform;
			startRangeCircle.parent = this.thisTransform;
			//Make sure it starts right above the floor.
			startRangeCircle.position = shadowPos;
			Utils.SetPositionY(startRangeCircle, ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			oldScaleOfStartRangeCircle = startRangeCircle.localScale * 2;
		}
		
		//Stop from moving down.
		SpriteManager.Cancel(startRangeCircle.gameObject);
		SpriteManager.ColorTo (startRangeCircle.gameObject, aColor, TIME_SCALE);
		
		Hashtable showHash = new Hashtable ();
		showHash.Add ("ease", LeanTweenType.easeOutBack);
		
		LeanTween.cancel(startRangeCircle.gameObject);
		LeanTween.scale ( startRangeCircle.gameObject, oldScaleOfStartRangeCircle * numTiles, TIME_SCALE, showHash);	
	}
	
	public void DisableStartRange (){
		if (startRangeCircle != null) {
			LeanTween.cancel(startRangeCircle.gameObject);
			Hashtable hash = new Hashtable ();
			hash.Add ("onComplete", "DespawnStartRange");
			hash.Add ("onCompleteTarget", gameObject);
			hash.Add ("ease", LeanTweenType.easeInQuint);
			LeanTween.scale (startRangeCircle.gameObject, oldScaleOfStartRangeCircle, TIME_SCALE / 2, hash);
			SpriteManager.ColorTo (startRangeCircle.gameObject, new Color (1, 1, 1, 0), TIME_SCALE / 2);
		}
	}
	
	public void DespawnStartRange(){
		if (startRangeCircle != null) {
			MyPoolManager.Despawn (startRangeCircle);
			startRangeCircle = null;
		}
	}
	
	public void DespawnEndRange(){
		if (endRangeCircle != null) {
			MyPoolManager.Despawn (endRangeCircle);
			endRangeCircle = null;
		}
	}
	
	public override void Destroy ()
	{
		DespawnStartRange ();
		DespawnEndRange ();
		base.Destroy ();
	}
	
	/// <summary>
	/// Once disabled, PlaySound stays silent.
	/// </summary>
	void OnDisable(){
		isDisable = true;
	}

	public virtual bool IsShowScreenShake(){
		return false;
	}

	/// <summary>
	/// For bombs the first saved element is the broken flag; it is ignored in war or scouting, and
	/// a broken bomb is listed for rearming only on the game screen. An empty array means not
	/// broken.
	/// </summary>
	public override void SubInit (JSONArray dataArr){
		if (IsBomb ()) {
			if (dataArr != null && dataArr.Length > 0) {
				isBroken = FightScreen.isWar || ViewOtherScreen.isScout ? false : dataArr [0].Boolean;
				if (isBroken && Global.isOnGameScreen) {
					ObjectManager.Instance.AddBrokenBomb (this);
				}
			} else {
				isBroken = false;
			}
		}
	}
	
	/// <summary>
	/// Bombs save a one-element array holding isBroken; other buildings save an empty array.
	/// </summary>
	public override JSONArray SubSave (){
		JSONArray dataArr = new JSONArray ();
		
		if (IsBomb ()) {
			dataArr.Add (isBroken);
		}

		return dataArr;
	}

	/// <summary>
	/// Bomb sequence: after explodeTime, deals area damage with a radius converted from tiles to
	/// world units by the tile height, damages itself with its own strength, then becomes broken
	/// and awaits rearming.
	/// </summary>
	public virtual IEnumerator Attack(){
		//Screeenshake
		if (IsShowScreenShake ()) {
			StartCoroutine (ScreenShake (explodeTime));
		}

		yield return new WaitForSeconds (explodeTime);

		isBombExploded = true;
		soldierManager.AreaDamageByDistance (hitPerShot, buildingPos, damageRadius * floor.GetTileHeight (), sizeLimit, preferredTarget, preferredBonus, isBombExploded);

		GetHit (strength);

		isBroken = true;
		ObjectManager.Instance.ChangeBombToRearm (this);

		BattleEvent.BuildingAttack(objectIndex, true, Vector3.zero, -1);
	}

	/// <summary>
	/// Hides the normal asset and, if no destroyed visual exists yet, spawns one at the building
	/// centre; a second call leaves the existing one.
	/// </summary>
	public override void ShowInactiveTraps (bool isRecover = false){
		buildingPrefab.HideBuildingAsset ();

		if (destroyedBuilding != null) {
			return;
		}

		destroyedBuilding = MyPoolManager.Spawn ("DestroyedBuildings");
		BuildingPrefab _buildingPrefab = destroyedBuilding.GetComponent<BuildingPrefab> ();
		_buildingPrefab.Init ("DestroyedBuildings");
		_buildingPrefab.SetReArmTrapsLevel (level, false, type, false);
		Utils.SetParent (thisTransform, destroyedBuilding);
		destroyedBuilding.position = GetCenterTilePos ();
	}

	/// <summary>
	/// Before despawning the destroyed visual, its sprite material is removed from the material
	/// manager.
	/// </summary>
	public override void HideInactiveTraps (bool isRecover = false){
		if (destroyedBuilding != null) {
			Manager.materialManager.Remove (destroyedBuilding.GetComponent<BuildingPrefab> ().buildingSprite.GetComponent<Renderer> ().sharedMaterial, true);
			MyPoolManager.Despawn (destroyedBuilding);
			destroyedBuilding = null;
		}
		
		buildingPrefab.ShowBuildingAsset ();
	}

	public virtual bool IsSeekingAirBomb (){
		return false;
	}

	public virtual bool IsQuickSand(){
		return false;
	}

	public override void StopAttackReplay (){
		if (!IsBomb ()) {
			isAttack = false;
			replayTarget = null;
			lastShotFired = Time.time + 0.3f;
			buildingPrefab.StopFightEvent ();
		}
	}

	/// <summary>
	/// Non-bomb buildings follow the recorded target, except the inferno tower, which hands it to
	/// ReplayAttack; bombs play their delayed explosion.
	/// </summary>
	public override void StartAttackReplay (Vector3 targetPos, BattleUnit tUnit){
		if (!IsBomb ()) {
			if (tUnit != null && !tUnit.IsDie()) {
				if(reference.type == TileObject.Type.INFERNO_TOWER){
					ReplayAttack(tUnit);
				}else{
					isAttack = true;
					replayTarget = tUnit;
					buildingPrefab.SetReplayTarget (replayTarget);
				}
			}
		} else {
			StartCoroutine(BombAttackReplay());
		}
	}

	public virtual void ReplayAttack(BattleUnit tUnit){}

	public virtual IEnumerator BombAttackReplay(){

		//Screeenshake
		if (IsShowScreenShake ()) {
			StartCoroutine (ScreenShake ());
		}
		
		yield return new WaitForSeconds (explodeTime);
		GetHit (strength);
	}

	public IEnumerator ScreenShake(float waitTime = 0){
		yield return new WaitForSeconds (waitTime);
		(Director.Instance.currentScreen as FightScreen).gameCamera.Shake (0.5f, new Vector3 (3, 3, 3), ShakeType.SKILL);
	}

	/// <summary>
	/// Applies only to visible buildings or the hidden tesla, and for bombs only when IsExist is
	/// false. The first freeze check runs at eTime minus 0.2 s and then every 0.2 s: eTime 5 checks
	/// first at 4.8 s and clears on a later check once the end time has passed.
	/// </summary>
	public override void GetFreeze(int eTime){
		if (IsShow() || type == TileObject.Type.HIDDEN_TESLA) {
			if(!IsBomb() || (IsBomb() && !IsExist())){
				buildingPrefab.GrayScaleOn(eTime);
				GrayScaleConstruction(eTime);
				if(isPlayingAnimation){
					Invoke("PlayAnimation", eTime);
					StopAnimation();
				}

				isFreeze = true;
				freezeEffectTime = Time.time + eTime;
				CancelInvoke ("CheckFreezeEffect");
				InvokeRepeating ("CheckFreezeEffect", eTime - 0.2f, 0.2f);
				OtherEffect(true);
				if(!FightScreen.isReplay){
					// The event type is set to 3 just for this event and reset to 0 straight
					// after.
					getHitType = 3;
					BattleEvent.BuildingGetHit(objectIndex, 0, getHitType, eTime);
					getHitType = 0;
				}
			}
		}
	}

	/// <summary>
	/// Ends the freeze early when the building no longer exists.
	/// </summary>
	void CheckFreezeEffect(){
		if (!IsExist ()) {
			StopFreezeEffect ();
			return;
		}
		if (Time.time > freezeEffectTime) {
			StopFreezeEffect();
		}
	}
	
	void StopFreezeEffect(){
		if (isFreeze) {
			isFreeze = false;
			OtherEffect(false);
			CancelInvoke ("CheckFreezeEffect");
		}
	}

	public override void BuildingDestroyEvent(){
		StopFreezeEffect ();
	}

	public virtual void OtherEffect(bool isStartEffect){
		buildingPrefab.StopAttackEvent();
	}

	/// <summary>
	/// Returning true makes GetSoldier skip the single-target search.
	/// </summary>
	public virtual bool SearchForAttackMulti(){
		return false;
	}
}
