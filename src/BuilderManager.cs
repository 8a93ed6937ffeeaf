using System.Collections.Generic;
using UnityEngine;

// The village's builders: one per builder's hut. A building under construction takes a free
// builder until it is finished; the manager also knows the clan castle, the hero altars and the
// villagers that walk a camp in campaign fights.
public class BuilderManager : MonoBehaviour {
	// Off while builders are busy walking to a job, so the shop and info buttons wait.
	public bool canCallBuiler = true;
	private ObjectManager objectManager;
	private List<TileObject> builderHuts = new List<TileObject>();
	private List<TileObject> workingBuildings = new List<TileObject>();
	private List<TileObject> heroAltars = new List<TileObject>();
	private List<int> villagers = new List<int>();
	private TileObject clanCastle;
	private float playSpeed = 1f;

	public void Init() {
		builderHuts.Clear();
		workingBuildings.Clear();
		heroAltars.Clear();
		villagers.Clear();
		canCallBuiler = true;
	}

	// The loaded village's huts, clan castle, altars and constructions join the builders' books.
	public void SetObjectManager(ObjectManager manager) {
		objectManager = manager;
		foreach (TileObject o in manager.tileObjects) {
			if (o.type == TileObject.Type.BUILDERS_HUT) {
				AddBuilderHut(o);
			} else if (o.type == TileObject.Type.CLAN_CASTLE) {
				AddClanCastle(o);
			} else if (o.IsHero()) {
				AddHeroAltar(o);
			}
			if (o.IsInConstruction && !o.IsObstacle()) {
				ActiveBuilder(o, true);
			}
		}
	}

	public void Destroy() {
		Init();
		clanCastle = null;
		objectManager = null;
	}

	// Drops jobs whose building finished, was removed or no longer builds.
	public void DoUpdate() {
		workingBuildings.RemoveAll(b => b == null || !b.IsInConstruction);
	}

	public void AddBuilderHut(TileObject hut) {
		if (!builderHuts.Contains(hut)) {
			builderHuts.Add(hut);
		}
	}

	public void AddClanCastle(TileObject clan) {
		clanCastle = clan;
	}

	public void AddHeroAltar(TileObject altar) {
		if (!heroAltars.Contains(altar)) {
			heroAltars.Add(altar);
		}
	}

	public int MaxBuilder() {
		return builderHuts.Count;
	}

	public int NumFreeBuilder() {
		DoUpdate();
		return Mathf.Max(0, builderHuts.Count - workingBuildings.Count);
	}

	public bool IsFreeBuilder() {
		return NumFreeBuilder() > 0;
	}

	public void ActiveBuilder(TileObject building, bool isReload) {
		if (!workingBuildings.Contains(building)) {
			workingBuildings.Add(building);
		}
	}

	public void ItemFinishBuilding(GameObject gameObj) {
		workingBuildings.RemoveAll(b => b == null || b.gameObject == gameObj);
	}

	public void BuilderNewTarget(TileObject oldBuilding, TileObject newBuilding) {
		int index = workingBuildings.IndexOf(oldBuilding);
		if (index >= 0) {
			workingBuildings[index] = newBuilding;
		} else {
			ActiveBuilder(newBuilding, false);
		}
	}

	// The building whose construction ends first, for finishing it with gems.
	public TileObject GetMostFinishBuilding() {
		DoUpdate();
		TileObject best = null;
		foreach (TileObject b in workingBuildings) {
			if (best == null || b.GetBuildTimeLeftInt() < best.GetBuildTimeLeftInt()) {
				best = b;
			}
		}
		return best;
	}

	public List<TileObject> GetBuilderTileObject() {
		return new List<TileObject>(builderHuts);
	}

	// A moved building keeps its builder; nothing to hand over.
	public void ItemFinishMoving(GameObject gameObj) {
	}

	// Troops donated by clan mates walk into the clan castle.
	public void AddUnitToClan(int unitType, int unitLevel, Vector3 fromPos) {
		ClanCastle.AddUnit(unitType, unitLevel);
		if (clanCastle != null) {
			clanCastle.AddTroop(unitType, fromPos, clanCastle.transform.position, false);
		}
	}

	public void UnitLevelUp(int unitType, int unitLevel) {
		foreach (TileObject altar in heroAltars) {
			altar.UnitLevelUp(unitType, unitLevel);
		}
	}

	public void StartVillagerAtBattle(int unitType) {
		villagers.Add(unitType);
	}

	// When the battle starts the villagers run inside.
	public void BattleStart() {
		RunBackVillager();
	}

	public void RunBackVillager() {
		villagers.Clear();
	}

	public void FinishTutorialFight() {
		RunBackVillager();
		canCallBuiler = true;
	}

	public void PlayerFaster(float speed) {
		playSpeed = speed;
	}

	public void HideBuilderAndCivil(bool hide) {
		foreach (TileObject hut in builderHuts) {
			if (hut != null) {
				hut.HideUnit(hide);
			}
		}
	}
}
