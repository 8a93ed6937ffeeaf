/*
 * Grave and obstacle props set up their own names and shadow clients, and skip asset loading on
 * level change. Init derives prefab and resource names under the obstacles folder and caches the
 * transform and child shadow clients. SetLevel stores the level and first-init flag, unloads
 * existing assets, then calls LoadPrefab, which only notifies the building object on first init.
 * Fadeout tweens alpha to zero; graves also destroy their shadow clients once the fade ends.
 */
using System;

public class GravePrefab : BuildingPrefab
{
	private UnityEngine.Transform stoneTrans;
	
	public override void Init (string buildingName)
	{
	    prefabName = buildingName + "Prefab";
		// For "Rock" this gives prefabName "RockPrefab" and path Global.prefabBuilding +
		// "Obstacles/Rock".
		this.buildingName = Global.prefabBuilding + "Obstacles/" + buildingName;
		thisTransform = transform;
		zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);
		hasShadow = true;
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
	}
	
	public override void SetLevel (int buildingLevel, bool isCampaign = false , TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false)
	{
		this.isFirstInit = isFirstInit;
		level = buildingLevel;
		
		if(buildingAssets != null)
		{
			UnLoad();
		}
		LoadPrefab();
	}
	
	public override void LoadPrefab()
	{	
		// Only the first init triggers the post-load callback, so later level changes do not rerun
		// it.
		if(buildingObject != null && isFirstInit)
		{
			buildingObject.InitAfterLoadBuildingPrefab();
		}
	}
	public override void ShowBuildingAsset()
	{
		gameObject.SetActive(true);
		if(buildingAssets != null)
		{
	    	buildingAssets.gameObject.SetActive(true);
		}
	}
	
	/// <summary>
	/// The empty override stops the base depth logic from running for graves.
	/// </summary>
	public override void SetZdepth (float offsetY = 0f)
	{
	}
	
	public override void SubInit ()
	{
		// Add stone transform
		stoneTrans = buildingAssetsTransform.Find("Stone");
	}
	
	public override void Fadeout(float fadeoutSeconds)
	{
		SpriteManager.TweenColorMeshTo(gameObject, new UnityEngine.Color(currentColor.r, currentColor.g, currentColor.b, 0), fadeoutSeconds, null, string.Empty);
		// Invoke looks the method up by name, so renaming DestroyAllShadowClients would silently
		// stop the shadows being removed.
		Invoke ("DestroyAllShadowClients", fadeoutSeconds);
	}
	void DestroyAllShadowClients()
	{
		// shadowClients is filled in Init, so Init must run before Fadeout.
		foreach(ShadowClient shadowClient in shadowClients)
		{
			shadowClient.Destroy();
		}
	}
}

// Prefab class for obstacles
public class ObstaclePrefab : BuildingPrefab
{	
	public override void Init (string buildingName)
	{
	    prefabName = buildingName + "Prefab";
		this.buildingName = Global.prefabBuilding + "Obstacles/" + buildingName;
		thisTransform = transform;
		
		// Unlike graves, no shadow depth or hasShadow flag is set here.
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
	}
	
	public override void SetLevel (int buildingLevel, bool isCampaign = false , TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false)
	{
		this.isFirstInit = isFirstInit;
		level = buildingLevel;

		if(buildingAssets != null)
		{
			UnLoad();
		}

		LoadPrefab();
	}
	
	public override void LoadPrefab()
	{	
		if(buildingObject != null && isFirstInit)
		{
			buildingObject.InitAfterLoadBuildingPrefab();
		}
	}
	
	public override void Fadeout(float fadeoutSeconds)
	{
		SpriteManager.TweenColorMeshTo(gameObject, new UnityEngine.Color(currentColor.r, currentColor.g, currentColor.b, 0), fadeoutSeconds, null, string.Empty);
	}
}
