/*
 * Runs the village-layout popup with six layout slots: ids 1–3 belong to the home village and 4–6
 * to war bases. Layout data sits in six static LayoutMap fields that outlive any popup instance
 * and are read and written through index-switch helpers, while HUDUser holds which home slot and
 * which war slot is active. Open initializes every slot, draws each minimap from building sprites
 * and picks the tab. Button handlers lead to edit mode, copy mode (source, then target, then
 * confirm) or activation; copying and activating save through SFSConnector and can move live
 * buildings. ClosePopup takes buildings out of edit mode, clears the singleton and despawns the
 * object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using VillageLayout;

public class UIPopupEditVillage : MonoBehaviour {

	/// <summary>
	/// Stagger between successive button tweens and the length of each tween, in seconds; with
	/// these values the third button starts after 0.24 s and lands 0.15 s later.
	/// </summary>
	private float delaySeconds = 0.08f;
	private float animateSeconds = 0.15f;

	public UIButtonMessage btnClose;
	public UIButtonMessage btnEditLayout;
	public UIButtonMessage btnCopyLayout;
	public UIButtonMessage btnSetActiveLayout;
	public UIButtonMessage btnCancelCopyLayout;
	public UIButtonMessage tabHomeVillage;
	public UIButtonMessage tabWarBase;
	public UILabel lblWarBaseNote;
	/// <summary>
	/// Slot views indexed by layout id minus one; entries 0–2 are home-village slots and 3–5
	/// war-base slots, and the tab switches show and hide them as groups.
	/// </summary>
	public LayoutScreenShotScrip[] layouts;
	public Transform[] buttons;
	public GameObject copyLayoutView;
	public GameObject buttonHolder;
	/// <summary>
	/// When set, Open starts on the war-base tab, and ClosePopup reopens the clan war map instead
	/// of hiding the popup, provided the account is in a clan.
	/// </summary>
	[HideInInspector]
	public bool fromWarMap = false;

	/// <summary>
	/// Set by Init and cleared by ClosePopup.
	/// </summary>
	public static UIPopupEditVillage Instance { get; private set; }

	//The id of layout will be from 1 -> 6
	public static LayoutMap layoutMap1 = null; 	//the layout name is situated at layout id 1
	public static LayoutMap layoutMap2 = null; 	//the layout name is situated at layout id 2
	public static LayoutMap layoutMap3 = null; 	//the layout name is situated at layout id 3
	public static LayoutMap layoutMap4 = null; 	//the layout name is situated at layout id 4
	public static LayoutMap layoutMap5 = null; 	//the layout name is situated at layout id 5
	public static LayoutMap layoutMap6 = null; 	//the layout name is situated at layout id 6


	public static Texture2D[] screenShots = new Texture2D[6]; // id from 1->6


	/// <summary>
	/// Parallel arrays filled by Init: names[i] is the name of textures[i], so RenderLayout can
	/// find a sprite by prefab name with Array.IndexOf.
	/// </summary>
	private Sprite[] textures;
	public GameObject[] MeshBackground;
	private string[] names;
	/// <summary>
	/// Scratch object rebuilt for every building drawn in RenderLayout; it carries nothing between
	/// calls.
	/// </summary>
	private Building building;
	private LayoutScreenShotScrip currentLayout;
	/// <summary>
	/// True between EventCopyLayout and EventCancelCopyLayout; layoutCopy holds the source slot
	/// chosen when copy mode started.
	/// </summary>
	private bool isCopying;
	/// <summary>
	/// True while the war-base tab is showing; decides whether lblWarBaseNote comes back when copy
	/// mode ends.
	/// </summary>
	private bool isWarBaseTab;
	private Material buildingScreenShotMaterial;
	private UISprite spriteHomeVillageTab;
	private UISprite spriteWarBaseTab;
	private LayoutScreenShotScrip layoutCopy;

	/// <summary>
	/// mLayout is the 1-based layout id, so id 1 writes element 0 and id 6 writes element 5;
	/// anything outside 1–6 throws IndexOutOfRangeException.
	/// </summary>
	public static void SetScreenShot(int mLayout, Texture2D texture){
		screenShots [mLayout - 1] = texture;
	}

	/// <summary>
	/// Must run before Open, since it sets Instance, the tab sprites and the name lookup that later
	/// methods read. UIButtonMessage calls functionName on target by message name, so renaming any
	/// handler below disconnects its button without a compile error.
	/// </summary>
	public void Init()
	{
		Instance = this;

		btnClose.target = gameObject;
		btnClose.functionName = "ClosePopup";

		btnEditLayout.target = gameObject;
		btnEditLayout.functionName = "EventEditLayout";

		btnCopyLayout.target = gameObject;
		btnCopyLayout.functionName = "EventCopyLayout";

		btnSetActiveLayout.target = gameObject;
		btnSetActiveLayout.functionName = "EventSetActiveLayout";

		btnCancelCopyLayout.target = gameObject;
		btnCancelCopyLayout.functionName = "EventCancelCopyLayout";

		tabHomeVillage.target = gameObject;
		tabHomeVillage.functionName = "SwitchToHomeVillage";

		tabWarBase.target = gameObject;
		tabWarBase.functionName = "SwitchToWarBase";

		spriteHomeVillageTab = tabHomeVillage.GetComponent<UISprite>();
		spriteWarBaseTab = tabWarBase.GetComponent<UISprite>();

		NGUITools.SetActive(copyLayoutView, false);

		// If the loaded material has no texture it takes one from the asset bundle; the sprites
		// loaded next are sub-assets of the same bundle entry.
		buildingScreenShotMaterial = Resources.Load ("Images/Misc/Materials/BuildingsScreenShot", typeof(Material))as Material;
		if (buildingScreenShotMaterial.mainTexture == null) {
			buildingScreenShotMaterial.mainTexture = BundleManager.Load("BuildingsScreenShot", typeof(Texture2D))as Texture2D;
		}
		textures = BundleManager.LoadWithSubAssets("BuildingsScreenShot");
		names = new string[textures.Length];
		for (int i = 0; i < names.Length; i++) {
			names[i] = textures[i].name;
		}

	}

	//check if the layout ui index is active
	private bool IsActiveLayout(int index)
	{
		// Compares a 1-based slot id with the active home layout id held by HUDUser.
		return index == HUDUser.Instance.layout;
	}

	/// <summary>
	/// Same test against the active war-base layout id.
	/// </summary>
	private bool IsActiveWarLayout(int index){
		return index == HUDUser.Instance.warLayout;
	}

	/// <summary>
	/// Builds one MeshData with a quad for each placed building and hands it to the slot's
	/// MinimapManager. A slot without data renders nothing and keeps its previous mesh, which is
	/// why ShowPopup calls ClearLayout for empty slots.
	/// </summary>
	private void RenderLayout(int index)
	{
		MeshData meshTotal = new MeshData();
		MinimapManager mini = MeshBackground[index - 1].GetComponent<MinimapManager>();		
		Dictionary<string, BuildingPosition> layoutData = GetLayoutByIndex (index);
		if (layoutData != null && layoutData.Count > 0) 
		{
			TileObject building;
			int[] wallsRef = GetWallReferenceByLayoutIndex(index);

			// Sorting by row, then by column descending, fixes the order in which quads are
			// appended to the mesh.
			foreach(KeyValuePair<string, BuildingPosition> a in layoutData.OrderBy(bPos => bPos.Value.yPos).ThenByDescending(bPos => bPos.Value.xPos))
			{
				string prefabName;
				string prefabName123 = string.Empty;

				building = ObjectManager.Instance.GetBuildingByUID(a.Value.uId);
				// Entries whose uId matches no building, and entries at -1, are skipped.
				if(building != null && a.Value.xPos != -1 && a.Value.yPos != -1)
				{
					prefabName123 = BuildingReference.Get(building.type, building.level).prefabName;
					// Types numbered 1000 to 1999 use the plain prefab name, or FlagPrefab's name
					// plus "_Flag" for a Flag prefab; every other type gets a level suffix, so
					// prefab "X" at level 3 becomes "X_lvl3".
					if((int)building.type >= 1000 && (int)building.type < 2000)
					{
						if(prefabName123 == "Flag")
						{
							prefabName = FlagPrefab.GetFlagPrefabName(building.type) + "_Flag";
						}
						else
						{
							prefabName = prefabName123;
						}
					}
					else
					{					
						prefabName = prefabName123 + "_lvl" + building.level;


						// Walls get a name built from level and joint suffix. For the active slot
						// the joint comes from the live WallManager tiles; for other slots it
						// comes from the slot's stored walls array, and "_pillar" is used when
						// that array is null.
						if(building.type == TileObject.Type.WALL)
						{
							string texturePostfix  = string.Empty;
							if(IsActiveLayout(index))
							{

								int tileIndex = WallManager.GetTileIndex(a.Value.xPos , a.Value.yPos);
								int wallJoin = (int)WallManager.references[tileIndex].Number;

								if(wallJoin == 8)
								{
									texturePostfix = "_both";
								}
								else if(wallJoin == 4)
								{
									texturePostfix = "_right";
								}
								else if(wallJoin == 2)
								{
									texturePostfix = "_left";
								}
								else
								{
									texturePostfix = "_pillar";
								}

								// Levels below 10 are zero-padded: level 7 with "_left" gives
								// "lvl07_left", level 12 with "_both" gives "lvl12_both".
								if(building.level >= 10)
								{
									prefabName = "lvl" + building.level + texturePostfix;
								}
								else
								{
									prefabName = "lvl0" + building.level + texturePostfix;
								}
							}
							else
							{
								texturePostfix = "_pillar";
								if(wallsRef != null)
								{
									int tileIndex = WallManager.GetTileIndex(a.Value.xPos , a.Value.yPos);
									int wallJoin = wallsRef[tileIndex];

									if(wallJoin == 8)
									{
										texturePostfix = "_both";
									}
									else if(wallJoin == 4)
									{
										texturePostfix = "_right";
									}
									else if(wallJoin == 2)
									{
										texturePostfix = "_left";
									}
									else
									{
										texturePostfix = "_pillar";
									}
								}


								if(building.level >= 10)
								{
									prefabName = "lvl" + building.level + texturePostfix;
								}
								else
								{
									prefabName = "lvl0" + building.level + texturePostfix;
								}
							}
						}

						// These types always draw their level-1 sprite whatever their level,
						// overriding the name built above.
						if(building.type == TileObject.Type.BUILDERS_HUT || building.type == TileObject.Type.BARBARIAN_KING_ALTAR
						   || building.type == TileObject.Type.ARCHER_QUEEN_ALTAR)
						{
							prefabName = BuildingReference.Get(building.type, building.level).prefabName + "_lvl1";
						}
						if(building.type == TileObject.Type.AIR_BOMB || building.type == TileObject.Type.SEEKING_AIR_MINE)
						{
							prefabName = BuildingReference.Get(building.type, building.level).prefabName + "_lvl1";
						}

					}
					// Exact, case-sensitive name lookup; a name with no sprite falls back to the
					// first sprite.
					int numIndex = Array.IndexOf(names, prefabName);
					Sprite texx;
					if(numIndex != -1)
					{
						texx = textures[numIndex];
					}
					else
					{
                        texx = textures[0];
					}
					this.building = new Building(texx);

					// The center is in world space, and the mesh returned by Buildingdata is
					// carried into the next iteration, so all quads end up in one mesh.
					Vector3 center = GetCenterPos(a.Value);
					meshTotal = this.building.Buildingdata(center.x, center.z, 2f, meshTotal);
				}
			}
			mini.RenderMesh(meshTotal);
		}
	}

	/// <summary>
	/// Empties the minimap mesh of a 1-based slot id.
	/// </summary>
	private void ClearLayout(int index)
	{
		MinimapManager mini = MeshBackground[index - 1].GetComponent<MinimapManager>();
		mini.ClearMesh();
	}

	/// <summary>
	/// A building at (10, 4) with numbTiles 3 spans tiles (10, 4) to (12, 6); the result is halfway
	/// between the world positions of those two tiles, both taken at height 0.
	/// </summary>
	private Vector3 GetCenterPos(BuildingPosition building)
	{
		return (Floor.Instance.TileToWorld(building.xPos, building.yPos, 0) +
		        Floor.Instance.TileToWorld(building.xPos + building.numbTiles - 1, building.yPos + building.numbTiles - 1, 0)) * 0.5f;
	}

	#region ShowNHide & Check
	/// <summary>
	/// Slots must be initialized before CheckCurrentLayoutFunctions and the render loop, which read
	/// state set by each slot's Init.
	/// </summary>
	public void Open()
	{
		// Any selected building is unselected first and its name and range circle hidden at once.
		if(ObjectManager.Instance.currentObject != null)
		{
			ObjectManager.Instance.currentObject.HideNameAndRangerCircleImmediate();
			ObjectManager.Instance.currentObject.UnSelect(false, false, false, false);
			ObjectManager.Instance.currentObject = null;
		}
		//Edit popup then close and open popup again will result in duplicated buildings. && Move the hall to another place.
		//Recalculate these after ending edit and open popup again
		int countBuilding = 0;
		TileObject tempObject;
		// countBuilding counts the objects that edit mode can move; every slot is initialized with
		// this same total.
		for(int i = 0; i < ObjectManager.Instance.tileObjects.Count; i ++)
		{
			tempObject = ObjectManager.Instance.tileObjects[i];
			if(tempObject.CanMoveInEditMode())
			{
				countBuilding++;
			}
		}

		// The active home slot is initialized first with false for emptiness and obstacle
		// blocking, and the loop below skips it.
		layouts[HUDUser.Instance.layout - 1].Init(this, true, false, HUDUser.Instance.layout, countBuilding, false);

		Dictionary<string, BuildingPosition> layoutData = null;
		for(int i = 1; i <= 6; i ++)
		{
			if(i != HUDUser.Instance.layout)
			{
				bool hasBuildingBlockedByObstacle = false;
				layoutData = GetLayoutByIndex(i);
				if (layoutData != null && layoutData.Count > 0) 
				{
					hasBuildingBlockedByObstacle = LoadLayoutFromString(i, layoutData);
				}
				
				// The selection flag is true only for the active slot of its kind, home or war; a
				// slot with no stored map, or an empty one, is marked empty.
				layouts[i - 1].Init(this, IsWarLayout(i) ? HUDUser.Instance.warLayout == i : HUDUser.Instance.layout == i ,(layoutData == null || layoutData.Count == 0), 
				                    i, countBuilding, hasBuildingBlockedByObstacle);
			}

		}

		NGUITools.SetActive(gameObject, true);
		AnimateButtons();

		currentLayout = layouts[HUDUser.Instance.layout - 1];
		CheckCurrentLayoutFunctions();

		UIManager.Instance.DisableUI();
		// Only slots that pass their level requirement get a minimap.
		for(int i = 1; i <= 6; i ++)
		{
			// only display for passed layout
			if(layouts[i-1].PassLevelRequired())
				RenderLayout(i);
		}
		// Ids 4–6 live at array entries 3 onward; on the home tab they are hidden.
		if (fromWarMap)
		{
			SwitchToWarBase();
		}
		else
		{
			for (int i = 3; i < layouts.Length; i ++)
			{
				NGUITools.SetActive(layouts[i].gameObject, false);
			}
		}
	}

	/// <summary>
	/// Ids 4 and above are war-base slots; 1–3 are home-village slots.
	/// </summary>
	public bool IsWarLayout(int mIndex)
	{
		return mIndex >= 4;
	}

	#endregion

	#region Data object handle
	/// <summary>
	/// Same lookup as GetLayoutByIndex for the id in HUDUser.Instance.layout; returns null for an
	/// unset slot or an id outside 1–6.
	/// </summary>
	public static Dictionary<string, BuildingPosition> GetActiveLayout()
	{
		if(HUDUser.Instance.layout == 1)
		{
			return layoutMap1 != null ? layoutMap1.layoutMap : null;
		}
		if(HUDUser.Instance.layout == 2)
		{
			return layoutMap2 != null ? layoutMap2.layoutMap : null;
		}
		if(HUDUser.Instance.layout == 3)
		{
			return layoutMap3 != null ? layoutMap3.layoutMap : null;
		}

		if(HUDUser.Instance.layout == 4)
		{
			return layoutMap4 != null ? layoutMap4.layoutMap : null;
		}

		if(HUDUser.Instance.layout == 5)
		{
			return layoutMap5 != null ? layoutMap5.layoutMap : null;
		}

		if(HUDUser.Instance.layout == 6)
		{
			return layoutMap6 != null ? layoutMap6.layoutMap : null;
		}

		return null;
	}

	/// <summary>
	/// Returns the position map of a 1-based slot, keyed by building uId, or null when the slot is
	/// unset or the id is outside 1–6.
	/// </summary>
	public static Dictionary<string, BuildingPosition> GetLayoutByIndex(int mIndex)
	{		
		if(mIndex == 1)
		{
			return layoutMap1 != null ? layoutMap1.layoutMap : null;
		}
		
		if(mIndex == 2)
		{
			return layoutMap2 != null ? layoutMap2.layoutMap : null;
		}
		
		if(mIndex == 3)
		{
			return layoutMap3 != null ? layoutMap3.layoutMap : null;
		}

		if(mIndex == 4)
		{
			return layoutMap4 != null ? layoutMap4.layoutMap : null;
		}

		if(mIndex == 5)
		{
			return layoutMap5 != null ? layoutMap5.layoutMap : null;
		}

		if(mIndex == 6)
		{
			return layoutMap6 != null ? layoutMap6.layoutMap : null;
		}	

		return null;
	}

	/// <summary>
	/// Returns the whole LayoutMap, with walls and timestamp, or null for an unset slot or an id
	/// outside 1–6.
	/// </summary>
	public static LayoutMap GetLayoutMapByIndex(int mIndex)
	{		
		if(mIndex == 1)
		{
			return layoutMap1;
		}
		
		if(mIndex == 2)
		{
			return layoutMap2;
		}
		
		if(mIndex == 3)
		{
			return layoutMap3;
		}	

		if(mIndex == 4)
		{
			return layoutMap4;
		}	

		if(mIndex == 5)
		{
			return layoutMap5;
		}	

		if(mIndex == 6)
		{
			return layoutMap6;
		}	
		
		return null;
	}

	/// <summary>
	/// Returns the stored wall-joint array of a slot, indexed by WallManager.GetTileIndex; the
	/// slot's LayoutMap must already exist, and ids outside 1–6 give null.
	/// </summary>
	public static int[] GetWallReferenceByLayoutIndex(int mIndex)
	{
		if(mIndex == 1)
		{
			return layoutMap1.walls;
		}
		
		if(mIndex == 2)
		{
			return layoutMap2.walls;
		}
		
		if(mIndex == 3)
		{
			return layoutMap3.walls;
		}	
		
		if(mIndex == 4)
		{
			return layoutMap4.walls;
		}	
		
		if(mIndex == 5)
		{
			return layoutMap5.walls;
		}	
		
		if(mIndex == 6)
		{
			return layoutMap6.walls;
		}	
		
		return null;
	}

	/// <summary>
	/// Replaces the wall array of an existing slot; ids outside 1–6 change nothing.
	/// </summary>
	public static void SetWallReferenceByLayoutIndex(int mIndex, int[] wallReference)
	{
		if(mIndex == 1)
		{
			layoutMap1.walls = wallReference;
		}
		
		if(mIndex == 2)
		{
			layoutMap2.walls = wallReference;
		}
		
		if(mIndex == 3)
		{
			layoutMap3.walls = wallReference;
		}	
		
		if(mIndex == 4)
		{
			layoutMap4.walls = wallReference;
		}	
		
		if(mIndex == 5)
		{
			layoutMap5.walls = wallReference;
		}	
		
		if(mIndex == 6)
		{
			layoutMap6.walls = wallReference;
		}	
	}

	/// <summary>
	/// Creates the slot on first use, stamping its index and creation time; later calls keep the
	/// old updatedAt. The dictionary copy is shallow, so the BuildingPosition objects are shared
	/// with the source map, and the walls array is stored by reference. mLayoutData must not be
	/// null, as the Dictionary copy constructor throws on null.
	/// </summary>
	public static void SetLayoutByIndex(int mIndex, Dictionary<string, BuildingPosition> mLayoutData, int[] wallReference)
	{
		if(mIndex == 1)
		{
			if(layoutMap1 == null) 
			{
				layoutMap1 = new LayoutMap();
				layoutMap1.index = mIndex;
				layoutMap1.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap1.walls = wallReference;
			layoutMap1.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		
		if(mIndex == 2) 
		{
			if(layoutMap2 == null)
			{
				layoutMap2 = new LayoutMap();
				layoutMap2.index = mIndex;
				layoutMap2.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap2.walls = wallReference;
			layoutMap2.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		if(mIndex == 3) 
		{
			if(layoutMap3 == null)
			{
				layoutMap3 = new LayoutMap();
				layoutMap3.index = mIndex;
				layoutMap3.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap3.walls = wallReference;
			layoutMap3.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		
		if(mIndex == 4) 
		{
			if(layoutMap4 == null)
			{
				layoutMap4 = new LayoutMap();
				layoutMap4.index = mIndex;
				layoutMap4.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap4.walls = wallReference;
			layoutMap4.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		
		if(mIndex == 5) 
		{
			if(layoutMap5 == null)
			{
				layoutMap5 = new LayoutMap();
				layoutMap5.index = mIndex;
				layoutMap5.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap5.walls = wallReference;
			layoutMap5.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
		
		if(mIndex == 6) 
		{
			if(layoutMap6 == null)
			{
				layoutMap6 = new LayoutMap();
				layoutMap6.index = mIndex;
				layoutMap6.updatedAt = Utils.UTCNowMilliseconds();
			}
			layoutMap6.walls = wallReference;
			layoutMap6.layoutMap = new Dictionary<string, BuildingPosition>(mLayoutData);
		}
	}

	/// <summary>
	/// Replaces a slot wholesale with the LayoutMap that ProtoVillageLayoutLoader builds from the
	/// bytes; ids outside 1–6 are ignored.
	/// </summary>
	public static void SetLayoutMapByIndex(int mIndex, byte[] mLayoutData)
	{
		if(mIndex == 1)
		{
			layoutMap1 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		
		if(mIndex == 2) 
		{
			layoutMap2 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		if(mIndex == 3) 
		{
			layoutMap3 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		
		if(mIndex == 4) 
		{
			layoutMap4 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		
		if(mIndex == 5) 
		{
			layoutMap5 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
		
		if(mIndex == 6) 
		{
			layoutMap6 = ProtoVillageLayoutLoader.deserializeProtoObject<LayoutMap>(mLayoutData);
		}
	}

	/// <summary>
	/// Loads nothing: returns true when at least one building in the map overlaps an obstacle tile
	/// on the current floor, and false for an empty map. Every entry is checked, with no early
	/// exit.
	/// </summary>
	public static bool LoadLayoutFromString(int layoutIndex, Dictionary<string, BuildingPosition> tempLayoutMap)
	{
		bool result = false;
		foreach(KeyValuePair<string, BuildingPosition> a in tempLayoutMap)
		{
			if(Director.Instance.currentScreen.floor.IsObstacleTile(a.Value.xPos, a.Value.yPos, a.Value.numbTiles))
			{
				result = true;
			}
		}

		return result;
	}
	#endregion

	#region Actions
	/// <summary>
	/// Outside copy mode, clicking the current slot does nothing; otherwise the clicked slot is
	/// selected, the rest are deselected and the buttons replay their tween. In copy mode, clicking
	/// any slot other than the source asks to copy into it, and clicking the source does nothing.
	/// </summary>
	public void SetSelectedLayout(LayoutScreenShotScrip selectLayout)
	{
		if(currentLayout == selectLayout && !isCopying)
		{
			return;
		}

		if(isCopying)
		{
			if(selectLayout != layoutCopy)
			{
				ShowPopupConfirmCopyLayout(layoutCopy, selectLayout);
			}
		}
		else
		{
			for(int i = 0; i < layouts.Length; i ++)
			{
				if(layouts[i] == selectLayout)
				{
					layouts[i].SetSelected();
					AnimateButtons();
					currentLayout = layouts[i];
					CheckCurrentLayoutFunctions();
				}
				else
				{
					layouts[i].SetDeselected();
				}
			}
		}
	}

	/// <summary>
	/// Copies the source slot's positions and walls into the target, then saves the target with a
	/// fresh timestamp; the named callbacks go to UIManager's object. If the target is the active
	/// home layout, live buildings move to match. Copy mode ends before the target is
	/// re-initialized with the source's emptiness, building count and obstacle flag.
	/// </summary>
	public void DoCopyLayout(LayoutScreenShotScrip fromLayout, LayoutScreenShotScrip toLayout)
	{
		SetLayoutByIndex(toLayout.index, GetLayoutByIndex(fromLayout.index), GetWallReferenceByLayoutIndex(fromLayout.index));
		
		LayoutMap lmap = new LayoutMap();
		lmap.layoutMap = GetLayoutByIndex (toLayout.index);
		lmap.index = toLayout.index;
		lmap.updatedAt = Utils.UTCNowMilliseconds();
		lmap.walls =  GetWallReferenceByLayoutIndex(toLayout.index);
		SFSConnector.Self.SaveLayouts (UIManager.Instance.gameObject, toLayout.index, 
		                               ProtoVillageLayoutLoader.serializeProtoObject<LayoutMap> (lmap), "SaveLayoutCallbackSuccess", 
		                               "SaveLayoutCallbackError");
		
		if(toLayout.IsActiveLayout())
		{
			SetBuildingsByActiveLayout(toLayout.index, GetLayoutByIndex(toLayout.index));
		}
		RenderLayout(toLayout.index);

		EventCancelCopyLayout();

		toLayout.Init(this, currentLayout == toLayout, fromLayout.isEmpty, toLayout.index, 
		              fromLayout.numbMoveableBuilding, fromLayout.hasBuildingBlockedByObstacle);
	}
	private void CopyScreenShot(int fromLayoutIndex, int toLayoutIndex)
	{
		screenShots [toLayoutIndex - 1] = screenShots [fromLayoutIndex - 1];
	}
	#endregion
	#region PopupConfirmCopyLayout
	/// <summary>
	/// An empty target is filled at once without asking. An active target, home or war, needs
	/// CanCopyLayout to pass before the replace popup opens; otherwise unplaced buildings are
	/// reported first, then obstacles, and if neither applies nothing is shown. Any other target
	/// always gets the replace popup, which receives source and target as an object array.
	/// </summary>
	private void ShowPopupConfirmCopyLayout(LayoutScreenShotScrip fromLayout, LayoutScreenShotScrip toLayout)
	{
		if(toLayout.isEmpty)
		{
			DoCopyLayout(fromLayout, toLayout);
			return;
		}

		if(toLayout.IsActiveLayout() || toLayout.IsActiveWarLayout())
		{
			if(fromLayout.CanCopyLayout(fromLayout.index, toLayout.index))
			{
				UIPopup.Instance.SetContent(UIPopup.PopupType.REPLACE_LAYOUT, null, new object[] {fromLayout, toLayout});
			}
			else if(fromLayout.notAllBuildingPlaced)
			{
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red,
				                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);			
			}
			else if(fromLayout.hasBuildingBlockedByObstacle)
			{
				HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Obstacle_Need_Clear"), Color.red,
				                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);			
			}
		}
		else
		{
			UIPopup.Instance.SetContent(UIPopup.PopupType.REPLACE_LAYOUT, null, new object[] {fromLayout, toLayout});
		}

	}

	#endregion

	#region Event Handle
	/// <summary>
	/// Graying is only visual; EventSetActiveLayout and EventCopyLayout repeat these checks before
	/// acting.
	/// </summary>
	private void CheckCurrentLayoutFunctions()
	{
		if(!currentLayout.CanSetActive() || currentLayout.IsActiveLayout() || currentLayout.IsActiveWarLayout())
		{
			GrayScale.SetGrayScale(btnSetActiveLayout.gameObject, true);
		}
		else
		{
			GrayScale.SetNormal(btnSetActiveLayout.gameObject, true);
		}
		
		if(currentLayout.isEmpty)
		{
			GrayScale.SetGrayScale(btnCopyLayout.gameObject, true);
		}
		else
		{
			GrayScale.SetNormal(btnCopyLayout.gameObject, true);
		}
	}

	/// <summary>
	/// Only hides the popup, so Instance and slot state remain for ShowPopup to reopen it.
	/// </summary>
	private void EventEditLayout()
	{
		HidePopup();
		UIManager.Instance.ShowEditVillageMode(currentLayout.index);
	}

	/// <summary>
	/// True once the town hall reaches the level in the second entry of
	/// LAYOUT_OPEN_BY_TOWN_HALL_LEVEL.
	/// </summary>
	private bool CanHaveThanOneLayout()
	{
		return HUDUser.Instance.GetTownHallLevel() >= GameConstants.LAYOUT_OPEN_BY_TOWN_HALL_LEVEL[1];
	}

	/// <summary>
	/// Enters copy mode with the current slot as source: every other slot becomes a target and the
	/// copy view replaces the action buttons. An empty current slot only gets a message.
	/// </summary>
	private void EventCopyLayout()
	{
		if(currentLayout.isEmpty)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Cant_Copy_Empty_Layout"), Color.red,
			                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);
		}
		else
		{
			isCopying = true;
			
			currentLayout.SetMainCopyLayout();
			layoutCopy = currentLayout;
			
			for(int i = 0; i < layouts.Length; i ++)
			{
				if(layouts[i] != currentLayout)
				{
					layouts[i].SetTargetCopyLayout();
				}
			}

			if(isWarBaseTab)
			{
				NGUITools.SetActive(lblWarBaseNote.gameObject, false);
			}
			NGUITools.SetActive(copyLayoutView, true);
			NGUITools.SetActive(buttonHolder, false);
		}
	}

	/// <summary>
	/// Also called at the end of DoCopyLayout. Each slot is passed whether it was the copy source.
	/// </summary>
	private void EventCancelCopyLayout()
	{
		isCopying = false;

		NGUITools.SetActive(buttonHolder, true);
		AnimateButtons();
		NGUITools.SetActive(copyLayoutView, false);

		if(isWarBaseTab)
		{
			NGUITools.SetActive(lblWarBaseNote.gameObject, true);
		}

		for(int i = 0; i < layouts.Length; i ++)
		{
			layouts[i].StopCopyAction(layouts[i] == layoutCopy);
		}
	}

	/// <summary>
	/// Activates the current slot. The old active layout is saved first because GetActiveLayout
	/// reads HUDUser.Instance.layout, which SetBuildingsByActiveLayout changes; in the other order
	/// the new layout would be saved under the old id. A war slot only updates HUDUser's war id and
	/// moves no buildings, while a home slot moves buildings to its stored positions.
	/// </summary>
	private void EventSetActiveLayout()
	{
		if(currentLayout.IsActiveLayout() || currentLayout.IsActiveWarLayout())
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Already_In_Use"), Color.red,
			                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);
			return;
		}
		
		if(currentLayout.CanSetActive())
		{

			//Save the previously active layout before switching
			for(int i = 0; i < layouts.Length; i ++)
			{
				if(layouts[i].IsActiveLayout())
				{
					LayoutMap lMap = new LayoutMap();
					lMap.layoutMap = GetActiveLayout();
					lMap.index = layouts [i].index;
					lMap.updatedAt = Utils.UTCNowMilliseconds();
					SFSConnector.Self.SaveLayouts (UIManager.Instance.gameObject, layouts [i].index, 
					                               ProtoVillageLayoutLoader.serializeProtoObject<LayoutMap> (lMap), "SaveLayoutCallbackSuccess", 
					                               "SaveLayoutCallbackError");
				}
			}
			
			if(IsWarLayout(currentLayout.index))
			{
				HUDUser.Instance.SetWarLayout(currentLayout.index);
			}
			else
			{
				SetBuildingsByActiveLayout(currentLayout.index, GetLayoutByIndex(currentLayout.index));				
			}
			
			// Every slot refreshes its active marker, since the old active slot changed too.
			for(int i = 0; i < layouts.Length; i ++)
			{
				layouts[i].SetActive();
			}
			
			CheckCurrentLayoutFunctions();
		}
		else
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Layout_Need_Finished"), Color.red,
			                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);
		}
	}

	/// <summary>
	/// Shows home slots 1–3, hides war slots and selects the active home layout, deselecting the
	/// rest.
	/// </summary>
	private void SwitchToHomeVillage()
	{
		isWarBaseTab = false;

		NGUITools.SetActive(lblWarBaseNote.gameObject, false);

		spriteHomeVillageTab.spriteName = "Leaderboard_TabButton_DOWN";
		spriteWarBaseTab.spriteName = "Leaderboard_TabButton_UP";
		
		for(int i = 3; i < layouts.Length; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, false);
		}
		
		for(int i = 0; i < 3; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, true);
			if(!IsActiveLayout(i + 1))
			{
				layouts[i].SetDeselected();
			}
		}

		currentLayout = layouts[HUDUser.Instance.layout - 1];
		currentLayout.SetSelected();
		CheckCurrentLayoutFunctions();

		AnimateButtons();
	}

	/// <summary>
	/// Refuses with a message while the clan castle level is 0. Otherwise shows war slots 4–6 and
	/// selects the active war layout; the war note appears only outside copy mode.
	/// </summary>
	private void SwitchToWarBase()
	{
		isWarBaseTab = true;
		if(AccountManager.currentClanCastleLevel == 0)
		{
			HUDRoot.Instance.AddFlyText(Vector3.zero, Localization.instance.Get("PopupEditLayout_Need_Rebuild_Clan_First"), Color.red,
			                            0.0f, 3.0f, false, 1.0f, 0, 0.5f);
			return;
		}

		if(!isCopying)
		{
			NGUITools.SetActive(lblWarBaseNote.gameObject, true);
		}

		spriteHomeVillageTab.spriteName = "Leaderboard_TabButton_UP";
		spriteWarBaseTab.spriteName = "Leaderboard_TabButton_DOWN";

		for(int i = 0; i < 3; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, false);
		}

		for(int i = 3; i < layouts.Length; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, true);

			if(!IsActiveWarLayout(i + 1))
			{
				layouts[i].SetDeselected();
			}
		}

		currentLayout = layouts[HUDUser.Instance.warLayout - 1];
		currentLayout.SetSelected();
		CheckCurrentLayoutFunctions();

		AnimateButtons();
	}

	#endregion

	/// <summary>
	/// Sets the active id, clears path blocks, wall joints and the floor map, then moves each
	/// edit-movable building found in newLayout to its stored tile. needReupdate is assigned in
	/// both branches, so it reflects only the current building; unit buildings, buildings under
	/// construction and the town hall reposition their units only when their tile changed.
	/// Buildings missing from newLayout stay where they are. Surrounding blocks are recomputed once
	/// at the end.
	/// </summary>
	private void SetBuildingsByActiveLayout(int activeIndex, Dictionary<string, BuildingPosition> newLayout)
	{	
		HUDUser.Instance.SetLayout (activeIndex);
		
		ObjectManager.Instance.RemoveAllBlockPath();

		WallManager.ResetInEditMode();
		
		BuildingPosition temp;
		TileObject currentObject;
		
		bool needReupdate = false;

		EditVillageUI.ClearFloorMapToEmpty();

		for(int i = 0; i < ObjectManager.Instance.tileObjects.Count; i ++)
		{
			currentObject = ObjectManager.Instance.tileObjects[i];
			if(currentObject.CanMoveInEditMode() && newLayout.ContainsKey(currentObject.uId))
			{
				temp = newLayout[currentObject.uId];

				if(temp.xPos != currentObject.startTile.xPos || temp.yPos != currentObject.startTile.yPos)
				{
					needReupdate = true;
				}
				else 
				{
					needReupdate = false;
				}
				
				currentObject.SetStartTileEditMode(new Tile(temp.xPos, temp.yPos));				
				currentObject.SetState(TileObject.State.PLACED);

				if(currentObject.IsContainUnitBuilding() || currentObject.IsInConstruction || currentObject.IsTownHall())
				{
					if(needReupdate)
						currentObject.ReupdatePositionForUnit();
				}

				currentObject.ResetToDefaultLayoutInEditMode();
			}
		}

		ObjectManager.Instance.CalculateSurroundBlocks();
		
		currentObject = null;
		temp = null;
	}
	
	/// <summary>
	/// Reopens the popup for the slot just edited: a non-empty slot is re-rendered and, once the
	/// popup is active, refreshed with SetupDataAfterEditLayout; an empty slot is marked empty and
	/// its minimap cleared.
	/// </summary>
	public void ShowPopup(int targetLayoutIndex, bool isEmpty)
	{
		UIManager.Instance.DisableFloorCamera();

		layouts[targetLayoutIndex - 1].isEmpty = isEmpty;
		if(!isEmpty)
		{
			RenderLayout(targetLayoutIndex);			
		}
		else if(isEmpty)
		{
			layouts[targetLayoutIndex - 1].SetEmpty();
			ClearLayout(targetLayoutIndex);
		}
		
		NGUITools.SetActive(gameObject, true);
		if(!isEmpty)
		{
			layouts[targetLayoutIndex - 1].SetupDataAfterEditLayout();
		}

		CheckCurrentLayoutFunctions();

		UIManager.Instance.SetPopup(gameObject);
	}

	/// <summary>
	/// Reopens the popup without touching any slot.
	/// </summary>
	public void ShowPopup()
	{
		UIManager.Instance.DisableFloorCamera();

		NGUITools.SetActive(gameObject, true);
		UIManager.Instance.SetPopup(gameObject);
	}

	private void HidePopup()
	{
		NGUITools.SetActive(gameObject, false);
	}

	/// <summary>
	/// When the popup came from the war map and the account is in a clan, the war map comes back
	/// and UIManager's popup is left open; otherwise it is hidden near the end.
	/// </summary>
	public void ClosePopup()
	{
		if(fromWarMap && AccountManager.IsInClan())
		{
			UITribeWarMap.Instance.ShowWarMap();
			UIManager.Instance.OpenClanWar();
		}

		isCopying = false;

		Global.isTakingScreenhot = false;

		//Need to reset state of Wall when close the Edit popup without saving change
		int tempIndex;
		TileObject tempObject;
		for(tempIndex = 0; tempIndex < ObjectManager.Instance.tileObjects.Count; tempIndex ++) 
		{
			tempObject = ObjectManager.Instance.tileObjects[tempIndex];

			// Buildings movable in edit mode, and obstacles under construction, are taken out of
			// edit mode.
			if(tempObject.CanMoveInEditMode() || (tempObject.IsObstacle() && tempObject.IsInConstruction))
			{
				tempObject.ExitEditMode();
			}
		}
		
		spriteHomeVillageTab.spriteName = "Leaderboard_TabButton_DOWN";
		spriteWarBaseTab.spriteName = "Leaderboard_TabButton_UP";
		// Tab sprites and slot visibility are reset for the next spawn: war slots are hidden, then
		// the next loop activates all six again.
		for(int i = 3; i < layouts.Length; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, false);
		}
		
		for(int i = 0; i < layouts.Length; i ++)
		{
			NGUITools.SetActive(layouts[i].gameObject, true);
		}

		NGUITools.SetActive(buttonHolder, true);
		NGUITools.SetActive(copyLayoutView, false);

		HUDUser.Instance.DisplayFinalGold();

		UIPopup.Instance.CloseAll();

		// Singleton references are cleared before the object returns to the pool.
		currentLayout = null;

		for(int i = 0; i < layouts.Length; i ++)
		{
			layouts[i].Destroy();
		}

		UIManager.Instance.popupEditVillage = null;

		Instance = null;

		if(!fromWarMap || !AccountManager.IsInClan())
		{
			UIManager.Instance.HidePopup();
		}

		HUDRoot.Instance.ShowAll();

		MyPoolManager.Despawn(transform, 0);
	}

	#region Tween
	/// <summary>
	/// Moves each button down 160 units from its current y and tweens it back to local y 0 with an
	/// overshoot ease; cancelling first stops an earlier tween from fighting this one. Button i
	/// starts after 0.08 × (i + 1) s.
	/// </summary>
	private void AnimateButtons()
	{
		for(int i = 0; i < buttons.Length; i ++)
		{
			LeanTween.cancel(buttons[i].gameObject);
			Utils.AddToLocalPositionY(buttons[i], -160);
			LeanTween.moveLocal(buttons[i].gameObject, new Vector3(buttons[i].localPosition.x, 0, 0), animateSeconds).setEase(LeanTweenType.easeOutBack).setDelay(delaySeconds * (i + 1));
		}
	}
	#endregion
	#region Reset
	/// <summary>
	/// Clears all six stored layouts and the screenshots, leaving HUDUser's active ids and any open
	/// popup alone.
	/// </summary>
	public static void Reset()
	{
		layoutMap1 = null;
		layoutMap2 = null;
		layoutMap3 = null;
		layoutMap4 = null;
		layoutMap5 = null;
		layoutMap6 = null;
		screenShots = new Texture2D[6];
	}
	#endregion
}
