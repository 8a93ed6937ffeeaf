using System.Collections.Generic;
using Boomlagoon.JSON;
using UnityEngine;

// A list under a UIDraggableCamera: a parent row per data entry in the grid, with a visual child only on the first cachedRowNum rows.
public class DraggableCameraExtend : MonoBehaviour
{
	public UIDraggableCamera draggableCamera;
	public UIGrid grid;
	public GameObject parentRowPrefab, rowPrefab;
	public int cachedRowNum = 10;

	[System.NonSerialized] public GameObject parent, row, child;
	[System.NonSerialized] public DragRowExtend rowScript;
	[System.NonSerialized] public DragRowExtend[] listRowScripts;
	[System.NonSerialized] public List<RowChildData> cacheRows = new List<RowChildData> ();
	[System.NonSerialized] public bool isNew = true;
	[System.NonSerialized] public int currentNumRow, prevNumRow, boundTop, boundBottom;

	public virtual void Init (int numRow, List<JSONObject> rowDatas, GameObject parent)
	{
		Build (numRow, parent, i => rowScript.Init (this, rowDatas [i]));
	}

	public virtual void Init (int numRow, List<Clan> rowDatas, GameObject parent)
	{
		Build (numRow, parent, i => rowScript.Init (this, rowDatas [i]));
	}

	// The war member list (TribeWarDraggableCameraExtend) builds itself once the clan info arrives.
	public virtual void Init (GameObject parent, JSONArray targets, bool isHome) { this.parent = parent; }

	// Rebuilds the rows: the old ones go, each entry gets a parent row, and the first cachedRowNum rows get a child showing their data.
	void Build (int numRow, GameObject parent, System.Action<int> initRow)
	{
		this.parent = parent;
		if (draggableCamera != null) draggableCamera.isNewDrag = true;
		if (listRowScripts != null)
			foreach (DragRowExtend old in listRowScripts)
				if (old != null) Destroy (old.transform.parent != null ? old.transform.parent.gameObject : old.gameObject);
		cacheRows.Clear ();
		currentNumRow = numRow;
		listRowScripts = new DragRowExtend [numRow];
		boundTop = boundBottom = 0;
		for (int i = 0; i < numRow; i++) {
			row = NGUITools.AddChild (grid.gameObject, parentRowPrefab);
			row.name = Utils.GetSortCharacters3 (i);
			Transform check = row.transform.Find ("VisibleCheck");
			rowScript = (check != null ? check.gameObject : row).GetComponent<DragRowExtend> ();
			listRowScripts [i] = rowScript;
			initRow (i);
			if (i < cachedRowNum) {
				child = NGUITools.AddChild (row, rowPrefab);
				child.name = "child";
				UIDragCamera drag = child.GetComponent<UIDragCamera> ();
				if (drag != null) drag.draggableCamera = draggableCamera;
				rowScript.AddChild (child);
				rowScript.UpdateRowData (i, parent);
				cacheRows.Add (new RowChildData (i, child));
				boundBottom = i;
			}
		}
		prevNumRow = numRow;
		isNew = false;
		grid.Reset ();
	}
}
