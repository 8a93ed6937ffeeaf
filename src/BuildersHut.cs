/*
 * A builder's hut whose only state is whether its builder is working, shown by a light animation.
 * PrepareAfterInit finds the light and switches it off. StartBuilderWork and FinishBuilderWork set
 * the flag and toggle the light, and selecting the hut turns the light back on while work
 * continues. A fresh placement registers the hut with the current screen and refreshes the builder
 * count.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class BuildersHut : BuildingAnimation
{
	bool isBuilderStart;
	GameObject activeLight;

	public override void Awake ()
	{
		spriteScale = new Vector3 (1f, 1f, 1f);
		spriteOffset = new Vector3 (0f, 0f, 30f);

		buildingOffset = 9f;

		base.Awake ();

	}

	public override void ResetAllVariables ()
	{
		base.ResetAllVariables ();
		isBuilderStart = false;
		activeLight = null;
	}

	public override void PrepareAfterInit()
	{
		// The light sits at a fixed child path and starts switched off.
		activeLight = thisTransform.Find ("CarpentersShop/lvl1/Light").gameObject;
		activeLight.SetActive (false);
	}

	public override void SetButtonsInfo ()
	{
		base.SetButtonsInfo ();
	}

	public override void SetInfoBarType ()
	{		
		infoBarTypes.Add (UIPopupInfo.BarType.HIT_POINT);
	}
	public override void SubUpdateWhenSelect ()
	{
		// Restarts the light when the hut is selected during work.
		if (isBuilderStart && activeLight != null) {
			activeLight.SetActive (true);
			activeLight.GetComponent<Animation>().Play();
		}
	}
	public override bool IsStartBuilder ()
	{
		return isBuilderStart;
	}
	public override void StartBuilderWork ()
	{
		isBuilderStart = true;
		// light on
		if (activeLight != null) {
			activeLight.SetActive (true);
			activeLight.GetComponent<Animation>().Play();
		}
	}
	public override void FinishBuilderWork ()
	{
		isBuilderStart = false;
		// light off
		if (activeLight != null) {
			activeLight.SetActive (false);
			activeLight.GetComponent<Animation>().Stop();
		}
	}

	public override void CharacterStart ()
	{
	}

	public override void CharacterBack ()
	{
	}

	public override void AddBuildingData (bool isReload)
	{
		if (!isReload) {
			Director.Instance.CurrentScreen.RegisterBuilderHut (this);
			UIManager.Instance.UpdateNumBuilderUI ();
		}
	}

	public override void AddDestroyAchievement ()
	{
		UIAchievements.UpdateAchievement (11, 1);
	}

	public override Vector3 GetBuilderPos ()
	{
		// The builder stands at an offset from the bottom tile; GetInsideHousePos uses a different
		// offset.
		return floor.TileToWorld (GetBottomTile (), 0f) + new Vector3 (10f, 10f, 5f);
	}

	public override Vector3 GetInsideHousePos ()
	{
		return floor.TileToWorld (GetBottomTile (), 0f) + new Vector3 (0f, 5, 12f);
	}

	public override void ItemFinishMoving (GameObject gameObj)
	{
	}


}
