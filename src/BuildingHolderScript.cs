using System.Collections.Generic;
using UnityEngine;

// A slot of the edit-mode tray: holds the unplaced buildings of one type and level. Pressing it
// hands the last one to EditVillageUI to be dragged onto the map.
public class BuildingHolderScript : MonoBehaviour {
	private List<TileObject> buildings = new List<TileObject>();
	private TileObject.Type type = TileObject.Type.NULL;
	private int level;
	private Vector3 cachedPosition;

	public int QuantityAvailable {
		get { return buildings.Count; }
	}

	public void InitEmpty() {
		buildings.Clear();
		type = TileObject.Type.NULL;
		level = 0;
	}

	public void Init(TileObject building, int quantity, bool isRemoveAll) {
		InitEmpty();
		type = building.type;
		level = building.level;
		UpdateQuantity(building, quantity);
	}

	public void UpdateQuantity(TileObject building, int quantity) {
		if (!buildings.Contains(building)) {
			buildings.Add(building);
		}
	}

	public bool IsEmpty() {
		return buildings.Count == 0;
	}

	public bool IsThisBuilding(TileObject.Type bType, int bLevel) {
		return !IsEmpty() && type == bType && level == bLevel;
	}

	public void CachePositionForDrag() {
		cachedPosition = transform.position;
	}

	// Full slots sort by type then level; empty ones go last.
	public void UpdateOrderInList() {
		transform.name = IsEmpty() ? "Z_Empty" : "B_" + ((int)type).ToString("D5") + "_" + level.ToString("D3");
	}

	public void Destroy() {
		Destroy(gameObject);
	}

	void OnPress(bool isPressed) {
		if (!isPressed || IsEmpty() || EditVillageUI.Instance == null) {
			return;
		}
		TileObject building = buildings[buildings.Count - 1];
		buildings.RemoveAt(buildings.Count - 1);
		EditVillageUI.Instance.MoveBuilding(building, this);
		if (IsEmpty()) {
			EditVillageUI.Instance.RemoveFromBuildingList(this);
		}
	}
}
