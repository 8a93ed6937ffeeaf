/*
 * Water storage building: sets sprite placement and resource type before the base runs, shows a
 * fill level through buildingPrefab, reports capacity to the HUD and storage list, and hands water
 * to the attacker as it is damaged. Loot leaves both lootable and current capacity in every case,
 * but the HUD, screen totals and defender loss tally change only outside replays.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

//==========================
//ElixirStorage
//==========================
public class ElixirStorage : BaseStorage
{
	private int lootResource;
 	/// <summary>
 	/// -1 matches no real amount, so the first SetLevelResource call always reaches buildingPrefab;
 	/// ResetAllVariables restores it.
 	/// </summary>
 	private int amountLevel = -1;
	
	public override void Awake()
	{
		spriteScale = new Vector3(1.0f, 1.0f, 1.0f);
		spriteOffset = new Vector3(0.0f, 0.0f, 20.0f);		
		base.Awake();
	}
	
	public override void ResetAllVariables()
	{
		base.ResetAllVariables();
		lootResource = 0;
		amountLevel = -1;
	}
	
	public override void SetLevelResource(int amount)
	{
		if (amount == amountLevel)
			return;
		
		amountLevel = amount;
		buildingPrefab.SetResource(amount);
	}
	
	public override void SubInit(JSONArray specialData)
	{
		resourceType = HUDUser.UseResource.WATER;
		base.SubInit(specialData);
	}
	
	public override int GetLootableWaterAmount(int defenderTownHallLevel)
	{
		return lootableCapacity;
	}
	
	public override void StealResource(int damage)
	{	
		// Once accumulated damage reaches strength, all remaining loot goes; otherwise the share
		// damage/strength of the initial capacity is taken, capped at what is still lootable.
		if (strength <= currentDamage)
			lootResource = lootableCapacity;
		else
			lootResource = Mathf.Min((int)((damage/strength)*initCapacity), lootableCapacity);
		
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if (!FightScreen.isReplay)
		{
			FightScreen.waterDeductFromDefender += lootResource;
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableWater(lootResource);
			}
		}
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();		
		if (!Global.isViewingOther)
		{			
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.WATER_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void AddBuildingData(bool isReload)
	{
		// The HUD maximum is updated except while scouting another player's base.
		if (!Global.isViewingOther || !ViewOtherScreen.isScout)
			HUDUser.Instance.UpdateResourceMaxCap(HUDUser.UseResource.WATER, reference, isReload);
		
		// Joins the storage list on the fight screen, or when a fresh level-1 building is placed
		// rather than reloaded.
		if (Global.isOnFightScreen || (level == 1 && !isReload))
		{
			storages.Add(this);
			UpdateStorageCapacity(type);
		}
		
		if (!isReload)
		{
			if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.WATER))
				ShowStoragesStatus(Type.ELIXIR_STORAGE);
			else
				HideStoragesStatus(Type.ELIXIR_STORAGE);
		}
		
		base.AddBuildingData(isReload);
	}	
	
	public override void FinishBuildingCallback()
	{
		UpdateStorageImage(this);
	}
}
