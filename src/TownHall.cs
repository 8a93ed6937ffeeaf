/*
 * Town hall that also stores both resources. In normal attacks it loots one amount from its
 * reference capacity and credits it as both gold and water; in campaign and war fights
 * UpdateStorageForFight sets separate gold and water caps that StealResourceCampaign draws down.
 * It carries the shop's four new-building counters through SubSave and SubInit, zeroes them when
 * destroyed, and computes the gate positions behind the builder and inside-house spots.
 */
using UnityEngine;
using System;
using Boomlagoon.JSON;

//==========================
//TownHall
//==========================
public class TownHall : BuildingAnimation
{
	/// <summary>
	/// Per-resource caps: the player's holdings bounded by capacity at home, or the fight's loot
	/// bounded by capacity in a fight.
	/// </summary>
	public int currentGoldCap;
	public int currentWaterCap;
	/// <summary>
	/// Still lootable in a fight; they start equal to the caps and shrink with each campaign or war
	/// steal.
	/// </summary>
	public int lootableGold;
	public int lootableWater;
	
	private Vector3 gatePos = new Vector3(0.0f, 0.0f, 0.0f);
	private Vector3 initPos = new Vector3(0.0f, 0.0f, 0.0f);
	
	private int lootResource;
	
	public override void Awake()
	{
		spriteScale = new Vector3(1.0f, 1.0f, 1.0f);
		if (FightScreen.isCampaign)
		{
			if (CampaignReference.Get(FightScreen.campType).townHallType == CampaignReference.TownHallType.NORMAL)
				spriteOffset = new Vector3(4.0f, 0.0f, 37.0f);
			else
				spriteOffset = new Vector3(4.0f, 0.0f, 37.0f);
		}
		else
			spriteOffset = new Vector3(4.0f, 0.0f, 37.0f);
			
		buildingOffset = 8.0f;
		
		base.Awake();
	}
	
	public override void ResetAllVariables()
	{
		base.ResetAllVariables();
		
		currentGoldCap = 0;
		currentWaterCap = 0;
		
		lootableGold = 0;
		lootableWater = 0;
		
		gatePos = new Vector3(0.0f, 0.0f, 0.0f);
		initPos = new Vector3(0.0f, 0.0f, 0.0f);
		
		lootResource = 0;
	}
	
	public override void SubInit(JSONArray dataArr)
	{
		// Counters are restored only on the home game screen with saved data above level 1; the
		// read order matches SubSave.
		if (Director.Instance.IsGameScreen() && dataArr != null && level > 1)
		{
			int eventValue;
			// A failed TryParse sets eventValue to 0, so an unreadable entry clears that counter.
			int.TryParse(dataArr[0].ToString(), out eventValue);
			UIShopResources.showNewBuilding = eventValue;
			
			int.TryParse(dataArr[1].ToString(), out eventValue);
			UIShopDecorations.showNewBuilding = eventValue;
			
			int.TryParse(dataArr[2].ToString(), out eventValue);
			UIShopArmy.showNewBuilding = eventValue;
			
			int.TryParse(dataArr[3].ToString(), out eventValue);
			UIShopDefenses.showNewBuilding = eventValue;
			UIShop.totalNewBuildingsNum = TownHallLevelReference.GetTotalNewBuildingsNum(level);
			UIManager.Instance.DisplayShopNoticesNumber();
		}
	}
	
	public override void PrepareAfterInit()
	{		
		CalculateGatePos();
	}
	
	public override int GetLootableAmount(float multiplier, int defenderTownHallLevel)
	{
		// Campaign and war fights report the gold cap and ignore the multiplier; otherwise the
		// reference capacity is returned.
		if (FightScreen.isCampaign || FightScreen.isWar)
		{
			
			return currentGoldCap;
		}
		
		return reference.capacity;
	}
	
	public override int GetLootableGoldAmount(int defenderTownHallLevel)
	{	
		if (FightScreen.isCampaign || FightScreen.isWar)
		{
			return currentGoldCap;
		}
		
		return reference.capacity;
	}
	
	public override int GetLootableWaterAmount(int defenderTownHallLevel)
	{
		if (FightScreen.isCampaign || FightScreen.isWar)
		{
			return currentWaterCap;
		}
		return reference.capacity;
	}
	
