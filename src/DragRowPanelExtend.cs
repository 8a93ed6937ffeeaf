using Boomlagoon.JSON;
using UnityEngine;

// One row of a DraggablePanelExtend list: its child shows the message, and visibleCheckSprite keeps the row's height.
public class DragRowPanelExtend : MonoBehaviour
{
	public DraggablePanelExtend draggablePanelExtend;
	public GameObject child;
	public UISprite visibleCheckSprite;

	public virtual void Init (DraggablePanelExtend draggablePanelExtend, JSONObject rowData) { this.draggablePanelExtend = draggablePanelExtend; }

	public virtual void UpdateRowData (int rowIndex, GameObject parent, bool atRealTime = true) { }

	// Turns the row script off.
	public void Disable () { enabled = false; }
}
