using Boomlagoon.JSON;
using Sfs2X.Entities.Data;
using UnityEngine;

// One row of a DraggableCameraExtend list: it sits on the row's "VisibleCheck" and shows its data in a cached child while it holds one.
public class DragRowExtend : MonoBehaviour
{
	public DraggableCameraExtend draggableCameraExtend;
	public GameObject child;

	public virtual void Init (DraggableCameraExtend draggableCameraExtend, JSONObject rowData) { this.draggableCameraExtend = draggableCameraExtend; }

	public virtual void Init (DraggableCameraExtend draggableCameraExtend, Clan rowData) { this.draggableCameraExtend = draggableCameraExtend; }

	public virtual void Init (DraggableCameraExtend draggableCameraExtend, ISFSObject rowData, bool isHome) { this.draggableCameraExtend = draggableCameraExtend; }

	// Takes a cached child over and places it on this row.
	public void AddChild (GameObject newChild)
	{
		child = newChild;
		if (child == null) return;
		child.transform.parent = transform.parent;
		child.transform.localPosition = Vector3.zero;
		child.transform.localScale = Vector3.one;
		NGUITools.SetActive (child, true);
	}

	public void RemoveChild () { child = null; }

	public virtual void UpdateRowData (int rowIndex, GameObject parent) { }
}
