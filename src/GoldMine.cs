/*
 * Gold-producing building: sets sprite placement and resource type before base initialisation,
 * toggles its coin model by fill level, builds its action buttons and gives gold to the attacker
 * as it is damaged. Stolen gold leaves lootable and current capacity; outside replays the
 * production timing is adjusted and the HUD and screen loot are credited.
 */
using UnityEngine;
using Boomlagoon.JSON;

//==========================
//GoldMine
//==========================
public class GoldMine : BaseResourceBuilding
{
	private Transform gold;
	private int lootResource;
	/// <summary>
	/// Minimum reference level for the boost button; ResetAllVariables restores 5.
	/// </summary>
	private int levelToBoost = 5;
	private int currentImageLevel = -1;

	public override void Init(JSONObject jsonData, Floor aFloor, State aState = State.Normal, GameObject handler = null, bool newBuilding = true, int index = 0)
	{
		spriteScale = new Vector3(1.0f, 1.0f, 1.0f);
		spriteOffset = new Vector3(0.0f, 0.0f, 32.0f);
		resourceType = HUDUser.UseResource.GOLD;
		base.Init(jsonData, aFloor, aState, handler, newBuilding, index);
	}
	
	public override void ResetAllVariables()
	{
		base.ResetAllVariables();
		levelToBoost = 5;
		gold = null;
		currentImageLevel = -1;
		lootResource = 0;
	}
	
	public override void FinishBuildingCallback()
	{
		// Clearing the cached level makes the next SetResourceImage redraw the new model even if
		// the fill level is unchanged.
		currentImageLevel = -1;
		base.FinishBuildingCallback();
	}
	
	public override void SetResourceImage(int level)
	{
		
		// The coin sits under a child path named after the reference level; if it is missing
		// nothing changes.
		gold = transform.Find("Treasury/lvl" + reference.level + "/Coin");
		
		if (gold == null)
			return;
		
		// Reacts only to a changed fill level: 0 hides the coin, a positive level shows it and
		// passes the level to buildingPrefab.
		if (currentImageLevel != level)
		{
			currentImageLevel = level;
			if (level > 0)
			{
				NGUITools.SetActive(gold.gameObject, true);
				buildingPrefab.SetResource(level);
			}
			else
				NGUITools.SetActive(gold.gameObject, false);
		}
	}
	
	public override void CollectResource()
	{
		base.CollectResource();
	}
	
	public override int GetLootableGoldAmount(int defenderTownHallLevel)
	{
		return lootableCapacity;
	}
	
	public override void StealResource(int damage)
	{
		// All remaining loot once damage reaches strength, else damage/strength of initCapacity
		// capped at lootableCapacity.
		if (strength <= currentDamage)
			lootResource = lootableCapacity;
		else 
			lootResource = Mathf.Min((int)((damage/strength)*initCapacity), lootableCapacity);
		
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		if (!FightScreen.isReplay)
		{
			UpdateProcedureTimeAfterSteal(lootResource);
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
			// From level 5 the boost button shows, in its in-progress form while a boost countdown
			// runs.
			if (reference.level >= levelToBoost)
			{
				if (isCountDownBoost)
					uiObjectInfo.Add(UIObjectInfo.ButtonType.IS_BOOSTING);
				else
					uiObjectInfo.Add(UIObjectInfo.ButtonType.BOOST);
			}
			
			if (level < reference.maxLevel)
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_ELIXIR);
			
			uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_GOLD);
		}
	}
	
	public override void SetInfoBarType()
	{
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_CAP);
		infoBarTypes.Add(UIPopupInfo.BarType.GOLD_PROD_RATE);
		infoBarTypes.Add(UIPopupInfo.BarType.HIT_POINT);
	}
	
	public override void SetButtonCollect()
	{
		// Calls the base button setup rather than this override, then adds upgrade and collect
		// without the viewing-other or level checks.
		base.SetButtonsInfo();
		
		uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
		uiObjectInfo.Add(UIObjectInfo.ButtonType.COLLECT_GOLD);
	}

	public override void EnableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectGold();
	}
	
	public override void DisableButtonCollect()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectGold();
	}
}
