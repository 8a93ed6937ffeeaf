/*
 * Shared behaviour for resource storage buildings. It spreads a resource total across the
 * registered storages of one type, turns each storage's fill into a five-step image, works out how
 * much an attacker can loot, and shows a pooled "full" badge over storages whose resource is at
 * its cap. UpdateStorageCapacity on the home base, or UpdateStorageCapacityForFight in battle,
 * first gathers the matching storages from the static storages list into checkStorages and sets
 * totalResource and numStorage. DoUpdateStorage relies on those three fields, so it must run after
 * one of those two methods. Subclasses supply SetLevelResource, which the image code reaches
 * through casts to the concrete storage type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

public class BaseStorage : BuildingAnimation
{
	// for storage only
	public static List<TileObject> storages = new List<TileObject>();
	/// <summary>
	/// When set, gold and elixir updates also ask it to refresh its own share.
	/// </summary>
	public static TownHall townHall;
	public int campaignLootableValue = 0;
	/// <summary>
	/// The HUD total that ShowStatus compares against the cap to decide whether the full badge
	/// appears.
	/// </summary>
	public HUDUser.UseResource resourceType;

	/// <summary>
	/// Ceiling used by the PvP loot formula; GetLootableAmount overwrites it by town hall level,
	/// and ResetAllVariables restores the starting value.
	/// </summary>
	protected int MAX_LOOTABLE = 198000;

	TileObject tileObject;
	int totalResource;
	int numStorage;
	int maxCapacity;
	bool reCaculate;
	/// <summary>
	/// Working list rebuilt on each capacity update; DoUpdateStorage removes entries from it as
	/// storages fill up.
	/// </summary>
	List<TileObject> checkStorages = new List<TileObject>();

	HUDButton statusImage;
	protected Vector3 statusPos = new Vector3(0f, 0f, 25f);
	/// <summary>
	/// Created on first read: spawned from the pool, placed over the top tile, parented to the
	/// building's child, then shifted by statusPos.
	/// </summary>
	public HUDButton StatusImage {
		get {
			if (statusImage == null) {
				Transform status = MyPoolManager.Spawn ("StatusImage", false, true);
				status.position = floor.TileToWorld (GetTopTile (), 0f);
				status.parent = child;
				status.localPosition += statusPos;

				statusImage = status.GetComponent<HUDButton> ();
				statusImage.Init (false, true);
				statusImage.SetText (Localization.instance.Get ("TextFull", false));

				Transform buttonLabel = statusImage.buttonMessage.transform.Find ("Label");
				Transform buttonBackground = statusImage.buttonMessage.transform.Find ("Background");
				// Tablets get a slightly smaller label and background.
				buttonLabel.localScale = Global.isTablet ? new Vector3 (0.22f, 0.22f, 0.22f) : new Vector3 (0.25f, 0.25f, 0.25f);
				buttonBackground.localScale = Global.isTablet ? new Vector3 (0.2f, 0.2f, 0.2f) : new Vector3 (0.24f, 0.24f, 0.24f);
				// Set the background width
				buttonBackground.GetComponent<UISprite> ().width = statusImage.buttonMessage.transform.Find ("Label").GetComponent<UILabel> ().width + 40;
			}
			return statusImage;
		}
	}

	// remove the status image of storage
	public void RemoveStatusImage()
	{
		// Despawns the badge back to the pool and clears the field, so the next StatusImage read
		// spawns a fresh one; with no badge it does nothing.
		if (statusImage != null) {
			statusImage.RemoveButton ();
			MyPoolManager.Despawn (statusImage.transform);
			statusImage = null;
		}
	}

	/// <summary>
	/// Returns each field to its initial value, including MAX_LOOTABLE, which the loot calculation
	/// changes.
	/// </summary>
	public override void ResetAllVariables ()
	{
		base.ResetAllVariables ();
		MAX_LOOTABLE = 198000;
		checkStorages.Clear ();
		tileObject = null;
		campaignLootableValue = 0;
		totalResource = 0;
		numStorage = 0;
		maxCapacity = 0;
		reCaculate = false;
		statusImage = null;
		statusPos = new Vector3 (0f, 0f, 25f);
	}

	/// <summary>
	/// Takes the badge down before the base teardown.
	/// </summary>
	public override void Destroy()
	{
		if (statusImage != null) {
			RemoveStatusImage ();
		}
		base.Destroy ();
	}

	public override void Awake ()
	{
		base.Awake ();
	}

	public override void PrepareAfterInit ()
	{
		reference.groupType = 0;
	}

	// show/hide all storages' status if max capacity
	public static void ShowStoragesStatus(TileObject.Type storageType)
	{
		// Calls ShowStatus on each storage of the given type; each one then decides for itself
		// whether the badge appears.
		for (int i = 0; i < BaseStorage.storages.Count; i++) {
			if (BaseStorage.storages [i].type == storageType) {
				BaseStorage.storages [i].ShowStatus ();
			}
		}
	}

	public static void HideStoragesStatus(TileObject.Type storageType)
	{
		for (int i = 0; i < BaseStorage.storages.Count; i++) {
			if (BaseStorage.storages [i].type == storageType) {
				BaseStorage.storages [i].HideStatus ();
			}
		}
	}

	public override void ShowStatus ()
	{
		// A destroyed storage never shows the badge.
		if (isDestroyed) {                                          // Bugs 4277: Storages displaying status if when storage destroyed
			HideStatus();
			return;
		}
		// The badge shows only when building is finished, the game screen is active and the
		// resource is at its maximum.
		if (!IsInConstruction && Director.Instance.IsGameScreen() && HUDUser.Instance.IsMaxResource (resourceType)) {
			StatusImage.Show ();
		} else {
			HideStatus ();
		}
	}

	public override void HideStatus()
	{
		// Checks the field rather than the property, so hiding never spawns a badge that did not
		// exist.
		if (statusImage != null)
			StatusImage.Hide ();
	}

	public override void SetStatusLabel (TileObject.State newState)
	{
		// Hides the badge while the storage is selected or moved. After a move ends or on
		// placement, it shows only if this storage's own resource is full. Other states and types
		// leave it alone.
		switch (newState) {
		case TileObject.State.SELECTING:
			HideStatus ();
			break;
		case TileObject.State.MOVING:
			HideStatus ();
			break;
		case TileObject.State.FINISH_MOVING:
			switch (type) {
			case TileObject.Type.GOLD_STORAGE:
				if(HUDUser.Instance.IsMaxResource (HUDUser.UseResource.GOLD)){
					ShowStatus ();
				}else{
					HideStatus (); // Hotfix 4318 (remove status if storage does not have max resources)
				}
				break;
			case TileObject.Type.ELIXIR_STORAGE:
				if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.WATER)) {
					ShowStatus ();
				} else {
					HideStatus (); // Hotfix 4318 (remove status if storage does not have max resources)
				}
				break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.DARK_WATER)) {
					ShowStatus ();
				} else {
					HideStatus (); // Hotfix 4318 (remove status if storage does not have max resources)
				}
				break;
			}
			break;
		case TileObject.State.PLACED:
			switch (type) {
			case TileObject.Type.GOLD_STORAGE:
				if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.GOLD)) {
					ShowStatus ();
				} else {
					HideStatus ();
				}
				break;
			case TileObject.Type.ELIXIR_STORAGE:
				if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.WATER)) {
					ShowStatus ();
				} else {
					HideStatus ();
				}
				break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.DARK_WATER)) {
					ShowStatus ();
				} else {
					HideStatus ();
				}
				break;
			}
			break;
		}
	}

	public override int GetLootableAmount (float multiplier, int defenderTownHallLevel)
	{
		// Campaign and war fights return a preset amount instead of the formula; when campType is
		// 2, the gold figure from FightScreen replaces it and the image is redrawn.
		if (FightScreen.isCampaign || FightScreen.isWar) {
			if (FightScreen.campType == 2) {
				lootableCapacity = FightScreen.campLootableGold;
				UpdateStorageImage (this);
			}
			return lootableCapacity;
		} else {
			// PvP: a higher defender town hall gets a smaller percentage but a larger ceiling.
			float multipler = 0.2f;
			if (defenderTownHallLevel > 9) {
				multipler = 0.1f;
				MAX_LOOTABLE = 400000;
			} else if (defenderTownHallLevel > 8) {
				multipler = 0.12f;
				MAX_LOOTABLE = 350000;
			} else if (defenderTownHallLevel > 7) {
				multipler = 0.14f;
				MAX_LOOTABLE = 300000;
			} else if (defenderTownHallLevel > 6) {
				multipler = 0.16f;
				MAX_LOOTABLE = 250000;
			} else if (defenderTownHallLevel > 5) {
				multipler = 0.18f;
				MAX_LOOTABLE = 200000;
			} else {
				multipler = 0.2f;
				MAX_LOOTABLE = 200000;
			}
			// The ceiling is split by this storage's share of the defender's total, and the result
			// is the smaller of that share and the percentage of its own contents, times
			// multiplier. Example: town hall 8 gives 0.14 and 300000, so a storage holding 500000
			// of 1000000 gets min(150000, 70000) = 70000 at multiplier 1. The greater-than-zero
			// test avoids dividing by zero; other types or an empty total give 0.
			if (type == TileObject.Type.GOLD_STORAGE && FightScreen.opponentGold > 0) {
				return (int)(multiplier * Mathf.Min(MAX_LOOTABLE * ((float)currentCapacity / FightScreen.opponentGold), currentCapacity * multipler));
			} else if (type == TileObject.Type.ELIXIR_STORAGE && FightScreen.opponentWater > 0) {
				return (int)(multiplier * Mathf.Min(MAX_LOOTABLE * ((float)currentCapacity / FightScreen.opponentWater), currentCapacity * multipler));
			}
			return 0;
		}
	}

	public override void EventStartBuildTime (bool isReload)
	{
		// On reload of a building past its first build, its building data is added again.
		if (!IsFirstBuild () && isReload) {
			AddBuildingData (isReload);
		}
	}



	/*
	 * Update Storage Capacity (for normal PvE screen)
	 */
	public void UpdateStorageCapacity (TileObject.Type type)
	{
		// Town hall requests do nothing here.
		if (type == TileObject.Type.TOWN_HALL) {
			
		} else {
			checkStorages.Clear ();
			for (int i = 0; i < storages.Count; i++) {
				tileObject = storages [i];
				if (tileObject.type == type) {
					checkStorages.Add (tileObject);
				}
			}

			numStorage = checkStorages.Count;
			totalResource = 0;
			switch (type) {
			case TileObject.Type.GOLD_STORAGE:
				// Gold and elixir held by the town hall are subtracted first; dark elixir has no
				// such share. If the town hall holds the whole total, the result is zero or
				// negative and DoUpdateStorage empties each storage.
				totalResource = HUDUser.Instance.GetGold () - ObjectManager.townHallCapacity; // Minus Town Hall Capacity
				if (townHall != null) {
					townHall.UpdateStorage ();
				}
				break;
			case TileObject.Type.ELIXIR_STORAGE:
				totalResource = HUDUser.Instance.GetWater () - ObjectManager.townHallCapacity;	// Minus Town Hall Capacity
				if (townHall != null ) {
					townHall.UpdateStorage ();
				}
				break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				totalResource = HUDUser.Instance.GetDarkWater ();
				break;
			}

			DoUpdateStorage ();
		}
	}

	// for pvp, we need to update the resource mannual.
	public void UpdateStorageCapacityForFight (TileObject.Type type)
	{
		// Replays leave the stored values untouched.
		if (FightScreen.isReplay) {
			return;
		}
		checkStorages.Clear ();
		for (int i = 0; i < storages.Count; i++) {
			tileObject = storages [i];
			if (tileObject.type == type) {
				checkStorages.Add (tileObject);
			}
		}

		numStorage = checkStorages.Count;
		totalResource = 0;
		switch (type) {
		case TileObject.Type.GOLD_STORAGE:
			// Campaign and war use the preset lootable amounts; PvP uses the opponent's totals.
			if (FightScreen.isCampaign || FightScreen.isWar) {
				totalResource = FightScreen.campLootableGold - ObjectManager.townHallCapacity; // Minus Town Hall Capacity
			} else {
				totalResource = FightScreen.opponentGold - ObjectManager.townHallCapacity; // Minus Town Hall Capacity
			}
			if (townHall != null) {
				townHall.UpdateStorageForFight ();
			}
			break;
		case TileObject.Type.ELIXIR_STORAGE:
			if (FightScreen.isCampaign || FightScreen.isWar) {
				totalResource = FightScreen.campLootableWater - ObjectManager.townHallCapacity; // Minus Town Hall Capacity
			} else {
				totalResource = FightScreen.opponentWater - ObjectManager.townHallCapacity; // Minus Town Hall Capacity
			}
			if (townHall != null) {
				townHall.UpdateStorageForFight ();
			}
			break;
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			if (FightScreen.isCampaign || FightScreen.isWar) {
				totalResource = FightScreen.campLootableDarkWater;
			} else {
				totalResource = FightScreen.opponentDarkWater;
			}
			break;
		}

		// Passing true also lets DoUpdateStorage set lootableCapacity in campaign and war.
		DoUpdateStorage (true);
	}

	// distribute resource amount evenly throughout storages
	public void DoUpdateStorage (bool isFightScreen = false)
	{
		// With no storages or nothing to store, each gathered storage is set to zero and redrawn.
		if (numStorage <= 0 || totalResource <= 0) {
			for (int i = 0; i < numStorage; i++) {
				checkStorages [i].currentCapacity = 0;
				this.UpdateStorageImage (checkStorages [i]);
			}
			return;
		}
		// The total is split evenly, with the remainder going to the last storage. A storage whose
		// capacity is below the even share is filled to capacity and taken out of the list. Its
		// amount is subtracted and the split restarts over the rest. Example: 10000 across
		// capacities 2000, 5000 and 5000 gives 3333 each, so the first fills to 2000, then 8000
		// across two gives 4000 each.
		int leftoverCapacity = totalResource % numStorage;
		int capacityPerStorage = totalResource / numStorage;
		for (int i = 0; i < numStorage; i++) {
			maxCapacity = checkStorages [i].reference.capacity;
			if (capacityPerStorage <= maxCapacity) {
				checkStorages [i].currentCapacity = capacityPerStorage;
				if (isFightScreen) {
					if (FightScreen.isCampaign || FightScreen.isWar) {
						checkStorages [i].lootableCapacity = capacityPerStorage;
					}
				}
				if (i == numStorage - 1 && leftoverCapacity > 0) {
					checkStorages [i].currentCapacity = checkStorages [i].lootableCapacity = capacityPerStorage + leftoverCapacity;
				}
				this.UpdateStorageImage (checkStorages [i]);
			} else {
				checkStorages [i].currentCapacity = maxCapacity;
				if (isFightScreen) {
					// campaign / war --> lootable = current
					if (FightScreen.isCampaign || FightScreen.isWar) {
						checkStorages [i].lootableCapacity = maxCapacity;
					}
				}
				this.UpdateStorageImage (checkStorages [i]);
				// Each recursion removes one storage, so it ends after at most as many calls as
				// there are storages.
				totalResource -= maxCapacity;
				checkStorages.RemoveAt (i);
				numStorage = checkStorages.Count;
				DoUpdateStorage (isFightScreen);
				return;
			}
		}
	}

	// this one used to update capacity when this storage is destroyed.
	public override void UpdateStorageCapacityImageForFight ()
	{
		this.UpdateStorageImageForFight ();
	}

	// with pvp case
	public void UpdateStorageImageForFight ()
	{
		// By default the fill percentage comes from current contents; on a fight screen it is
		// recomputed from what can still be looted.
		float percentage = 100f * currentCapacity / reference.capacity;
		if (Director.Instance.IsFightScreen ()) {
			if (FightScreen.isCampaign || FightScreen.isWar) {
				// Campaign and war scale the lootable fill by the remaining health fraction.
				// Example: 6000 of 10000 with 50 of 200 damage gives 60 × 0.75 = 45%.
				percentage = 100f * lootableCapacity / reference.capacity * (1 - currentDamage * 1f / strength);	// multiplier for the destroyed resource amount percentage
			} else {
				// PvP scales the fill by how much of the lootable amount is left.
				percentage *= 1f * lootableCapacity / maxLootableCapacity;
			}
		}
		int amount = 0;
		// Maps the percentage to image steps: 0 or below gives 0, then one step per 20%, with 80%
		// and above giving 5. Example: 45% gives 3.
		if (0f < percentage && percentage < 20f) {            
			amount = 1;
		} else if (20f <= percentage && percentage < 40f) {
			amount = 2;
		} else if (40f <= percentage && percentage < 60f) {
			amount = 3;
		} else if (60f <= percentage && percentage < 80f) {
			amount = 4;
		} else if (80f <= percentage) {
			amount = 5;
		}
		// Without a building child there is no image to change.
		if (child == null) {
			return;
		}
		switch (type) {
		case TileObject.Type.GOLD_STORAGE:
			(this as GoldStorage).SetLevelResource (amount);
			break;
		case TileObject.Type.ELIXIR_STORAGE:
			(this as ElixirStorage).SetLevelResource (amount);
			break;
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			(this as DarkElixirStorage).SetLevelResource (amount);
			break;
		}
	}

	public void UpdateStorageImage (TileObject inputTileObject)
	{
		float percentage = 0f;
		// Uses the same five steps for any storage passed in; on a fight screen, a positive
		// lootableCapacity is used instead of current contents.
		percentage = 1f * inputTileObject.currentCapacity / inputTileObject.reference.capacity * 100f;
		if (Director.Instance.IsFightScreen () && inputTileObject.lootableCapacity > 0) {
			percentage = 1f * inputTileObject.lootableCapacity / inputTileObject.reference.capacity * 100f;
		}
		int amount = 0;
		if (0f < percentage && percentage < 20f) {            
			amount = 1;
		} else if (20f <= percentage && percentage < 40f) {
			amount = 2;
		} else if (40f <= percentage && percentage < 60f) {
			amount = 3;
		} else if (60f <= percentage && percentage < 80f) {
			amount = 4;
		} else if (80f <= percentage) {
			amount = 5;
		}
		if (inputTileObject.child == null) {
			return;
		}
		switch (inputTileObject.type) {
		case TileObject.Type.GOLD_STORAGE:
			(inputTileObject as GoldStorage).SetLevelResource (amount);
			break;
		case TileObject.Type.ELIXIR_STORAGE:
			(inputTileObject as ElixirStorage).SetLevelResource (amount);
			break;
		case TileObject.Type.DARK_ELIXIR_STORAGE:
			(inputTileObject as DarkElixirStorage).SetLevelResource (amount);
			break;
		}
	}

	public override JSONArray SubSave ()
	{
		// Saves campaignLootableValue as the single extra value, stored as a double because JSON
		// numbers are doubles.
		JSONArray specialData = new JSONArray ();
		specialData.Add ((double)campaignLootableValue);
		return specialData;
	}

	public override void AddBuildingData (bool isReload)
	{
		// Only on a fresh placement: refresh the collect button for the resource, reset the image
		// to empty, then redistribute totals across storages of this type.
		if (!isReload) {
			switch (type) {
			case TileObject.Type.GOLD_STORAGE:
				BaseResourceBuilding.CheckCollectResourceButton (HUDUser.UseResource.GOLD);
				(this as GoldStorage).SetLevelResource (0);	// Bug 4178: Need to explicitly remove Image first to avoid null() exceptions
				break;
			case TileObject.Type.ELIXIR_STORAGE:
				BaseResourceBuilding.CheckCollectResourceButton (HUDUser.UseResource.WATER);
				(this as ElixirStorage).SetLevelResource (0);
				break;
			case TileObject.Type.DARK_ELIXIR_STORAGE:
				BaseResourceBuilding.CheckCollectResourceButton (HUDUser.UseResource.DARK_WATER);
				(this as DarkElixirStorage).SetLevelResource (0);
				break;
			}
			UpdateStorageCapacity (type);
		}
	}
}
