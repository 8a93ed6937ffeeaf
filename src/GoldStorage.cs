/*
 * Gold storage building: sets sprite placement and resource type, reports capacity to the HUD and
 * storage list, shows a gold pile by fill level and gives gold to the attacker as it is damaged,
 * adding to the defender's gold loss outside replays. It also sets achievement 0 on the player's
 * own base and updates building trophy 0 when construction finishes.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

//==========================
//GoldStorage
//==========================
public class GoldStorage : BaseStorage
{
	private int lootResource;
	private int amountLevel = -1;

	public override void Awake()
	{
		spriteScale = new Vector3(1.0f, 1.0f, 1.0f);
		spriteOffset = new Vector3(0.0f, 0.0f, 34.0f);
		buildingOffset = 8.0f;
		
		base.Awake();
	}
	
	public override void ResetAllVariables()
	{
		base.ResetAllVariables();
		lootResource = 0;
		amountLevel = -1;
	}
	
	public override void PrepareAfterInit()
	{
		base.PrepareAfterInit();
		
		// Starts with the gold pile hidden until a real fill level arrives.
		SetLevelResource(0);
	}
	
	public override void SubInit(JSONArray specialData)
	{
		resourceType = HUDUser.UseResource.GOLD;
		base.SubInit(specialData);
	}
	
	public override void SetLevelResource(int amount)
	{
		// The child path depends on the reference level; a missing path leaves the model
		// untouched.
		Transform chest = transform.Find("GoldChest/lvl" + reference.level + "/Gold");
		
		if (chest == null)
			return;
		
		if (amount > 0)
		{			
			// Only positive amounts skip unchanged values; 0 hides the pile on every call.
			if (amount == amountLevel)
				return;
						
			NGUITools.SetActive(chest.gameObject, true);
			
			buildingPrefab.SetResource(amount);
		}
		else
			NGUITools.SetActive(chest.gameObject, false);
		
		amountLevel = amount;
	}
	
	public override int GetLootableGoldAmount(int defenderTownHallLevel)
	{
		return lootableCapacity;
	}
	
	public override void StealResource(int damage)
	{	
		// All remaining loot once damage reaches strength, otherwise damage/strength of
		// initCapacity, capped at lootableCapacity.
		if (strength <= currentDamage)
			lootResource = lootableCapacity;
		else
			lootResource = Mathf.Min((int)((damage/strength)*initCapacity), lootableCapacity);
		
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if (!FightScreen.isReplay)
		{
			FightScreen.goldDeductFromDefender += lootResource;
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableGold(lootResource);
			}
		}
	}
	
	public override void SetButtonsInfo()
	{
		base.SetButtonsInfo();
		if (!Global.isViewingOther)
		{			
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void AddBuildingData(bool isReload)
	{
		if (!Global.isViewingOther || !ViewOtherScreen.isScout)
			HUDUser.Instance.UpdateResourceMaxCap(HUDUser.UseResource.GOLD, reference, isReload);
		
		// Joins the storage list on the fight screen or when a new level-1 building is placed, not
		// on reload.
		if (Global.isOnFightScreen || (level == 1 && !isReload))
		{
			storages.Add(this);
			UpdateStorageCapacity(type);
		}
		
		if (!isReload)
		{
			if (HUDUser.Instance.IsMaxResource(HUDUser.UseResource.GOLD))
				ShowStoragesStatus(Type.GOLD_STORAGE);
			else
				HideStoragesStatus(Type.GOLD_STORAGE);
		}
		
		base.AddBuildingData(isReload);
	}
	
	public override void InitResourceBuilding(bool isReload = false)
	{
		// Only on the player's own game screen, and only while achievement 0 is still at 0, does
		// it move to 1; the base implementation is not called.
		if (Global.isOnGameScreen && !Global.isViewingOther)
		{
			if (UIAchievements.GetAchievement(0).quantity == 0)
			{
				UIAchievements.UpdateAchievement(0, 1);
			}
		}
	}

	public override void FinishBuildingCallback()
	{
		UIAchievements.UpdateTrophyBuildingAchievement(0, reference.level);
		UpdateStorageImage(this);
	}
}
