/*
 * Loads every UI atlas at either HD or UHD resolution, picked from the screen size, and then keeps
 * each atlas's texture in memory only while a screen needs it. Init runs from the lazy Instance
 * getter. It loads the reference atlases and the real atlases from Resources and points each
 * reference at its real atlas. Then it strips all textures with UnloadAll. Later, screen changes
 * and the Load/Unload pairs fill material textures from BundleManager by atlas name, and
 * UnloadTexture releases them. Every method besides the getters dereferences fields set in Init,
 * so Init must have run first.
 */
using UnityEngine;

public class AtlasManager : MonoBehaviour
{
	public static AtlasManager _Instance;
	
	public static AtlasManager Instance
	{
		get
		{
			// Unity's overloaded == also treats a destroyed instance as null, so a destroyed
			// manager is recreated and Init runs again.
			if (_Instance == null) {
				_Instance = new GameObject("AtlasManager", typeof(AtlasManager)).GetComponent<AtlasManager>();
				_Instance.Init();
			}
			return _Instance;
		}
	}
	
	public Texture2D topMiddle;

	public Texture2D splashBackground;
	public Texture2D splashBackgroundTitle;
	public Texture2D splashLogo;

	private UIAtlas atlasRef, fightAtlasRef, atlasBuildingRef, campaignAtlasRef, characterAtlasRef, splashAtlasRef, warLoadingAtlas;
	private UIAtlas fightAtlas, uiAtlas, buildingsAtlas, campaignAtlas, splashAtlas, characterAtlas;
	private Material campaignMapMaterial;
	
	private string uiAtlasName, fightAtlasName, buildingAtlasName, splashAtlasName, campaignAtlasName, campaignMapName, characterAtlasName;
	private string warLoadingUIname = "WarLoadingUI";

