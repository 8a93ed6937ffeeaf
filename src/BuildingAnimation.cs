/*
 * Manages the extra visuals a tile building shows around its own prefab: a pooled boost effect, a
 * construction scaffold, rubble after destruction, a placement highlight and four direction
 * arrows. Each of these is held in a field that is set back to null when it is removed.
 * StopAnimation and PlayAnimation switch animation by building type and also hide or show a
 * selected defensive building's attack range. In battle, GetHit and GetHitReplay pass damage
 * through ShowDamageEffect, which adds up the damage, raises the hit event and limits particle
 * effects with Invoke timers. Once damage reaches strength, the building runs DieEvent and swaps
 * to rubble.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

public class BuildingAnimation : TileObject
{
	/// <summary>
	/// Pooled boost effect. While it is null, HideBoostAnimation and ShowBoostAnimation do nothing.
	/// </summary>
	protected Transform boost;

	/// <summary>
	/// Scaffold shown during construction. PlayAnimation returns early while this is non-null.
	/// </summary>
	protected Transform underConstruction;

	protected Transform destroyedBuilding;

	protected BuildingPrefab underConstructionObj;

	protected BuildingPrefab destroyedBuildingObj;

	protected DirectionArrows directionArrows;

	protected Vector3 fenceOffset = Vector3.zero;

	protected List<Transform> listFences = new List<Transform>();

	/// <summary>
	/// Seconds for the direction arrows to fade in; the fade-out uses half of this.
	/// </summary>
	protected float fadeTime = 0.2f;

	public override void Init(JSONObject jsonData, Floor aFloor, State aState = State.IDLE, GameObject handler = null, bool newBuilding = true, int index = 0)
	{
		base.Init(jsonData, aFloor, aState, handler, newBuilding, index);
	}

	/// <summary>
	/// Only drops the references; spawned overlays are not despawned or destroyed here.
	/// </summary>
	public override void ResetAllVariables()
	{
		base.ResetAllVariables();
		boost = null;
		underConstruction = null;
		destroyedBuilding = null;
		underConstructionObj = null;
		destroyedBuildingObj = null;
		directionArrows = null;
	}

	public override void PlayBuildingAnimation(bool isEditMode = false)
	{
		// Animation is only scheduled on the fight screen, when viewing another base, or in edit
		// mode. CancelInvoke first, so repeated calls leave a single pending PlayAnimation after
		// Global.delayBetweenInitPrefab.
		if (Director.Instance.IsFightScreen() || Director.Instance.IsViewOther() || isEditMode)
		{
			CancelInvoke("PlayAnimation");
			Invoke("PlayAnimation", Global.delayBetweenInitPrefab);
		}
	}

	public override void AddBoostAnimation()
	{
		boost = MyPoolManager.Spawn("BoostAnimation");
		// Parents the effect to the building so it moves with it, and centres it on the building's
		// tiles.
		boost.parent = thisTransform;
		boost.position = GetCenterTilePos();
	}

	public override void RemoveBoostAnimation()
	{
		if (boost != null)
		{
			MyPoolManager.Despawn(boost);
			boost = null;
		}
	}

	public override void HideBoostAnimation()
	{
		if (boost != null)
		{
			boost.gameObject.SetActive(value: false);
		}
	}

	public override void ShowBoostAnimation()
	{
		if (boost != null)
		{
			boost.gameObject.SetActive(value: true);
		}
	}

	/// <summary>
	/// Re-aligns the height of the arrows and the highlight to the building. offsetY is the current
	/// moving offset, and the arrows sit just below grass depth.
	/// </summary>
	public override void ResetGrassObject(float offsetY = 0f)
	{
		// Every height below is derived from the asset transform, so nothing is done without it.
		if (buildingPrefab.buildingAssetsTransform == null)
		{
			return;
		}
		if (directionArrows != null)
		{
			Utils.SetPositionY(directionArrows.trans, offsetY + (float)ZDepthMap.Get(ZDepthMap.Type.GRASS) - 0.99f);
		}
		if (underConstruction != null)
		{
			if (highlightSelection != null)
			{
				// During construction, army camps and air traps keep the highlight 0.5 below the
				// asset; other types place it relative to construction depth.
				if (type == Type.ARMY_CAMP || type == Type.AIR_BOMB || type == Type.SEEKING_AIR_MINE)
				{
					Utils.SetPositionY(highlightSelection, buildingPrefab.buildingAssetsTransform.position.y - 0.5f);
				}
				else
				{
					Utils.SetPositionY(highlightSelection, offsetY + (float)ZDepthMap.Get(ZDepthMap.Type.CONSTRUCTION) - 0.5f);
				}
			}
		}
		else if (highlightSelection != null)
		{
			Utils.SetPositionY(highlightSelection, buildingPrefab.buildingAssetsTransform.position.y - 2.5f);
		}
	}

	public override void ShowSelectionHighLight(bool isValidPos)
	{
		// When a highlight of the same validity already exists, it is kept instead of being
		// despawned and spawned again.
		if (highlightSelection != null && isHighlightSelectionValid == isValidPos)
		{
			return;
		}
		if (highlightSelection != null)
		{
			MyPoolManager.Despawn(highlightSelection);
			highlightSelection = null;
		}
		// While a temporary placement object exists, the confirm button follows isValidPos; walls
		// also disable cancel.
		if (ObjectManager.Instance.tempTileObject != null)
		{
			if (IsWall())
			{
				BtnConfirm.Disable(isValidPos, disableCancel: true);
			}
			else
			{
				BtnConfirm.Disable(isValidPos);
			}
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
		highlightSelection.position = new Vector3(shadowPos.x, movingOffset.y + (float)ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT), shadowPos.z);
		Transform transform = highlightSelection.Find("Plane");
		// The plane is scaled by the footprint side, and the texture tiles by the same amount so
		// the pattern keeps its size. Example: 3 tiles per side gives x and z scale 3×
		// highLightLocalScale and texture scale (3,3).
		transform.localScale = new Vector3(highLightLocalScale.x * (float)numTilesOneSideOccupied, highLightLocalScale.y, highLightLocalScale.z * (float)numTilesOneSideOccupied);
		transform.GetComponent<Renderer>().material.SetTextureScale("_MainTex", new Vector2(numTilesOneSideOccupied, numTilesOneSideOccupied));
		// Re-run so the new highlight takes the moving offset's height.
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

	public override void GrayScaleConstruction(int eTime)
	{
		if (underConstructionObj != null)
		{
			underConstructionObj.GrayScaleOn(eTime);
		}
		if (destroyedBuildingObj != null)
		{
			destroyedBuildingObj.GrayScaleOn(eTime);
		}
	}

	/// <summary>
	/// Edit mode reuses the existing scaffold; on a first build the building asset is hidden as
	/// well.
	/// </summary>
	public override void ShowUnderConstructionEditMode()
	{
		if (IsFirstBuild())
		{
			buildingPrefab.HideBuildingAsset();
		}
		if (underConstruction != null)
		{
			underConstruction.gameObject.SetActive(value: true);
		}
	}

	public override void ShowUnderConstruction(bool hideOnly = false)
	{
		if (IsObstacle() || IsGrave())
		{
			return;
		}
		// A new scaffold is spawned on each call.
		underConstruction = MyPoolManager.Spawn("Construction");
		underConstructionObj = underConstruction.GetComponent<BuildingPrefab>();
		underConstructionObj.Init("Construction");
		// A first build passes the building type to SetLevel, while an upgrade passes Type.NULL.
		if (IsFirstBuild())
		{
			buildingPrefab.HideBuildingAsset();
			underConstructionObj.SetLevel(numTilesOneSideOccupied, isCampaign: false, type);
		}
		else
		{
			underConstructionObj.SetLevel(numTilesOneSideOccupied, isCampaign: false, Type.NULL);
		}
		underConstruction.parent = thisTransform;
		underConstruction.position = GetCenterTilePos();
		Utils.SetLocalPositionY(underConstruction, 0.1f);
		// With hideOnly set, animations and the defence unit are left untouched.
		if (!hideOnly)
		{
			StopAnimation();
			if (IsDefensiveBuilding())
			{
				buildingPrefab.ShowUnit(isShow: false);
			}
		}
	}

	public override void HideUnderConstruction(bool hideOnly = false)
	{
		if (underConstruction != null)
		{
			// The scaffold's material is removed from the material manager before the object is
			// destroyed, not returned to the pool.
			Manager.materialManager.Remove(underConstructionObj.buildingSprite.GetComponent<Renderer>().sharedMaterial);
			Object.Destroy(underConstruction.gameObject);
			// Cleared before PlayAnimation below, which returns early while underConstruction is
			// set.
			underConstruction = null;
		}
		if (!hideOnly)
		{
			if (IsDefensiveBuilding())
			{
				buildingPrefab.ShowUnit(isShow: true);
			}
			buildingPrefab.ShowBuildingAsset();
			PlayAnimation();
		}
	}

	public override void HideUnderConstructionEditMode()
	{
		if (underConstruction != null)
		{
			underConstruction.gameObject.SetActive(value: false);
		}
	}

	public override void ShowDestroyedBuilding(bool isRecover = false)
	{
		// The building asset is hidden in all cases. Existing rubble is only reactivated;
		// otherwise new rubble is spawned for this level and type at grass depth.
		buildingPrefab.HideBuildingAsset();
		if (destroyedBuilding != null)
		{
			destroyedBuilding.gameObject.SetActive(value: true);
			return;
		}
		destroyedBuilding = MyPoolManager.Spawn("DestroyedBuildings");
		destroyedBuildingObj = destroyedBuilding.GetComponent<BuildingPrefab>();
		destroyedBuildingObj.Init("DestroyedBuildings");
		destroyedBuildingObj.SetLevel(level, isCampaign: false, type);
		Utils.SetParent(thisTransform, destroyedBuilding);
		destroyedBuilding.position = GetCenterTilePos();
		Utils.SetLocalPositionY(destroyedBuilding, ZDepthMap.Get(ZDepthMap.Type.GRASS));
	}

	public override void HideDestroyedBuilding(bool isRecover = false)
	{
		if (destroyedBuilding != null)
		{
			Manager.materialManager.Remove(destroyedBuilding.GetComponent<BuildingPrefab>().buildingSprite.GetComponent<Renderer>().sharedMaterial);
			Object.Destroy(destroyedBuilding.gameObject);
			destroyedBuilding = null;
		}
		// Only a recovery shows the building asset again; otherwise the building stays invisible
		// after the rubble goes.
		if (isRecover)
		{
			buildingPrefab.ShowBuildingAsset();
		}
	}

	/// <summary>
	/// Edit-mode toggles only change activation, so the rubble object is kept for reuse.
	/// </summary>
	public override void ShowDestroyedBuildingEditMode()
	{
		if (destroyedBuilding != null)
		{
			destroyedBuilding.gameObject.SetActive(value: true);
		}
	}

	public override void DisableDestroyedBuilding()
	{
		if (destroyedBuilding != null)
		{
			destroyedBuilding.gameObject.SetActive(value: false);
		}
	}

	public override void StopAnimation()
	{
		switch (type)
		{
		case Type.CANNON:
		case Type.MORTAR:
		case Type.AIR_DEFENSE:
		case Type.X_BOW:
			// Rotating defences stop through the RotatingPrefab on child, while PlayAnimation
			// casts buildingPrefab instead.
			child.GetComponent<RotatingPrefab>().StopRotate();
			break;
		case Type.SPELL_FACTORY:
			buildingPrefab.StopParticalSystems();
			break;
		case Type.DARK_ELIXIR_DRILL:
			buildingPrefab.StopAnimations();
			break;
		case Type.ARMY_CAMP:
			buildingPrefab.DisableAnimators();
			break;
		default:
			buildingPrefab.StopAllAnimation();
			break;
		}
		if (IsDefensiveBuilding() && IsSelected() && this as DefensiveBuilding != null)
		{
			(this as DefensiveBuilding).HideAttackRange(false);
		}
		isPlayingAnimation = false;
	}

	public override void PlayAnimation()
	{
		// Air bombs, seeking air mines and spring traps never animate, and nothing plays while a
		// scaffold exists.
		if (type == Type.AIR_BOMB || type == Type.SEEKING_AIR_MINE || underConstruction != null || type == Type.SPRING_TRAP)
		{
			return;
		}
		switch (type)
		{
		case Type.CANNON:
		case Type.MORTAR:
		case Type.AIR_DEFENSE:
		case Type.X_BOW:
			(buildingPrefab as RotatingPrefab).PlayAnimation();
			break;
		case Type.SPELL_FACTORY:
			buildingPrefab.PlayParticalSystems();
			break;
		case Type.DARK_ELIXIR_DRILL:
			buildingPrefab.PlayAnimations();
			break;
		case Type.ARMY_CAMP:
			buildingPrefab.EnableAnimators();
			break;
		default:
			buildingPrefab.PlayAnimators();
			buildingPrefab.PlayAnimations();
			break;
		}
		if (IsDefensiveBuilding() && IsSelected() && this as DefensiveBuilding != null)
		{
			(this as DefensiveBuilding).ShowAttackRange();
		}
		isPlayingAnimation = true;
	}

	/// <summary>
	/// Each getter returns the middle tile of one edge of the square footprint starting at
	/// startTile, using integer division. Example: start (10,20) and 3 tiles per side give NW
	/// (11,20), NE (12,21), SE (11,22) and SW (10,21). With an even side, the lower of the two
	/// middle tiles is used.
	/// </summary>
	public Tile GetNorthWestTile()
	{
		return new Tile(startTile.xPos + (numTilesOneSideOccupied - 1) / 2, startTile.yPos);
	}

	public Tile GetNorthEastTile()
	{
		return new Tile(startTile.xPos + numTilesOneSideOccupied - 1, startTile.yPos + (numTilesOneSideOccupied - 1) / 2);
	}

	public Tile GetSouthEastTile()
	{
		return new Tile(startTile.xPos + (numTilesOneSideOccupied - 1) / 2, startTile.yPos + numTilesOneSideOccupied - 1);
	}

	public Tile GetSouthWestTile()
	{
		return new Tile(startTile.xPos, startTile.yPos + (numTilesOneSideOccupied - 1) / 2);
	}

	public override void AddDirectionArrows(bool forceAdd = false)
	{
		// Arrows are only added on screen id 1.
		if (Director.Instance.currentScreenId != 1)
		{
			return;
		}
		// Arrows that already exist, for example while fading out, are faded back in instead of
		// being spawned again.
		if (directionArrows != null)
		{
			SpriteManager.ColorTo(directionArrows.gameObject, new Color(1f, 1f, 1f, 1f), fadeTime);
			return;
		}
		directionArrows = MyPoolManager.Spawn("DirectionArrows").GetComponent<DirectionArrows>();
		directionArrows.trans.parent = thisTransform;
		Vector3 v;
		Vector3 v2 = (v = Vector3.zero);
		// For an odd side, each arrow sits half a tile width outward from its edge's middle tile.
		if (numTilesOneSideOccupied % 2 != 0)
		{
			v = floor.TileToWorld(GetNorthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v.Set(v.x - Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteNW.transform.position = v;
			v = floor.TileToWorld(GetNorthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v.Set(v.x + Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteNE.transform.position = v;
			v = floor.TileToWorld(GetSouthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v.Set(v.x + Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteSE.transform.position = v;
			v = floor.TileToWorld(GetSouthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v.Set(v.x - Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteSW.transform.position = v;
		}
		else
		{
			// For an even side, each arrow goes to the midpoint of two offset points, which places
			// it between the two middle tiles of its edge.
			v = floor.TileToWorld(GetNorthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v2.Set(v.x - Floor.tileWidth / 2f, v.y, v.z);
			v.Set(v.x, v.y, v.z + Floor.tileHeight / 2f);
			directionArrows.spriteNW.transform.position = (v + v2) / 2f;
			v = floor.TileToWorld(GetNorthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v2.Set(v.x + Floor.tileWidth, v.y, v.z - Floor.tileHeight / 2f);
			v.Set(v.x + Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteNE.transform.position = (v + v2) / 2f;
			v = floor.TileToWorld(GetSouthEastTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v2.Set(v.x + Floor.tileWidth, v.y, v.z + Floor.tileHeight / 2f);
			v.Set(v.x + Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteSE.transform.position = (v + v2) / 2f;
			v = floor.TileToWorld(GetSouthWestTile(), ZDepthMap.Get(ZDepthMap.Type.HIGHLIGHT));
			v2.Set(v.x, v.y, v.z - Floor.tileHeight / 2f);
			v.Set(v.x - Floor.tileWidth / 2f, v.y, v.z);
			directionArrows.spriteSW.transform.position = (v + v2) / 2f;
		}
		// The arrows start transparent and fade to opaque over fadeTime.
		SpriteManager.SetColor(directionArrows.go, new Color(1f, 1f, 1f, 0f));
		SpriteManager.ColorTo(directionArrows.go, new Color(1f, 1f, 1f, 1f), fadeTime);
	}

	public override void RemoveDirectionArrows()
	{
		if (directionArrows != null)
		{
			// The fade-out passes this gameObject and "DespawnArrows", leaving the pool return to
			// that callback instead of despawning at once.
			SpriteManager.ColorTo(directionArrows.go, new Color(1f, 1f, 1f, 0f), fadeTime / 2f, base.gameObject, "DespawnArrows");
		}
	}

	public override void DespawnArrows()
	{
		if (directionArrows != null)
		{
			MyPoolManager.Despawn(directionArrows.trans);
			directionArrows = null;
		}
	}

	/// <summary>
	/// Replays a recorded hit. hitType 1 and 2 repeat the shot and locust effects. hitType 3 greys
	/// walls and obstacles for duration and freezes other buildings.
	/// </summary>
	public override void GetHitReplay(float damage, int hitType, int duration = 0)
	{
		if (hitType == 1)
		{
			EffectManager.Instance.Add(EffectReference.Type.TeacherProjectileHits, GetCenterTilePos(), 2.5f);
		}
		if (hitType == 2)
		{
			EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUnderAttack, GetCenterTilePos(), 2f, 100f, GetTotalDamageEmitPartical(damage));
		}
		if (hitType == 3)
		{
			if (IsWall() || IsObstacle())
			{
				Singleton<SpecialEffectManager>.Instance.GrayScaleWallsOn(wallSprite, 0.25f, duration);
			}
			else
			{
				GetFreeze(duration);
			}
		}
		if (isKill)
		{
			return;
		}
		ShowDamageEffect(damage);
		// Clamps damage to a minimum of zero after ShowDamageEffect has added this hit.
		if (currentDamage < 0f)
		{
			currentDamage = 0f;
		}
		if (strength <= currentDamage)
		{
			DieEffect();
			HideCharacter();
			HideHealthBar();
			if (!IsWall())
			{
				// The town object count drops by strength unless the building is a level-0 clan
				// castle, has objectType 6 or 7, or is a bomb.
				if ((type != Type.CLAN_CASTLE || level != 0) && reference.objectType != 6 && reference.objectType != 7 && !IsBomb())
				{
					Director.Instance.CurrentScreen.ChangeTownObject(-strength, type == Type.TOWN_HALL);
				}
				HideUnderConstruction(false);
			}
			strength = 0f;
			isKill = true;
			DieEvent();
			ShowDestroyedBuilding();
		}
		else if (hitType != 3)
		{
			StartCoroutine(ShowHealthBar());
		}
	}

	public override void GetHit(float damage)
	{
		// Hits are ignored after death, once the battle is stopped, and on a hidden tesla that is
		// neither shown nor under construction.
		if (isKill || Director.Instance.CurrentScreen.IsStopBattle() || (type == Type.HIDDEN_TESLA && !IsShow() && !IsInConstruction))
		{
			return;
		}
		ShowDamageEffect(damage);
		if (strength <= currentDamage)
		{
			// isKill is set before BattleEnd and the death handling, so later hits return at the
			// first check.
			isKill = true;
			BattleEnd(isKill: true);
			DieEffect();
			HideHealthBar();
			if (!IsWall())
			{
				if ((type != Type.CLAN_CASTLE || level != 0) && reference.objectType != 6 && reference.objectType != 7 && !IsBomb())
				{
					Director.Instance.CurrentScreen.ChangeTownObject(-strength, type == Type.TOWN_HALL);
				}
				HideUnderConstruction(false);
			}
			ShowDestroyedBuilding();
			strength = 0f;
			DieEvent();
			if (type == Type.TOWN_HALL)
			{
				AddExperience(reference.level);
			}
			isDestroyed = true;
			// Destroy achievements are only counted in ordinary attacks, not in campaign, replay
			// or war.
			if (!FightScreen.isCampaign && !FightScreen.isReplay && !FightScreen.isWar)
			{
				AddDestroyAchievement();
			}
			return;
		}
		StartCoroutine(ShowHealthBar());
		// A wall updates its hit state only while it survives.
		if (IsWall())
		{
			UpdateWallHit();
		}
	}

	public override void GetHitEvent(float damage)
	{
		// Runs for every hit, including replays, but BattleEvent only records hits outside a
		// replay.
		StealResource((int)damage);
		if (!FightScreen.isReplay)
		{
			BattleEvent.BuildingGetHit(objectIndex, damage, getHitType);
		}
		// Reset so that a later plain GetHit reports type 0.
		getHitType = 0;
	}

	public override void GetHitByShoot(float damage)
	{
		EffectManager.Instance.Add(EffectReference.Type.TeacherProjectileHits, GetCenterTilePos() + hitSmokeOffet, 2.5f);
		// Set before GetHit, so GetHitEvent reports this hit as a shot.
		getHitType = 1;
		GetHit(damage);
	}

	public override void GetHitByLocust(float damage)
	{
		EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUnderAttack, GetCenterTilePos(), 2f, 100f, GetTotalDamageEmitPartical(damage));
		getHitType = 2;
		GetHit(damage);
	}

	/// <summary>
	/// Empty hook for subclasses, called from DieEvent after the explosion sound.
	/// </summary>
	public virtual void BuildingDestroyEvent()
	{
	}

	public override void DieEvent()
	{
		AudioManager.Instance.PlaySound("explosion");
		BuildingDestroyEvent();
		// Bombs and replays leave the tile map and the screen's item list unchanged.
		if (!IsBomb() && !FightScreen.isReplay)
		{
			TileMap.SetBuilding(InMapXPos(startTile.xPos), InMapYPos(startTile.yPos), null);
			Director.Instance.currentScreen.ItemDestroy(startTile, numTilesOneSideOccupied, objectIndex, type == Type.WALL);
		}
		if (IsWall())
		{
			RemoveAroundWalls();
		}
	}

	/// <summary>
	/// Adds damage to currentDamage and to two particle totals, then raises the hit event. GetHit
	/// compares currentDamage with strength right after this call.
	/// </summary>
	public virtual void ShowDamageEffect(float damage)
	{
		currentDamage += damage;
		totalResourceToEmitPartical += damage;
		totalDamageToEmitPartical += damage;
		GetHitEvent(damage);
		// Resource effects play at most once per 0.3 s window, and only while lootableCapacity >
		// 0. Example: hits of 10 then 15 inside one window; the first emits particles for 10 and
		// zeroes the total, the second only raises it to 15 for a later emission.
		if (!isShowingResourceEffect && lootableCapacity > 0)
		{
			if (type == Type.ELIXIR_STORAGE || type == Type.ELIXIR_COLLECTOR)
			{
				EffectManager.Instance.Add(EffectReference.Type.WellBeAttacked, GetCenterTilePos(), 2f, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
				AudioManager.Instance.PlayStealSound(type);
			}
			else if (type == Type.GOLD_MINE || type == Type.GOLD_STORAGE)
			{
				EffectManager.Instance.Add(EffectReference.Type.TreasuryBeAttacked, GetCenterTilePos(), 2f, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
				AudioManager.Instance.PlayStealSound(type);
			}
			else if (type == Type.DARK_ELIXIR_STORAGE || type == Type.DARK_ELIXIR_DRILL)
			{
				EffectManager.Instance.Add(EffectReference.Type.OilDerrickBeAttacked, GetCenterTilePos(), 2f, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
				AudioManager.Instance.PlayStealSound(type);
			}
			else if (type == Type.TOWN_HALL)
			{
				// The town hall plays both the elixir-style and gold-style resource effects.
				EffectManager.Instance.Add(EffectReference.Type.WellBeAttacked, GetCenterTilePos(), 2f, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
				EffectManager.Instance.Add(EffectReference.Type.TreasuryBeAttacked, GetCenterTilePos(), 2f, ZDepthMap.GetFloorZ(ZDepthMap.Type.EFFECT), GetTotalResourceEmitPartical(totalResourceToEmitPartical));
				AudioManager.Instance.PlayStealSound(type);
			}
			isShowingResourceEffect = true;
			totalResourceToEmitPartical = 0f;
			Invoke("ResetShowingResourceEffect", 0.3f);
		}
		ShowBuildingDamageEffect();
	}

	public void ShowBuildingDamageEffect()
	{
		if (!isShowingBuildingDamageEffect)
		{
			// Throttled like the resource effect, but with a random 0.3–0.7 s delay. It also
			// refreshes the storage and collector fill images.
			EffectManager.Instance.Add(EffectReference.Type.AllBuildingsUnderAttack, GetCenterTilePos(), 2f, 100f, GetTotalDamageEmitPartical(totalDamageToEmitPartical));
			totalDamageToEmitPartical = 0f;
			UpdateStorageCapacityImageForFight();
			UpdateResourceBuildingCapacityImageForFight();
			isShowingBuildingDamageEffect = true;
			Invoke("ResetBuildingDamageEffect", Random.Range(0.3f, 0.7f));
		}
	}

	public override void DieEffect()
	{
		// Elixir and dark elixir storages use the same destruction effect as the default case,
		// while the two bomb types get larger explosions.
		if (type == Type.ELIXIR_STORAGE || type == Type.DARK_ELIXIR_STORAGE)
		{
			EffectManager.Instance.Add(EffectReference.Type.AllBuildings4x5xDestruction, GetCenterTilePos(), 2.5f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
		}
		else if (type == Type.BOMB)
		{
			EffectManager.Instance.Add(EffectReference.Type.TrapTNTExplode, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
		}
		else if (type == Type.GIANT_BOMB)
		{
			EffectManager.Instance.Add(EffectReference.Type.TrapTNTCrateExplode, GetCenterTilePos(), 3f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
		}
		else
		{
			EffectManager.Instance.Add(EffectReference.Type.AllBuildings4x5xDestruction, GetCenterTilePos(), 2.5f, -1000f, -1000, Manager.materialManager.GetCurrentColor());
		}
	}
}
