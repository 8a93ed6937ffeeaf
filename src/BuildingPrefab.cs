/*
 * Loads the visual assets for one building level, parents them under this object and fades them
 * in, while subclasses fill the virtual hooks for weapons, resources, animation and z-depth. Init
 * sets the name paths, the transform and the shadow-client cache that LoadPrefab reads, so it has
 * to run before SetLevel. SetLevel unloads any current assets and then calls LoadPrefab, which
 * loads the level texture, spawns the assets, registers the material, calls SubInit and starts the
 * assets at zero alpha. buildingAssets, buildingPrefabData and buildingSprite are the shared state
 * that the show, hide and animation helpers work on.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BuildingPrefab : MonoBehaviour
{
	/// <summary>
	/// Passed to MyPoolManager.SpawnPrefab together with objectCullAbove, and used only when
	/// reUseObject is true.
	/// </summary>
	public int objectPreload = 1;
	public int objectCullAbove = 1;
	/// <summary>
	/// Chooses between spawning from the pool and instantiating from Resources in LoadPrefab. In
	/// UnLoad, references are cleared only when this is true.
	/// </summary>
	public bool reUseObject = true;
	public bool inBattle;
	/// <summary>
	/// After Init this holds Global.prefabBuilding plus the name given, and it is the path prefix
	/// for every asset. For example, Init("Cannon") at level 3 gives texture key buildingName +
	/// "/lvl3/atlas0" and pool key "CannonPrefab"/"lvl3".
	/// </summary>
	public string buildingName;
	public Vector3 namePosition;
    public Transform namePos;

	protected Texture2D tex;

	public BuildingSprite buildingSprite;
	public GameObject buildingAssets;
	public Transform buildingAssetsTransform;

	protected int level;
	protected Transform thisTransform;
	protected string texname;
	
	public BuildingPrefabData buildingPrefabData;

	/// <summary>
	/// Gathered once in Init. HideGround, HideShadow, ShowAllShadow and the wall branch of
	/// HideBuildingAsset use this cached list.
	/// </summary>
	protected ShadowClient[] shadowClients;
	/// <summary>
	/// Gathered again on every HideAllShadow call, so it also picks up clients under assets loaded
	/// after Init.
	/// </summary>
	protected ShadowClient[] shadowClientsInEditMode;
	

	protected Vector3 targetPos;
	protected SoldierBaseObject targetObj;
	protected TileObject buildingObject;

	protected string objName;
	protected string prefabName;
	
	protected bool hasShadow;
	
	protected bool isUnitShow = true;
	
	protected float zDepthShadow;
	/// <summary>
	/// Stored by SetLevel and read by LoadPrefab to decide whether buildingObject is told that
	/// loading finished.
	/// </summary>
	protected bool isFirstInit;
	/// <summary>
	/// Set to true as soon as LoadPrefabInBackground starts, before its delay and before the load
	/// itself.
	/// </summary>
	protected bool finishedLoadPrefab = false;
	

	/// <summary>
	/// Taken from the material manager in LoadPrefab. Fade-ins and fade-outs keep its RGB and
	/// change only the alpha.
	/// </summary>
	protected Color currentColor = Color.white;

    /// <summary>
    /// This is write-only. LoadPrefab, the hide and show methods and PlaySound all read the stored
    /// TileObject.
    /// </summary>
    public TileObject BuildingObject
    {
        set 
        {
            buildingObject = value;
        }
    }
	public virtual void Init(string buildingName)
	{
		isUnitShow = true;
		prefabName = buildingName + "Prefab";
		
		this.buildingName = Global.prefabBuilding + buildingName;
		
		thisTransform = transform;
		
		zDepthShadow = ZDepthMap.Get(ZDepthMap.Type.BUILDING_SHADOW);
		
		shadowClients = gameObject.GetComponentsInChildren<ShadowClient>();
	}
	
	public virtual void UnLoad()
	{
		// Stopping by name only affects a LoadPrefabInBackground that was started through the
		// string overload of StartCoroutine.
		StopCoroutine("LoadPrefabInBackground");
		
		// When no sprite is loaded, the method returns here, and buildingPrefabData is left as it
		// is.
		if(buildingSprite == null)
		{
			return;
		}
		
		ResetAnimators();

		// This is the counterpart of the Add call in AddToMaterialManager.
		Manager.materialManager.Remove(buildingSprite.GetComponent<Renderer>().sharedMaterial, true);
		
		// Both branches destroy the assets. Only the pooled branch also drops the asset, transform
		// and sprite references.
		if(reUseObject)
		{
			DestroyImmediate(buildingAssets);
	
			buildingAssets = null;
			buildingAssetsTransform = null;
	
			buildingSprite = null;
		}
		else
		{
			DestroyImmediate(buildingAssets);
		}
		
		buildingPrefabData = null;
		
	}
	
	public virtual void ResetAnimators()
	{
	}

	/// <summary>
	/// ActiveUnit runs only when the visibility actually changes, so a repeated call with the same
	/// value does nothing.
	/// </summary>
	public void ShowUnit(bool isShow)
	{
		if(isUnitShow && !isShow)
		{
			isUnitShow = false;

			ActiveUnit(false);
		}
		else if(!isUnitShow && isShow)
		{
			isUnitShow = true;
			
			ActiveUnit(true);
		}
	}
	
	public virtual void ActiveUnit(bool isActive)
	{
		
	}
	
	public virtual void SetReArmTrapsLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false)
	{
		
	}
	
	public virtual void SetLevel(int buildingLevel, bool isCampaign = false, TileObject.Type type = TileObject.Type.NULL, bool isFirstInit = false)
	{
		// The flag and the level have to be stored before LoadPrefab reads them. The old assets
		// are unloaded first so their material is removed from the manager.
		this.isFirstInit = isFirstInit;
		level = buildingLevel;
		if(buildingAssets != null)
		{
			UnLoad();
		}
		LoadPrefab();
	}
	
	/// <summary>
	/// Waits delaySecond and then loads, without unloading any assets already present.
	/// </summary>
	public virtual IEnumerator LoadPrefabInBackground(float delaySecond)
	{
		finishedLoadPrefab = true;
		yield return new WaitForSeconds(delaySecond);
		LoadPrefab();
	}

	public virtual void LoadPrefab()
	{
		if(true)
		{
			texname = buildingName + "/lvl" + level.ToString() + "/atlas0";
			tex = (Texture2D)BundleManager.Load(texname, typeof(Texture2D));
		}
		if(reUseObject)
		{
			// The pool key is prefabName plus "lvlN", and the resource path is buildingName +
			// "/lvlN".
			buildingAssets = MyPoolManager.SpawnPrefab(prefabName, "lvl" + level.ToString(), buildingName + "/lvl" + level.ToString(), objectPreload, objectCullAbove).gameObject;
		}
		else
		{
			buildingAssets = Instantiate(Resources.Load(buildingName + "/lvl" + level.ToString())) as GameObject;
		}
		
		// If nothing was produced, a fixed fallback prefab path is instantiated instead.
		if(buildingAssets == null)
		{
			buildingAssets = Instantiate(Resources.Load("Prefabs/TileObjects/Buildings/AirBomb/lvl")) as GameObject;
		}

		// The loaded asset must carry a BuildingPrefabData, because the sprite and every animation
		// helper depend on it.
		buildingPrefabData = buildingAssets.GetComponent<BuildingPrefabData>();
		buildingSprite = buildingPrefabData.buildingSprite;

		buildingAssetsTransform = buildingAssets.transform;
		buildingAssetsTransform.parent = thisTransform;
		buildingAssetsTransform.localPosition = Vector3.zero;

		// Without a shared material the method returns early. SubInit, the shader, the colour, the
		// weapon setup, the z-depth and the fade are all skipped.
		if(buildingSprite.GetComponent<Renderer>().sharedMaterial == null)
		{
			Debug.LogError("null material " + buildingName);
			return;
		}
		
		if(tex != null)
		{
			// This writes to the shared material, so every renderer using that material gets the
			// texture.
			buildingSprite.GetComponent<Renderer>().sharedMaterial.mainTexture = tex;
		}

		AddToMaterialManager(buildingSprite.GetComponent<Renderer>().sharedMaterial);

		SubInit();
		
		Manager.materialManager.SetShader(buildingSprite, MaterialManager.ShaderType.TRANSPARENT);
		currentColor = Manager.materialManager.GetCurrentColor();

		// The assets start fully transparent so that Fadein can tween them to alpha 1.
		SpriteManager.SetColor(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0.0f), false);
		
		// The old weapon is destroyed before SetWeapon rebuilds it for the newly loaded level.
		DestroyWeapon();
		SetWeapon(false);
		
		SetZdepth(0.0f);
		
		// With a buildingObject on first init, the assets fade in and the object is notified. With
		// no buildingObject, they only fade in. With a buildingObject but no first init, this
		// method leaves the assets at alpha 0.
		if(buildingObject != null && isFirstInit)
		{
			StartCoroutine(Fadein(0.5f, 0));
			
			buildingObject.InitAfterLoadBuildingPrefab();
		}
		else if(buildingObject == null)
		{
			StartCoroutine(Fadein(0.5f, 0));
		}
	}
	
	public virtual void SubInit()
	{
		
	}
	
	public virtual void AddToMaterialManager(Material mat)
	{
		Manager.materialManager.Add(mat, false);
	}

	public virtual void GrayScaleOn(int eTime)
	{
		// Applies grayscale to all sprite renderers with a 0.25 value and the given time.
		Singleton<SpecialEffectManager>.Instance.GrayScaleGroupOn(buildingPrefabData.spriteRenderers, 0.25f, eTime);
	}

	/// <summary>
	/// When assets exist, they and all shadows are hidden. Otherwise the whole object is
	/// deactivated, but only for walls or buildings whose ShouldRemoveInWar is true. That path
	/// needs BuildingObject to be set.
	/// </summary>
	public virtual void HideAll()
	{
		if(buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(false);
			
			HideAllShadow();
		}
		else if(buildingObject.type == TileObject.Type.WALL || buildingObject.ShouldRemoveInWar())
		{
			gameObject.SetActive(false);
		}
	}
	
	public virtual void ShowAll()
	{
		if(buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(true);
			
			ShowAllShadow();
		}
		else if(buildingObject.type == TileObject.Type.WALL || buildingObject.ShouldRemoveInWar())
		{
			gameObject.SetActive(true);
		}
	}
	

	/// <summary>
	/// Unlike HideAll, this destroys only BuildingShadow clients. The wall branch reads
	/// shadowClients[0], so Init must have found at least one ShadowClient.
	/// </summary>
	public virtual void HideBuildingAsset()
	{
		if(buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(false);
			
			HideShadow();
		}
		else if(buildingObject.type == TileObject.Type.WALL)
		{	
			gameObject.SetActive(false);
			if(shadowClients[0].isFreezing)
			{
				shadowClients[0].RemoveGrayscaleWall();
			}
		}
	}
	
	public void HideGround()
	{
		foreach(ShadowClient client in shadowClients)
		{
			if(client.type == ShadowManager.Type.BuildingGround)
			{
				client.Destroy();
			}
		}
	}
	
	public void HideShadow()
	{
		foreach(ShadowClient client in shadowClients)
		{
			if(client.type == ShadowManager.Type.BuildingShadow)
			{
				client.Destroy();
			}
		}
	}
	
	/// <summary>
	/// Clan-donate clients are re-enabled here instead of destroyed.
	/// </summary>
	public void HideAllShadow()
	{
		shadowClientsInEditMode = gameObject.GetComponentsInChildren<ShadowClient>();
		foreach(ShadowClient client in shadowClientsInEditMode)
		{
			if(client.isClanDonate)
			{
				client.OnEnable();
			}
			else
			{
				client.Destroy();
			}
		}
	}
	
	/// <summary>
	/// Re-enables the list cached in Init, not the list that HideAllShadow gathered.
	/// </summary>
	public void ShowAllShadow()
	{
		foreach(ShadowClient client in shadowClients)
		{
			client.OnEnable();
		}
	}
	
	public void GrayScaleOn()
	{
		
	}
	
	public void GrayScaleOff()
	{
		
	}

	/// <summary>
	/// After delaySecond, tweens the assets to alpha 1 over fadeoutSeconds.
	/// </summary>
	public IEnumerator Fadein(float fadeoutSeconds, float delaySecond)
	{
		yield return new WaitForSeconds(delaySecond);

		SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 1), fadeoutSeconds, null, string.Empty, false);
	}
	
	public virtual void Fadeout(float fadeoutSeconds)
	{
		Color originColor = buildingSprite.GetComponent<Renderer>().material.color;
		// Switches to the transparent shader before tweening the alpha to 0.
		Manager.materialManager.SetShader(buildingSprite, MaterialManager.ShaderType.TRANSPARENT);

		SpriteManager.ColorTo(buildingAssets, new Color(currentColor.r, currentColor.g, currentColor.b, 0), fadeoutSeconds, null, string.Empty, false);
	}
	
	public virtual void ShowBuildingAsset()
	{
		if(buildingAssets != null)
		{
			buildingAssets.gameObject.SetActive(true);

			// In edit mode, a building that is not yet placed is activated without starting a
			// fade.
			if(Global.isEditMode && !buildingObject.IsPlacedInEdit())
			{
				return;
			}

			StartCoroutine(Fadein(0.5f, 0));
		}
		else if(buildingObject.type == TileObject.Type.WALL || buildingObject.ShouldRemoveInWar())
		{
			gameObject.SetActive(true);
		}
	}

	public virtual void SetZdepth(float offsetY = 0.0f)
	{
	}

	public virtual void ResetZdepth()
	{
	}

	/// <summary>
	/// Sets the speed of every AnimationState of every legacy Animation. Null or empty arrays are
	/// skipped.
	/// </summary>
	public virtual void ChangeAnimationSpeed(float speed)
	{
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				foreach (AnimationState state  in buildingPrefabData.animations[i]) 
				{
					state.speed = speed;
				}
			}
		}
	}
	
	/// <summary>
	/// Stops particles, then sprite animators (also clearing playAutomatically), then legacy
	/// animations. Each array is guarded against null or empty.
	/// </summary>
	public virtual void StopAllAnimation()
	{
		if(buildingPrefabData != null && buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.particleSystems.Length; i++)
			{
				buildingPrefabData.particleSystems[i].Stop();
			}
		}
		
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Stop();
			}
		}
		
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				buildingPrefabData.animations[i].Stop();
			}
		}
	}
	
	
	public virtual void StopParticalSystems()
	{		
		if(buildingPrefabData != null && buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.particleSystems.Length; i++)
			{	
				buildingPrefabData.particleSystems[i].Stop();
			}
		}
	}
	
	public virtual void StopAnimators()
	{
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Stop();
			}
		}
	}
	
	public virtual void StopAnimations()
	{
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				buildingPrefabData.animations[i].Stop();
			}
		}
	}
	
	/// <summary>
	/// Hides each animator's renderer instead of stopping it. EnableAnimators reverses this.
	/// </summary>
	public virtual void DisableAnimators()
	{
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].GetComponent<Renderer>().enabled = false;
			}
		}
	}
	
	public virtual void PlayAllAnimation()
	{
		if(buildingPrefabData != null && buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.particleSystems.Length; i++)
			{
				buildingPrefabData.particleSystems[i].Play();
			}
		}
		
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].Play();
			}
		}
		
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				buildingPrefabData.animations[i].Play();
			}
		}
	}
	
	
	public virtual void PlayParticalSystems()
	{		
		if(buildingPrefabData != null && buildingPrefabData.particleSystems != null && buildingPrefabData.particleSystems.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.particleSystems.Length; i++)
			{	
				buildingPrefabData.particleSystems[i].Play();
			}
		}
	}
	
	public virtual void PlayAnimators()
	{
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].playAutomatically = false;
				buildingPrefabData.spriteAnimators[i].Play();
			}
		}
	}
	
	public virtual void PlayAnimations()
	{
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				// Null entries in the animations array are skipped here.
				if(buildingPrefabData.animations[i] != null)
				{
					buildingPrefabData.animations[i].Play();
				}
			}
		}
	}
	
	/// <summary>
	/// Returns true as soon as any non-null animation is playing. Returns false for a null or empty
	/// array.
	/// </summary>
	public virtual bool IsPlayAnimations()
	{
		bool result = false;
		if(buildingPrefabData != null && buildingPrefabData.animations != null && buildingPrefabData.animations.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.animations.Length; i++)
			{
				if(buildingPrefabData.animations[i] != null)
				{
					if(buildingPrefabData.animations[i].isPlaying)
					{
						result = true;
						break;
					}
				}
			}
		}
		return result;
	}
	
	public virtual void EnableAnimators()
	{
		if(buildingPrefabData != null && buildingPrefabData.spriteAnimators != null && buildingPrefabData.spriteAnimators.Length > 0)
		{
			for(int i = 0; i < buildingPrefabData.spriteAnimators.Length; i++)
			{	
				buildingPrefabData.spriteAnimators[i].GetComponent<Renderer>().enabled = true;
			}
		}
	}
	
	/// <summary>
	/// In this class, this and the hooks below are empty, and GetRotateTime returns 0. Subclasses
	/// supply the behaviour.
	/// </summary>
	public virtual void SetWeapon(bool isForce = false)
	{

	}
	
	public virtual void DestroyWeapon()
	{
		
	}

	public virtual void SetBulletProperties(TileObject bObject, float attackSpeed, float hitDamage, int dType, float dRadius, int pTarget, float pBonus, bool mortalBullet = false)
	{

	}
	
	public virtual void ChangeHitDamage(float hitDamage)
	{
		
	}

	public virtual void SetNewTarget(SoldierBaseObject targetObj)
	{
		
	}

	public virtual void SetReplayTarget(BattleUnit bUnit)
	{
		
	}

	public virtual void SetNewTargetPos(Vector3 location)
	{
		
	}

	public virtual void FireWithoutRotate(SoldierBaseObject targetObj)
	{
		
	}

	public virtual void FireWithoutRotateReplay(BattleUnit bUnit)
	{
		
	}

	public virtual float GetRotateTime()
	{
		return 0;
	}

	public virtual void StopFightEvent()
	{
		
	}
	
	public virtual void StopAttackEvent()
	{
		
	}

	public void PlaySound(string action)
	{
		// Forwards to the TileObject, so BuildingObject must be set before any sound is played.
		buildingObject.PlaySound(action);
	}
	
	public virtual void SetResource(int resourceValue)
	{

	}

	public virtual void EmitResource(int size)
	{

	}


	public virtual void SubAnimateScale(Vector3 maxScale, float animateSeconds, Hashtable optional) {

	}
}
