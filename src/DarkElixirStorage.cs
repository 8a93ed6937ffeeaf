/*
 * The dark elixir storage, built on BaseStorage, with its own loot formula and image caching.
 * AddBuildingData registers it in the shared storages list and updates the HUD cap and the full
 * badge. The base call then redistributes dark elixir across storages. Attack damage moves loot
 * into the attacker's HUD and the defender's deduction total.
 */
using System;
using UnityEngine;
using Boomlagoon.JSON;

public class DarkElixirStorage : BaseStorage {

	int lootResource;
	/// <summary>
	/// -1 makes the first SetLevelResource call apply.
	/// </summary>
	int amountLevel = -1;

	public override void Awake ()
	{
		spriteScale = new Vector3 (1f, 1f, 1f);
		spriteOffset = new Vector3 (0f, 0f, 30f);

		// Set before base.Awake; GetLootableAmount replaces it later.
		MAX_LOOTABLE = 2000;

		base.Awake ();
	}

	public override void ResetAllVariables ()
	{
		base.ResetAllVariables ();
		lootResource = 0;
		amountLevel = -1;
	}

	public override void SetLevelResource (int amount)
	{
		// Skips the prefab call when the step is unchanged.
		if (amount == amountLevel) {
			return;
		}
		amountLevel = amount;
		buildingPrefab.SetResource (amount);
	}

	public override void SubInit (JSONArray specialData)
	{
		// Set before the base init so it is in place for later full-status checks.
		resourceType = HUDUser.UseResource.DARK_WATER;
		base.SubInit (specialData);
	}

	/*
	 * Steal Resource from Storage
	 * No calculation if it's in campaign/war
	 */
	public override void StealResource (int damage)
	{
		// Takes everything left once destroyed; otherwise damage's share of strength applied to
		// the starting capacity, capped by what is lootable.
		if (strength <= currentDamage) {
			lootResource = lootableCapacity;
		} else {
			lootResource = Mathf.Min ((int)(damage / strength * initCapacity), lootableCapacity);
		}
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if (!FightScreen.isReplay) {
			// The loot is also recorded as taken from the defender.
			FightScreen.darkWaterDeductFromDefender += lootResource;
			if (lootResource > 0) {
				HUDUser.Instance.AddResource (HUDUser.UseResource.DARK_WATER, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableDarkWater (lootResource);
			}
		}
	}

	public override int GetLootableAmount (float multiplier, int defenderTownHallLevel)
	{
		// Campaign and war take the preset amount.
		if (FightScreen.isCampaign || FightScreen.isWar) {
			lootableCapacity = FightScreen.campLootableDarkWater;
			return lootableCapacity;
		} else {
			// PvP: a percentage of contents, capped by a ceiling that grows with the defender's
			// town hall. Example: town hall 9 gives 0.05 and 2500, so 60000 stored gives min(2500,
			// 3000) = 2500 at multiplier 1.
			float multipler = 0.06f;
			if (defenderTownHallLevel > 9) {
				multipler = 0.04f;
				MAX_LOOTABLE = 3000;
			} else if (defenderTownHallLevel > 8) {
				multipler = 0.05f;
				MAX_LOOTABLE = 2500;
			} else if (defenderTownHallLevel > 7) {
				multipler = 0.06f;
				MAX_LOOTABLE = 2000;
			} else {
				multipler = 0.06f;
				MAX_LOOTABLE = 1200;
			}
			return (int)(multiplier * Mathf.Min(MAX_LOOTABLE, currentCapacity * multipler));
		}
	}

	public override int GetLootableDarkWaterAmount (int defenderTownHallLevel)
	{
		return this.lootableCapacity;
	}

	public override void SetButtonsInfo ()
	{
		base.SetButtonsInfo ();
		if (!Global.isViewingOther) {
			if (level < reference.maxLevel) {
				uiObjectInfo.Add (UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			}
		}
	}
		
	public override void SetInfoBarType ()
	{		
		infoBarTypes.Add (UIPopupInfo.BarType.DARK_WATER_STORAGE_CAPACITY);
		infoBarTypes.Add (UIPopupInfo.BarType.HIT_POINT);	// For Storage, don't use bar anymore, use icon HP instead
	}

	public override void InitDataForFightScreen ()
	{
		FightUIManager.hasDarkWater = true;
		base.InitDataForFightScreen ();
	}

	public override void AddBuildingData (bool isReload)
	{
		// The dark elixir flags are set only for the player's own base.
		if (!Global.isViewingOther) {
			UIManager.Instance.hasDarkWater = true;
			FightUIManager.userHasDarkWater = true;
		}
		// The HUD cap is updated for the player's own base, and for another base unless scouting.
		if (!Global.isViewingOther || !ViewOtherScreen.isScout) {
			HUDUser.Instance.UpdateResourceMaxCap (HUDUser.UseResource.DARK_WATER, reference, isReload);
		}

		// Joins the shared list in a fight, or on first placement at level 1, before
		// redistribution.
		if (Global.isOnFightScreen || (level == 1 && !isReload)) {
			BaseStorage.storages.Add (this);
			UpdateStorageCapacity (type);
		}
		if (!isReload) {
			// check whether need to remove status
			if (HUDUser.Instance.IsMaxResource (HUDUser.UseResource.DARK_WATER)) {
				BaseStorage.ShowStoragesStatus (TileObject.Type.DARK_ELIXIR_STORAGE);
			} else {
				BaseStorage.HideStoragesStatus (TileObject.Type.DARK_ELIXIR_STORAGE);
			}
		}

		// A first placement on the game screen shows the new dark elixir total.
		if (level == 1 && !isReload && Global.isOnGameScreen && !Global.isViewingOther)
		{
			HUDUser.Instance.DisplayFinalDarkWater ();		// Bug 3986 (DE Storage doesn't display Final DE after placement)
		}

		// Runs last so this storage is already in the list when totals are redistributed.
		base.AddBuildingData (isReload);
	}

	public override void FinishBuildingCallback ()
	{
		UpdateStorageImage (this);
	}

}
