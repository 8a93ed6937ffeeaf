/*
 * Places a single pooled hint arrow over a UI element or map node chosen by a string key, and
 * keeps the spawned arrows in GOCached under those keys. ShowHighlightArrow hides every cached
 * arrow, then spawns or reuses the one for the key. It parents the arrow to an element found by a
 * fixed scene path or under the caller's goparent, and fades it in. For keys tied to buildings, it
 * drops its own arrow and passes the request to the first matching TileObject's
 * ShowBuildingHintArrow instead. ClearHighlightArrow destroys every cached arrow and empties the
 * cache. Both methods lock on this instance, so calls to them on the same instance run one at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
 
 

public sealed partial class ChapterManager : MonoBehaviour
{
	/// <summary>
	/// name selects the target: known keys use fixed paths, and unknown keys fall through to
	/// goparent. showingPopupNotEnough is read only by "upgrade-diwan". An empty or null name just
	/// hides all arrows.
	/// </summary>
	private void ShowHighlightArrow(string name, bool state, GameObject goparent = null, bool showingPopupNotEnough = true)
	{
		lock(this)
		{
			// Skips all work when the arrow for this key already has the requested active state,
			// so repeated calls neither re-parent it nor restart the fade.
			if(!String.IsNullOrEmpty(name) && GOCached.ContainsKey(name) && GOCached[name] != null && GOCached[name].activeSelf == state)
				return;
			
			// Every cached arrow is hidden first, so after a call only the arrow for name can be
			// visible.
			foreach(string key in GOCached.Keys)
			{
				if(GOCached[key] != null)
					GOCached[key].SetActive(false);
			}
			
			if(!String.IsNullOrEmpty(name))
			{
				GameObject obj = null;
				// generateNew marks a freshly spawned arrow. Most cases set local position and
				// scale only then, so a reused arrow keeps the placement it got the first time.
				bool generateNew = false;
				if(GOCached.ContainsKey(name))
				{
					obj = GOCached[name];
				}
				else
				{
					// The 1.5 scale is a default that most cases below overwrite, usually with 4.
					obj = MyPoolManager.Spawn("HintArrow").gameObject;
					obj.transform.localScale = new Vector3(1.5f,1.5f,0);
					generateNew = true;					
					// The new arrow is cached before its parent is known, so every branch that
					// fails to find a parent must remove the key again as well as destroy the
					// object.
					GOCached.Add(name, obj);
				}
				
				Transform tmp = null;
				switch(name)
				{
					case "shop" :
						// Bottom-right shop button, looked up by absolute scene path, so the
						// caller's goparent is ignored here.
						goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomRight/BtnShop/Animation/Background");
						if(goparent != null)
						{
							obj.transform.parent = goparent.transform;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							// Raises the arrow 150 units above the button's centre.
							obj.transform.localPosition = new Vector3(0,150,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						// Sets the active state here and again after the switch. Both calls use
						// the same state.
						obj.SetActive(state);
						break;
					case "attack" :
						goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/BottomLeft/BtnAttack/Animation/Background");
						if(goparent != null)
						{
							obj.transform.parent = goparent.transform;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							obj.transform.localPosition = new Vector3(0,150,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						obj.SetActive(state);
						break;
					case "PopupFinishNow" :
						// Looks up the finish button relative to the caller's goparent, which here
						// is expected to be the popup root.
						tmp = goparent != null ? goparent.transform.Find("Camera/FinishNow/FinishBtn") : null;
						if(goparent != null)
						{
							obj.transform.parent = tmp;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							obj.transform.localPosition = new Vector3(0,110,-2);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						
						break;
					case "destroy-army-camp":
						// Map node path for level 2, relative to the caller's goparent.
						tmp = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_2/CampaignNode/Unlocked/Selected/Button/Background") : null;
						if(goparent != null)
						{
							obj.transform.parent = tmp;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{							
							obj.transform.localPosition = new Vector3(0,100,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						break;
					case "show-colonial-fort":
						tmp = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_11/CampaignNode") : null;
						if(goparent != null)
						{
							obj.transform.parent = tmp;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							obj.transform.localPosition =new Vector3(0,150,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						break;
					case "show-revenge":
						tmp = goparent != null ? goparent.transform.Find("Right/MapPosition/SingleMap/MapNodes/Level_20/CampaignNode") : null;
						// Unlike the neighbouring map cases, this one tests the found child tmp
						// rather than goparent, so a missing level-20 node also discards the
						// arrow.
						if(tmp != null)
						{
							obj.transform.parent = tmp;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							obj.transform.localPosition = new Vector3(0,150,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						break;
					case "train-barbarian":
						// Points at the first unit slot in the training popup's barrack list.
						goparent = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupTraining/CreateUnitPanel/BarrackUnitList/00_0/MatchRequire/Background");
						if(goparent != null)
						{
							obj.transform.parent = goparent.transform;
							// Position and scale are set on every call here, not only on a fresh
							// spawn.
							obj.transform.localPosition = new Vector3(0, 130 ,0);
							obj.transform.localScale = new Vector3(3.5f, 3.5f ,0);
						}
						else
						{
							// The popup is not open, so the arrow is discarded and the hint moves
							// onto the barrack building itself.
							if(obj != null)
							{
								GOCached.Remove(name);
								GameObject.DestroyImmediate(obj);
							}
							
							if(CurrentActionParams.ContainsKey("player-action"))
							{
								string action = (string)CurrentActionParams["player-action"];
								// Uses only the first barrack, so at least one barrack must exist
								// whenever this branch runs.
								List<TileObject> listBuilding = GetTileObjectByType(TileObject.Type.BARRACK);
								switch(action)
								{
									case "train-barbarian":
										// Example: with TrainedUnit at 12 and the barrack not in
										// SELECTING, the building arrow is shown. At 20 or more,
										// or while selected, it is hidden.
										if(ChapterManager.TrainedUnit < 20 && listBuilding[0].state != TileObject.State.SELECTING)
											listBuilding[0].ShowBuildingHintArrow(true);
										else
											listBuilding[0].ShowBuildingHintArrow(false);
										break;
									// Any other player-action hides the barrack's arrow.
									default:
										listBuilding[0].ShowBuildingHintArrow(false);
										break;
								}
							}
							return ;
						}
						break;
						
					case "finish-training-barbarian":
						goparent = GameObject.Find ("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupTraining/CreateUnitPanel/Top/TopRight/BtnFinishtraining/Background");
						if(goparent != null)
						{
							obj.transform.parent = goparent.transform;
						}
						else
						{							
							// Same barrack rule as "train-barbarian", but applied without checking
							// CurrentActionParams.
							List<TileObject> listBuilding = GetTileObjectByType(TileObject.Type.BARRACK);
							if(ChapterManager.TrainedUnit < 20 && listBuilding[0].state != TileObject.State.SELECTING )
								listBuilding[0].ShowBuildingHintArrow(true);
							else
								listBuilding[0].ShowBuildingHintArrow(false);
							
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							obj.transform.localPosition = new Vector3(0, 110 ,0);
							obj.transform.localScale = new Vector3(3.5f, 3.5f ,0);
						}
						break;
					case "upgrade-diwan":
						if(goparent != null)
						{
							// When the "not enough" popup is open and the caller allows it, the
							// arrow goes on that popup's finish button instead of goparent.
							GameObject goPopupNotEnough = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/PanelPopup/Popup/UIPopup/PopupNotEnough/Camera/FinishNow/FinishBtn/Background");
							if(goPopupNotEnough != null && showingPopupNotEnough == true)
							{
								obj.transform.parent = goPopupNotEnough.transform;
							}
							else
							{
								obj.transform.parent = goparent.transform;
							}
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}
							// With no goparent, the hint moves to the first town hall. It is shown
							// unless that building is in SELECTING.
							List<TileObject> listBuilding = GetTileObjectByType(TileObject.Type.TOWN_HALL);
							if(listBuilding[0].state == TileObject.State.SELECTING)
								listBuilding[0].ShowBuildingHintArrow(false);
							else
								listBuilding[0].ShowBuildingHintArrow(true);
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{
							// Only 10 units up, lower than the 100 to 150 used by the other
							// targets.
							obj.transform.localPosition = new Vector3(0, 10 ,0);
							obj.transform.localScale = new Vector3(4,4,0);
						}
						break;
					case "highlight-achievements":
						// The achievements button gets a smaller scale of 3.
						goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/MainUI/TopLeft/BtnAchievements");
						if(goparent != null)
						{
							obj.transform.parent = goparent.transform;
						}
						else
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}									
							GameObject.DestroyObject(obj);
							return ;
						}
						if(generateNew)
						{							
							obj.transform.localPosition = new Vector3(0,100,0);
							obj.transform.localScale = new Vector3(3,3,0);
						}
						
						break;
					case "finish-javelin" :						
						// The finish-* keys never show a floating arrow. Any arrow just spawned or
						// cached for the key is destroyed at once.
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listCannon = GetTileObjectByType(TileObject.Type.CANNON);
						if (listCannon.Count > 0)
						{
							// Counts cannons still under construction. The hint is forwarded only
							// if at least one exists, and always to the first cannon in the list.
							int buildingBuilt = (from tile in listCannon where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								// state is passed through, so the same key can also hide the
								// building arrow.
								listCannon[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					case "finish-well":						
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listCollector = GetTileObjectByType(TileObject.Type.ELIXIR_COLLECTOR);
						if (listCollector.Count > 0)
						{
							// Same pattern for elixir collectors: any one under construction lets
							// the first collector receive state.
							int buildingBuilt = (from tile in listCollector where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								listCollector[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					case "finish-water-jug":						
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listStorge = GetTileObjectByType(TileObject.Type.ELIXIR_STORAGE);
						if (listStorge.Count > 0)
						{
							// Same pattern for elixir storages.
							int buildingBuilt = (from tile in listStorge where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								listStorge[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					case "finish-gold-chest":						
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listGold = GetTileObjectByType(TileObject.Type.GOLD_STORAGE);
						if (listGold.Count > 0)
						{
							// Same pattern for gold storages.
							int buildingBuilt = (from tile in listGold where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								listGold[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					case "finish-training-grounds" :						
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listBarrack = GetTileObjectByType(TileObject.Type.BARRACK);
						if (listBarrack.Count > 0)
						{
							// Same pattern for barracks.
							int buildingBuilt = (from tile in listBarrack where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								listBarrack[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					case "finish-upgrading-diwan" :						
						if(obj != null)
						{
							GOCached.Remove(name);
							GameObject.DestroyImmediate(obj);
						}
						
						List<TileObject> listTownHall = GetTileObjectByType(TileObject.Type.TOWN_HALL);
						if (listTownHall.Count > 0)
						{
							// Same pattern for town halls.
							int buildingBuilt = (from tile in listTownHall where tile.isInConstruction select tile).Count();
							if (buildingBuilt > 0)
							{
								listTownHall[0].ShowBuildingHintArrow(state);
							}
						}
						return;
					default :
						// Shop-panel icons. The path is searched only for a freshly spawned arrow,
						// so a reused arrow keeps its earlier parent and goparent stays whatever
						// the caller passed.
						switch(name)
						{
							case "javelin" :
								if(generateNew)
								{
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopDefenses/Anchor/Container/Panel/00_CANNON/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							case "carpenter-shop" :
								if(generateNew)
								{
									// Tries slot 02 first and falls back to slot 04, since the
									// builder's hut icon may sit in either.
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/02_BUILDERS_HUT/Display/FrontDisplay/BuildingIcon");
									if(goparent == null)
										goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/04_BUILDERS_HUT/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							case "well" :
								if(generateNew)
								{
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/00_ELIXIR_COLLECTOR/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							case "water-jug" :
								if(generateNew)
								{
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/05_ELIXIR_STORAGE/Display/FrontDisplay/BuildingIcon");
									// Fallback order for the elixir storage icon is slot 05, then
									// slot 01.
									if(goparent == null)
										goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/01_ELIXIR_STORAGE/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							case "gold-chest" :
								if(generateNew)
								{
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/07_GOLD_STORAGE/Display/FrontDisplay/BuildingIcon");
									// Fallback order for the gold storage icon is slot 07, then
									// slot 03.
									if(goparent == null)
										goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopResources/Anchor/Container/Panel/03_GOLD_STORAGE/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							case "training-grounds" :
								if(generateNew)
								{
									goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/Anchor/Container/Panel/05_BARRACK/Display/FrontDisplay/BuildingIcon");
									// Fallback order for the barrack icon is slot 05, then slot
									// 01.
									if(goparent == null)
										goparent = GameObject.Find("MiscObjects/Director/Container/GameScreen/GameScreenUI/Camera/Anchor/Panel/UIShopArmy/Anchor/Container/Panel/01_BARRACK/Display/FrontDisplay/BuildingIcon");
									if(goparent != null)
									{
										obj.transform.parent = goparent.transform;
										obj.transform.localPosition = new Vector3(0,150,0);
										obj.transform.localScale = new Vector3(4,4,0);
									}
								}
								break;
							default :
								// Any other key attaches to the caller's goparent and sets
								// position and scale on every call. Without goparent, the arrow
								// keeps its current parent.
								if(goparent != null)
								{
									obj.transform.parent = goparent.transform;
									obj.transform.localPosition = new Vector3(0,130,0);
									obj.transform.localScale = new Vector3(4,4,0);
								}
								obj.SetActive(state);
								// Returns before the shared fade step, so these arrows appear
								// without fading in.
								return;
							}
						
						// goparent is null either because no icon path matched on a fresh spawn,
						// or because the caller passed null for a reused arrow. Both cases remove
						// the arrow from the cache and destroy it.
						if(goparent == null)
						{
							if(GOCached.ContainsKey(name))
							{
								GOCached.Remove(name);
							}
							GameObject.DestroyObject(obj);
							return;
						}
						if(generateNew)
						{
							// Only the scale is reapplied here, and only for a new arrow. The shop
							// cases above have already set these values when they found a parent.
							obj.transform.localScale = new Vector3(4,4,0);
							
						}
						break;
				}
				
				// Reached only by the cases that break out of the switch. Every early-return
				// branch skips this activation and the fade.
				obj.SetActive(state);
				// A zero-duration ColorTo snaps the arrow to fully transparent, so the next call
				// always fades from invisible.
				SpriteManager.ColorTo(obj.gameObject,new Color(0,0,0,0), 0, null, string.Empty, false);
				// Fades to opaque white over 0.5, giving the fade-in each time the arrow is shown
				// through this path.
				SpriteManager.ColorTo(obj.gameObject,new Color(1,1,1,1), 0.5f, null, string.Empty, false);
			}
		}
	}
	
	/// <summary>
	/// Empties the highlight cache. The next ShowHighlightArrow for any key then spawns a fresh
	/// arrow and reapplies its first-time placement.
	/// </summary>
	private void ClearHighlightArrow()
	{
		lock(this)
		{
			// Each arrow is destroyed immediately rather than sent back through MyPoolManager.
			// Null entries are passed to DestroyImmediate as they are.
			foreach(string key in GOCached.Keys )
			{
				GameObject.DestroyImmediate(GOCached[key]);
			}
			// The dictionary is cleared after the loop, because removing keys while enumerating
			// GOCached.Keys would invalidate the enumerator.
			GOCached.Clear();			
		}	
	}
}
