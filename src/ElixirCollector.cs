/*
 * An elixir collector with a production image, boost and collect buttons, and theft of its stored
 * elixir during attacks. Its lootable elixir is its remaining lootableCapacity, and each hit moves
 * a share of it to the attacker's HUD and the screen's lootable counter.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class ElixirCollector : BaseResourceBuilding {

	/// <summary>
	/// The boost button appears from this level on; ResetAllVariables restores the value.
	/// </summary>
	int levelToBoost = 5;
	int lootResource;

	int currentImageLevel = -1;

	public override void Awake ()
	{
		spriteScale = new Vector3 (1f, 1f, 1f);
		spriteOffset = new Vector3 (0f, 0f, 27f);
		resourceType = HUDUser.UseResource.WATER;

		base.Awake ();
	}

	public override void ResetAllVariables ()
	{
		base.ResetAllVariables ();
		levelToBoost = 5;

		currentImageLevel = -1;
		lootResource = 0;
	}

	public override void SetResourceImage (int level)
	{
		if (currentImageLevel != level) {
			buildingPrefab.SetResource (level);
		}
	}

	public override void CollectResource ()
	{
		base.CollectResource ();
	}

	/// <summary>
	/// Returns what is still lootable, which StealResource lowers with each hit.
	/// </summary>
	public override int GetLootableWaterAmount (int defenderTownHallLevel)
	{
		return this.lootableCapacity;
	}

	/*
	 * Steal Collector Resource
	 * NOTE: there's no case for campaign/war
	 */
	public override void StealResource (int damage)
	{	
		// Takes the full remaining amount once destroyed; before that, damage's share of strength
		// applied to the starting capacity, capped by what is left.
		if (strength <= currentDamage) {
			lootResource = lootableCapacity;
		} else {
			lootResource = Mathf.Min ((int)(damage / strength * initCapacity), lootableCapacity);
		}
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		// Replays skip the production timing, HUD and screen updates.
		if (!FightScreen.isReplay) {
			UpdateProcedureTimeAfterSteal (lootResource);
			if (lootResource > 0) {
				HUDUser.Instance.AddResource (HUDUser.UseResource.WATER, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableWater (lootResource);
			}
		}
	}

	public override void SetButtonsInfo ()
	{
		base.SetButtonsInfo ();
		if (!Global.isViewingOther) {
			// From level 5 the panel shows boost or its countdown, an upgrade button while below
			// max level, and always a collect button.
			if (reference.level >= levelToBoost) {
				if (isCountDownBoost) {
					uiObjectInfo.Add (UIObjectInfo.ButtonType.IS_BOOSTING);
				} else {
					uiObjectInfo.Add (UIObjectInfo.ButtonType.BOOST);
				}
			}
			if (level < reference.maxLevel) {
				uiObjectInfo.Add(UIObjectInfo.ButtonType.UPGRADE_GOLD);
			}	// Hotfix 4318 (Add icon Upgrade to the Elixir Collector)
			uiObjectInfo.Add (UIObjectInfo.ButtonType.COLLECT_ELIXIR);
		}
	}

	public override void SetInfoBarType ()
	{		
		infoBarTypes.Add (UIPopupInfo.BarType.WATER_CAP);
		infoBarTypes.Add (UIPopupInfo.BarType.WATER_PROD_RATE);
		infoBarTypes.Add (UIPopupInfo.BarType.HIT_POINT);
	}

	public override void SetButtonCollect ()
	{
		base.SetButtonsInfo ();
		uiObjectInfo.Add (UIObjectInfo.ButtonType.UPGRADE_GOLD);
		uiObjectInfo.Add (UIObjectInfo.ButtonType.COLLECT_ELIXIR);
	}

	public override void EnableButtonCollect ()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectElixir();
	}

	public override void DisableButtonCollect ()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectElixir();
	}
}
