/*
 * A dark elixir producer. It shows an oil image whose level follows production, offers an attacker
 * three quarters of its contents, and moves stolen amounts to the attacker's HUD. It can be built
 * only once a dark elixir storage exists. Its info panel offers boost, upgrade and collect
 * buttons.
 */
using System;
using UnityEngine;
using Boomlagoon.JSON;

public class DarkElixirDrill : BaseResourceBuilding {

	Transform oil;	// resource type
	int levelToBoost = 1;
	int lootResource;

	/// <summary>
	/// -1 makes the first SetResourceImage call apply.
	/// </summary>
	int currentImageLevel = -1;

	public override void Awake ()
	{
		spriteScale = new Vector3 (1f, 1f, 1f);
		spriteOffset = new Vector3 (0f, 0f, 27f);
		resourceType = HUDUser.UseResource.DARK_WATER;
		base.Awake ();

	}

	public override void ResetAllVariables ()
	{
		base.ResetAllVariables ();
		levelToBoost = 1;
		oil = null;

		currentImageLevel = -1;
		lootResource = 0;
	}

	public override void FinishBuildingCallback ()
	{
		// Reset so the next SetResourceImage applies even at the same level.
		currentImageLevel = -1;
		base.FinishBuildingCallback ();
	}

	public override void SetResourceImage (int imageLevel)
	{
		// The oil child sits under the current level's path and is looked up on each call; if a
		// level lacks it, the image is left alone.
		this.oil = base.transform.Find ("OilDerrick/lvl" + reference.level + "/Oil");
		if (this.oil == null) {
			return;
		}

		// Only a change of level touches the scene; 0 or below hides the oil.
		if (currentImageLevel != imageLevel) {
			currentImageLevel = imageLevel;
			if (imageLevel > 0) {
				NGUITools.SetActive (this.oil.gameObject, true);
				buildingPrefab.SetResource (imageLevel);
			} else {
				NGUITools.SetActive (this.oil.gameObject, false);
			}
		}		
	}

	public override int GetLootableAmount (float multiplier, int defenderTownHallLevel)
	{
		// A full drill stops its ready animation, including one still scheduled by Invoke.
		if (currentCapacity >= reference.capacity) {
			if (IsInvoking ("PlayAnimationReady")) {
				CancelInvoke ("PlayAnimationReady");
			}
			StopAnimation ();
		}
		// Example: 1000 stored at multiplier 1 gives 750.
		return (int)(multiplier * currentCapacity * 0.75f);
	}
	public override int GetLootableDarkWaterAmount (int defenderTownHallLevel)
	{
		return this.lootableCapacity;
	}

	/*
	 * Steal Resource from Drill
	 * NOTE: there's no calculation for campaign/war
	 */
	public override void StealResource (int damage)
	{
		// Once destroyed, all the remaining lootable amount is taken. Before that, the loot is
		// damage's share of strength applied to the starting capacity, never more than what is
		// left. The lootable and current amounts both drop by the same loot.
		if (strength <= currentDamage) {
			lootResource = lootableCapacity;
		} else {
			lootResource = Mathf.Min ((int)(damage / strength * initCapacity), lootableCapacity);
		}
		lootableCapacity -= lootResource;
		currentCapacity -= lootResource;
		// Replays change only the building's numbers, not production timing, HUD totals or the
		// screen's lootable counter.
		if (!FightScreen.isReplay) {
			UpdateProcedureTimeAfterSteal (lootResource);
			if (lootResource > 0) {
				HUDUser.Instance.AddResource (HUDUser.UseResource.DARK_WATER, lootResource);
				Director.Instance.CurrentScreen.ChangeLootableDarkWater (lootResource);
			}
		}
	}

	public override void CollectResource ()
	{
		base.CollectResource ();
	}

	public override void SetButtonsInfo ()
	{
		base.SetButtonsInfo ();
		if (!Global.isViewingOther) {
			// levelToBoost is 1, so a boost button, or its countdown while boosting, shows at any
			// level.
			if (reference.level >= levelToBoost) {
				if (isCountDownBoost) {
					uiObjectInfo.Add (UIObjectInfo.ButtonType.IS_BOOSTING);
				} else {
					uiObjectInfo.Add (UIObjectInfo.ButtonType.BOOST);
				}
			}
			if (level < reference.maxLevel) {
				uiObjectInfo.Add (UIObjectInfo.ButtonType.UPGRADE_ELIXIR);				// Hotfix 4318 (Add icon Upgrade to Dark Elixir Drill)
			}
			uiObjectInfo.Add (UIObjectInfo.ButtonType.COLLECT_DARK_ELIXIR);
		}
	}

	public override void InitDataForFightScreen ()
	{
		FightUIManager.hasDarkWater = true;
		base.InitDataForFightScreen ();
	}

	public override void SetInfoBarType ()
	{		
		infoBarTypes.Add (UIPopupInfo.BarType.DARK_WATER_CAP);
		infoBarTypes.Add (UIPopupInfo.BarType.DARK_WARTER_PROD_RATE);
		infoBarTypes.Add (UIPopupInfo.BarType.HIT_POINT);
	}

	public override void SetButtonCollect ()
	{
		base.SetButtonsInfo ();
		uiObjectInfo.Add (UIObjectInfo.ButtonType.UPGRADE_GOLD);
		uiObjectInfo.Add (UIObjectInfo.ButtonType.COLLECT_DARK_ELIXIR);
	}

	public override void EnableButtonCollect ()
	{
		UIManager.Instance.uiObjectInfo.EnableBtnCollectDarkElixir();
	}

	public override void DisableButtonCollect ()
	{
		UIManager.Instance.uiObjectInfo.DisableBtnCollectDarkElixir();
	}

	public override bool PassRequireToBuild ()
	{
		// Requires a dark elixir storage that is past its first build; otherwise a red message
		// appears and building is refused.
		TileObject iTileObject = ObjectManager.Instance.GetBuilding (TileObject.Type.DARK_ELIXIR_STORAGE);
		if (iTileObject != null && !iTileObject.IsFirstBuild ()) {
			return true;
		}
		HUDRoot.Instance.AddFlyText (Vector3.zero, Localization.instance.Get ("FlyText_BuildDarkElixirStorageBefore"), Color.red, 0.3f, 2f);
		return false;
	}

}