	public void Init()
	{
		// A missing prefab makes the "as GameObject" result null, and the GetComponent call then
		// throws, so Init stops part-way.
		atlasRef = (Resources.Load("Atlas/UIReference") as GameObject).GetComponent<UIAtlas>();
		fightAtlasRef = (Resources.Load("Atlas/FightUIReference") as GameObject).GetComponent<UIAtlas>();
		atlasBuildingRef = (Resources.Load("Atlas/UIBuildingReference") as GameObject).GetComponent<UIAtlas>();
		campaignAtlasRef = (Resources.Load("Atlas/CampaignUIReference") as GameObject).GetComponent<UIAtlas>();
		characterAtlasRef = (Resources.Load("Atlas/UICharacterReference") as GameObject).GetComponent<UIAtlas>();
		splashAtlasRef = (Resources.Load("Atlas/SplashReference") as GameObject).GetComponent<UIAtlas>();
		
		// Either side is enough: 2048x1536 selects UHD, while 1920x1080 stays HD.
		if (Screen.width >= 2048 || Screen.height >= 2048) {
			Global.isUHD = true;
		} else {
			Global.isUHD = false;
		}

		if (!Global.isUHD) {
			uiAtlasName = "HD_UI";
			fightAtlasName = "Fight_HD_UI";
			buildingAtlasName = "HD_Buildings";
			splashAtlasName = "Splash_UHD";
			campaignAtlasName = "Campaign_UI_HD";
			campaignMapName = "CampaignMapHD";
			characterAtlasName = "HD_Characters";
			
			// The prefab folders are switched together with the atlases so buildings and units
			// load art of the same resolution.
			Global.prefabBuilding = "Prefabs/TileObjects/Buildings/";
			Global.prefabUnit = "Prefabs/Units/";

			topMiddle = Resources.Load("Images/Misc/TopMiddle") as Texture2D;
		} else {
			uiAtlasName = "UHD_UI";
			fightAtlasName = "Fight_UHD_UI";
			buildingAtlasName = "UHD_Buildings";
			splashAtlasName = "Splash_UHD";
			campaignAtlasName = "Campaign_UI";
			campaignMapName = "atlas0";
			characterAtlasName = "UHD_Characters";

			Global.prefabBuilding = "Prefabs/TileObjects/BuildingsUHD/";
			Global.prefabUnit = "Prefabs/UnitsUHD/";
			
			topMiddle = Resources.Load("Images/Misc/TopMiddleUHD") as Texture2D;
		}

		// Each path is "Atlas/<name>/<name>", so the HD fight atlas loads from
		// "Atlas/Fight_HD_UI/Fight_HD_UI".
		fightAtlas = (Resources.Load("Atlas/" + fightAtlasName + "/" + fightAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		uiAtlas = (Resources.Load("Atlas/" + uiAtlasName + "/" + uiAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		buildingsAtlas = (Resources.Load("Atlas/" + buildingAtlasName + "/" + buildingAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		characterAtlas = (Resources.Load("Atlas/" + characterAtlasName + "/" + characterAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		splashAtlas = (Resources.Load("Atlas/" + splashAtlasName + "/" + splashAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		campaignAtlas = (Resources.Load("Atlas/" + campaignAtlasName + "/" + campaignAtlasName, typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();
		
		campaignMapMaterial = Resources.Load("Atlas/SingleMap_Data/atlas0 material", typeof(Material)) as Material;

		warLoadingAtlas = (Resources.Load("Atlas/WarLoadingUI/WarLoadingUI", typeof(GameObject)) as GameObject).GetComponent<UIAtlas>();

		// Widgets built against a reference atlas draw from its replacement, so one set of UI
		// prefabs serves both resolutions.
		atlasRef.replacement = uiAtlas;
		fightAtlasRef.replacement = fightAtlas;
		atlasBuildingRef.replacement = buildingsAtlas;
		campaignAtlasRef.replacement = campaignAtlas;
		characterAtlasRef.replacement = characterAtlas;
		
		// Leaves the freshly loaded atlases without textures, so no atlas texture stays resident
		// until a screen asks for it.
		UnloadAll();
	}

	public UIAtlas GetAtlasRef()
	{
		return atlasRef;
	}

	public UIAtlas GetFightAtlasRef()
	{
		return fightAtlasRef;
	}

	/// <summary>
	/// Fills in only the textures the incoming screen uses. SPLASH reads its atlas texture from
	/// Resources rather than BundleManager. Screen types not listed load nothing.
	/// </summary>
	public void InitWhenSwitchScene(Director.ScreenType type)
	{
		switch (type)
		{
			case Director.ScreenType.GAME:
				// BundleManager is queried by the same atlas name chosen in Init, so the texture
				// matches the resolution of the atlas prefab.
				uiAtlas.spriteMaterial.mainTexture = BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
				buildingsAtlas.spriteMaterial.mainTexture = BundleManager.Load(buildingAtlasName, typeof(Texture2D)) as Texture2D;
				characterAtlas.spriteMaterial.mainTexture = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
				warLoadingAtlas.spriteMaterial.mainTexture = BundleManager.Load(warLoadingUIname, typeof(Texture2D)) as Texture2D;
				break;
			case Director.ScreenType.FIGHT:
				fightAtlas.spriteMaterial.mainTexture = BundleManager.Load(fightAtlasName, typeof(Texture2D)) as Texture2D;
				break;
			case Director.ScreenType.VIEW_OTHER:
				characterAtlas.spriteMaterial.mainTexture = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
				uiAtlas.spriteMaterial.mainTexture = BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
				break;
			case Director.ScreenType.SPLASH:
				splashAtlas.spriteMaterial.mainTexture = Resources.Load("Atlas/" + splashAtlasName + "/" + splashAtlasName, typeof(Texture2D)) as Texture2D;
				splashLogo = Resources.Load("Images/Misc/DortefenLogo") as Texture2D;
				break;
		}
	
	}

	public void InitLoadingBackground()
	{
	}
	
	/// <summary>
	/// Releases the same set of textures that LoadUI assigns.
	/// </summary>
	public void UnloadUI()
	{ 
		UnloadTexture(uiAtlas.spriteMaterial);
		UnloadTexture(buildingsAtlas.spriteMaterial);
		UnloadTexture(characterAtlas.spriteMaterial);
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
		UnloadTexture(warLoadingAtlas.spriteMaterial);
	}
	
	public void UnloadUIShop()
	{ 
        
	}
    public void LoadUIShop()
	{ 
        
	}

	/// <summary>
	/// Pairs with LoadUICampaign and touches only the campaign atlas and the campaign map material.
	/// </summary>
	public void UnloadUICampaign()
	{		
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
	}
	
	public void LoadUICampaign()
	{
		campaignAtlas.spriteMaterial.mainTexture = BundleManager.Load(campaignAtlasName, typeof(Texture2D)) as Texture2D;
		campaignMapMaterial.mainTexture = BundleManager.Load(campaignMapName, typeof(Texture2D)) as Texture2D;
	}
	
	public void LoadUI()
	{
		uiAtlas.spriteMaterial.mainTexture = BundleManager.Load(uiAtlasName, typeof(Texture2D)) as Texture2D;
		characterAtlas.spriteMaterial.mainTexture = BundleManager.Load(characterAtlasName, typeof(Texture2D)) as Texture2D;
		buildingsAtlas.spriteMaterial.mainTexture = BundleManager.Load(buildingAtlasName, typeof(Texture2D)) as Texture2D;
		campaignAtlas.spriteMaterial.mainTexture = BundleManager.Load(campaignAtlasName, typeof(Texture2D)) as Texture2D;
		campaignMapMaterial.mainTexture = BundleManager.Load(campaignMapName, typeof(Texture2D)) as Texture2D;
		warLoadingAtlas.spriteMaterial.mainTexture = BundleManager.Load(warLoadingUIname, typeof(Texture2D)) as Texture2D;
	}

	public void UnloadSplashScreen()
	{
		Resources.UnloadAsset(splashBackground);
		Resources.UnloadAsset(splashLogo);
	}

	/// <summary>
	/// Counterpart of InitWhenSwitchScene for the screen being left. FIGHT also drops the main UI
	/// texture, and SPLASH frees nothing here because UnloadSplashScreen handles the splash images.
	/// </summary>
	public void DestroyWhenSwitchScene(Director.ScreenType type)
	{
		switch (type) {
			case Director.ScreenType.GAME:
				UnloadTexture(uiAtlas.spriteMaterial);
				UnloadTexture(buildingsAtlas.spriteMaterial);
				UnloadTexture(campaignAtlas.spriteMaterial);
				UnloadTexture(campaignMapMaterial);
				UnloadTexture(characterAtlas.spriteMaterial);
				UnloadTexture(warLoadingAtlas.spriteMaterial);
				break;
			case Director.ScreenType.FIGHT:
				UnloadTexture(uiAtlas.spriteMaterial);
				UnloadTexture(fightAtlas.spriteMaterial);
				break;
			case Director.ScreenType.VIEW_OTHER:
				UnloadTexture(uiAtlas.spriteMaterial);
				break;
			case Director.ScreenType.SPLASH:
				break;
		}
	}
	
	/// <summary>
	/// The null check makes repeated unloads harmless. Clearing mainTexture keeps the material from
	/// pointing at an unloaded asset until the next Load assigns a new one.
	/// </summary>
	void UnloadTexture(Material mat)
	{
		if (mat.mainTexture != null)
		{
			Resources.UnloadAsset(mat.mainTexture);
		    mat.mainTexture = null;
		}
	}

	/// <summary>
	/// Runs at the end of Init and can be called again to drop every atlas texture and both splash
	/// images at once.
	/// </summary>
	public void UnloadAll()
	{
		UnloadTexture(uiAtlas.spriteMaterial);
		UnloadTexture(characterAtlas.spriteMaterial);
		UnloadTexture(fightAtlas.spriteMaterial);
		UnloadTexture(buildingsAtlas.spriteMaterial);
		UnloadTexture(campaignAtlas.spriteMaterial);
		UnloadTexture(warLoadingAtlas.spriteMaterial);
		UnloadTexture(campaignMapMaterial);
		
		Resources.UnloadAsset(splashBackground);
		Resources.UnloadAsset(splashLogo);
	}
}