	public override void StealResource(int damage)
	{
		// Campaign and war damage goes to the separate-cap path, which makes no replay check
		// itself.
		if (FightScreen.isCampaign || FightScreen.isWar)
		{
			StealResourceCampaign(damage);
			return;
		}
		// Normal fight: all remaining loot once damage reaches strength, else damage/strength of
		// initCapacity capped at lootableCapacity, and that one amount is credited as both gold
		// and water.
		if (strength <= currentDamage)
			lootResource = lootableCapacity;
		else
			lootResource = Mathf.Min((int)((damage/strength)*initCapacity), lootableCapacity);
		
		lootableCapacity -= lootResource;
		currentCapacity = Mathf.Max(currentCapacity - lootResource, 0);
		if (!FightScreen.isReplay)
		{
			FightScreen.waterDeductFromDefender += lootResource;
			FightScreen.goldDeductFromDefender += lootResource;
			if (lootResource > 0)
			{
				HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, lootResource);
				HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableGold(lootResource);
				Director.Instance.CurrentScreen.ChangeLootableWater(lootResource);
			}
		}
	}
	
	public override void DieEffect()
	{		
		if (!FightScreen.isReplay)
		{
			if (FightScreen.isCampaign || FightScreen.isWar)
			{
				// Passing the larger cap as damage gives each resource damage/strength of its own
				// cap, still bounded by what is left.
				int maxLootable = currentGoldCap > currentWaterCap ? currentGoldCap : currentWaterCap;
				StealResource(maxLootable);
			}
			else
			{
				// Outside campaigns the whole remaining lootable amount is passed as damage.
				StealResource(lootableCapacity);
			}
		}
		
		base.DieEffect();
	}

	public override void ShowDamageEffect(float damage)
	{
		// Every hit adds to the damage and particle totals; effects, sound and the timer fire
		// again only after ResetShowingResourceEffect runs 0.3 seconds later.
		currentDamage += damage;
		
		totalResourceToEmitPartical += damage;
		totalDamageToEmitPartical += damage;
		
		GetHitEvent(damage);
		
		if (!isShowingResourceEffect)
		{
			// Each effect appears only while that resource is still lootable, so an emptied
			// resource stops emitting.
			if (lootableGold > 0)
				EffectManager.Instance.Add(EffectReference.Type.TreasuryBeAttacked, GetCenterTilePos(), 2.0f, 100.0f, GetTotalResourceEmitPartical(totalResourceToEmitPartical));
			
			if (lootableWater > 0)
				EffectManager.Instance.Add(EffectReference.Type.WellBeAttacked, GetCenterTilePos(), 2.0f, 100.0f, GetTotalResourceEmitPartical(totalResourceToEmitPartical));
			
			AudioManager.Instance.PlayStealSound(type);

			isShowingResourceEffect	= true;
			totalResourceToEmitPartical = 0.0f;
			
			Invoke("ResetShowingResourceEffect", 0.3f);
		}
		
		ShowBuildingDamageEffect();
	}
	
	//for campaign
	private void StealResourceCampaign(int damage)
	{
		// Each share is rounded up by Mathf.Ceil, so a product of 100.5 takes 101, then capped at
		// the amount left; gold and water are credited separately.
		int tmpLootGold 	= Mathf.Min((int)Mathf.Ceil((damage/strength)*currentGoldCap), lootableGold);
		int tmpLootWater 	= Mathf.Min((int)Mathf.Ceil((damage/strength)*currentWaterCap), lootableWater);

		lootableGold -= tmpLootGold;
		lootableWater -= tmpLootWater;

		HUDUser.Instance.AddResource(HUDUser.UseResource.GOLD, tmpLootGold);
		HUDUser.Instance.AddResource(HUDUser.UseResource.WATER, tmpLootWater);
		
		Director.Instance.CurrentScreen.ChangeLootableGold(tmpLootGold);
		Director.Instance.CurrentScreen.ChangeLootableWater(tmpLootWater);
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
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.WATER_STORAGE_CAPACITY);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void AddBuildingData(bool isReload)
	{		
		// Does not call the base implementation; it only syncs the HUD town hall level and the
		// caps.
		HUDUser.Instance.SetTownHallLevel(reference.level);
		UpdateStorage();
	}
	
	public void UpdateStorage()
	{
		// Each cap is the holding bounded by capacity, e.g. 3000 gold with capacity 2000 gives
		// 2000.
		currentGoldCap = Mathf.Min(HUDUser.Instance.GetGold(), reference.capacity);
		currentWaterCap = Mathf.Min(HUDUser.Instance.GetWater(), reference.capacity);
	}
	
	//for fight
	public void UpdateStorageForFight()
	{
		int lootableGoldAmount;
		int lootableWaterAmount;

		if (FightScreen.isCampaign || FightScreen.isWar)
		{
			// In campaign or war mode, campType 2 offers no gold.
			if (FightScreen.campType == 2)
			{
				lootableGoldAmount = 0;
			}
			else
			{
				lootableGoldAmount = FightScreen.campLootableGold;
			}
			lootableWaterAmount = FightScreen.campLootableWater;
		}
		else
		{
			lootableGoldAmount = FightScreen.opponentGold;
			lootableWaterAmount = FightScreen.opponentWater;
		}
		
		// The gold test checks both opponentGold and campLootableGold in every mode, so either
		// below capacity keeps the mode's amount; a normal fight with opponentGold 500 and
		// capacity 2000 gives 500, while both at 5000 give 2000. Water compares only
		// opponentWater.
		if (FightScreen.opponentGold < reference.capacity || FightScreen.campLootableGold < reference.capacity)
		{
			currentGoldCap = lootableGoldAmount;
		}
		else
		{
			currentGoldCap = reference.capacity;
		}
		lootableGold = currentGoldCap;
		
		if (FightScreen.opponentWater < reference.capacity)
		{
			currentWaterCap = lootableWaterAmount;
		}
		else
		{
			currentWaterCap = reference.capacity;
		}
		lootableWater = currentWaterCap;
	}
	
	public override void FinishBuildingCallback()
	{
		UIAchievements.UpdateTrophyBuildingAchievement(2, reference.level);
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(string.Concat("Diwan Level " , reference.level , " Built"));
		// On an upgrade each shop counter keeps a positive value or becomes level - 1, e.g. 3 on
		// reaching level 4, and the notice total is recomputed.
		if (level > 1)
		{
			UIShopArmy.showNewBuilding = UIShopArmy.showNewBuilding > 0 ? UIShopArmy.showNewBuilding : level - 1;
			UIShopDefenses.showNewBuilding = UIShopDefenses.showNewBuilding > 0 ? UIShopDefenses.showNewBuilding : level - 1;
			UIShopDecorations.showNewBuilding = UIShopDecorations.showNewBuilding > 0 ? UIShopDecorations.showNewBuilding : level - 1;
			UIShopResources.showNewBuilding = UIShopResources.showNewBuilding > 0 ? UIShopResources.showNewBuilding : level - 1;
			UIShop.totalNewBuildingsNum = TownHallLevelReference.GetTotalNewBuildingsNum(level);
			
			UIManager.Instance.DisplayShopNoticesNumber();	
		}

		GameData.EnableSaveGame();

		MyAdjust.Instance.EventDiwanLevel(reference.level);
	}
	
	public override void AddDestroyAchievement()
	{
		UIAchievements.UpdateAchievement(10, 1);
	}
	
	public override void CalculateGatePos()
	{
		Tile bottomTile = GetBottomTile();
		// Also stores the end tile in the endTile field.
		endTile = GetEndTile();
		// gatePos is the midpoint of the bottom and end tiles; initPos is the midpoint of those
		// tiles shifted by Translate(0, -1).
		gatePos = (floor.TileToWorld(GetBottomTile()) + floor.TileToWorld(GetEndTile()))* 0.5f;
		initPos = (floor.TileToWorld(bottomTile.Translate(0, -1)) + floor.TileToWorld(endTile.Translate(0, -1))) * 0.5f;
	}
	
	public override Vector3 GetBuilderPos()
	{
		return gatePos + new Vector3(5.0f, 2.1f, 2.0f);
	}
	
	public override Vector3 GetInsideHousePos()
	{		
		return initPos + new Vector3(0.0f, 5.0f, 5.0f);
	}

	public override JSONArray SubSave()
	{
		// Write order must match the order SubInit reads back.
		JSONArray array = new JSONArray();
		array.Add(UIShopResources.showNewBuilding);
		array.Add(UIShopDecorations.showNewBuilding);
		array.Add(UIShopArmy.showNewBuilding);
		array.Add(UIShopDefenses.showNewBuilding);
		
		return array;
	}
	public override void Destroy()
	{
		UIShopResources.showNewBuilding = 0;
		UIShopDecorations.showNewBuilding = 0;
		UIShopArmy.showNewBuilding = 0;
		UIShopDefenses.showNewBuilding = 0;
		base.Destroy();
	}
}
